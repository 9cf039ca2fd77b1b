using ZALLENIX.MelnoFen.Db;
using ZALLENIX.MelnoFen.Threading;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// The return value is object because each stored procedure decides its own result; values
    /// written by the procedure come back through outParameters, which the caller must pass in
    /// ready to be filled.
    /// </summary>
    public interface IDbInterfaceCommand : IDbConnection
    {
        /// <summary>
        /// Executes the stored procedure in the database
        /// </summary>
        /// <param name="operation"> This is a name of stored procedure, this should be managed by an upper level </param>
        /// <param name="inParameters"> These are the parameters which needs to be saved to database </param>
        /// <param name="outParameters"> These parameters should be filled inside of stored procedure </param>
        object Command(string operation, SqlBuildingParameters inParameters, KeyValueParameters outParameters, IActionNotification notification);
    }
}
