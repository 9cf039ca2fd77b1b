namespace ZALLENIX.MelnoFen.Db.Interface
{
    /// <summary>
    /// Base interface of the database plugins
    /// </summary>
    public interface IDbConnection
    {
        /// <summary>
        /// Initializes the plugin with the connection description
        /// </summary>
        /// <param name="connectionDescription"> Connection string and command timeout </param>
        void Init(IConnectionDescription connectionDescription);
    }
}
