/*
 * Stores objects in a SQLite file and reads them back, with one table per object type. The
 * constructor receives a map from .NET type to table driver. StartModule must run before any write
 * or read, because it picks or creates the file, opens the shared connection and issues CREATE
 * TABLE for each driver. Write finds the driver by the object's runtime type and builds an INSERT
 * over the driver's column range. Client DatabaseRequests find the driver by table name and are
 * answered through Read. StopModule closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using WelvoVia.Centaur.Common;
using WelvoVia.Centaur.Modules;
using WelvoVia.Centaur.ModuleRequests;
using Toolbox.Files;

namespace WelvoVia.Centaur.PositionDatabase
{
    public class SQLiteDatabase : ModuleBase, IUIRequestHandler
    {
        /// <summary>
        /// Holds the directory taken from the settings until ConnectDB runs; after that it holds
        /// the full path of the database file actually opened, which SQLiteFile returns.
        /// </summary>
        string pathName;
        /// <summary>
        /// File name part of the configured FileName; ProvideDBFile joins it with the directory to
        /// build the database file name.
        /// </summary>
        string fileNamePrefix;
        HistoryDBSettingsBase settings;
        /// <summary>
        /// One connection object shared by every read and write; it stays closed until ConnectDB
        /// sets its connection string and opens it.
        /// </summary>
        SQLiteConnection sqlConnection = new SQLiteConnection();

		/// <summary>
		/// The constructor replaces this empty map with the caller's map, which may be null;
		/// StartModule checks for null or empty before connecting.
		/// </summary>
		Dictionary<Type, SQLiteTableDriver> sqliteDriverMap 
			= new Dictionary<Type, SQLiteTableDriver>();

        public SQLiteDatabase(HistoryDBSettingsBase settings, Dictionary<Type, SQLiteTableDriver> sqliteDrivers)
        {
            this.settings = settings;
            fileNamePrefix = Path.GetFileName(settings.FileName);
            pathName = Path.GetDirectoryName(settings.FileName);
            this.sqliteDriverMap = sqliteDrivers;
        }

		public string SQLiteFile
		{
			get { return pathName; }
		}

        /// <summary>
        /// Starts DB connection.
        /// </summary>
        protected override void StartModule()
        {
			// Without at least one driver no table could be created, so the module refuses to
			// start.
			if (sqliteDriverMap == null || sqliteDriverMap.Count < 1)
				throw new InvalidOperationException("Add SQLiteDrivers to sqliteDriverMap before start to be able to perform read and write operations to/from sqlite-DB!");

            try
            {
                // Any DatabaseException from file creation, opening or table creation is rewrapped
                // as a WelvoViaException for the module host.
                ConnectDB(DBConnectOption.AppendDBFile);
            }
            catch (DatabaseException e)
            {
                throw new WelvoViaException("Position database could not be opened. Positions can't be logged to database.", e);
            }
            return;
        }


        /// <summary>
        /// Stops DB connection.
        /// </summary>
        protected override void StopModule()
        {
			// Connection errors on close are swallowed inside CloseDB, so stopping does not throw
			// for them.
			CloseDB();
        }


        #region "    IUIRequestHandler "

        /// <summary>
        /// Indicates if the db is capable to handle the given request.
        /// </summary>
        /// <param name="request">Request in question.</param>
        /// <returns>True, if it can be handled, false if not.</returns>
        public bool CanHandle(ClientRequestBase request)
        {
            if (request == null) throw new ArgumentNullException("request");
            // Only DatabaseRequest and its subclasses are considered; other request types get
            // false, not an exception.
            if (!typeof(DatabaseRequest).IsAssignableFrom(request.GetType())) return false;
            DatabaseRequest req = (DatabaseRequest)request;
            if (req.FilterOption == null)
            {
                Trace.TraceWarning("Cannot handle DatabaseRequest " + request.GetType().ToString() + " because filter is null. Won't process request.");
                return false;
            }
            try
            {
				// GetDriver throws ArgumentNullException for a null table name, which is also
				// caught below as an ArgumentException. A null or empty name therefore yields
				// false, as does an unknown name.
				GetDriver(req.FilterOption.TableName);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }


        /// <summary>
        /// Generic method to handle the given request. The method expects a DatabaseRequest but only Log requests are supported yet.
        /// </summary>
        /// <param name="request">Request to handle.</param>
        public void HandleClientRequest(ref ClientRequestBase request)
        {
            if (request == null) throw new ArgumentNullException("request");
            // Validation runs here and again in the typed overload, so both entry points reject
            // the same requests.
            if (!CanHandle(request)) throw new ArgumentException("Requests of type " + request.GetType().ToString() + " not supported by SQLiteHistoryDB.");
            DatabaseRequest req = (DatabaseRequest)request;
            HandleClientRequest(ref req);
        }


        /// <summary>
        /// Specifc method to handle db requests. 
        /// </summary>
        /// <param name="request">Request to handle.</param>
		public void HandleClientRequest(ref DatabaseRequest request)
		{
			if (request == null) throw new ArgumentNullException("request");
			if (!CanHandle(request)) throw new ArgumentException("DatabaseRequest of type " + request.GetType().ToString() + " is not supported or is invalid.");

			SQLiteTableDriver driver;
			// The ArgumentNullException handler must come before ArgumentException because it
			// derives from it. Each failure marks the request as an error response before
			// throwing, so a caller that catches the exception still holds a request in error
			// state.
			try
			{
				driver = GetDriver(request.FilterOption.TableName);
			}
			catch (ArgumentNullException)
			{
				request.SetErrorResponseType();
				throw new InvalidRequestException(RequestErrorType.DeviceDBError, "Unspecified database source.");
			}
			catch (ArgumentException)
			{
				request.SetErrorResponseType();
				throw new InvalidRequestException(RequestErrorType.DeviceDBError, string.Format("Specified database source '{0}' does not exist or is not availeble.", request.FilterOption.TableName));
			}
			
			// Read replaces the list, so the response holds only the rows returned for this device
			// and filter, possibly none.
			try
			{
				List<object> positions;
				Read(driver, out positions, request.RequestedDevice, request.FilterOption);
				request.SetResponse(positions);
			}
			catch (DatabaseException e)
			{
				request.SetErrorResponseType();
				throw new InvalidRequestException(RequestErrorType.DeviceDBError, "The DB read process was not successfull: " + e.Message, e);
			}
		}
        #endregion
        #region "    Protected "

		/// <summary>
		/// Linear search over the driver values using an ordinal, case-sensitive compare on
		/// TableName. Null entries in the map are skipped, and the first match ends the search.
		/// </summary>
		private SQLiteTableDriver GetDriver(string tableName)
		{
			if (tableName == null)
				throw new ArgumentNullException("tableName");
			if (tableName == string.Empty)
				throw new ArgumentException("tableName is empty.");

			SQLiteTableDriver driver = null;
			foreach (KeyValuePair<Type, SQLiteTableDriver> pair in sqliteDriverMap)
			{
				if (pair.Value == null)
					continue;
				if (pair.Value.TableName == tableName)
				{
					driver = pair.Value;
					break;
				}
			}
			if (driver == null)
				throw new ArgumentException("No sqlite-driver found apropriate for table name '" + tableName + "'.");
			else return driver;
		}

		/// <summary>
		/// Public entry for storing one object; the driver is selected by data.GetType(), so the
		/// object's exact runtime type must be a key in the map.
		/// </summary>
		public void Write(object data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			SQLiteTableDriver driver;
			try
			{
				// Calls the Type overload. A missing driver surfaces as a DatabaseException, the
				// same exception type used for connection and SQL errors in the inner Write.
				driver = GetDriver(data.GetType());
			}
			catch (ArgumentException)
			{
				throw new DatabaseException(string.Format("Data of type {0} could not be written to database, because no apropriate database driver could be found.", data.GetType().ToString()));
			}

			Write(driver, data);
		}

	    /// <summary>
	    /// Builds one INSERT for the object and runs it on the shared connection. Header and value
	    /// lists come from the same FirstColumnIndex..LastColumnIndex range, so the values line up
	    /// with the columns by position.
	    /// </summary>
	    private void Write(SQLiteTableDriver driver, object data)
	    {
	        if (data == null)
	            throw new ArgumentNullException("pos");

            #region "    Check DB connection "
            // Writing before StartModule or after StopModule fails here with the current
            // connection state in the message.
            if (sqlConnection.State != ConnectionState.Open)
                throw new DatabaseException("DB not connected. Current connection status is: " + sqlConnection.State.ToString());
            #endregion
            #region "    Build command string "
            string columnNames = GetColumnHeaders(driver, data);   //in which columns shall data be stored? This is allways the same order.
            string valuesRow = GetValuesRow(driver, data);  //store which values to db? from this object.

            // For example, table Pos with headers A, B and values 1, 'x' gives "INSERT INTO Pos (
            // A, B ) VALUES ( 1, 'x' )".
            string commandString = string.Format("INSERT INTO {0} ( {1} ) VALUES ( {2} )", driver.TableName, columnNames, valuesRow);
            #endregion

            #region "    Send command to DB "
            SQLiteCommand dbCommand = null;
            try
            {
                dbCommand = new SQLiteCommand(sqlConnection);
                dbCommand.CommandText = commandString;
                dbCommand.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                throw new DatabaseException("Error while writing to SQLite-DB.", e);
            }
            finally
            {
                if (dbCommand != null)
                    dbCommand.Dispose();
            }
            #endregion
	    }

	    /// <summary>
	    /// Returns the rows for one device ID, newest first by the SQLite ID column. The filter can
	    /// narrow them to a closed range on one column and cap their count. Records that the driver
	    /// rejects with a DatabaseException are logged and skipped, while other read errors abort
	    /// the whole read.
	    /// </summary>
	    private void Read(SQLiteTableDriver driver, out List<object> data, uint devid, DBFilter filter)
        {
            // The out list is created before any check, so a caller still gets an empty list when
            // an exception is thrown.
            data = new List<object>(); //reset
            #region "    Parameters "
            uint limit;
            SQLiteDataReader sqlreader = null;

            if (sqlConnection == null)
                throw new DatabaseException("DB connection is null. Perhaps the sqlite-file was not opened.");
            if (sqlConnection.State != ConnectionState.Open)
                throw new DatabaseException("DB not connected. Current connection status is: " + sqlConnection.State.ToString());

            // A MaxCount of 0 means no cap, which is stored as uint.MaxValue so that no LIMIT
            // clause is added below.
            if (filter != null && filter.MaxCount > 0)
                limit = filter.MaxCount;
            else
                limit = uint.MaxValue;
            //Read data from db
            string SQLcmd = string.Format("SELECT * FROM {0} WHERE {1}={2}", driver.TableName, driver.DeviceIDColumn.Header, devid.ToString());
            // Filtering needs a non-empty property name; min and max are each optional, so a
            // filter can be open on either side.
            bool useFilter = filter != null && filter.FilterProperty != string.Empty && filter.FilterProperty != null;
            if (useFilter)
            {
				// The property name is checked against the driver's columns before it is placed
				// into the SQL, since only the bounds are bound as parameters.
				if (!driver.IsColumnSupported(filter.FilterProperty))
					throw new DatabaseException(string.Format("Filter property '{0}' does not exist in table '{1}'.", filter.FilterProperty, filter.TableName));

                if (filter.FilterMinValue != null)
                    SQLcmd += string.Format(" AND {0}>=@filterMin", filter.FilterProperty);
                if (filter.FilterMaxValue != null)
                    SQLcmd += string.Format(" AND {0}<=@filterMax", filter.FilterProperty);
            }

			// Sorting by the SQLite ID in descending order makes LIMIT keep the most recently
			// inserted rows. For example, MaxCount 10 appends " LIMIT 10" and returns the ten
			// highest IDs.
			SQLcmd += string.Format(" ORDER BY {0} DESC", driver.SQLiteIDColumn.Header);
            if (limit < uint.MaxValue && limit != 0)
                SQLcmd += string.Format(" LIMIT {0}", limit.ToString());
            #endregion
            #region "    Send Reading command to DB "
            SQLiteCommand cmd = null;
            try
            {
                cmd = new SQLiteCommand(sqlConnection);
                cmd.CommandText = SQLcmd;
                // The parameters mirror the clauses added above: each bound is added only if its
                // placeholder was written, and both are bound as strings.
                if (useFilter)
                {
                    if (filter.FilterMinValue != null)
                        cmd.Parameters.AddWithValue("@filterMin", filter.FilterMinValue.ToString());
                    if (filter.FilterMaxValue != null)
                        cmd.Parameters.AddWithValue("@filterMax", filter.FilterMaxValue.ToString());
                }
                sqlreader = cmd.ExecuteReader();
            }
            catch (SQLiteException e)
            {
                string msg = string.Format("Error while reading from DB (DevID={0}, limit={1}, cmd={2}: '{3}'", devid, limit, SQLcmd, e.Message);
                throw new DatabaseException(msg, e);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
            #endregion
            #region "    Read reply "
            try
            {
                // Each row is read with its own try, so one faulty record does not lose the rows
                // around it.
                while (sqlreader.Read())
                {
                    object info;
                    uint sqliteID = 0;
                    try
                    {
                        // The ID is read first so that the warning for a corrupted record can name
                        // it; it stays 0 if this read throws.
                        sqliteID = (uint)sqlreader.GetDecimal(driver.SQLiteIDColumn.ColumnIndex);
						driver.ReadObject(sqlreader, out info);
						data.Add(info);
                    }
                    catch (ArgumentNullException e)
                    {
                        string msg = string.Format("Exception while getting position from DB sqlreader (DevID={0}, limit={1}, cmd='{2}')", devid, limit, SQLcmd);
                        throw new DatabaseException(msg, e);
                    }
                    catch (DatabaseException e)
                    {
						Trace.TraceWarning(string.Format("Corrupted record in DB (devid={0}, sqlid={1}): '{2}'", devid, sqliteID, e.Message));
                    }
                    catch (SQLiteException e)
                    {
						throw new DatabaseException("Query could not be read: " + e.Message, e);
                    }
                }
            }
            finally
            {
                // The reader is closed even when a row error ends the read early.
                if (sqlreader != null) sqlreader.Close();
            }
            #endregion
        }
        #endregion

        #region "    Private "

		/// <summary>
		/// Exact-type lookup: a derived type of a mapped key is not found unless it has its own
		/// entry.
		/// </summary>
		protected SQLiteTableDriver GetDriver(Type type)
		{
			if (!sqliteDriverMap.ContainsKey(type))
				throw new ArgumentException("Database cannot handle objects of type " + type.ToString() + ". No apropriate driver given.");

			return sqliteDriverMap[type];
		}

		/// <summary>
		/// Returns commands for column types (eg. "ColumnName1 INTEGER, ColumnName2 TEXT ,..."),
		/// </summary>
		/// <returns></returns>
		private string GetValueTypesRow(SQLiteTableDriver driver)
		{
			// Builds the column definition list for CREATE TABLE, for example "Id INTEGER NOT NULL
			// PRIMARY KEY AUTOINCREMENT, Lat REAL". Each column in the driver's range is mapped to
			// a SQLite type through a switch.
			StringBuilder builder = new StringBuilder();
			for (int i = driver.FirstColumnIndex; i <= driver.LastColumnIndex; i++)
			{
				TableColumnInfo info = driver.GetColumnInfo(i);
				//trow exception whenever a table driver defines a column of UnknownColumnDataType,
				//because no apropriate affinitiy is defined
				switch (info.DataType)
				{
					case FieldType.INTEGER:
						builder.AppendFormat("{0} INTEGER, ", info.Header);
						break;
					case FieldType.PRIMARYKEY:
						builder.AppendFormat("{0} INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ", info.Header);
						break;
					case FieldType.REAL:
						builder.AppendFormat("{0} REAL, ", info.Header);
						break;
					case FieldType.TEXT:
						builder.AppendFormat("{0} TEXT, ", info.Header);
						break;
					case FieldType.NUMERIC:
						builder.AppendFormat("{0} NUMERIC, ", info.Header);
						break;
					// Any FieldType without a case above aborts table creation. ConnectDB does not
					// catch this DatabaseException, so it reaches StartModule.
					default:
						throw new DatabaseException(string.Format("Class {0} defines FieldType={1} in column={2}. For fieldtype no appropriate SQLite-affinity is defined. Cannot create table.", driver.GetType().ToString(), info.DataType.ToString(), i));
				}
			}

			string s = builder.ToString();
			// TrimEnd removes every trailing comma and space, leaving the list ready to sit inside
			// the parentheses.
			s = s.TrimEnd(',', ' ');	//cut off the last ", "
			return s;
		}

		/// <summary>
		/// Returns the first row of an SQL insert command containing all column headers.
		/// </summary>
		/// <param name="driver"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private string GetColumnHeaders(SQLiteTableDriver driver, object data)
		{
			StringBuilder builder = new StringBuilder();
			// The order of the headers follows the column indices and must match GetValuesRow,
			// because the INSERT pairs names with values by position.
			for (int curIndex = driver.FirstColumnIndex; curIndex <= driver.LastColumnIndex; curIndex++)
				builder.AppendFormat("{0}, ", driver.GetColumnInfo(curIndex).Header);

			string s = builder.ToString();
			s = s.TrimEnd(',', ' '); //cut off the last ", "
			return s;
		}

		/// <summary>
		/// Returns a string of values (term after VALUES-key in SQL-INSERT-command) from the given object. Corresponding to the column names in the current table,
		/// e.g. "25692.2871, 'HelloWorld', 35, 1". 
		/// </summary>
		/// <param name="driver">Driver of the table the data is being written to.</param>
		/// <param name="info">Device position info to get data from.</param>
		/// <returns>Command string.</returns>
		private string GetValuesRow(SQLiteTableDriver driver, object info)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			StringBuilder builder = new StringBuilder();
			// The driver extracts the value for each column from the object and formats it into
			// the builder.
			for (int curIndex = driver.FirstColumnIndex; curIndex <= driver.LastColumnIndex; curIndex++)
			{
				object o = driver.GetValueFromObject(info, curIndex);
				// A false result from the driver aborts the whole insert, so no partial row is
				// written.
				bool add = driver.AppendValue(builder, o);
				if (!add) throw new DatabaseException(String.Format("Could not get value for row {0} of table {1}.", curIndex, driver.TableName));
			}

			string s = builder.ToString();
			s = s.TrimEnd(',', ' '); //cut off the last ", "
			return s;
		}


        /// <summary>
        /// Creates a new file name with a changed FILENAME (ie C:\Log\History.log => C:\Log\History-20070808.log).
        /// TIMESTAMP is optional and added to date if specified.
        /// </summary>
        /// <param name="completeFileName">Full path with current filename</param>
        /// <param name="timeInFilename">true = hours, minutes and secs are included in date filename</param>
        /// <returns></returns>
        private string GenerateFilename(string completeFileName, bool timeInFilename)
        {
            // With timeInFilename the name grows from a date-only stamp to date plus time, for
            // example "History-yyyyMMddHHmmss.log" in pattern form. The stamp uses local time from
            // DateTime.Now.
            string timeStampFormatString = "yyyyMMdd";
            if (timeInFilename)
                timeStampFormatString += "HHmmss";
            string extension = Path.GetExtension(completeFileName);
            string filename = Path.GetFileNameWithoutExtension(completeFileName);
            string path = Path.GetDirectoryName(completeFileName);
            string newFileName = Path.Combine(path, filename + "-" + DateTime.Now.ToString(timeStampFormatString) + extension);
            return newFileName;
        }


		/// <summary>
		/// Runs CREATE TABLE IF NOT EXISTS, so reopening an existing file keeps its tables and
		/// rows; an existing table is left with whatever schema it already has.
		/// </summary>
		private void CreateTable(SQLiteTableDriver driver, SQLiteConnection sqlConnection)
        {
			string commandTypes = GetValueTypesRow(driver);
			string tableName = driver.TableName;

			string commandString = string.Format("CREATE TABLE IF NOT EXISTS {0} ( {1} );", tableName, commandTypes);
			SQLiteCommand dbCommand;

			try
			{
				dbCommand = new SQLiteCommand(sqlConnection);
				dbCommand.CommandText = commandString;
				dbCommand.ExecuteNonQuery();
				dbCommand.Dispose();
			}
			catch (SQLiteException e)
			{
				Trace.TraceError("Failed to create table in DB [CommandText=" + commandString + "]: " + e.Message);
				// Rethrows the original SQLiteException after logging; ConnectDB wraps it into a
				// DatabaseException.
				throw;
			}
        }


        /// <summary>
        /// Creates new file if option is set or the database file does not already exist.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="filename">Filename.</param>
        /// <param name="options">Option how to deal with file.</param>
        /// <returns>Name of the resulting database file concatenated from paramters.</returns>
        private string ProvideDBFile(string path, string filename, DBConnectOption options)
        {
            string resultName;
            // Tests the CreateNewDBFile bit, so this works when options combines several flags.
            bool createNew = ((options & DBConnectOption.CreateNewDBFile) == DBConnectOption.CreateNewDBFile);
            resultName = Path.Combine(path, filename);
            string tempFileName = resultName;
            // If the file exists and a new file is not requested, the existing name is returned
            // unchanged and the file is appended to.
            if (!File.Exists(tempFileName) || createNew)
            {
                // On a name clash the name gets a date stamp first, then a date-and-time stamp. If
                // even that file exists, its name is returned without creating a file.
                if (File.Exists(tempFileName))
                    if (createNew) tempFileName = GenerateFilename(resultName, false);
                if (File.Exists(tempFileName))
                    if (createNew) tempFileName = GenerateFilename(resultName, true);
                // The directory is created as well as the file, so a configured path whose folders
                // are missing still works.
                if (!File.Exists(tempFileName))
                {
                    Trace.TraceInformation("Database file '" + resultName + "' does not exist, creating new one with path " + tempFileName);
                    try
                    {
                        PathNaming.CreateIfNonExisting(tempFileName);
                        SQLiteConnection.CreateFile(tempFileName);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Failed to create DB-File " + tempFileName + ": " + e.Message);
                        throw new DatabaseException("Failed to create DB-File '" + tempFileName + "'.", e);
                    }
                }
            }
            // The result can differ from the configured name when a stamped name was generated,
            // which is why ConnectDB stores it in pathName.
            return tempFileName;
        }


        /// <summary>
        /// Connects to the configured db.
        /// </summary>
        /// <remarks>
        /// Also creates the table and database if nor already existing. Use options to change behavior, see <see cref="DBConnectOption"/>.
        /// </remarks>
        /// <param name="options"></param>
        private void ConnectDB(DBConnectOption options)
        {
			if (sqliteDriverMap == null)
				throw new InvalidOperationException("sqliteDriverMap is null. Define suitable drivers first.");
			// The guards repeat StartModule's check because ConnectDB builds tables from every
			// entry in the map.
			if (sqliteDriverMap.Count < 1)
			  throw new InvalidOperationException("No SQLiteDrivers in sqliteDriverMap defined.");

            //check db-file
            pathName = ProvideDBFile(Path.GetDirectoryName(settings.FileName), fileNamePrefix, options);
            //connect to db
            try
            {
                // Times are stored as UTC text (FormatDate), so the reader returns them as UTC.
                sqlConnection.ConnectionString = "Data Source=" + pathName + ";DateTimeKind=Utc";
                // The file is opened before tables are created, because CreateTable runs its
                // commands on this same connection.
                sqlConnection.Open();
            }
            catch (SQLiteException e)
            {
                throw new DatabaseException("Failed to open connection to DB [ConnectionString=" + sqlConnection.DataSource + "].", e);
            }

			// Every driver gets its table at connect time, so later Write and Read calls can
			// assume the tables exist.
			foreach(KeyValuePair<Type, SQLiteTableDriver> pair in sqliteDriverMap)
			{
				try
				{
					CreateTable(pair.Value, sqlConnection);
				}
				catch (SQLiteException e)
				{
					throw new DatabaseException("Table could not be created.", e);
				}
			}

            Trace.WriteLine("Connected to SQLite-DB. " + sqlConnection.ConnectionString);
        }


        /// <summary>
        /// Disconnects from the configured db.
        /// </summary>
        private void CloseDB()
        {
            // Only SQLiteException is swallowed, so that a module can be stopped even after a
            // failed start.
            try
            {
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
            catch (SQLiteException)
            {
                //we dont care because we close the connection anyway
            }
        }

        #endregion
    }
}
