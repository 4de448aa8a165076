namespace WelvoVia.Centaur.PositionDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using WelvoVia.Centaur.DeviceProtocols;
    using System.Globalization;
    using System.Data.SQLite;

    /// <summary>
    /// This class is supposed to define interaction with sqlite database. It defines all interaction strings which are required for specific tasks or actions.
    /// </summary>
    public abstract class SQLiteTableDriver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteTableDriver" /> class.
        /// </summary>
        /// <param name="tableName">name of the table.</param>
        public SQLiteTableDriver(string tableName)
        {
            // The table name is only stored; it is not checked for null or empty here.
            this.TableName = tableName;
        }

        /// <summary>
        /// Gets the device identifier column.
        /// </summary>
        /// <value>
        /// The device identifier column.
        /// </value>
        public abstract TableColumnInfo DeviceIDColumn { get; }

        /// <summary>
        /// Gets the SQL identifier column.
        /// </summary>
        /// <value>
        /// The SQL identifier column.
        /// </value>
        public abstract TableColumnInfo SQLiteIDColumn { get; }

        /// <summary>
        /// Gets the first column index.
        /// </summary>
        public abstract int FirstColumnIndex { get; }

        /// <summary>
        /// Gets the last column index.
        /// </summary>
        public abstract int LastColumnIndex { get; }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName { get; set; }

        /// <summary>
        /// Gets the SQL date format.
        /// </summary>
        /// <value>The SQL date format.</value>
        protected string SQLDateFormat
        {
            get
            {
                // The format uses a 24-hour clock and no fraction, so text dates sort in time
                // order and sub-second parts are dropped.
                return "yyyy-MM-dd HH:mm:ss";
            }
        }

        /// <summary>
        /// Determines whether the column header is supported by this table driver or not.
        /// </summary>
        /// <param name="columnHeader">The column header.</param>
        /// <returns>True if it is supported; otherwise false.</returns>
        public abstract bool IsColumnSupported(string columnHeader);

        /// <summary>
        /// Gets the column information.
        /// </summary>
        /// <param name="columnIndex">Column index.</param>
        /// <returns>The column information of the specified column index.</returns>
        public abstract TableColumnInfo GetColumnInfo(int columnIndex);

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="o">The O.</param>
        /// <param name="columnIndex">Column index.</param>
        /// <returns>The value of the columnindex of the object given.</returns>
        public abstract object GetValueFromObject(object o, int columnIndex);

        /// <summary>
        /// Reads the object.
        /// </summary>
        /// <param name="sqlreader">The sqlreader.</param>
        /// <param name="readData">The read data.</param>
        public abstract void ReadObject(SQLiteDataReader sqlreader, out object readData);

        /// <summary>
        /// Formats the date.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>a string representing a valid sql/sqlite datetime string.</returns>
        protected virtual string FormatDate(DateTime time)
        {
            // Times are converted to UTC before formatting, so a local time of 14:30:05 at UTC+2
            // is stored as 12:30:05; a DateTime of kind Unspecified is treated as local by the
            // conversion.
            return time.ToUniversalTime().ToString(SQLDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the value.
        /// </summary>
        /// <param name="s">The current sql command line.</param>
        /// <param name="val">The value.</param>
        /// <returns>True if the object given is known to the default append command. Otherwise false.</returns>
        /// <exception cref="System.ArgumentNullException">s</exception>
        public virtual bool AppendValue(StringBuilder s, object val)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            bool retVal = true;

            // Each appended value ends with ", ", so a caller building a value list must trim the
            // last separator.
            if (val == null)
            {
                s.Append("NULL, ");
            }
            else if (val is uint || val is float || val is double || val is int || val is ushort || val is bool || val is byte)
            {
                // Numbers are written with the invariant culture so that a decimal point, not a
                // comma, is used, for example 3.5 and not 3,5.
                s.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", val);
            }
            else if (val is DateTime)
            {
                // Dates are quoted, because SQLite stores them as text in the format above.
                s.AppendFormat("'{0}', ", this.FormatDate((DateTime)val));
            }
            else if (val is string)
            {
                // Single quotes are doubled to escape them in SQL text, so O'Neil becomes
                // 'O''Neil'.
                s.AppendFormat(CultureInfo.InvariantCulture, "'{0}', ", ((string)val).Replace("'", "''"));
            }
            else
            {
                // A false result tells overriding classes to try their own formats; nothing is
                // appended in that case.
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the column header is contained inside the columnname list.
        /// </summary>
        /// <param name="columns">The column list.</param>
        /// <param name="columnHeader">The column header.</param>
        /// <returns>True if found; otherwise false.</returns>
        /// <exception cref="System.ArgumentNullException">Parameters are null.</exception>
        protected bool ContainsColumnHeader(List<TableColumnInfo> columns, string columnHeader)
        {
            if (columnHeader == null)
            {
                throw new ArgumentNullException("columnHeader");
            }

            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }

            // Entries with a null column or a null header are skipped, and the header comparison
            // is case-sensitive.
            TableColumnInfo temp = columns.Find(u => u != null && u.Header != null && u.Header == columnHeader);

            if (temp != null)
            {
                return true;
            }

            return false;
        }
    }
}
