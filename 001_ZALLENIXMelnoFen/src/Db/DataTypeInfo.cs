/*
 * Registers a type's described properties twice, by field name and by numeric field id, with one
 * DbDataItemDescription per property shared by both maps. Add ignores a null DbFieldAttribute and
 * keeps the first entry for a repeated key. MapByName skips an empty name or one marked
 * IgnoreReadingByFieldName, and MapByFieldId skips id 0.
 */
using ZALLENIX.MelnoFen.Attributes;
using System.Collections.Generic;
using System.Reflection;

namespace ZALLENIX.MelnoFen.Db
{
	public class DataTypeInfo
	{
		#region constructors

		public DataTypeInfo()
		{
			MapByFieldId = new Dictionary<ulong, DbDataItemDescription>();
			MapByName = new Dictionary<string, DbDataItemDescription>();
		}

		#endregion constructors

		#region public

		public void Add(DbFieldAttribute dbFieldAttribute, ParamFieldAttribute paramFieldAttribute, PropertyInfo item)
		{
			if (dbFieldAttribute != null)
			{
				var fieldName = dbFieldAttribute.FieldName;
				var fieldId = dbFieldAttribute.FieldId;
				var dataItem = new DbDataItemDescription(dbFieldAttribute, paramFieldAttribute, item);

				if (!string.IsNullOrEmpty(fieldName) && !dbFieldAttribute.IgnoreReadingByFieldName)
				{
					if (!MapByName.ContainsKey(fieldName))
					{
						MapByName.Add(fieldName, dataItem);
					}
				}

				// Id 0 is never stored here; FieldNamesBuilder reads 0 as AllFields.
				if (fieldId != 0)
				{
					if (!MapByFieldId.ContainsKey(fieldId))
					{
						MapByFieldId.Add(fieldId, dataItem);
					}
				}
			}
		}

		#endregion public

		#region public properties

		public Dictionary<ulong, DbDataItemDescription> MapByFieldId { get; }

		public Dictionary<string, DbDataItemDescription> MapByName { get; }

		public string TableAlias { get; set; }

		public string TableName { get; set; }

		#endregion public properties
	}
}
