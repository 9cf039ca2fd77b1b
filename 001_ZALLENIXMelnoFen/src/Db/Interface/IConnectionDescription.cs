using ZALLENIX.MelnoFen.Db;

namespace ZALLENIX.MelnoFen.Db.Interface
{
    public interface IConnectionDescription
    {
        /// <summary>
        /// Also it is possible to set it to database, but it is much DB provider specific things
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// Read-only here, unlike ConnectionString, so a plugin can read the timeout but cannot
        /// change it through this contract.
        /// </summary>
        int CommandTimeout { get; }
    }
}
