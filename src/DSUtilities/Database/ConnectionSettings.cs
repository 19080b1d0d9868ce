namespace DSUtilities.Database
{
    /// <summary>
    /// Parameters for accessing a database.
    /// </summary>
    public class ConnectionSettings
    {
        #region Properties

        /// <summary>
        /// Full path of the database file.
        /// </summary>
        public string DatabasePath { get; set; }

        /// <summary>
        /// User name sent with each connection.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password sent with each connection.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// TRUE to keep closed connections in a pool for reuse.
        /// </summary>
        public bool Pooling { get; set; }

        #endregion Properties
    }
}
