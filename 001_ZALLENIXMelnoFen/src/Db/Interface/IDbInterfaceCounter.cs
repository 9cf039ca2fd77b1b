using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// This interface is about counting of database records
    /// </summary>
    public interface IDbInterfaceCounter : IDbConnection
    {
        /// <summary>
        /// This method returns the number of records
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="countFilter"> This object specifies the search condition </param>
        decimal CalculateRecordsCount(string operation, SqlBuildingParameters countFilter, IActionNotification notification);
    }
}
