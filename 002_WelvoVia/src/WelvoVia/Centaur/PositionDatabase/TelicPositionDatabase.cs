using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;

using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.ModuleRequests;
using WelvoVia.Centaur.CommunicationGateway;
using TrackingDevices.Velmefen;
using TrackingDevices.Positioning;

using System.Data.SQLite;
using System.Globalization;

using Toolbox;

namespace WelvoVia.Centaur.PositionDatabase
{
    /// <summary>
    /// This class provides the means to read and write position data to and from an SQLite sqlit3-file
    /// </summary>
    public class TelicPositionDatabase : ModuleBase, IUIRequestHandler
    {
        #region Member Variables

        ///<summary>
        ///The connection to the SQLite database file.
        ///</summary>
        private SQLiteConnection sqlConnection = new SQLiteConnection();

        ///<summary>
        ///Contains a list of the available table columns, their position and data type.
        ///</summary>
        private Dictionary<ColumnID, TableColumnInfo> columnInfo = new Dictionary<ColumnID, TableColumnInfo>();

        ///<summary>
        ///Path of the database file. After connecting it holds the complete path and filename.
        ///</summary>
        private string pathName;

        ///<summary>
        ///Prefix of the database files
        ///</summary>
        private string fileNamePrefix;

        /// <summary>
        /// The settings of the database
        /// </summary>
        private HistoryDBSettingsBase settings;

        #endregion

        #region Constants

        /// <summary>
        /// The required SQL format for a date column
        /// </summary>
        private const string SQLDateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The name of the position table in the SQLite database
        /// </summary>
        private const string SQLPositionTable = "Pos";

        /// <summary>
        /// The number of columns in the position table
        /// </summary>
        private const int ColumnCount = 32;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="settings">
        /// An instance of HistoryDBSettings that provides info about the path of the DB files and 
        /// what the filename should look like.
        /// </param>
        public TelicPositionDatabase(HistoryDBSettingsBase settings)
        {
            // The configured FileName is split so that ProvideDBFile can later derive dated names
            // in the same directory from the bare file name.
            this.settings = settings;

            this.fileNamePrefix = Path.GetFileName(settings.FileName);
            this.pathName = Path.GetDirectoryName(settings.FileName);            
            
            //set up the columnInfo table which holds the header names that are used in the SQLite DB
            CreateColumnTable();
        }
        #endregion

        #region Properties + Events

        /// <summary>
        /// Wraps the System.Data.ConnectionState - enumeration.
        /// </summary>
        public System.Data.ConnectionState SQLConnectionState { get { return this.sqlConnection.State; } }

        /// <summary>
        /// Returns the path to the SQLite file.
        /// </summary>
        public string SQLiteFile { get { return this.pathName; } }

        #endregion

        #region Public/Internal Methods

        /// <summary>
        /// Opens the DB file - also called by the ModuleBase.Start()-method.
        /// </summary>
        protected override void StartModule()
        {
            //open / create the database  
            try
            {
                // AppendDBFile keeps using an existing file, and its table, across restarts; a new
                // file is only created when none exists yet.
                ConnectDB(DBConnectOption.AppendDBFile);
            }
            catch(DatabaseException ex)
            {
                // Callers of Start see only WelvoViaException; the original DatabaseException is
                // kept as the inner exception.
                throw new WelvoViaException("Position database could not be opened. Positions can't be logged to database.", ex);
            }
        }

        /// <summary>
        /// Closes the DB file.
        /// </summary>
        protected override void StopModule()
        {
            // close connection to DB file
            this.CloseDB();
        }

        /// <summary>
        /// Checks whether the module can handle the given request.
        /// If the request can be handled, the method returns true.
        /// </summary>
        /// <param name="request">Request to be handled by the module.</param>
        /// <returns>True if the request is a PositionDBRequest.</returns>
        public bool CanHandle(ClientRequestBase request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (request is PositionDBRequest)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a client request.
        /// Only requests of type PositionDBRequest are supported; they are passed on to
        /// the overloaded method HandleClientRequest(ref PositionDBRequest).
        /// </summary>
        /// <param name="request">Request to be handled by the module.</param>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (!(request is PositionDBRequest))
            {
                throw new ArgumentException("Requests of type " + request.GetType().ToString() 
                    + " not supported by SQLiteHistoryDB.");
            }
            PositionDBRequest r = (PositionDBRequest)request;

            HandleClientRequest(ref r);
        }

        /// <summary>
        /// Interprets the request and reads the positions of the requested device.
        /// </summary>
        /// <param name="request">Database request that holds the parameters of the request.</param>
        public void HandleClientRequest(ref PositionDBRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            #region Handle reads
            List<UnifiedPositionMessage> result;

            try
            {
                // read requested positions
                this.Read(out result, request.RequestedDevice, request.FilterOption);
            }
            catch (DatabaseException ex)
            {
                // The request is marked as an error response before the exception is thrown, so
                // the caller can still inspect the request object after catching it.
                request.SetErrorResponseType();
                throw new InvalidRequestException(RequestErrorType.DeviceDBError, "The DB read process was not successfull: " + ex.Message, ex);
            }

            // translate list of UnifiedPositionMessages to list of boxed UnifiedPositionMessages                
            List<Object> data = new List<Object>();
            // This boxes each UnifiedPositionMessage into a list of objects.
            data.AddRange(result.ConvertAll<Object>(delegate(UnifiedPositionMessage u) { return u; }));
            request.SetResponse(data);
            #endregion
        }

        /// <summary>
        /// Write the provided data to the database.
        /// </summary>
        /// <param name="data">
        /// Must be of type <see cref="UnifiedPositionMessage"/>, else an exception will be thrown
        /// </param>
        public void Write(Object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data is UnifiedPositionMessage)
            {
                this.Write((UnifiedPositionMessage)data);
            }
            else
            {
                throw new ArgumentException("Type " + data.GetType().ToString() + " is not supported.");
            }
        }

