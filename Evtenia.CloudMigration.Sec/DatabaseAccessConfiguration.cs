namespace Evtenia.CloudMigration.Sec
{
    /// <summary>
    /// Where the console database is and how often a call that fails with a transient error is
    /// retried. Plain value holder; the constructor does not validate any argument.
    /// </summary>
    public class DatabaseAccessConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessConfiguration"/> class.
        /// </summary>
        /// <param name="connectionString">Connection string of the console database.</param>
        /// <param name="retryCount">Number of retries after the first failed attempt.</param>
        /// <param name="retryIntervalInMilliseconds">Wait between two attempts.</param>
        public DatabaseAccessConfiguration(string connectionString, int retryCount, int retryIntervalInMilliseconds)
        {
            this.ConnectionString = connectionString;
            this.RetryCount = retryCount;
            this.RetryIntervalInMilliseconds = retryIntervalInMilliseconds;
        }

        public string ConnectionString { get; }

        public int RetryCount { get; }

        public int RetryIntervalInMilliseconds { get; }
    }
}
