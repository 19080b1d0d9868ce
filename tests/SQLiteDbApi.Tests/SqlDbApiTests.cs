/*
 * Runs xUnit tests of SqlDbApi against a real SQLite file. xUnit builds a new instance for each
 * test, so each test gets its own temporary folder, created in the constructor and deleted with
 * all its contents in Dispose. Helpers open an API on test.db in that folder, with or without a
 * password, and write SQL scripts to uniquely named files there. The tests cover rebuilding from
 * scripts, IsDatabaseOk on unusable files, parameterised writes, reading rows through a reader and
 * a DataSet, and password handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

using DSUtilities.Database;
using Xunit;

namespace SQLiteDbApi.Tests
{
    public sealed class SqlDbApiTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// Rows go in as b, c, a, so the sorted reader test can tell ORDER BY apart from insertion
        /// order.
        /// </summary>
        private const string Script = "CREATE TABLE Item (Name TEXT NOT NULL); INSERT INTO Item VALUES ('b'), ('c'), ('a');";

        /// <summary>
        /// A random folder per instance keeps tests from sharing one test.db.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        #endregion Fields

        #region Init

        public SqlDbApiTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        #endregion Init

        #region Helpers

        private SqlDbApi CreateApi(string password)
        {
            // Every API made by one instance opens the same test.db, so later APIs in a test see
            // the file earlier ones built.
            return new SqlDbApi(new ConnectionSettings { DatabasePath = Path.Combine(_folder, "test.db"), Password = password });
        }

        private string WriteScript(string sql)
        {
            // A random name stops several scripts in one test from overwriting each other.
            string path = Path.Combine(_folder, Path.GetRandomFileName() + ".sql");
            File.WriteAllText(path, sql);
            return path;
        }

        private static object Scalar(SqlDbApi api, string sql)
        {
            // SQLite returns COUNT as a 64-bit integer, hence the long literals such as 3L in the
            // assertions.
            return api.ExecuteScalar(new SQLiteCommand(sql));
        }

        #endregion Helpers

        #region Tests

        [Fact]
        public void CreateDatabaseRunsScriptAndRecreates()
        {
            using (SqlDbApi api = CreateApi(null))
            {
                api.CreateDatabase(WriteScript(Script));
                Assert.Equal(3L, Scalar(api, "SELECT COUNT(1) FROM Item"));

                // A count of 0 shows the three earlier rows are gone, so a second create replaces
                // the database rather than adding to it.
                api.CreateDatabase(WriteScript("CREATE TABLE Item (Name TEXT NOT NULL);"));
                Assert.Equal(0L, Scalar(api, "SELECT COUNT(1) FROM Item"));

                Assert.ThrowsAny<SQLiteException>(() => api.CreateDatabase(WriteScript("CREATE TABLE Other (A); INSERT INTO Missing VALUES (1);")));
                // The Other table the script made before failing must not remain, so a failed
                // create leaves no tables behind.
                Assert.Equal(0L, Scalar(api, "SELECT COUNT(1) FROM sqlite_master WHERE type = 'table'"));
            }
        }

        [Fact]
        public void IsDatabaseOkRejectsUnusableFiles()
        {
            using (SqlDbApi api = CreateApi(null))
            {
                string path = Path.Combine(_folder, "test.db");
                // The file does not exist yet at this point.
                Assert.False(api.IsDatabaseOk());

                File.WriteAllText(path, String.Empty);
                Assert.False(api.IsDatabaseOk());

                File.WriteAllText(path, "this is not a database file, only some text");
                Assert.False(api.IsDatabaseOk());

                // A valid database whose only table was dropped holds no schemas, so it must still
                // be rejected.
                api.CreateDatabase(WriteScript("CREATE TABLE T (A); DROP TABLE T;"));
                Assert.False(api.IsDatabaseOk());

                api.CreateDatabase(WriteScript(Script));
                Assert.True(api.IsDatabaseOk());
            }
        }

        [Fact]
        public void ParameterisedInsertIsReadBack()
        {
            using (SqlDbApi api = CreateApi(null))
            {
                api.CreateDatabase(WriteScript(Script));
                SQLiteCommand insert = new SQLiteCommand("INSERT INTO Item VALUES (@name)");
                // A value containing a single quote checks that parameters carry the text
                // unchanged.
                insert.Parameters.AddWithValue("@name", "d'quote");
                Assert.Equal(1, api.ExecuteNonQuery(insert));

                Assert.Equal(4L, Scalar(api, "SELECT COUNT(1) FROM Item"));
                DataSet dataSet = api.FillDataSet(new SQLiteCommand("SELECT Name FROM Item WHERE Name LIKE 'd%'"));
                // Assert.Single returns the one row as object, hence the cast.
                Assert.Equal("d'quote", ((DataRow)Assert.Single(dataSet.Tables[0].Rows))["Name"]);
            }
        }

        [Fact]
        public void ExecuteReaderReadsEveryRow()
        {
            using (SqlDbApi api = CreateApi(null))
            {
                api.CreateDatabase(WriteScript(Script));
                List<string> names = new List<string>();
                using (DbDataReader reader = api.ExecuteReader(new SQLiteCommand("SELECT Name FROM Item ORDER BY Name")))
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }

                Assert.Equal(new[] { "a", "b", "c" }, names);
            }
        }

        [Fact]
        public void PasswordAppliesToEveryRequest()
        {
            using (SqlDbApi api = CreateApi("secret"))
            {
                api.CreateDatabase(WriteScript(Script));
                Assert.True(api.IsDatabaseOk());
            }

            using (SqlDbApi api = CreateApi("other"))
            {
                // A file created with "secret" must be refused under a different password and
                // under none.
                Assert.False(api.IsDatabaseOk());
            }

            using (SqlDbApi api = CreateApi(null))
            {
                Assert.False(api.IsDatabaseOk());
            }
        }

        #endregion Tests
    }
}
