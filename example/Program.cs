/*
 * Builds settings holding only the database file path from the first argument, has the API build
 * the database from the script named in the second argument, and prints whether it checks out.
 * Each further argument is then stored as one Note row through a parameterised insert. The row
 * count and every row, ordered by Id, are printed last. All commands run inside one using block,
 * so the API is disposed only after the final read.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

using DSUtilities.Database;

namespace SQLiteDbApi.Example
{
    public static class Program
    {
        #region Main

        /// <summary>
        /// Create a database from a script, store the notes given and print them back.
        /// </summary>
        /// <param name="args">Database file, script file, then the notes.</param>
        public static void Main(string[] args)
        {
            // Only the path is set, so UserName and Password stay null and Pooling stays false.
            ConnectionSettings connectionSettings = new ConnectionSettings
                                                    {
                                                        DatabasePath = args[0],
                                                    };
            using (SqlDbApi api = new SqlDbApi(connectionSettings))
            {
                // The script must create a Note table with Id and Text columns, because every
                // later command here uses them.
                api.CreateDatabase(args[1]);
                Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "IsDatabaseOk: {0}", api.IsDatabaseOk()));

                // Starts at 2 because the first two arguments are file paths; with exactly two
                // arguments no insert runs.
                for (int index = 2; index < args.Length; index++)
                {
                    using (SQLiteCommand command = new SQLiteCommand("INSERT INTO Note (Text) VALUES (@text)"))
                    {
                        // Binding the note as a parameter keeps its text out of the SQL, so a note
                        // holding quotes cannot break the statement.
                        command.Parameters.AddWithValue("@text", args[index]);
                        api.ExecuteNonQuery(command);
                    }
                }

                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(1) FROM Note"))
                {
                    Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "Notes: {0}", api.ExecuteScalar(command)));
                }

                using (SQLiteCommand command = new SQLiteCommand("SELECT Id, Text FROM Note ORDER BY Id"))
                {
                    // Tables[0] is the result of the single SELECT.
                    foreach (DataRow row in api.FillDataSet(command).Tables[0].Rows)
                    {
                        Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: {1}", row["Id"], row["Text"]));
                    }
                }
            }
        }

        #endregion Main
    }
}
