using ZALLENIX.MelnoFen.Threading;
using System;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// From this plugin, it is possible to open the connection to the database
    /// </summary>
    public interface IDbPluginManagement : IDbConnection
    {
        /// <summary>
        /// Monitoring reports connection changes through the notification given here;
        /// StopConnectionMonitoring ends it and takes no notification.
        /// </summary>
        void StartConnectionMonitoring(IActionNotification notification);

        void StopConnectionMonitoring();

        /// <summary>
        /// Each transaction has an identifier 
        /// </summary>
        void BeginTransaction(string transactionId, IActionNotification notification);
        /// <summary>
        /// The transactionId passed in must be the one given to BeginTransaction, so that the same
        /// transaction is committed or rolled back.
        /// </summary>
        void CommitTransaction(string transactionId, IActionNotification notification);
        void RollbackTransaction(string transactionId, IActionNotification notification);

        /// <summary>
        /// This method is for waiting all background threads are ready and connection to database established
        /// </summary>
        void WaitConnectionReady(TimeSpan? timeout = null);

        /// <summary>
        /// Gets the connected database provider version
        /// </summary>
        Version PluginVersion { get; }

        /// <summary>
        /// This means that connection is made to the database
        /// </summary>
        bool IsDbOpened { get; }
    }
}