        /// <summary>
        /// Writes the specified UnifiedPositionMessage instance to the database.
        /// </summary>
        /// <param name="pos">The UnifiedPositionMessage instance to be stored</param>
        public void Write(UnifiedPositionMessage pos)
        {
            if (pos == null)
                throw new ArgumentNullException("pos");

            // Write requires StartModule to have opened the connection; a closed or broken
            // connection is reported as DatabaseException before any SQL is built.
            if (this.sqlConnection.State != System.Data.ConnectionState.Open)
                throw new DatabaseException("DB not connected. Current connection status is: " 
                    + this.sqlConnection.State.ToString());
            
            //construct sql statement
            string columnHeaders = GetColumnHeaders();
            // The values come in the same column order as the headers, because both loop over
            // ColumnID from SQLID up to ColumnCount.
            string valuesRow = GetValuesRow(pos);
            string cmdTxt = String.Format(
                "INSERT INTO {0} ( {1} ) VALUES ( {2} )", 
                SQLPositionTable, columnHeaders, valuesRow);

            // execute non query command
            SQLiteCommand insertCommand = null;
            try
            {
                insertCommand = new SQLiteCommand(this.sqlConnection);
                insertCommand.CommandText = cmdTxt;
                insertCommand.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                // Only SQLiteException is translated; the command is disposed in every case
                // through finally.
                throw new DatabaseException("Error while writing to SQLite-DB.", ex);
            }
            finally
            {
                if (insertCommand != null)
                {
                    insertCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads all positions stored in the SQliteDB according to the filter that you apply
        /// The return value is a List object that is filled with UnifiedPositionMessage objects.
        /// </summary>
        /// <param name="data">
        /// A list of UnifiedPositionMessage objects which contains the data of all positions
        /// matching the filter. If no filter is provided, all positions are returned.
        /// </param>
        /// <param name="devid">Device ID of the device for which positions should be returned.</param>
        /// <param name="filter">Optional filter (value range and maximum count), may be null.</param>
        public void Read(out List<UnifiedPositionMessage> data, uint devid, DBFilter filter)
        {
            //init data
            data = new List<UnifiedPositionMessage>();

            #region Build query-string

            //check if db is open
            if (this.sqlConnection == null)
            {
                throw new DatabaseException("DB connection is null. Perhaps the sqlite-file was not opened.");
            }

            if (this.sqlConnection.State != System.Data.ConnectionState.Open)
                throw new DatabaseException("DB not connected. Current connection status is: " 
                    + this.sqlConnection.State.ToString());

            // Without a filter the limit stays at UInt32.MaxValue, which means no LIMIT clause is
            // added below.
            uint limit;
            if (filter != null)
                limit = filter.MaxCount;
            else
                limit = UInt32.MaxValue;

            //create sql statement 
            string cmdTxtPositions = String.Format(
                "SELECT * FROM {0} WHERE {1}={2}", 
                SQLPositionTable, ColumnID.DeviceID, devid );

            object filterMinValue = null;
            object filterMaxValue = null;

            // Append "columnname>=minvalue" to command text if value != null
            if (filter != null && filter.FilterProperty != String.Empty && filter.FilterProperty != null)
            {
                // The filter property is inserted into the SQL text as a column name and cannot be
                // a parameter, so it is accepted only if it matches one of the known column
                // headers.
                if (!IsColumnHeader(filter.FilterProperty))
                    throw new DatabaseException("Unknown filter property '" + filter.FilterProperty + "'.");

                // The bounds themselves are passed as parameters, so their values never become
                // part of the SQL text.
                filterMinValue = filter.FilterMinValue;
                filterMaxValue = filter.FilterMaxValue;
                // A null bound leaves that side of the range open; for example, only a minimum
                // gives "AND Speed>=@minValue".
                if (filterMinValue != null)
                    cmdTxtPositions += String.Format(" AND {0}>=@minValue", filter.FilterProperty);
                if (filterMaxValue != null)
                    cmdTxtPositions += String.Format(" AND {0}<=@maxValue", filter.FilterProperty);
            }

            // Sort by SQL-ID
            cmdTxtPositions += String.Format(" ORDER BY {0} DESC", columnInfo[ColumnID.SQLID].Header);

            // Limit number of records
            if (limit < UInt32.MaxValue && limit != 0)
                cmdTxtPositions += String.Format(" LIMIT {0}", limit.ToString());

            #endregion
            
            //execute query
            SQLiteCommand readCommandPos = null;
            SQLiteDataReader posreader = null;
            try
            {
                readCommandPos = new SQLiteCommand(this.sqlConnection);
                readCommandPos.CommandText = cmdTxtPositions;
                // Parameters are added only when their placeholders were appended above, so the
                // parameter set always matches the command text.
                if (filterMinValue != null)
                    readCommandPos.Parameters.AddWithValue("@minValue", filterMinValue);
                if (filterMaxValue != null)
                    readCommandPos.Parameters.AddWithValue("@maxValue", filterMaxValue);
                posreader = readCommandPos.ExecuteReader();
            }
            catch (SQLiteException ex)
            {
                // The message includes the full command text so that a failing filter column or
                // limit can be seen in the log.
                string message = String.Format("Error while reading from DB (DevID={0}, limit={1}, cmd={2}: '{3}'",
                    devid, limit, cmdTxtPositions, ex.Message);

                throw new DatabaseException(message,ex);
            }
            finally
            {
                if (readCommandPos != null)
                {
                    readCommandPos.Dispose();
                }
            }

            #region Read values, store them into list
            try
            {
                while (posreader.Read())
                {
                    UnifiedPositionMessage pos;
                    uint sqlID = 0;
                    try
                    {
                        // IDs are read as decimal and then cast, so INTEGER values above
                        // Int32.MaxValue still fit into uint.
                        sqlID = (uint)posreader.GetDecimal(0);
                        GetPosition(posreader, out pos);
                        data.Add(pos);
                    }
                    catch (ArgumentNullException ex)
                    {
                        string message = String.Format("Exception while getting position from DB sqlreader (DevID={0}, limit={1}, cmd='{2}')", 
                            devid, limit, cmdTxtPositions);
                        // A null argument inside GetPosition aborts the whole read instead of
                        // skipping just that row.
                        throw new DatabaseException(message, ex);
                    }
                    catch (DatabaseException ex)
                    {
                        // A DatabaseException here means one row could not be converted; it is
                        // logged with its ID and left out of the result, and reading continues
                        // with the next row.
                        Trace.TraceWarning(
                            String.Format(
                                "Corrupted record in DB (devid={0}, sqlid={1}): '{2}'",
                                devid, sqlID, ex.Message));
                    }
                    catch (SQLiteException ex)
                    {
                        throw new DatabaseException("Query could not be read: " + ex.Message, ex);
                    }
                }
            }
            finally
            {
                if (posreader != null)
                {
                    // The reader is closed in every case, including when a row aborts the read.
                    posreader.Close();
                }
            }
            #endregion
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// This method creates an instance of TableColumnInfo for each column of the table
        /// in the SQLite database. The class TableColumnInfo holds information about the
        /// data type and the header name of the corresponding column.
        /// </summary>
        private void CreateColumnTable()
        {
            // Each position number must equal the ColumnID value of its entry, from 0 to
            // ColumnCount - 1 with no gaps, because the column loops index columnInfo by ColumnID
            // and read reader columns by (int)id. Adding a column means raising ColumnCount,
            // adding the enum value and handling it in GetObject.
            this.columnInfo = new Dictionary<ColumnID, TableColumnInfo>();
            columnInfo.Add(ColumnID.Accuracy,             new TableColumnInfo(23, "Accuracy", FieldType.REAL));
            columnInfo.Add(ColumnID.Altitude,             new TableColumnInfo(18, "Altitude", FieldType.REAL));
            columnInfo.Add(ColumnID.AnalogIn1,            new TableColumnInfo(28, "AnalogIn1", FieldType.INTEGER));
            columnInfo.Add(ColumnID.AnalogIn2,            new TableColumnInfo(29, "AnalogIn2", FieldType.INTEGER));
            columnInfo.Add(ColumnID.AnalogIn3,            new TableColumnInfo(30, "AnalogIn3", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Course,               new TableColumnInfo(20, "Course", FieldType.REAL));
            columnInfo.Add(ColumnID.DeviceID,             new TableColumnInfo(1, "DeviceID", FieldType.INTEGER));
            columnInfo.Add(ColumnID.DeviceIdentifierStr,  new TableColumnInfo(8, "DevIDStr", FieldType.TEXT));
            columnInfo.Add(ColumnID.DigInStatus,          new TableColumnInfo(26, "DigIn", FieldType.TEXT));
            columnInfo.Add(ColumnID.DigOutStatus,         new TableColumnInfo(27, "DigOut", FieldType.TEXT));
            columnInfo.Add(ColumnID.EventCode,            new TableColumnInfo(9, "EventCode", FieldType.INTEGER));
            columnInfo.Add(ColumnID.EventInfo,            new TableColumnInfo(10, "EventInfo", FieldType.INTEGER));
            columnInfo.Add(ColumnID.EventTimestamp,       new TableColumnInfo(12, "EventTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.FixType,              new TableColumnInfo(14, "FixType", FieldType.INTEGER));
            columnInfo.Add(ColumnID.GPSTime,              new TableColumnInfo(13, "GPSTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.HDOP,                 new TableColumnInfo(21, "HDOP", FieldType.INTEGER));
            columnInfo.Add(ColumnID.IsExtended,           new TableColumnInfo(2, "IsExtended", FieldType.INTEGER));
            columnInfo.Add(ColumnID.IsStatusResponse,     new TableColumnInfo(4, "IsStatusResp", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Latitude,             new TableColumnInfo(16, "Latitude", FieldType.REAL));
            columnInfo.Add(ColumnID.LatLongPrecision,     new TableColumnInfo(3, "Precision", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Longitude,            new TableColumnInfo(17, "Longitude", FieldType.REAL));
            columnInfo.Add(ColumnID.MCCMNC,               new TableColumnInfo(25, "MCCMNC", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Medium,               new TableColumnInfo(5, "Medium", FieldType.TEXT));
            columnInfo.Add(ColumnID.Mileage,              new TableColumnInfo(24, "Mileage", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MotionStaticTime,     new TableColumnInfo(31, "StaticTime", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MsgCode,              new TableColumnInfo(7, "MsgCode", FieldType.INTEGER));
            columnInfo.Add(ColumnID.MsgID,                new TableColumnInfo(6, "MsgID", FieldType.INTEGER));
            columnInfo.Add(ColumnID.ReceiveTime,          new TableColumnInfo(11, "RxTime", FieldType.TEXT));
            columnInfo.Add(ColumnID.SatsInView,           new TableColumnInfo(15, "SatsInView", FieldType.INTEGER));
            columnInfo.Add(ColumnID.Speed,                new TableColumnInfo(19, "Speed", FieldType.REAL));
            // The ID column is the only PRIMARYKEY; GetColumnValue returns null for it, so the
            // insert writes NULL and SQLite assigns the next autoincrement value.
            columnInfo.Add(ColumnID.SQLID,                new TableColumnInfo(0, "ID", FieldType.PRIMARYKEY));
            columnInfo.Add(ColumnID.VDOP,                 new TableColumnInfo(22, "VDOP", FieldType.INTEGER));
        }

        /// <summary>
        /// Checks whether the given name is the header of one of the table columns.
        /// </summary>
        /// <param name="name">Name to be checked</param>
        /// <returns>True if a column with this header exists</returns>
        private bool IsColumnHeader(string name)
        {
            foreach (TableColumnInfo info in columnInfo.Values)
            {
                // The comparison ignores case, as SQLite does for column names, so "speed" matches
                // the header "Speed".
                if (String.Equals(info.Header, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method creates a new filename by adding the actual date to the provided
        /// filename.
        /// </summary>
        /// <param name="completeFileName">Path and name of the file</param>
        /// <param name="timeInFilename">If true, the time is appended as well</param>
        /// <returns>The new path and filename</returns>
        private string GenerateFilename(string completeFileName, bool timeInFilename)
        {
            string fdate;

            // With the time included, the name gets a second-precision stamp, so for example
            // "pos.db" becomes "pos-yyyyMMddHHmmss.db" filled in with the local time.
            fdate = "yyyyMMdd";
            if (timeInFilename)
                fdate += "HHmmss";

            string extension = Path.GetExtension(completeFileName);
            string baseName = Path.GetFileNameWithoutExtension(completeFileName);
            string path = Path.GetDirectoryName(completeFileName);
            
            // The stamp is placed between the base name and the extension, so the file keeps its
            // extension.
            string result = Path.Combine(path, baseName + "-" + DateTime.Now.ToString(fdate) + extension);
            
            return result;
        }

        /// <summary>
        /// This method creates the position data table in the
        /// provided SQLiteConnection instance.
        /// </summary>
        /// <param name="sqlConnection">An instance of SQLiteConnection in which Table will be created</param>
        private void CreateTable(SQLiteConnection sqlConnection)
        {
            string valueRow = GetValueTypesRow();

            string tabletName = PositionDatabase.TelicPositionDatabase.SQLPositionTable;
            string sqlCreateTable = String.Format(
                "CREATE TABLE IF NOT EXISTS {0} ( {1} );", 
                tabletName, valueRow);

            SQLiteCommand sqlCreateCommand;
            try
            {
                sqlCreateCommand = new SQLiteCommand(sqlConnection);
                sqlCreateCommand.CommandText = sqlCreateTable;
                sqlCreateCommand.ExecuteNonQuery();
                sqlCreateCommand.Dispose();
            }
            catch (SQLiteException ex)
            {
                // The error is logged together with the full CREATE statement and then rethrown
                // unchanged; ConnectDB wraps it in a DatabaseException.
                Trace.TraceError("Failed to create table in DB [CommandText=" + sqlCreateTable + "]: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// This method provides the absolute path an name of a sqlite3-database file
        /// by checking if the file exists and provides the ability to create a new file.
        /// </summary>
        /// <param name="path">Path of the SQLite database file.</param>
        /// <param name="filename">Filename of the SQLite database file.</param>
        /// <param name="options">
        /// An instance of DBConnectOptions. This class defines the behavior of the method when a
        /// file already exists.
        /// e.g. if DBConnectOption.CreateNewDBFile is set, a new file is created whose name gets the
        /// actual date (and if necessary the time) appended. Else an existing file is used.
        /// </param>
        /// <returns>Complete path+filename to database file</returns>
        private string ProvideDBFile(string path, string filename, DBConnectOption options)
        {
            // The connect options are flags, so CreateNewDBFile is tested with a bit mask and may
            // be combined with other options.
            bool createNewFile = ( options & DBConnectOption.CreateNewDBFile) == DBConnectOption.CreateNewDBFile;
            string fileNamePrefix = Path.Combine(path, filename);

            string dbFile = fileNamePrefix;

            //if the file does not exist or options prescribe to always generate a new file
            if (!File.Exists(dbFile) || createNewFile)
            {
                //if file exists but options also say that a new file should be generated...
                if (File.Exists(dbFile))
                {
                    //check if we should add a time-tag to the file name
                    if (createNewFile)//if there should be a new file -> append date to filename
                        dbFile = GenerateFilename(fileNamePrefix, false);
                }
                //in case the file still exists we need to generate a new name
                //in case the file does not exist we have already a suitable filename for a new file
                if (File.Exists(dbFile))
                {
                    //check if we should add a time-tag to the file name
                    if (createNewFile)//if there should be a new file -> append date and time to filename
                        dbFile = GenerateFilename(fileNamePrefix, true);
                }
                //finally create a new sqlite-db file
                if (!File.Exists(dbFile))
                {
                    Trace.TraceInformation("Database file '" + fileNamePrefix + "' does not exist, creating new one with path " + dbFile);
                    try
                    {
                        //make sure path exists
                        Toolbox.Files.PathNaming.CreateIfNonExisting(dbFile);

                        //create file
                        SQLiteConnection.CreateFile(dbFile);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Failed to create DB-File " + dbFile + ": " + ex.Message);
                        // Any failure while creating the directory or the file is reported as
                        // DatabaseException, which StartModule expects.
                        throw new DatabaseException("Failed to create DB-File '" + dbFile + "'.", ex);
                    }
                }
            }
            return dbFile;
        }

        /// <summary>
        /// Opens a connection to the sqlite-db.
        /// options: DBConnectOptions - option which specify the behavior of this function 
        /// e.g. if options = DBConnectOptions.CreateNewDBFile -> this function will open a new
        /// DB file while appending the actual date (+ time) to the filename.
        /// This method can throw exceptions: DatabaseException
        /// </summary>
        private void ConnectDB(DBConnectOption options)
        {

            //update complete db file path + name according to the provided options
            pathName = this.ProvideDBFile(Path.GetDirectoryName(this.settings.FileName), this.fileNamePrefix ,options);

            bool ok = true;
            #region Open/Connect to sqlite-file
            try
            {
                //try to open connection
                // Times are stored as UTC text (FormatDate), so the reader returns them as UTC.
                this.sqlConnection.ConnectionString = "Data Source=" + this.pathName + ";DateTimeKind=Utc";                
                // Opening must come before CreateTable, because the table is created through this
                // same connection.
                this.sqlConnection.Open();
            }
            catch (SQLiteException ex)
            {
                throw new DatabaseException("Failed to open connection to DB [ConnectionString=" + sqlConnection.DataSource + "].", ex);
            }
            #endregion
#region Create Table
            try 
            {
                CreateTable(this.sqlConnection);
            }
            catch (SQLiteException ex)
            {
                throw new DatabaseException("Table could not be created.",ex);
            }
#endregion
            if (ok)
            {
                Trace.WriteLine("Connected to SQLite-DB. " + sqlConnection.ConnectionString);
            }
            else
            {
                Trace.TraceWarning("Could not connect to SQLite-DB. DataSource=" + this.pathName + " (SQLConnectionString=" + this.sqlConnection.ConnectionString + ")");
            }
        }

        /// <summary>
        /// This method initializes an instance of UnifiedPositionMessage with the values from 
        /// the provided instance of SQLiteDataReader.
        /// </summary>
        /// <param name="sqlreader">An instance of SQLiteDataReader from which values should be read</param>
        /// <param name="pos">An instance of UnifiedPositionMessage which will be initialized</param>
        private void GetPosition(SQLiteDataReader sqlreader, out UnifiedPositionMessage pos)
        {
            if (sqlreader == null)
                throw new ArgumentNullException("sqlreader");
            if (sqlreader.IsClosed)
                throw new DatabaseException("SQLiteDataReader Ressource has already been closed.");

            pos = new UnifiedPositionMessage();

            // Every column from SQLID to ColumnCount - 1 is read, so the reader must return the
            // columns in table order, as SELECT * does.
            for (ColumnID cur = ColumnID.SQLID; (int)cur < ColumnCount; cur++)
            {
                ReadFromDB(ref pos, cur, sqlreader);
            }
        }

        /// <summary>
        /// Returns the given time formatted with the SQL date format
        /// </summary>
        /// <param name="time">The date to be formatted</param>
        /// <returns>the given time formatted with the SQL date format</returns>
        private string FormatDate(System.DateTime time)
        {
            // Times are stored in UTC with a fixed format, so text comparisons and sorting on time
            // columns work consistently; for example, a local time is written as "yyyy-MM-dd
            // HH:mm:ss" in UTC.
            return time.ToUniversalTime().ToString(TelicPositionDatabase.SQLDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This method converts the provided string of '1' and '0' into an array of bool-values.
        /// Spaces are ignored, every character other than '0' is interpreted as true.
        /// </summary>
        /// <param name="str">String which should be parsed</param>
        /// <returns>The digital states contained in the provided string</returns>
        private bool[] ParseBools(string str)
        {
            // Spaces are removed first, and every other character that is not '0' becomes true.
            // For example, "1 0 x" gives {true, false, true}, and an empty string gives an empty
            // array.
            string str1 = str.Replace(" ", string.Empty);
            List<bool> bits = new List<bool>();
            for (int i = 0; i < str1.Length; i++)
            {
                if (str1[i] == '0')
                {
                    bits.Add(false);
                }
                else
                {
                    bits.Add(true);
                }
            }
            return bits.ToArray();
        }

        /// <summary>
        /// This method converts the provided array of bool-values into a string which
        /// contains the corresponding characters '1' and '0'.
        /// See also: ParseBools
        /// </summary>
        /// <param name="b">Array of bool-values which should be converted to 0/1-string</param>
        /// <param name="minLowerBits">Output string will have exactly <c>minLowerBits</c> bits</param>
        /// <returns>The 0/1-string, padded with '0' to <c>minLowerBits</c> characters</returns>
        private string Format(bool[] b, int minLowerBits)
        {
            // Longer arrays are cut to minLowerBits and shorter ones are padded with '0'. For
            // example, {true, false} with 4 gives "1000", and six values with 4 keep only the
            // first four.
            int len = minLowerBits;
            if (len > b.Length)
            {
                len = b.Length;
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                if (b[i] == true)
                {
                    result.Append("1");
                }
                else
                {
                    result.Append("0");
                }
            }
            return result.ToString().PadRight(minLowerBits,'0');
        }

        /// <summary>
        /// This method returns a string of the column headers which are needed in the INSERT
        /// sql command. 
        /// e.g. "DeviceID,IsExtended,MsgID,...,Longitude,Latitude,..."
        /// </summary>
        /// <returns>Comma-separated list of the column headers</returns>
        private string GetColumnHeaders()
        {
            StringBuilder result = new StringBuilder();
            for (ColumnID cur = ColumnID.SQLID; (int)cur < ColumnCount; cur++)
            {
                result.AppendFormat("{0}, ", columnInfo[cur].Header);
            }
            string str = result.ToString();
            // TrimEnd removes only the trailing ", " left after the last column.
            str = str.TrimEnd(new char[] { ',', ' ' });
            return str;
        }

        /// <summary>
        /// This method returns a string containing all values which needed as a comma-separated
        /// list in a SQLite INSERT statement.
        /// eg: 1024,0,0,1,01234567890,GSM,4711,1,2,...,23.22,52.34
        /// </summary>
        /// <param name="info">Instance of UnifiedPositionMessage which holds the position</param>
        /// <returns>Comma-separated list of the values</returns>
        private string GetValuesRow(UnifiedPositionMessage info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            StringBuilder result = new StringBuilder();
            for (ColumnID cur = ColumnID.SQLID; (int)cur < ColumnCount; cur++)
            {
                object columnValue = GetColumnValue(info, cur);

                // Numbers are written unquoted with the invariant culture, so a float is always
                // written with a '.' and never with a locale comma; for example, 52.34 stays
                // "52.34".
                if ((columnValue is uint) || (columnValue is float) || (columnValue is int) || (columnValue is ushort)
                    || (columnValue is bool) || (columnValue is byte) || (columnValue is DateTime))
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "{0}, ", columnValue);
                }
                else if (columnValue == null)
                {
                    // A null becomes SQL NULL; this is how the ID column receives its
                    // autoincrement value.
                    result.Append("NULL, ");
                }
                else
                {
                    // Everything else, including formatted dates and enum names, is written as a
                    // quoted string with each single quote doubled, so for example O'Neil becomes
                    // 'O''Neil'.
                    string text = Convert.ToString(columnValue, CultureInfo.InvariantCulture);
                    result.AppendFormat(CultureInfo.InvariantCulture, "'{0}', ", text.Replace("'", "''"));
                }
            }

            string str = result.ToString();
            str = str.TrimEnd(new char[] { ',', ' ' });
            return str;
        }

        /// <summary>
        /// This method returns a string containing the table column headers and their
        /// corresponding data types (SQLite) as a comma-separated list to be used
        /// in a SQLite CREATE TABLE command
        /// eg: DeviceID INTEGER, IsExtended TEXT, MsgID INTEGER, ...
        /// </summary>
        /// <returns>Comma-separated list of column headers and data types</returns>
        private string GetValueTypesRow()
        {
            StringBuilder result = new StringBuilder();
            for (ColumnID cur = ColumnID.SQLID; (int)cur < ColumnCount; cur++)
            {
                // FieldType values that are not listed here produce no column definition.
                switch (columnInfo[cur].DataType)
                {
                    case FieldType.INTEGER:
                        {
                            result.AppendFormat("{0} INTEGER, ", columnInfo[cur].Header);
                            break;
                        }
                    case FieldType.PRIMARYKEY:
                        {
                            // AUTOINCREMENT keeps IDs increasing, so ORDER BY ID DESC in Read
                            // reflects the order of insertion.
                            result.AppendFormat("{0} INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ", columnInfo[cur].Header);
                            break;
                        }
                    case FieldType.REAL:
                        {
                            result.AppendFormat("{0} REAL, ", columnInfo[cur].Header);
                            break;
                        }
                    case FieldType.TEXT:
                        {
                            result.AppendFormat("{0} TEXT, ", columnInfo[cur].Header);
                            break;
                        }
                }
            }
            string str = result.ToString();
            str = str.TrimEnd(new char[] { ',', ' ' });
            return str;
        }

        /// <summary>
        /// This method writes the column value from the database into the corresponding column
        /// of the unified position message instance.
        /// </summary>
        /// <param name="pos">An instance of UnifiedPositionMessage which holds the position</param>
        /// <param name="id">The column ID that specifies which value should be written</param>
        /// <param name="sqlreader">An instance of SQLiteDataReader from which the values are read.</param>
        private void ReadFromDB(ref UnifiedPositionMessage pos, ColumnID id, SQLiteDataReader sqlreader)
        {
            try
            {
                GetObject(ref pos, id, ReadWriteOpt.GetFromSQLite, sqlreader);
            }
            catch (FormatException ex)
            {
                // Conversion failures become DatabaseException, which Read treats as a corrupt
                // row: it logs the row and skips it.
                throw new DatabaseException("DB " + this.sqlConnection.Database + ": Could not read value " + id.ToString(), ex);
            }
            catch (InvalidCastException ex)
            {
                throw new DatabaseException("DB " + this.sqlConnection.Database + ": Could not read value " + id.ToString(), ex);
            }
            catch (OverflowException ex)
            {
                throw new DatabaseException("Overflow in column " + id.ToString() + " in DB '" + this.sqlConnection.Database + "'", ex);
            }
            catch (SQLiteException ex)
            {
                throw new DatabaseException("Problem in column " + id.ToString() + " in DB '" + this.sqlConnection.Database + "'.", ex);
            }
        }

        /// <summary>
        /// This method returns the corresponding value to a specified column-id from the provided
        /// unified position message instance
        /// </summary>
        /// <param name="pos">Instance of UnifiedPositionMessage which holds the position</param>
        /// <param name="id">Specifies the column (/position info) that should be returned</param>
        /// <returns>The content of the specified column as an object</returns>
        private object GetColumnValue(UnifiedPositionMessage pos, ColumnID id)
        {
            return GetObject(ref pos, id, ReadWriteOpt.ReadUnifiedPos, null);
        }

        /// <summary>
        /// Returns the value of the analog input with the given index, or 0 if there is none.
        /// </summary>
        /// <param name="analogInputs">The values of the analog inputs, may be null</param>
        /// <param name="index">Index of the analog input</param>
        /// <returns>The value of the analog input or 0</returns>
        private ushort GetAnalogIn(ushort[] analogInputs, int index)
        {
            ushort result = 0;
            // A missing array or a short array gives 0, so every analog column always receives a
            // value when a position is written.
            if ((analogInputs != null) && (analogInputs.Length > index))
            {
                result = analogInputs[index];
            }
            return result;
        }



        /// <summary>
        /// This helper method simplificates the access to an instance of UnifiedPositionMessage.
        /// The UnifiedPositionMessage has many nested objects and sometimes some properties can either
        /// be in a nested object or not. So it is always a bit difficult to find the way to the property.
        /// This method allows to access a property by passing the column id as a parameter. The method
        /// will look for the right place to read the property / write the property.
        /// This method can either be used to read properties from the UnifiedPositionMessage
        /// (ReadWriteOpt = ReadWriteOpt.ReadUnifiedPos) or to write properties
        /// of an instance of UnifiedPositionMessage by fetching them from an instance of 
        ///  SQLiteDataReader (ReadWriteOpt = ReadWriteOpt.GetFromSQLite).
        /// </summary>
        /// <param name="info">An instance of UnifiedPositionMessage</param>
        /// <param name="id">Provides the column-id of the property that should be accessed</param>
        /// <param name="rw">Provides the information whether the values should be read from the info-instance
        /// -> ReadWriteOpt.ReadUnifiedPos or it should be written to the info-instance -> ReadWriteOpt.GetFromSQLite</param>
        /// <param name="sqlreader">An instance of SQLiteDataReader which provides the data if 
        /// ReadWriteOpt = .GetFromSQLite</param>
        /// <returns>If ReadWriteOpt is not ReadUnifiedPos, the return value will always be null.</returns>
        private object GetObject(ref UnifiedPositionMessage info, ColumnID id, ReadWriteOpt rw,
           SQLiteDataReader sqlreader)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // A reader is needed only when filling the message from the database; reading values
            // out of a message works without one.
            if ((sqlreader == null) && (rw == ReadWriteOpt.GetFromSQLite))
                throw new ArgumentNullException("sqlreader");

            // Some shortcuts for the unified position message layout
            ExtTelicEventInfo    userInfo = null;
            PositionBase        posInfo = null;
            GPSPositionExt        gpsInfo = null;

            // Write to UnifiedPos, make sure the nested objects exist
            if (rw == ReadWriteOpt.GetFromSQLite)
            {
                // Make sure data structures are not null
                if (info.UserPayload == null)
                {
                    info.UserPayload = new ExtTelicEventInfo();
                }
                // If UserPayload already holds another type, userInfo stays null, and the
                // user-payload columns cannot be filled.
                if (info.UserPayload is ExtTelicEventInfo)
                    userInfo = (ExtTelicEventInfo)info.UserPayload;

                if (info.DevicePosition == null)
                    info.DevicePosition = new TrackingDevices.Positioning.GPSPositionExt();
                if (info.DevicePosition != null)
                    posInfo = info.DevicePosition;
                if ((info.DevicePosition != null) && (info.DevicePosition is GPSPositionExt))
                    gpsInfo = (GPSPositionExt)info.DevicePosition;
            }
            // Read from UnifiedPos
            else
            {
                // Make sure data structures are not null
                if (info.UserPayload == null)
                    throw new ArgumentException("info.UserPayload is null.");
                if (info.DevicePosition == null)
                    throw new ArgumentException("info.DevicePosition is null");

                userInfo = (ExtTelicEventInfo)info.UserPayload;
                posInfo = info.DevicePosition;
                gpsInfo = (GPSPositionExt)info.DevicePosition;
            }

            object ret = null;
            // idx is the reader column index, which depends on ColumnID values matching the column
            // positions defined in CreateColumnTable.
            int idx = (int)id;
            switch (id)
            {
                #region GPSPositionExt
                case ColumnID.Accuracy:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            // if RW = GetFromSQLite read the DB value and store it into the UnifiedPos
                            gpsInfo.Accuracy = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            // if RW = ReadUnifiedPos read the DB value from the UnifiedPos and return it
                            ret = gpsInfo.Accuracy;
                        }
                        break;
                    }
                case ColumnID.Altitude:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.Altitude = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            ret = gpsInfo.Altitude;
                        }
                        break;
                    }
                case ColumnID.Course:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.Course = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            ret = gpsInfo.Course;
                        }
                        break;
                    }
                case ColumnID.FixType:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.FixType = (GPSFixType)sqlreader.GetByte(idx);
                        }
                        else
                        {
                            // Enums are stored as their byte values and cast back when read, so
                            // existing enum numbers must not change.
                            ret = (byte)gpsInfo.FixType;
                        }
                        break;
                    }
                case ColumnID.GPSTime:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.GPSTime = sqlreader.GetDateTime(idx);
                        }
                        else
                        {
                            // Times are returned as strings, already converted to UTC, so
                            // GetValuesRow quotes them.
                            ret = FormatDate(gpsInfo.GPSTime);
                        }
                        break;
                    }
                case ColumnID.HDOP:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.HDOP = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = gpsInfo.HDOP;
                        }
                        break;
                    }
                case ColumnID.SatsInView:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.SatsInView = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = gpsInfo.SatsInView;
                        }
                        break;
                    }
                case ColumnID.Speed:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.Speed = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            ret = gpsInfo.Speed;
                        }
                        break;
                    }
                case ColumnID.VDOP:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            gpsInfo.VDOP = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = gpsInfo.VDOP;
                        }
                        break;
                    }
                #endregion
                #region PositionBase
                case ColumnID.Latitude:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            posInfo.Latitude = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            ret = posInfo.Latitude;
                        }
                        break;
                    }
                case ColumnID.Longitude:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            posInfo.Longitude = sqlreader.GetFloat(idx);
                        }
                        else
                        {
                            ret = posInfo.Longitude;
                        }
                        break;
                    }
                #endregion
                #region UnifiedPositionMessage
                case ColumnID.DeviceID:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            info.DeviceID = (uint)sqlreader.GetDecimal(idx); 
                            // The device ID is copied into the payload as well, so both carry the
                            // same ID after a read.
                            userInfo.DeviceID = info.DeviceID; 
                        }
                        else
                        {
                            ret = info.DeviceID;
                        }
                        break;
                    }
                case ColumnID.EventCode:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.EventCode = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = userInfo.EventCode;
                        }
                        break;
                    }
                case ColumnID.EventInfo:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.EventInfo = (uint)sqlreader.GetDecimal(idx);
                        }
                        else
                        {
                            ret = userInfo.EventInfo;
                        }
                        break;
                    }
                case ColumnID.EventTimestamp:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.EventTimestamp = sqlreader.GetDateTime(idx); 
                        }
                        else
                        {
                            ret = FormatDate(userInfo.EventTimestamp);
                        }
                        break;
                    }
                case ColumnID.IsExtended:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.IsExtended = sqlreader.GetBoolean(idx);
                        }
                        else
                        {
                            // Flags are stored as 0 or 1, and GetBoolean turns them back into
                            // bool.
                            ret = Convert.ToByte(userInfo.IsExtended);
                        }
                        break;
                    }
                case ColumnID.IsStatusResponse:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.IsStatusResponse = sqlreader.GetBoolean(idx);
                        }
                        else
                        {
                            ret = Convert.ToByte(userInfo.IsStatusResponse);
                        }
                        break;
                    }
                case ColumnID.LatLongPrecision:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.LatLongPrecision = (FloatPrecision)(sqlreader.GetByte(idx));
                        }
                        else
                        {
                            ret = (byte)userInfo.LatLongPrecision;
                        }
                        break;
                    }
                case ColumnID.MCCMNC:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.MCCMNC = (uint)sqlreader.GetDecimal(idx); 
                        }
                        else
                        {
                            ret = userInfo.MCCMNC;
                        }
                        break;
                    }
                case ColumnID.Medium:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            TransportMedium temp = TransportMedium.Other;
                            // Medium is stored by name; an unknown or unparsable name falls back
                            // to TransportMedium.Other.
                            Toolbox.Parser.EnumUtils.TryParse<TransportMedium>(sqlreader.GetString(idx), ref temp);
                            userInfo.Medium = temp;
                        }
                        else
                        {
                            ret = userInfo.Medium;
                        }
                        break;
                    }
                case ColumnID.Mileage:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.Mileage = (uint)sqlreader.GetDecimal(idx);
                        }
                        else
                        {
                            ret = userInfo.Mileage;
                        }
                        break;
                    }
                case ColumnID.MotionStaticTime:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.StationaryTime = (uint)sqlreader.GetDecimal(idx);
                        }
                        else
                        {
                            ret = userInfo.StationaryTime;
                        }
                        break;
                    }
                case ColumnID.MsgCode:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.MsgCode = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = userInfo.MsgCode;
                        }

                        break;
                    }
                case ColumnID.MsgID:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.MsgID = sqlreader.GetByte(idx);
                        }
                        else
                        {
                            ret = userInfo.MsgID;
                        }

                        break;
                    }
                case ColumnID.ReceiveTime:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            info.ReceiveTime = sqlreader.GetDateTime(idx);
                        }
                        else
                        {
                            ret = FormatDate(info.ReceiveTime);
                        }

                        break;
                    }
                #endregion
                #region Unique Values

                case ColumnID.DeviceIdentifierStr:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.DeviceIdentifierStr = sqlreader.GetString(idx);
                        }
                        else
                        {
                            ret = userInfo.DeviceIdentifierStr;
                        }

                        break;
                    }
                #endregion
                #region Non-Unique Conversions
                case ColumnID.AnalogIn1:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            // Values are read as decimal and cast to ushort, so stored values are
                            // expected to fit into 0 to 65535.
                            userInfo.SetAnalogInput(0, (ushort)sqlreader.GetDecimal(idx));
                        }
                        else
                        {
                            ret = GetAnalogIn(userInfo.AnalogInputs, 0);
                        }

                        break;
                    }
                case ColumnID.AnalogIn2:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.SetAnalogInput(1, (ushort)sqlreader.GetDecimal(idx));
                        }
                        else
                        {
                            ret = GetAnalogIn(userInfo.AnalogInputs, 1);
                        }

                        break;
                    }
                case ColumnID.AnalogIn3:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.SetAnalogInput(2, (ushort)sqlreader.GetDecimal(idx));
                        }
                        else
                        {
                            ret = GetAnalogIn(userInfo.AnalogInputs, 2);
                        }

                        break;
                    }
                case ColumnID.DigInStatus:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.DigitalInputStatus = ParseBools(sqlreader.GetString(idx));
                        }
                        else
                        {
                            // Digital states are stored as 0/1 strings of exactly four characters;
                            // any states beyond the fourth are not stored.
                            ret = Format(userInfo.DigitalInputStatus,4);
                        }

                        break;
                    }
                case ColumnID.DigOutStatus:
                    {
                        if (rw == ReadWriteOpt.GetFromSQLite)
                        {
                            userInfo.DigitalOutputStatus = ParseBools(sqlreader.GetString(idx));
                        }
                        else
                        {
                            ret = Format(userInfo.DigitalOutputStatus, 4);
                        }

                        break;
                    }
                case ColumnID.SQLID:
                    {
                        // The ID comes from the database and is never written from the message, so
                        // the insert receives NULL here.
                        if (rw == ReadWriteOpt.ReadUnifiedPos)
                        {
                            ret = null;
                        }

                        break;
                    }
                #endregion
            }
            return ret;
        }

        /// <summary>
        /// This method will close the database if it is open
        /// </summary>
        private void CloseDB()
        {
            try
            {
                // Errors from SQLite while closing are ignored, so stopping the module does not
                // throw because of them. The connection is closed, not disposed, so a later start
                // can open it again.
                this.sqlConnection.Close();
            }
            catch (SQLiteException) { }
        }

        #endregion
    }
}
