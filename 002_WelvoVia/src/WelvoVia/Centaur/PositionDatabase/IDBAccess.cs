using System;

namespace WelvoVia.Centaur.PositionDatabase {
    /// <summary>
    /// Values are 0 and 1, so AppendDBFile is the absence of the CreateNewDBFile bit and cannot be
    /// tested with HasFlag; compare against CreateNewDBFile instead.
    /// </summary>
    [Flags]
    public enum DBConnectOption {
        AppendDBFile = 0,
        CreateNewDBFile = 1
    }

    public enum FieldType {  // only these types are supported by SQLite
        INTEGER,
        TEXT,
        PRIMARYKEY,
		REAL,
		NUMERIC
    }

    internal enum ReadWriteOpt {
        ReadUnifiedPos = 0,
        GetFromSQLite = 1
    }

    /// <summary>
    /// Values run 0 to ColumnCount minus one with no gaps, so each value can serve as a column
    /// index and ColumnCount as the column total; inserting a member shifts every later index.
    /// </summary>
    internal enum ColumnID {
        SQLID = 0,  // SQLID is a special ID used only by SQLite
        DeviceID = 1,
        IsExtended = 2,
        LatLongPrecision = 3,
        IsStatusResponse = 4,
        Medium = 5,  // GPRS/SMS/manual position import
        MsgID = 6,   // for TELIC: terminal ID
        MsgCode = 7, // for CENTAUR: message code
        DeviceIdentifierStr = 8, // secondary device name (e.g. IMEI for TELIC)
        // end of device and message identification information

        EventCode = 9,
        EventInfo = 10,
        ReceiveTime = 11,
        EventTimestamp = 12,
        GPSTime = 13,
        FixType = 14,
        SatsInView = 15,
        Latitude = 16,
        Longitude = 17,
        Altitude = 18,
        Speed = 19,
        Course = 20,
        HDOP = 21,
        VDOP = 22,
        Accuracy = 23,
        Mileage = 24,
        MCCMNC = 25,
        DigInStatus = 26,
        DigOutStatus = 27,
        AnalogIn1 = 28,
        AnalogIn2 = 29,
        AnalogIn3 = 30,
        MotionStaticTime = 31,
        /// <summary>
        /// Holds the number of columns, 32 here, as long as it stays last and the values stay
        /// consecutive.
        /// </summary>
        ColumnCount
    }
}

namespace WelvoVia.Centaur.PositionDatabase.Maintenance
{
   /// <summary>
   /// Separate column layout for the maintenance table; only SQLID and DeviceID are pinned, later
   /// members number on from 1, so Timestamp is 2 and ColumnCount is 6.
   /// </summary>
   internal enum ColumnID {
        SQLID = 0,  // SQLID is a special ID used only by SQLite
        DeviceID =1 ,
        Timestamp,
        ReceiveTime,
        StatusType,
        StatusValue,
        ColumnCount
    }
}
