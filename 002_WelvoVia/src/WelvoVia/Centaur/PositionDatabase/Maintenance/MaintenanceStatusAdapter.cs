namespace WelvoVia.Centaur.PositionDatabase.Maintenance
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text;
    using WelvoVia.Centaur.DeviceProtocols;
    using Toolbox.Parser;
    using TrackingDevices.Velmefen.Maintenance;

    /// <summary>
    /// Class for accessing the maintenance status table of the database.
    /// </summary>
    public class MaintenanceStatusAdapter : SQLiteTableDriver
    {
        /// <summary>
        /// Dictionary that holds every column identifier information.
        /// </summary>
        private Dictionary<ColumnID, TableColumnInfo> columnInfo = new Dictionary<ColumnID, TableColumnInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MaintenanceStatusAdapter" /> class.
        /// </summary>
        /// <param name="tableName">The name of the maintenance status table.</param>
        public MaintenanceStatusAdapter(string tableName) : base(tableName)
        {
            // The column table must be built here, because the column getters read the dictionary
            // and throw KeyNotFoundException if it is empty.
            this.CreateColumnTable();
        }

        /// <summary>
        /// Gets the device identifier column.
        /// </summary>
        /// <value>
        /// The device identifier column.
        /// </value>
        public override TableColumnInfo DeviceIDColumn
        {
            get { return this.columnInfo[ColumnID.DeviceID]; }
        }

        /// <summary>
        /// Gets the SQL identifier column.
        /// </summary>
        /// <value>
        /// The SQL identifier column.
        /// </value>
        public override TableColumnInfo SQLiteIDColumn
        {
            get { return this.columnInfo[ColumnID.SQLID]; }
        }

        /// <summary>
        /// Gets the first column index.
        /// </summary>
        public override int FirstColumnIndex
        {
            // The first and last indexes assume the ColumnID values run in order from SQLID to
            // StatusValue, with ColumnCount outside that range.
            get { return (int)ColumnID.SQLID; }
        }

        /// <summary>
        /// Gets the last column index.
        /// </summary>
        public override int LastColumnIndex
        {
            get { return (int)ColumnID.StatusValue; }
        }

        /// <summary>
        /// Gets the column information.
        /// </summary>
        /// <param name="columnIndex">Column index.</param>
        /// <returns>The column information of the specified column index.</returns>
        public override TableColumnInfo GetColumnInfo(int columnIndex)
        {
            // An index outside the enum throws KeyNotFoundException from the dictionary, not the
            // ArgumentException from the conversion.
            ColumnID colID = ConvertToColumnID(columnIndex);

            return this.columnInfo[colID];
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="o">The O.</param>
        /// <param name="columnIndex">Column index.</param>
        /// <returns>
        /// The value of the columnindex of the object given.
        /// </returns>
        public override object GetValueFromObject(object o, int columnIndex)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            // Only the exact type MaintenanceDataSet is accepted; subclasses are rejected.
            if (o.GetType() != typeof(MaintenanceDataSet))
            {
                throw new ArgumentException("The object has to be of type DeviceTrafficDataBlock.");
            }

            ColumnID colID = ConvertToColumnID(columnIndex);
            MaintenanceDataSet traffic = (MaintenanceDataSet)o;
            object retVal;

            switch (colID)
            {
                case ColumnID.ReceiveTime:
                    retVal = traffic.ReceiveTime;
                    break;
                case ColumnID.StatusType:
                    retVal = traffic.StatusType;
                    break;
                case ColumnID.StatusValue:
                    retVal = traffic.StatusValue;
                    break;
                case ColumnID.DeviceID:
                    retVal = traffic.DeviceID;
                    break;
                case ColumnID.Timestamp:
                    retVal = traffic.TimeStamp;
                    break;
                case ColumnID.SQLID:
                    // The SQL ID has no value on the data set, so null is returned and the primary
                    // key is left for the database to set.
                    retVal = null;
                    break;
                default:
                    throw new ArgumentException("ColumnIndex not valid.");
            }

            return retVal;
        }

        /// <summary>
        /// Reads the object.
        /// </summary>
        /// <param name="sqlreader">The sqlreader.</param>
        /// <param name="readData">The read data.</param>
        /// <exception cref="System.ArgumentNullException">sqlreader</exception>
        public override void ReadObject(SQLiteDataReader sqlreader, out object readData)
        {
            if (sqlreader == null)
            {
                throw new ArgumentNullException("sqlreader");
            }

            MaintenanceDataSet set = new MaintenanceDataSet();

            // Each column is read by its ColumnID value as the ordinal, so the table column order
            // must match the enum order.
            set.DeviceID = (uint)sqlreader.GetDecimal((int)ColumnID.DeviceID);
            set.ReceiveTime = sqlreader.GetDateTime((int)ColumnID.ReceiveTime);
            StatusID statusType = StatusID.Invalid;

            // A status type text that does not parse to a StatusID becomes Invalid, so no read
            // fails because of an unknown status type.
            if (EnumUtils.TryParse<StatusID>(sqlreader.GetString((int)ColumnID.StatusType), ref statusType))
            {
                set.StatusType = statusType;
            }
            else
            {
                set.StatusType = StatusID.Invalid;
            }

            // The status value is read without a type conversion and keeps whatever type the
            // SQLite reader returns.
            set.StatusValue = sqlreader.GetValue((int)ColumnID.StatusValue);
            set.TimeStamp = sqlreader.GetDateTime((int)ColumnID.Timestamp);

            readData = set;
        }

        /// <summary>
        /// Appends the value.
        /// </summary>
        /// <param name="s">The current sql command line.</param>
        /// <param name="val">The value.</param>
        /// <returns>
        /// True if the object given is known to the default append command. Otherwise false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">s</exception>
        public override bool AppendValue(StringBuilder s, object val)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            // The base formats are tried first, so only values the base class rejects reach the
            // extra formats below.
            bool retVal = base.AppendValue(s, val);

            if (retVal == false)
            {
                retVal = true;

                if (val is BitArray)
                {
                    // A BitArray is stored as the formatted text from BinaryIOs.Format, in quotes.
                    s.AppendFormat("'{0}', ", BinaryIOs.Format((BitArray)val, 0));
                }
                else if (val is Version)
                {
                    Version version = (Version)val;
                    // ToString writes only the parts the version defines, for example 1.2 for a
                    // Version created as 1.2.
                    s.AppendFormat("'{0}', ", version.ToString());
                }
                else if (val.GetType().IsEnum)
                {
                    // Enums are stored by name, which ReadObject parses back into a StatusID for
                    // the status type column.
                    s.AppendFormat("'{0}', ", val.ToString());
                }
                else
                {
                    // The null case is handled by the base class, so val cannot be null when
                    // GetType is called here.
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Creates the column table.
        /// </summary>
        private void CreateColumnTable()
        {
            // The dictionary is replaced, so the field initializer above has no lasting effect.
            this.columnInfo = new Dictionary<ColumnID, TableColumnInfo>();
            this.columnInfo.Add(ColumnID.SQLID, new TableColumnInfo((int)ColumnID.SQLID, "ID", FieldType.PRIMARYKEY));
            this.columnInfo.Add(ColumnID.DeviceID, new TableColumnInfo((int)ColumnID.DeviceID, "DeviceID", FieldType.INTEGER));
            this.columnInfo.Add(ColumnID.ReceiveTime, new TableColumnInfo((int)ColumnID.ReceiveTime, "ReceiveTime", FieldType.TEXT));
            this.columnInfo.Add(ColumnID.Timestamp, new TableColumnInfo((int)ColumnID.Timestamp, "Timestamp", FieldType.TEXT));
            this.columnInfo.Add(ColumnID.StatusType, new TableColumnInfo((int)ColumnID.StatusType, "StatusType", FieldType.TEXT));
            this.columnInfo.Add(ColumnID.StatusValue, new TableColumnInfo((int)ColumnID.StatusValue, "StatusValue", FieldType.NUMERIC));
        }

        /// <summary>
        /// Converts to a valid ColumnID.
        /// </summary>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns>The ColumnID if found; otherwise an Exception is thrown.</returns>
        /// <exception cref="System.ArgumentException">
        /// The column ID is no known, or no data column.
        /// </exception>
        private static ColumnID ConvertToColumnID(int columnIndex)
        {
            ColumnID colID;

            try
            {
                // A cast from int to an enum never throws, so any integer passes this step and an
                // undefined value only fails later in a dictionary lookup or switch.
                colID = (ColumnID)columnIndex;
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("No column found with index " + columnIndex + ".");
            }

            // ColumnCount marks the number of columns and is not a data column, so it is rejected
            // by name.
            if (colID == ColumnID.ColumnCount)
            {
                throw new ArgumentException("No data column found with index " + columnIndex + ".");
            }
            else
            {
                return colID;
            }
        }

        /// <summary>
        /// Determines whether the column header is supported by this table driver or not.
        /// </summary>
        /// <param name="columnHeader">The column header.</param>
        /// <returns>True if it is supported; otherwise false.</returns>
        public override bool IsColumnSupported(string columnHeader)
        {
            // Header matching is case-sensitive, as in ContainsColumnHeader.
            return base.ContainsColumnHeader(this.columnInfo.Values.ToList(), columnHeader);
        }
    }
}
