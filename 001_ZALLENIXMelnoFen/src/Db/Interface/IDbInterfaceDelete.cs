using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// This interface provides data deleting operation
    /// </summary>
    public interface IDbInterfaceDelete : IDbConnection
    {
        /// <summary>
        /// This interface is about data deleting
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="deleteFilter"> Select condition: WHERE filter => SqlBuildingParameters object description </param>
        /// <returns> Returns count of the records </returns>
        int DeleteData(string operation, SqlBuildingParameters deleteFilter, IActionNotification notification);
    }
}
