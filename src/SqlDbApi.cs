using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

using DSUtilities.Database;

namespace SQLiteDbApi
{
    public sealed class SqlDbApi : IDatabaseApi, IDisposable
    {
        #region Fields

        /// <summary>
        /// Read on every open, so DatabasePath, credentials and Pooling apply to each request.
        /// </summary>
        private readonly ConnectionSettings _connectionSettings;

        private DbConnection _connection;

        #endregion Fields

        #region Init

        /// <summary>
        /// Initialize a new database connection.
        /// The connection is not open until a database request is made.
        /// </summary>
        /// <param name="connectionSettings">Parameters for accessing a database.</param>
        public SqlDbApi(ConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
        }

        #endregion Init

        #region Implementation

        /// <summary>
        /// Create/Recreate a SQLite database and then create the tables.
        /// </summary>
        /// <param name="scriptFileFullPath">File containing SQLite commands to create the database tables, indexes, and default data.</param>
        public void CreateDatabase(string scriptFileFullPath)
        {
            // delete the database file, if it exists
            if (File.Exists(_connectionSettings.DatabasePath))
            {
                // Deleting first guarantees the script runs against an empty file rather than
                // being merged into old tables.
                File.Delete(_connectionSettings.DatabasePath);
            }

            // Create a new database file.  This will be an empty file with no tables or data.
            SQLiteConnection.CreateFile(_connectionSettings.DatabasePath);

            // Open the database for access, read the script file and apply it to the database, then close the database file.
            OpenDatabaseExecuteFileClose(scriptFileFullPath);
        }

        /// <summary>
        /// Open the database, apply a file containing SQL commands, then close the database file.
        /// </summary>
        /// <param name="scriptFileFullPath">File containing SQLite commands to create the database tables, indexes, and default data.</param>
        private void OpenDatabaseExecuteFileClose(string scriptFileFullPath)
        {
            try
            {
                // open database
                OpenDatabase();
                // read the text from the script file
                string sql = File.ReadAllText(scriptFileFullPath);
                // apply multiple sql commands
                using (DbTransaction transaction = _connection.BeginTransaction())
                {
                    // The whole script is sent as one command so all of its statements run inside the
                    // single transaction; if any statement throws, Commit is skipped and disposing the
                    // transaction rolls back.
                    using (DbCommand command = new SQLiteCommand(sql, _connection as SQLiteConnection))
                    {
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }
            }
            finally
            {
                // close database, also when the script is missing or a statement fails
                CloseDatabase();
            }
        }
        #endregion Implementation

        #region Open Close

        private void OpenDatabase()
        {
            _connection = SQLiteFactory.Instance.CreateConnection();
            _connection.ConnectionString = GetConnectionString();
            _connection.Open();
        }

        /// <summary>
        /// Format the settings into a Connection String.
        /// </summary>
        /// <returns>Application defined connection string.</returns>
        private string GetConnectionString()
        {
            // Invariant culture keeps the Pooling boolean formatted as True or False regardless of
            // the machine's locale.
            return String.Format(CultureInfo.InvariantCulture,
                "Data Source={0};User ID={1}; Password={2}; Pooling={3}",
                /* 0 */ _connectionSettings.DatabasePath,
                /* 1 */ _connectionSettings.UserName,
                /* 2 */ _connectionSettings.Password,
                /* 3 */ _connectionSettings.Pooling);
        }

        private void CloseDatabase()
        {
            // Makes closing idempotent, so Dispose and the finally blocks can call it when nothing
            // is open.
            if (_connection == null)
            {
                return;
            }

            _connection.Close();
            // May not be necessary - discards connections from the pool that are not
            // currently in use, depending on ConnectionSettings.Pooling.
            // http://msdn.microsoft.com/en-us/library/8xx3tyca(v=vs.100).aspx
            SQLiteConnection.ClearPool(_connection as SQLiteConnection);
            _connection.Dispose();
            // Clearing the field lets the next OpenDatabase start a new connection and keeps a
            // later close from touching a disposed object.
            _connection = null;
        }

        #endregion Open Close

        #region IDatabaseApi Members

        public bool IsDatabaseOk()
        {
            if (!File.Exists(_connectionSettings.DatabasePath))
            {
                return false;
            }

            // A zero-length file passes the existence check but holds no database, so it is
            // rejected before any query is tried.
            if (IsEmptyFile())
            {
                return false;
            }

            return !IsTableSchemasMissing();
        }

        /// <summary>
        /// Return TRUE if truncated or file size is zero.
        /// </summary>
        /// <returns>TRUE if the database file is damaged.</returns>
        private bool IsEmptyFile()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(_connectionSettings.DatabasePath);
                // an empty file has size zero
                return fileInfo.Length <= 0;
            }
            catch (FileNotFoundException err)
            {
                System.Diagnostics.Debug.Print(err.Message);
                // The file can vanish between the existence check and this call; that case is
                // reported as empty.
                return true; // file not present!
            }
        }

        private bool IsTableSchemasMissing()
        {
            using (DbCommand command = new SQLiteCommand(
                "SELECT COUNT(1) FROM sqlite_master WHERE type = 'table'"))
            {
                try
                {
                    // A readable file with zero tables has no schemas.
                    return Convert.ToInt64(ExecuteScalar(command), CultureInfo.InvariantCulture) == 0;
                }
                catch (SQLiteException err)
                {
                    System.Diagnostics.Debug.Print(err.Message);
                    // A query failure, such as a file that is not a valid database, is treated as
                    // missing schemas rather than rethrown.
                    return true;
                }
            }
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            try
            {
                // Each call opens a fresh connection and the finally block closes it, so
                // _connection is only non-null for the duration of one request.
                OpenDatabase();
                command.Connection = _connection;
                return command.ExecuteNonQuery();
            }
            finally
            {
                CloseDatabase();
            }
        }

        public DbDataReader ExecuteReader(DbCommand command)
        {
            try
            {
                OpenDatabase();
                command.Connection = _connection;
                // The rows are read into a table, so the reader still reads after the finally
                // block closes and disposes the connection.
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table.CreateDataReader();
            }
            finally
            {
                CloseDatabase();
            }
        }

        public DataSet FillDataSet(DbCommand command)
        {
            DataSet dataSet = null;

            try
            {
                OpenDatabase();

                // The adapter comes from the factory and may be null; in that case no fill happens
                // and null is returned.
                DbDataAdapter dataAdapter = SQLiteFactory.Instance.CreateDataAdapter();
                command.Connection = _connection;
                if (dataAdapter != null)
                {
                    dataAdapter.SelectCommand = command;
                    // Column and sort comparisons in the filled tables follow the current culture,
                    // unlike the connection string, which uses the invariant culture.
                    dataSet = new DataSet
                              {
                                  Locale = CultureInfo.CurrentCulture,
                              };
                    dataAdapter.Fill(dataSet);
                }
            }
            finally
            {
                CloseDatabase();
            }

            // Null only when the factory gave no adapter; an exception from Open or Fill
            // propagates after the connection is closed.
            return dataSet;
        }

        public object ExecuteScalar(DbCommand command)
        {
            try
            {
                OpenDatabase();
                command.Connection = _connection;
                return command.ExecuteScalar();
            }
            finally
            {
                CloseDatabase();
            }
        }

        #endregion IDatabaseApi Members

        #region Dispose

        ~SqlDbApi()
        {
            Dispose();
        }

        public void Dispose()
        {
            CloseDatabase();
        }

        #endregion Dispose
    }
}
