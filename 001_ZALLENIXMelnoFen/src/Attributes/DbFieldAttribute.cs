using ZALLENIX.MelnoFen.Db;

using System;

namespace ZALLENIX.MelnoFen.Attributes
{
    /// <summary>
    /// Maps a field or property to a database column. Only one of these is allowed per member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DbFieldAttribute : Attribute
    {
        /// <summary>
        /// A fieldId of 0 means no id is given.
        /// </summary>
        public DbFieldAttribute(string fieldName, ulong fieldId = 0UL, int position = default(int), bool isNullable = false)
        {
            FieldName = fieldName;
            Position = position;
            IsNullable = isNullable;
            FieldId = fieldId;
        }

        //Meta
        /// <summary>
        /// the field id will be replaced by the "real" field id (if given)
        /// </summary>
        public ulong FieldId { get; }

        /// <summary>
        /// will be used as Field Name in case there is no alias present or if forced by property
        /// </summary>
        public string FieldName { get; }

        /// <summary>
        /// ignore the field name instead of using the base name or looking up an alias
        /// </summary>
        public bool IgnoreReadingByFieldName { get; set; }

        /// <summary>
        /// flag for nullable fields, 
        /// will cause the data transfer object to internally switch to the overloaded 
        /// nullable methods (which are named _xNull instead of _x), if any nullable field is present. 
        /// It is a work around to do processing (like checking/warning about 0 - return-values) only
        /// if a value is succesfully read from the database, but raise an error with d0 (0, since nullable types are not used) 
        /// return values.
        /// </summary>
        public bool IsNullable { get; }

        /// <summary>
        /// will define in which order the fields are requested from the database
        /// </summary>
        public int Position { get; }
    }
}
