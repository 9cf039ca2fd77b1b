using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// This interface provides the database read operation
    /// </summary>
    public interface IDbInterfaceRead : IDbConnection
    {
        /// <summary>
        /// Executes the SELECT SQL statement, and returns the count of rows
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="dataItems"> It stores the data which were read </param>
        /// <param name="selectFilter"> Select condition: WHERE filter => SqlBuildingParameters object description </param>
        long ReadData(string operation, DbDataItemCollection dataItems, SqlBuildingParameters selectFilter, IActionNotification notification);
    }
}
