using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace NQueryManager
{
    using NLogger;
    using System.Collections;
    using System.Text;
    /// <summary>
    /// Runs SQL through an ADO.NET provider chosen by invariant name. Each call opens and closes
    /// its own connection. Most methods catch exceptions, log them and return an empty or default
    /// result, so callers check ExceptionOccure or Error. The query text and outColumns are
    /// instance state shared between calls.
    /// </summary>
    public class QueryManager : IDisposable
    {
        #region Private Member Variables

        private string _dbProvider = string.Empty;                  // factory name

        // convert the factory string into a factory object
        private DbProviderFactory _dbProviderFactory = null;
        private string _connectionString = string.Empty;            // connection string

        private string _sqlCommand = string.Empty;                  // sql command to execute

        private string _errorMessage = string.Empty;                // last error message

        private int _rows = 0; //rows

        //Exception Handler Object of Logger
        ExceptionHandler objexception = new ExceptionHandler();

        /// <summary>
        /// Enable Logging for Exception Handling
        /// </summary>
        private bool _enableErrorLogging = false;

        /// <summary>
        /// Enable Logging for Query Handling
        /// </summary>
        private bool _enablequerylogging = false;

        private List<ILogger> _logger = new List<ILogger>();

        NQueryMaker _QueryMaker = new NQueryMaker();

        /// <summary>
        /// -1 means the single-row methods read all columns; other values cap the count.
        /// </summary>
        private int _outColumns = -1;

        #endregion

        #region Public Properties

        /// <summary>
        /// Enable Error Logging for using Custom Loggers(Type of :ILogger)
        /// </summary>
        public bool EnableErrorLogging
        {
            get { return _enableErrorLogging; }
            set
            {
                _enableErrorLogging = value;
                // Keeps the logging switch of objexception in step with this property.
                objexception.logError = value;
            }
        }

        /// <summary>
        /// Enable Query Logging for using Custom Loggers(Type of :ILogger)
        /// </summary>
        public bool EnableQueryLogging
        {
            get { return _enablequerylogging; }
            set { _enablequerylogging = value; }
        }

        /// <summary>
        /// Loggers
        /// </summary>
        public List<ILogger> Logger
        {
            get { return _logger; }
            set 
            {
                // Only assignment passes the list to objexception; changing the list returned by
                // the getter does not go through AddLoggerList.
                _logger = value;
                objexception.AddLoggerList(value);
            }
        }

        /// <summary>
        /// Get Database Provider Name
        /// </summary>
        public string dbProvider
        {
            get { return _dbProvider; }
        }

        /// <summary>
        /// Get Database Connection String
        /// </summary>
        public string connectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// Get Database SQL Query
        /// </summary>
        public string sqlCommand
        {
            get { return _sqlCommand; }
            set
            {
                _sqlCommand = value;
                // Query logging goes through WriteLog with no exception, which sets Error and an
                // empty ErrorMessage; GetConnection clears both when the query runs.
                if (EnableQueryLogging)
                    WriteLog(null, NLogger.ErrorType.Custom, NLogger.ErrorSeverity.Low, value);
            }
        }

        /// <summary>
        /// Number of Columns in Query
        /// </summary>
        public int outColumns
        {
            get { return _outColumns; }
            set { _outColumns = value; }
        }

        /// <summary>
        /// Number of Rows Effected such as by count and getdata of querymanager
        /// </summary>
        public int Rows
        {
            // Only GetCount and the single-row reads (always 1, even for an empty result), GetData
            // and GetKeyValue write this; other methods leave the previous value.
            get { return _rows; }
            private set { _rows = value; }
        }
        #endregion         

        #region DB Provider Factory

        /// <summary>
        /// Returnes a provider factory object based on the
        /// database type of this data object
        /// </summary>
        private DbProviderFactory dbProviderFactory
        {
            get
            {
                // The factory is looked up once and cached; the provider name is fixed at
                // construction, so the cached factory always matches it. An unregistered name
                // makes GetFactory throw ArgumentException on first use.
                if (_dbProviderFactory == null)
                {
                    _dbProviderFactory =
                        DbProviderFactories.GetFactory(dbProvider);
                }
                return _dbProviderFactory;
            }
        }
        #endregion

        #region Exception Management Properties

        /// <summary>
        /// Occures When Execption Occurs
        /// </summary>
        public bool Error
        {
            // Set by every WriteLog call, including query logging, while ExceptionOccure is set
            // only in catch blocks.
            get { return _error; }
            private set { _error = value; }
        }
        private bool _error = false;

        /// <summary>
        /// Occures When Execption Occurs
        /// </summary>
        public bool ExceptionOccure
        {
            // Set only when a catch block handles an exception, and cleared only when the next
            // connection is built.
            get { return _bexception; }
            private set { _bexception = value; }
        }
        private bool _bexception = false;

        /// <summary>
        /// Exception
        /// </summary>
        public string ErrorMessage
        {
            get { return _msg; }
            private set { _msg = value; }
        }

        private string _msg = "";

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Returns a connection based on the database type 
        /// property of this data object
        /// </summary>
        /// <returns></returns>
        private DbConnection GetConnection()
        {
            // Every operation starts with cleared flags, so Error, ErrorMessage and
            // ExceptionOccure describe only the latest call. This also clears the Error that query
            // logging sets when sqlCommand is assigned just before.
            Error = false;
            ErrorMessage = "";
            ExceptionOccure = false;
            // reset error flag and message

            // create a connection object
            DbConnection dbConnection =
                dbProviderFactory.CreateConnection();

            // assign the connection string
            dbConnection.ConnectionString = connectionString;

            // return the connection
            return dbConnection;
        }

        /// <summary>
        /// Creates a DbCommand object
        /// </summary>
        private DbCommand GetCommand(DbConnection dbConnection)
        {
            // CommandText is taken from sqlCommand, so the query must be assigned before this
            // call.
            DbCommand dbCommand = dbProviderFactory.CreateCommand();
            dbCommand.CommandText = sqlCommand;
            dbCommand.Connection = dbConnection;
            return dbCommand;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Basic 2 Properties Construction Without Exception Handling
        /// </summary>
        /// <param name="dbprovider">Database Provider Name</param>
        /// <param name="connectionstring">Database Connection String</param>
        public QueryManager(string dbprovider, string connectionstring)
        {
            _dbProvider = dbprovider;
            _connectionString = connectionstring;
        }

        /// <summary>
        /// Contructor With Default Exception Logging Capabilities
        /// </summary>
        /// <param name="dbprovider"></param>
        /// <param name="connectionstring"></param>
        /// <param name="logger"></param>
        /// <param name="enableerrorlogging"></param>
        public QueryManager(string dbprovider, string connectionstring, List<ILogger> logger, bool enableerrorlogging)
        {
            _dbProvider = dbprovider;
            _connectionString = connectionstring;
            // With error logging off, the logger argument is ignored.
            EnableErrorLogging = enableerrorlogging;
            if (enableerrorlogging)
            {
                Logger = logger;
            }
        }

        
        #endregion

        #region Select Methods

        /// <summary>
        /// Get Count Int From Select Query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public int GetCount(string query)
        {
            // An empty result makes ExecuteScalar return null, which Convert.ToInt32 turns into 0;
            // a DBNull value throws, is caught, and 0 is returned as well.
            int retval = 0;
            // Rows is always 1 here, whatever the count.
            Rows = 1;
            sqlCommand = query;
            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // convert the result to int32 
                        // and return it
                        retval = Convert.ToInt32(dbCommand.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }


        /// <summary>
        /// Count Method To Use NQueryMaker Helper Query
        /// </summary>
        /// <param name="column"></param>
        /// <param name="table"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int GetCount(string column, string table, string where)
        {
            // The query maker's fields are overwritten on each call, and the query text comes from
            // GetCountQuery.
            _QueryMaker.selectPart = column;
            _QueryMaker.fromTable = table;
            _QueryMaker.wherePart = where;
            return GetCount(_QueryMaker.GetCountQuery());
        }


        /// <summary>
        /// Select Query Gives A Single Row With Name of Columns and Values in DictionaryCollection
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetSingleRowWithName()
        {
            Dictionary<string, object> retval = new Dictionary<string, object>();

            // Rows is 1 even when the query returns no row.
            Rows = 1;
            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // user data reader to retrieve 
                        // the DataTable object
                        using (DbDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            DataTable tb = reader.GetSchemaTable();

                            // -1 means every column; any other value caps how many leading columns
                            // are read.
                            if (outColumns == -1)
                            {
                                while (reader.Read())
                                {
                                    // Schema row i describes result column i and supplies its
                                    // name. A repeated column name makes Add throw, and the catch
                                    // returns the entries added so far.
                                    for (int i = 0; i < reader.FieldCount; i++)
                                        retval.Add(tb.Rows[i]["ColumnName"].ToString(), reader.GetValue(i));
                                }
                            }
                            else
                            {
                                while (reader.Read())
                                {
                                    // The cap is written back to outColumns, so it stays lowered
                                    // after this call: a cap of 5 on a 3-column result leaves
                                    // outColumns at 3.
                                    if (outColumns > reader.FieldCount) outColumns = reader.FieldCount;
                                    for (int i = 0; i < outColumns; i++)
                                        retval.Add(tb.Rows[i]["ColumnName"].ToString(), reader.GetValue(i));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception dbex)
            {
                WriteLog(dbex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }

        /// <summary>
        /// Select Query Gives A Single Row in IList<object>
        /// </summary>
        /// <returns></returns>
        public List<object> GetSingleRow()
        {
            List<object> retval = new List<object>();

            Rows = 1;
            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // -1 reads every column; any other value caps how many leading columns
                            // are read.
                            if (outColumns == -1)
                            {
                                while (reader.Read())
                                {
                                    for (int i = 0; i < reader.FieldCount; i++)
                                        retval.Add(reader.GetValue(i));
                                }
                            }
                            else
                            {
                                while (reader.Read())
                                {
                                    // As in GetSingleRowWithName, the lowered cap persists in
                                    // outColumns after this call.
                                    if (outColumns > reader.FieldCount) outColumns = reader.FieldCount;
                                    for (int i = 0; i < outColumns; i++)
                                        retval.Add(reader.GetValue(i));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception dbex)
            {
                WriteLog(dbex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }

        public List<object> GetSingleRow(string query)
        {
            sqlCommand = query;
            // Resets outColumns so an earlier cap does not carry into this query.
            outColumns = -1;
            return GetSingleRow();
        }

        public List<object> GetSingleRow(string query, int outcolumns)
        {
            sqlCommand = query;
            outColumns = outcolumns;
            return GetSingleRow();

        }


        /// <summary>
        /// Execute Insert Update Delete Queries
        /// </summary>
        /// <returns></returns>
        public int ExecuteQuery()
        {
            // 0 comes back both for no affected rows and for a caught exception; ExceptionOccure
            // tells them apart.
            int retval = 0;

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        retval = dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }

        /// <summary>
        /// Execute Insert Update Query in Case of Paramaterized Queries
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public int ExecuteQueryWithParameters(ArrayList para)
        {
            // -1 is returned when an exception is caught, unlike ExecuteQuery, which returns 0.
            int retval = -1;

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // para alternates name and value: ["@a", 1, "@b", 2] gives two parameters.
                        // Stopping at Count - 1 drops an unpaired trailing name; a non-string name
                        // throws InvalidCastException, which is caught.
                        for (int i = 0; i < para.Count - 1; i += 2)
                        {
                            string name = (string)para[i];
                            DbParameter par = dbCommand.CreateParameter();
                            par.ParameterName = name;
                            par.Value = para[i + 1];
                            dbCommand.Parameters.Add(par);
                        }
                        retval = dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }


        public int ExecuteQueryWithParameters(Dictionary<string, object> para)
        {
            int retval = -1;

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        foreach (KeyValuePair<string, object> kv in para)
                        {
                            DbParameter par = dbCommand.CreateParameter();
                            par.ParameterName = kv.Key;
                            par.Value = kv.Value;
                            dbCommand.Parameters.Add(par);
                        }
                        retval = dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }

        /// <summary>
        /// Execute Query Gives DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
            DataTable dataTable = new DataTable();

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // user data reader to retrieve 
                        // the DataTable object
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            // Load reads the reader to its end before Rows is taken.
                            dataTable.Load(reader);
                            Rows = dataTable.Rows.Count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return dataTable;
        }

        /// <summary>
        /// Executes Query Gives Schema of DataBase
        /// </summary>
        /// <returns></returns>
        public DataTable GetTableSchema()
        {
            DataTable dataTable = new DataTable();

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // user data reader to retrieve 
                        // the DataTable object
                        using (DbDataReader reader = dbCommand.ExecuteReader(CommandBehavior.KeyInfo))
                        {
                            // With KeyInfo the schema table also carries key and base-table
                            // details; it holds one row per result column and stays usable after
                            // the reader closes.
                            dataTable = reader.GetSchemaTable();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return dataTable;
        }

        public DataTable GetTableSchema(string query)
        {
            sqlCommand = query;
            return GetTableSchema();
        }

        /// <summary>
        /// Streams the result in lists of segmentsize rows: with 250 rows and segmentsize 100,
        /// GetChank gets 100, 100, then 50. A true return from GetChank cancels after that chunk;
        /// the return value for the last partial chunk is ignored and Completed is still reported.
        /// Zero rows means GetChank is never called. A segmentsize of 0 never fills a chunk, so all
        /// rows arrive in the final call; a negative value fails in the list constructor and is
        /// reported as Error.
        /// </summary>
        public void GetData(string query, Action<DataTable> TableSchema, Func<List<Object[]>, bool> GetChank, Action<QueryResult> QueryCompletionResult, int segmentsize)
        {
            sqlCommand = query;
            try 
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            TableSchema(reader.GetSchemaTable());
                            List<object[]> chankList = new List<object[]>(segmentsize);
                            int i = 0;
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                chankList.Add(row);
                                i++;
                                if (i == segmentsize)
                                {
                                    i = 0;
                                    // A fresh list follows each delivered chunk, so GetChank may
                                    // keep the list it received.
                                    if (GetChank(chankList)) { QueryCompletionResult(QueryResult.Cancelled); return; } else { chankList = new List<object[]>(segmentsize); }
                                }
                            }
                            if (i > 0)
                            {
                                GetChank(chankList);
                            }
                            QueryCompletionResult(QueryResult.Completed);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by TableSchema, GetChank or QueryCompletionResult itself also
                // land here.
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
                QueryCompletionResult(QueryResult.Error);                
            }
        }

        /// <summary>
        /// Get DataTable
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataTable GetData(string query)
        {
            sqlCommand = query;
            return GetData();
        }

        /// <summary>
        /// Get DataBase Records With Call Back Method
        /// </summary>
        /// <param name="query">SQL Select Query</param>
        /// <param name="callback">Callback Function For Fetching Records From db Connection Reader</param>
        /// <param name="prop">Array of Properties To Send Paramaters To Callback Method</param>
        /// <returns></returns>
        public IList<T> GetData<T,U,V>(string query, Callback<T, U, V> callback, IDictionary<U,V> prop)
        {
            // There is no catch here, so exceptions reach the caller. The callback sees the reader
            // on each row in turn and receives the same prop every time.
            sqlCommand = query;
            IList<T> ls = new List<T>();

            using (DbConnection dbConnection = GetConnection())
            {
                dbConnection.Open();

                // create a command object
                using (DbCommand dbCommand = GetCommand(dbConnection))
                {
                    using (DbDataReader reader = dbCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ls.Add(callback(reader, prop));
                        }
                    }
                }
            }
            return ls;
        }

        /// <summary>
        /// Runs lazily: sqlCommand is set and the connection opened only when enumeration starts,
        /// and the connection stays open until the loop ends or the enumerator is disposed. There
        /// is no catch here, so failures reach the caller and ExceptionOccure stays false.
        /// </summary>
        public IEnumerable<IDataRecord> GetIData(string query)
        {
            sqlCommand = query;

            // create and open the connection object
            using (DbConnection dbConnection = GetConnection())
            {
                dbConnection.Open();

                // create a command object
                using (DbCommand dbCommand = GetCommand(dbConnection))
                {
                    using (DbDataReader reader = dbCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The same reader object is yielded for every row, so a caller must
                            // read its values before advancing; a record kept after the next
                            // MoveNext shows the next row or a closed reader.
                            yield return reader;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Values From DBConnection Reader and store in IUList<Keyvalue>
        /// </summary>
        /// <typeparam name="K">Key's Datatype</typeparam>
        /// <typeparam name="V">Value's Datatype</typeparam>
        /// <returns></returns>
        public List<KeyValue<K,V>> GetKeyValue<K,V>()
        {
            List<KeyValue<K,V>> ls = new List<KeyValue<K,V>>();

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each column of each row becomes one entry keyed by its column
                                // name converted to K; a value that cannot be converted to V
                                // throws, and the entries built so far are returned.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    ls.Add(new KeyValue<K,V>() { Key = (K)Convert.ChangeType(reader.GetName(i), typeof(K)), Value = (V)Convert.ChangeType(reader.GetValue(i), typeof(V)) });
                            }
                            // Counts key/value entries, not rows: 2 rows of 3 columns give 6.
                            Rows = ls.Count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return ls;
        }

        public List<KeyValue<K, V>> GetKeyValue<K, V>(string query)
        {
            sqlCommand = query;
            return GetKeyValue<K, V>();
        }

        /// <summary>
        /// Get Values From DB Connection Reader
        /// </summary>
        /// <returns></returns>
        public List<object[]> GetDataList(string query)
        {
            sqlCommand = query;
            List<object[]> ls = new List<object[]>();

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                ls.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return ls;
        }

        /// <summary>
        /// Get Values From DBConnection Reader and store in IUList<Dictionary<string,object>>
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, object>> GetDataListWithName(string query)
        {
            sqlCommand = query;
            List<Dictionary<string, object>> ls = new List<Dictionary<string, object>>();


            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            //Get DataSchema
                            System.Data.DataTable tb = reader.GetSchemaTable();

                            while (reader.Read())
                            {
                                Dictionary<string, object> dic = new Dictionary<string, object>();
                                // As in GetSingleRowWithName, a repeated column name makes Add
                                // throw and the rows built so far are returned.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    dic.Add(tb.Rows[i]["ColumnName"].ToString(), reader.GetValue(i));
                                ls.Add(dic);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return ls;
        }

        /// <summary>
        /// Get Values From DB Connection Reader and Returns Json String formation of Collection
        /// </summary>
        /// <param name="query"></param>
        /// <param name="appendstart"></param>
        /// <param name="appendend"></param>
        /// <param name="appendrowstart"></param>
        /// <param name="appendrowend"></param>
        /// <returns></returns>
        public string GetDataJsonString(string query, string appendstart, string appendend, string appendrowstart, string appendrowend)
        {
            sqlCommand = query;
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(appendstart))
                sb.Append(appendstart);

            sb.Append("[");

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            //Get DataSchema
                            System.Data.DataTable tb = reader.GetSchemaTable();

                            while (reader.Read())
                            {
                                if (!string.IsNullOrEmpty(appendrowstart))
                                    sb.Append(appendrowstart);

                                sb.Append("{");
                                
                                // Each field is written as "name":value followed by a comma; the
                                // comma after the last field is removed next.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    sb.Append("\"").Append(tb.Rows[i]["ColumnName"].ToString()).Append("\":").Append(Helper.JsonValue(reader.GetValue(i), reader.GetFieldType(i))).Append(",");
                                
                                // Drops the comma after the row's last field.
                                sb.Remove(sb.Length - 1, 1);
                                
                                if (!string.IsNullOrEmpty(appendrowend))
                                    sb.Append(appendrowend); 
                                
                                // appendrowend lands inside the row's closing brace, while
                                // appendrowstart comes before its opening brace.
                                sb.Append("},");

                            }
                            // Trims the comma after the last row; with no rows the text ends in
                            // "[" and is left as is.
                            if (sb[sb.Length - 1] == ',')
                                sb.Remove(sb.Length - 1, 1);
                            sb.Append("]");
                            if (!string.IsNullOrEmpty(appendend))
                                sb.Append(appendend);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the rows as a JSON array of objects keyed by column name: two rows give
        /// [{...},{...}], and no rows give [].
        /// </summary>
        public string GetDataJsonString(string query)
        {
            sqlCommand = query;
            StringBuilder sb = new StringBuilder("[");

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        using (DbDataReader reader = dbCommand.ExecuteReader())
                        {
                            //Get DataSchema
                            System.Data.DataTable tb = reader.GetSchemaTable();

                            while (reader.Read())
                            {
                                sb.Append("{");
                                for (int i = 0; i < reader.FieldCount; i++)
                                    sb.Append("\"").Append(tb.Rows[i]["ColumnName"].ToString()).Append("\":").Append(Helper.JsonValue(reader.GetValue(i), reader.GetFieldType(i))).Append(",");
                                sb.Remove(sb.Length - 1, 1);
                                sb.Append("},");
                            }
                            // Trims the comma after the last row; with no rows the text stays "["
                            // and becomes "[]".
                            if (sb[sb.Length - 1] == ',')
                                sb.Remove(sb.Length - 1, 1);
                            sb.Append("]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Executes Procedure 
        /// </summary>
        /// <param name="sp_name"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public int ExecuteSP(string sp_name, Dictionary<string, string> param)
        {
            int value = -1;

            // open the connection in a try/catch block
            try
            {
                // create and open the connection object
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();

                    // create a command object
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        // Replaces the text GetCommand took from sqlCommand; sqlCommand itself is
                        // left unchanged.
                        dbCommand.CommandText = sp_name;
                        dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        if (param.Count > 0)
                        {
                            foreach (var p in param)
                            {
                                DbParameter par = dbCommand.CreateParameter();
                                par.ParameterName = p.Key;
                                // Every parameter value is passed as a string.
                                par.Value = p.Value;
                                dbCommand.Parameters.Add(par);
                            }
                        }
                        value = dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return value;
        }

        ///<summary>    
        ///Get a first value of one row select query.
        ///<remarks>Note: In case of complex query with group by and inner select results might be long.Must be saved in outputrecordset before clearind it.</remarks>
        ///<param name='typeof(T)'>Type of Value Return.</param>
        ///<param name= 'qry'>SQL Select Query</param>
        ///<code>
        ///        string costrice = qry.GetFirstValueOfRowGen<string>("select Price from TBLAUTOS where id = 1");
        ///</code>
        /// </summary>
        public T GetFirstValueOfRowGen<T>(string query)
        {
            T retval;
            retval = default(T);
            sqlCommand = query;
            // outColumns keeps this value after the call, so later parameterless GetSingleRow or
            // GetSingleRowWithName calls also read only one column until it is reset.
            this.outColumns = 1;

            List<object> ls = this.GetSingleRow();

            // With no row the default of T is returned, which cannot be told apart from a stored
            // default value.
            if (ls.Count > 0) retval = (T)Convert.ChangeType(ls[0], typeof(T));
            return retval;
        }

        ///<summary>    
        ///Get a first 2 values of one row select query.
        ///<remarks>Note: In case of complex query with group by and inner select results might be long.Must be saved in outputrecordset before clearind it.</remarks>
        ///<param name='typeof(T)'>Type of Value1 Return.</param>
        ///<param name='typeof(E)'>Type of value2 Return.</param>
        ///<param name= 'qry'>SQL Select Query</param>
        ///<code>
        ///        this.GetFirst2ValuesOfRowGen<string,int>("select Price,carid from TBLAUTOS where id = 1", ref string var1, ref int var2);
        ///</code>
        /// </summary>
        public int GetFirst2ValuesOfRowGen<T, E>(string query, ref T val1, ref E val2)
        {
            sqlCommand = query;
            // outColumns stays at 2 after this call, as in GetFirstValueOfRowGen.
            this.outColumns = 2;

            List<object> ls = this.GetSingleRow();
            // Returns the number of values read, at most 2, or -1 when no row came back; val1 and
            // val2 keep their incoming values in that case.
            if (ls.Count != 0)
            {
                val1 = (T)Convert.ChangeType(ls[0], typeof(T));
                val2 = (E)Convert.ChangeType(ls[1], typeof(E));
                return ls.Count;
            }
            return -1;
        }

        ///<summary>    
        ///Get a first 3  values of one row select query.
        ///<remarks>Note: In case of complex query with group by and inner select results might be long.Must be saved in outputrecordset before clearind it.</remarks>
        ///<param name='typeof(T)'>Type of Value1 Return.</param>
        ///<param name='typeof(E)'>Type of value2 Return.</param>
        ///<param name='typeof(K)'>Type of value3 Return.</param>
        ///<param name= 'qry'>SQL Select Query</param>
        ///<code>
        ///        this.GetFirst3ValuesOfRowGen<string,int,string>("select Price,carid,ModelName from TBLAUTOS where id = 1", ref string var1, ref int var2, ref string var3);
        ///</code>
        /// </summary>
        public int GetFirst3ValuesOfRowGen<T, E, K>(string query, ref T val1, ref E val2, ref K val3)
        {
            sqlCommand = query;
            // outColumns stays at 3 after this call.
            this.outColumns = 3;

            List<object> ls = this.GetSingleRow();
            if (ls.Count != 0)
            {
                val1 = (T)Convert.ChangeType(ls[0], typeof(T));
                val2 = (E)Convert.ChangeType(ls[1], typeof(E));
                val3 = (K)Convert.ChangeType(ls[2], typeof(K));
                return ls.Count;
            }
            return -1;
        }

        ///<summary>    
        ///Get a first 4  values of one row select query.
        ///<remarks>Note: In case of complex query with group by and inner select results might be long.Must be saved in outputrecordset before clearind it.</remarks>
        ///<param name='typeof(T)'>Type of Value1 Return.</param>
        ///<param name='typeof(E)'>Type of value2 Return.</param>
        ///<param name='typeof(K)'>Type of value3 Return.</param>
        ///<param name='typeof(F)'>Type of value4 Return.</param>
        ///<param name= 'qry'>SQL Select Query</param>
        ///<code>
        ///        this.GetFirst4ValuesOfRowGen<string,int,string,int>("select Price,carid,ModelName,qty from TBLAUTOS where id = 1", ref string var1, ref int var2, ref string var3, ref int var4);
        ///</code>
        /// </summary>
        public int GetFirst4ValuesOfRowGen<T, E, K, F>(string query, ref T val1, ref E val2, ref K val3, ref F val4)
        {
            sqlCommand = query;
            // outColumns stays at 4 after this call.
            this.outColumns = 4;

            List<object> ls = this.GetSingleRow();
            if (ls.Count != 0)
            {
                val1 = (T)Convert.ChangeType(ls[0], typeof(T));
                val2 = (E)Convert.ChangeType(ls[1], typeof(E));
                val3 = (K)Convert.ChangeType(ls[2], typeof(K));
                val4 = (F)Convert.ChangeType(ls[3], typeof(F));
                return ls.Count;
            }
            return -1;
        }

        ///<summary>    
        ///Get a first 5 values of one row select query.
        ///<remarks>Note: In case of complex query with group by and inner select results might be long.Must be saved in outputrecordset before clearind it.</remarks>
        ///<param name='typeof(T)'>Type of Value1 Return.</param>
        ///<param name='typeof(E)'>Type of value2 Return.</param>
        ///<param name='typeof(K)'>Type of value3 Return.</param>
        ///<param name='typeof(F)'>Type of value4 Return.</param>
        ///<param name='typeof(G)'>Type of value5 Return.</param>
        ///<param name= 'qry'>SQL Select Query</param>
        ///<code>
        ///        this.GetFirst5ValuesOfRowGen<string,int,string,int,double>("select Price,carid,ModelName,qty,others from TBLAUTOS where id = 1", ref string var1, ref int var2, ref string var3, ref int var4, ref double var5);
        ///</code>
        /// </summary>
        public int GetFirst5ValuesOfRowGen<T, E, K, F, G>(string query, ref T val1, ref E val2, ref K val3, ref F val4, ref G val5)
        {
            sqlCommand = query;
            // outColumns stays at 5 after this call.
            this.outColumns = 5;

            List<object> ls = this.GetSingleRow();
            if (ls.Count != 0)
            {
                val1 = (T)Convert.ChangeType(ls[0], typeof(T));
                val2 = (E)Convert.ChangeType(ls[1], typeof(E));
                val3 = (K)Convert.ChangeType(ls[2], typeof(K));
                val4 = (F)Convert.ChangeType(ls[3], typeof(F));
                val5 = (G)Convert.ChangeType(ls[4], typeof(G));
                return ls.Count;
            }
            return -1;
        }
        #endregion

        #region Transaction Methods

        /// <summary>
        /// Runs every query on one connection inside one transaction: all commit, or on the first
        /// failure all roll back and false is returned. An empty list commits nothing and returns
        /// true.
        /// </summary>
        public bool ExecuteTransaction(List<string> Queries)
        {
            bool retval = false;
            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    dbConnection.Open();
                    var trans = dbConnection.BeginTransaction();
                    using (DbCommand dbCommand = GetCommand(dbConnection))
                    {
                        dbCommand.Transaction = trans;
                        try
                        {
                            foreach (string query in Queries)
                            {
                                // One command is reused and only its text changes, so the
                                // transaction attached above applies to every query.
                                dbCommand.CommandText = query;
                                dbCommand.ExecuteNonQuery();
                            }
                            trans.Commit();
                            retval = true;
                        }
                        catch (Exception ex)
                        {
                            // CommandText still holds the failing query here, so that query is the
                            // one logged.
                            WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, dbCommand.CommandText);
                            trans.Rollback();
                            ExceptionOccure = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when opening the connection, beginning the transaction or the rollback
                // itself throws.
                WriteLog(ex, NLogger.ErrorType.Database, NLogger.ErrorSeverity.Critical, sqlCommand);
                ExceptionOccure = true;
            }
            return retval;
        }
        #endregion

        #region Exception Handling

        private void WriteLog(Exception e, NLogger.ErrorType errortype, NLogger.ErrorSeverity errorSeverity, string custommessage)
        {
            Error = true;
            // A null exception comes from query logging; it leaves an empty message but still sets
            // Error.
            ErrorMessage = e == null ? "" : e.Message;
            objexception.LogError(e, errortype, errorSeverity, custommessage);
        }
        #endregion

        #region Other Methods-Logger Support

        public void AddLogers(List<object> logerlist)
        {
            List<ILogger> newlogger = new List<ILogger>();
            // Every item must be an ILogger; a failed cast throws before Logger is replaced,
            // leaving the earlier list in place.
            foreach (var loge in logerlist)
            {
                newlogger.Add((ILogger)loge);
            }
            Logger = newlogger;
        }
        #endregion

        #region IDisposable

        bool disposed = false;

        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this.Disposed)
            {
                if (disposing)
                {
                    // objexception is released only on an explicit Dispose.
                    objexception.Dispose();
                }
                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// row is the live reader, valid only for the duration of the call.
        /// </summary>
        public delegate T Callback<T,U,V>(IDataRecord row, IDictionary<U,V> prop);
    }    
}
