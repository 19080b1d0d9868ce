using System.Data;
using System.Data.Common;

namespace DSUtilities.Database
{
    /// <summary>
    /// Requests that a database back end serves.
    /// </summary>
    public interface IDatabaseApi
    {
        #region Members

        /// <summary>
        /// Tell whether the database file is usable.
        /// </summary>
        /// <returns>TRUE if the database file holds table schemas.</returns>
        bool IsDatabaseOk();

        /// <summary>
        /// Run a command that returns no rows.
        /// </summary>
        /// <param name="command">Command to run.</param>
        /// <returns>Number of rows affected.</returns>
        int ExecuteNonQuery(DbCommand command);

        /// <summary>
        /// Run a command and read its rows.
        /// </summary>
        /// <param name="command">Command to run.</param>
        /// <returns>Reader over the rows of the command.</returns>
        DbDataReader ExecuteReader(DbCommand command);

        /// <summary>
        /// Run a command and fill a DataSet with its rows.
        /// </summary>
        /// <param name="command">Command to run.</param>
        /// <returns>DataSet holding the rows of the command.</returns>
        DataSet FillDataSet(DbCommand command);

        /// <summary>
        /// Run a command and return its first value.
        /// </summary>
        /// <param name="command">Command to run.</param>
        /// <returns>First column of the first row.</returns>
        object ExecuteScalar(DbCommand command);

        #endregion Members
    }
}
