using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// Provides for the Database insert operation
    /// </summary>
    public interface IDbInterfaceInsert : IDbConnection
    {
        /// <summary>
        /// This method provides the inserting of data into the database
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="dataUsageFlags"> Determines which columns (from a bool type) should be exist in the database </param>
        /// <param name="dataItem"> What should be inserted into the database (the values) </param>
        /// <param name="insertFilters"> This is where condition </param>
        long InsertData(string operation, ulong dataUsageFlags, DbDataItem dataItem, SqlBuildingParameters insertFilters, IActionNotification notification);
    }
}
