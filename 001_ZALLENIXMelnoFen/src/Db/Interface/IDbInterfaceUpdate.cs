using System.Linq;

using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// This interface provides data updating in the database 
    /// </summary>
    public interface IDbInterfaceUpdate : IDbConnection
    {
        /// <summary>
        /// Data updating in the database
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="dataUsageFlags"> Determines which columns (from a bool type) should be exist in the database </param>
        /// <param name="dataItem"> What should be inserted into the database (the values)</param>
        /// <param name="updateFilters"> Select condition: WHERE filter => SqlBuildingParameters object description </param>
        int UpdateData(string operation, ulong dataUsageFlags, DbDataItem dataItem, SqlBuildingParameters updateFilters, IActionNotification notification);
    }
}
