/*
 * Maps rows of one SQLite position table to UnifiedPositionMessage objects and back.
 * CreateColumnTable builds a lookup from each ColumnID to its column name, index and SQLite type.
 * Each enum value is also used as the reader ordinal, so the reader's columns must come in enum
 * order. ReadObject walks the ColumnID range and has ReadFromDB fill a fresh message one column at
 * a time. GetValueFromObject takes one column value from an existing message. Both paths go
 * through GetObject, where a ReadWriteOpt value picks the direction.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

using Toolbox.Parser;

using TrackingDevices.Velmefen;
using TrackingDevices.Positioning;

using WelvoVia.Centaur.CommunicationGateway;
using WelvoVia.Centaur.Common;

namespace WelvoVia.Centaur.PositionDatabase
{
    /// <summary>
    /// Class for using a position database table.
    /// It provides a data reader/writer based on <see cref="UnifiedPositionMessage"/>.
    /// </summary>
    public class UnifiedPosAdapter: SQLiteTableDriver
    {
        /// <summary>
        /// Column id dictionary
        /// </summary>
        private Dictionary<ColumnID, TableColumnInfo> columnInfo = new Dictionary<ColumnID, TableColumnInfo>();

        /// <summary>
        /// SQLite id <see cref="TableColumnInfo"/>
        /// </summary>
        public override TableColumnInfo SQLiteIDColumn 
        {
            // Throws KeyNotFoundException only if CreateColumnTable did not register SQLID; the
            // constructor always calls it, so the entry exists.
            get { return columnInfo[ColumnID.SQLID]; }
        }

        /// <summary>
        /// Device id <see cref="TableColumnInfo"/>
        /// </summary>
        public override TableColumnInfo DeviceIDColumn
        {
            get { return columnInfo[ColumnID.DeviceID]; }
        }

        /// <summary>
        /// First known column
        /// </summary>
        public override int FirstColumnIndex
        {
            // The enum value of SQLID is the lower bound of the loop in ReadObject and the ordinal
            // of the key column in a reader row.
            get { return (int)ColumnID.SQLID; }
        }

        /// <summary>
        /// Last known column
        /// </summary>
        public override int LastColumnIndex
        {
            // MotionStaticTime is the upper bound of the ReadObject loop, so any ColumnID value
            // between SQLID and it is read for every row.
            get { return (int)ColumnID.MotionStaticTime; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tableName">Name of tabele in DB</param>
        public UnifiedPosAdapter(string tableName) : base(tableName)
        {
            // Replaces the empty dictionary from the field initializer with the full column table
            // before any property or lookup can use it.
            CreateColumnTable();
        }

        public override TableColumnInfo GetColumnInfo(int columnIndex)
        {
            // Rejects the ColumnCount sentinel. A value with no dictionary entry then fails in the
            // indexer below with KeyNotFoundException.
            ColumnID key = ConvertToColumnID(columnIndex);
            return columnInfo[key];
        }

        /// <summary>
        /// Builds one UnifiedPositionMessage from the current row of an open reader. The caller
        /// must already have advanced the reader to a row.
        /// </summary>
        public override void ReadObject(SQLiteDataReader sqlreader, out object readData)
        {
            if (sqlreader == null)
                throw new ArgumentNullException("sqlreader");

            if(sqlreader.IsClosed)
                throw new DatabaseException("SQLiteDataReader Ressource has already been closed.");

            // Starts from an empty message. GetObject creates the payload and the position object
            // on the first column it fills.
            UnifiedPositionMessage message = new UnifiedPositionMessage();
            
            // Iterates by enum value, not by dictionary entry. Every value from SQLID to
            // MotionStaticTime is read, whether or not it has a dictionary entry.
            for (ColumnID cid = (ColumnID)FirstColumnIndex; cid <= (ColumnID)LastColumnIndex; cid++)
            {
                // Any read failure ends the whole row read with a DatabaseException, and readData
                // is never assigned.
                ReadFromDB(ref message, cid, sqlreader);
            }

            readData = message;
        }

        /// <summary>
        /// Returns the value that belongs in one column for a message. The caller can use it when
        /// writing a row.
        /// </summary>
        public override object GetValueFromObject(object o, int columnIndex)
        {
            // Throws InvalidCastException if o is not a UnifiedPositionMessage.
            UnifiedPositionMessage data = (UnifiedPositionMessage)o;
            ColumnID columnID = ConvertToColumnID(columnIndex);
            // No reader is needed in this direction, so null is passed and GetObject's reader
            // check does not apply.
            return GetObject(ref data, columnID, ReadWriteOpt.ReadUnifiedPos, null);
        }

        /// <summary>
        /// Wraps conversion and SQLite errors into a DatabaseException that names the table and
        /// column. Other exception types pass through unchanged.
        /// </summary>
        private void ReadFromDB(ref UnifiedPositionMessage pos, ColumnID id, SQLiteDataReader sqlreader)
        {
            try
            {
                GetObject(ref pos, id, ReadWriteOpt.GetFromSQLite, sqlreader);
            }
            catch (FormatException fe)
            {
                throw new DatabaseException("DB table " + TableName + ": Could not read value " + id, fe);
            }
            catch (InvalidCastException ice)
            {
                throw new DatabaseException("DB table " + TableName + ": Could not read value " + id, ice);
            }
            catch (OverflowException oe)
            {
                // Comes from the explicit decimal-to-uint and decimal-to-ushort casts in
                // GetObject. For example, a stored -1 or 70000 in AnalogIn1 overflows ushort and
                // ends up here.
                throw new DatabaseException("Overflow in column " + id + " in DB table '" + TableName + "'", oe);
            }
            catch (SQLiteException se)
            {
                throw new DatabaseException("Problem in column " + id + " in DB table '" + TableName + "'.", se);
            }
        }

        /// <summary>
        /// Does both directions in one switch. With GetFromSQLite it writes the column's reader
        /// value into info and returns null. With ReadUnifiedPos it returns the column's value from
        /// info, formatted for storage.
        /// </summary>
        private object GetObject(ref UnifiedPositionMessage info, ColumnID id, ReadWriteOpt rw, SQLiteDataReader sqlreader)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Only the reading-from-SQLite direction touches the reader, so a null reader is
            // accepted in the other mode.
            if (sqlreader == null && rw == ReadWriteOpt.GetFromSQLite)
                throw new ArgumentNullException("sqlreader");
            
            // Dirty, but efficient
            ExtTelicEventInfo eventInfo = null;
            PositionBase pos = null;
            GPSPositionExt posext = null;

            // When filling from the database, the payload and position objects are created on
            // demand. An existing payload or position is used only if it has the extended type, so
            // the typed locals are not set for other types.
            if (rw == ReadWriteOpt.GetFromSQLite)
            {
                if (info.UserPayload == null)
                    info.UserPayload = new ExtTelicEventInfo();
                if (info.UserPayload is ExtTelicEventInfo)
                    eventInfo = (ExtTelicEventInfo)info.UserPayload;

                if (info.DevicePosition == null)
                    info.DevicePosition = new GPSPositionExt();
                if (info.DevicePosition != null)
                    pos = info.DevicePosition;
                
                if (info.DevicePosition != null && info.DevicePosition is GPSPositionExt)
                    posext = (GPSPositionExt)info.DevicePosition;
            }
            else
            {
                // When taking values out of a message, both parts must already exist. The casts
                // below throw InvalidCastException if they are not the extended types.
                if (info.UserPayload == null)
                    throw new ArgumentException("info.UserPayload is null.");

                if (info.DevicePosition == null)
                    throw new ArgumentException("info.DevicePosition is null");

                eventInfo = (ExtTelicEventInfo)info.UserPayload;
                pos = info.DevicePosition;
                posext = (GPSPositionExt)info.DevicePosition;
            }

            object readObject = null;
            // The enum value is passed straight to the reader as the column ordinal.
            int columnID = (int)id;
            switch (id)
            {
                case ColumnID.Accuracy:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.Accuracy;
                    else
                        posext.Accuracy = sqlreader.GetFloat(columnID);
                    break;

                case ColumnID.Altitude:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.Altitude;
                    else
                        posext.Altitude = sqlreader.GetFloat(columnID);
                    break;

                case ColumnID.AnalogIn1:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = GetAnalogIn(eventInfo.AnalogInputs, 0);
                    else
                        eventInfo.SetAnalogInput(0, (ushort)sqlreader.GetDecimal(columnID));
                    break;

                case ColumnID.AnalogIn2:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = GetAnalogIn(eventInfo.AnalogInputs, 1);
                    else
                        eventInfo.SetAnalogInput(1, (ushort)sqlreader.GetDecimal(columnID));
                    break;

                case ColumnID.AnalogIn3:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = GetAnalogIn(eventInfo.AnalogInputs, 2);
                    else
                        eventInfo.SetAnalogInput(2, (ushort)sqlreader.GetDecimal(columnID));
                    break;

                case ColumnID.Course:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.Course;
                    else
                        posext.Course = sqlreader.GetFloat(columnID);
                    break;

                case ColumnID.DeviceID:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = info.DeviceID;
                    else
                    {
                        // Copies the device id into the payload as well, so the message and its
                        // event info hold the same id after a read.
                        info.DeviceID = (uint)sqlreader.GetDecimal(columnID);
                        eventInfo.DeviceID = info.DeviceID;
                    }
                    break;

                case ColumnID.DeviceIdentifierStr:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.DeviceIdentifierStr;
                    else
                        eventInfo.DeviceIdentifierStr = (string)sqlreader.GetString(columnID);
                    break;

                case ColumnID.DigInStatus:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = BinaryIOs.Format(eventInfo.DigitalInputStatus, 4);
                    else
                        eventInfo.DigitalInputStatus = BinaryIOs.ParseBools(sqlreader.GetString(columnID));
                    break;

                case ColumnID.DigOutStatus:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = BinaryIOs.Format(eventInfo.DigitalOutputStatus, 4);
                    else
                        eventInfo.DigitalOutputStatus = BinaryIOs.ParseBools(sqlreader.GetString(columnID));
                    break;
                
                case ColumnID.EventCode:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.EventCode;
                    else
                        eventInfo.EventCode = sqlreader.GetByte(columnID);
                    break;

                case ColumnID.EventInfo:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.EventInfo;
                    else
                        eventInfo.EventInfo = (uint)sqlreader.GetDecimal(columnID);
                    break;

                case ColumnID.EventTimestamp:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = FormatDate(eventInfo.EventTimestamp);
                    else
                        eventInfo.EventTimestamp = sqlreader.GetDateTime(columnID);
                    break;
                
                case ColumnID.FixType:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = (byte)posext.FixType;
                    else
                        posext.FixType = (GPSFixType)sqlreader.GetByte(columnID);
                    break;

                case ColumnID.GPSTime:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = FormatDate(posext.GPSTime);
                    else
                        posext.GPSTime = sqlreader.GetDateTime(columnID);
                    break;

                case ColumnID.HDOP:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.HDOP;
                    else
                        posext.HDOP = sqlreader.GetByte(columnID);
                    break;

                case ColumnID.IsExtended:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = Convert.ToByte(eventInfo.IsExtended);
                    else
                        eventInfo.IsExtended = sqlreader.GetBoolean(columnID);
                    break;

                case ColumnID.IsStatusResponse:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = Convert.ToByte(eventInfo.IsStatusResponse);
                    else
                        eventInfo.IsStatusResponse = sqlreader.GetBoolean(columnID);
                    break;

                case ColumnID.Latitude:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = pos.Latitude;
                    else
                        pos.Latitude = sqlreader.GetFloat(columnID);
                    break;

                case ColumnID.LatLongPrecision:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = (byte)eventInfo.LatLongPrecision;
                    else
                        eventInfo.LatLongPrecision = (FloatPrecision)sqlreader.GetByte(columnID);
                    break;


                case ColumnID.Longitude:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = pos.Longitude;
                    else
                        pos.Longitude = sqlreader.GetFloat(columnID);
                    break;

                case ColumnID.MCCMNC:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.MCCMNC;
                    else
                        eventInfo.MCCMNC = (uint)sqlreader.GetDecimal(columnID);
                    break;

                case ColumnID.Medium:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.Medium.ToString();
                    else
                    {
                        // Other is preset before parsing the stored text. This gives the parse a
                        // defined starting value instead of failing the row.
                        TransportMedium medium = TransportMedium.Other;
                        Toolbox.Parser.EnumUtils.TryParse(sqlreader.GetString(columnID), ref medium);
                        eventInfo.Medium = medium;
                    }
                    break;

                case ColumnID.Mileage:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.Mileage;
                    else
                        eventInfo.Mileage = (uint)sqlreader.GetDecimal(columnID);
                    break;

                case ColumnID.MotionStaticTime:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.StationaryTime;
                    else
                        eventInfo.StationaryTime = (uint)sqlreader.GetDecimal(columnID);
                    break;

                case ColumnID.MsgCode:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.MsgCode;
                    else
                        eventInfo.MsgCode = sqlreader.GetByte(columnID);
                    break;

                case ColumnID.MsgID:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = eventInfo.MsgID;
                    else
                        eventInfo.MsgID = sqlreader.GetByte(columnID);
                    break;

                case ColumnID.ReceiveTime:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = FormatDate(info.ReceiveTime);
                    else
                        info.ReceiveTime = sqlreader.GetDateTime(columnID);
                    break;

                case ColumnID.SatsInView:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.SatsInView;
                    else
                        posext.SatsInView = sqlreader.GetByte(columnID);
                    break;

                case ColumnID.Speed:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.Speed;
                    else
                        posext.Speed = sqlreader.GetFloat(columnID);
                    break;
                
                case ColumnID.SQLID:
                    // The key column is never copied into the message. When taking values out,
                    // null is returned for it.
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = null;
                    break;

                case ColumnID.VDOP:
                    if (rw == ReadWriteOpt.ReadUnifiedPos)
                        readObject = posext.VDOP;
                    else
                        posext.VDOP = sqlreader.GetByte(columnID);
                    break;
            }

            // Stays null for the whole GetFromSQLite direction and for any id without a case.
            return readObject;
        }

        /// <summary>
        /// Returns 0 when the array is null or too short. For example, index 2 with a two-element
        /// array yields 0 instead of throwing.
        /// </summary>
        private UInt16 GetAnalogIn(UInt16[] analogInputs, int index)
        {
            UInt16 result = 0;
            if ((analogInputs != null) && (analogInputs.Length > index))
            {
                result = analogInputs[index];
            }
            return result;
        }
        
        private static ColumnID ConvertToColumnID(int columnIndex)
        {
            ColumnID key;
            try
            {
                key = (ColumnID)columnIndex;
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("No column found with index " + columnIndex + ".");
            }
            // ColumnCount marks the end of the enum and is not a data column, so it is rejected
            // even though the cast succeeds.
            if (key == ColumnID.ColumnCount)
            {
                throw new ArgumentException("No data column found with index " + columnIndex + ".");
            }
            return key;
        }

        /// <summary>
        /// Create a table from <see cref="TableColumnInfo"/>
        /// </summary>
        private void CreateColumnTable()
        {
            // Each entry stores its own enum value as the index, which keeps GetColumnInfo and the
            // reader ordinals in step. A repeated key would make Add throw.
            columnInfo = new Dictionary<ColumnID, TableColumnInfo>();

            columnInfo.Add(ColumnID.Accuracy, new TableColumnInfo((int)ColumnID.Accuracy, "Accuracy", FieldType.REAL));
            columnInfo.Add(ColumnID.Altitude, new TableColumnInfo((int)ColumnID.Altitude, "Altitude", FieldType.REAL));
            columnInfo.Add(ColumnID.AnalogIn1, new TableColumnInfo((int)ColumnID.AnalogIn1, "AnalogIn1", FieldType.INTEGER));
            columnInfo.Add(ColumnID.AnalogIn2, new TableColumnInfo((int)ColumnID.AnalogIn2, "AnalogIn2", FieldType.INTEGER));
            columnInfo.Add(ColumnID.AnalogIn3, new TableColumnInfo((int)ColumnID.AnalogIn3, "AnalogIn3", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Course, new TableColumnInfo((int)ColumnID.Course, "Course", FieldType.REAL));
            columnInfo.Add(ColumnID.DeviceID, new TableColumnInfo((int)ColumnID.DeviceID, "DeviceID", FieldType.INTEGER));
            // Several stored headers differ from the enum names, such as DevIDStr, EventTime,
            // Precision, RxTime, StaticTime and ID. Header checks use these strings.
            columnInfo.Add(ColumnID.DeviceIdentifierStr, new TableColumnInfo((int)ColumnID.DeviceIdentifierStr, "DevIDStr", FieldType.TEXT));
            columnInfo.Add(ColumnID.DigInStatus, new TableColumnInfo((int)ColumnID.DigInStatus, "DigIn", FieldType.TEXT));
            columnInfo.Add(ColumnID.DigOutStatus, new TableColumnInfo((int)ColumnID.DigOutStatus, "DigOut", FieldType.TEXT));
            columnInfo.Add(ColumnID.EventCode, new TableColumnInfo((int)ColumnID.EventCode, "EventCode", FieldType.INTEGER));
            columnInfo.Add(ColumnID.EventInfo, new TableColumnInfo((int)ColumnID.EventInfo, "EventInfo", FieldType.INTEGER));
            columnInfo.Add(ColumnID.EventTimestamp, new TableColumnInfo((int)ColumnID.EventTimestamp, "EventTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.FixType, new TableColumnInfo((int)ColumnID.FixType, "FixType", FieldType.INTEGER));
            columnInfo.Add(ColumnID.GPSTime, new TableColumnInfo((int)ColumnID.GPSTime, "GPSTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.HDOP, new TableColumnInfo((int)ColumnID.HDOP, "HDOP", FieldType.INTEGER));
            columnInfo.Add(ColumnID.IsExtended, new TableColumnInfo((int)ColumnID.IsExtended, "IsExtended", FieldType.INTEGER));
            columnInfo.Add(ColumnID.IsStatusResponse, new TableColumnInfo((int)ColumnID.IsStatusResponse, "IsStatusResp", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Latitude, new TableColumnInfo((int)ColumnID.Latitude, "Latitude", FieldType.REAL));
            columnInfo.Add(ColumnID.LatLongPrecision, new TableColumnInfo((int)ColumnID.LatLongPrecision, "Precision", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Longitude, new TableColumnInfo((int)ColumnID.Longitude, "Longitude", FieldType.REAL));
            columnInfo.Add(ColumnID.MCCMNC, new TableColumnInfo((int)ColumnID.MCCMNC, "MCCMNC", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Medium, new TableColumnInfo((int)ColumnID.Medium, "Medium", FieldType.TEXT));
            columnInfo.Add(ColumnID.Mileage, new TableColumnInfo((int)ColumnID.Mileage, "Mileage", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MotionStaticTime, new TableColumnInfo((int)ColumnID.MotionStaticTime, "StaticTime", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MsgCode, new TableColumnInfo((int)ColumnID.MsgCode, "MsgCode", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MsgID, new TableColumnInfo((int)ColumnID.MsgID, "MsgID", FieldType.INTEGER));
            columnInfo.Add(ColumnID.ReceiveTime, new TableColumnInfo((int)ColumnID.ReceiveTime, "RxTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.SatsInView, new TableColumnInfo((int)ColumnID.SatsInView, "SatsInView", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Speed, new TableColumnInfo((int)ColumnID.Speed, "Speed", FieldType.REAL));
            columnInfo.Add(ColumnID.SQLID, new TableColumnInfo((int)ColumnID.SQLID, "ID", FieldType.PRIMARYKEY));
            columnInfo.Add(ColumnID.VDOP, new TableColumnInfo((int)ColumnID.VDOP, "VDOP", FieldType.INTEGER));
        }

        /// <summary>
        /// Matches a header against the names registered in CreateColumnTable, using a copy of the
        /// dictionary values.
        /// </summary>
        public override bool IsColumnSupported(string columnHeader)
        {
            return ContainsColumnHeader(
                new List<TableColumnInfo>(columnInfo.Values),
                columnHeader);
        }
    }
}
