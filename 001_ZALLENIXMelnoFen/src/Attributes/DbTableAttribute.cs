using ZALLENIX.MelnoFen.Db;

using System;

namespace ZALLENIX.MelnoFen.Attributes
{
    /// <summary>
    /// AllowMultiple permits several tables per class, each with its own alias.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class DbTableAttribute : Attribute
    {
        public DbTableAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableAlias { get; set; }
        public string TableName { get; }

        /// <summary>
        /// Flag to indicate that fields won't be validated against the database, but serve for a more fluent CRUD approach
        /// </summary>
        public bool DisableValidation { get; set; }
    }
}
