/*
 * Connection description built from a connection string, which stays settable, and a command
 * timeout fixed at construction.
 */
using ZALLENIX.MelnoFen.Db.Interface;

namespace ZALLENIX.MelnoFen.Db
{
    public class StringConnectionDescription : IConnectionDescription
    {
        public string ConnectionString { get; set; }
        public int CommandTimeout { get; }

        public StringConnectionDescription(string connectionString, int commandTimeout)
        {
            ConnectionString = connectionString;
            CommandTimeout = commandTimeout;
        }
    }
}
