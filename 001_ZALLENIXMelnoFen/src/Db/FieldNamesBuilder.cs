/*
 * Builds the comma-separated select list of a query from field ids of DbDataItem types. Add either
 * expands AllFields (0) into every named field and sets ReadAllFields, or adds one field. A single
 * field's id goes into a bitmask per runtime type name, and an id that overlaps one already added
 * raises DuplicateNameException. Every Add also registers the item with the TableNamesBuilder
 * shared with the other builders. Generate renders items in insertion order: Count as COUNT (*),
 * Reference as the referenced field aliased by the item's name, and the rest through
 * TableNamesBuilder.GetFieldName.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
	public class FieldNamesBuilder
	{
		public enum EFieldType
		{
			Default = 0,
			AllPossible = 1,
			Count = 2,
			Reference = 3,
		}

		/// <summary>
		/// One select-list entry; its name, type info, kind and referenced id are fixed at
		/// construction.
		/// </summary>
		private class FieldNameItem
		{
			private readonly DataTypeInfo m_DataTypeInfo;
			private readonly ulong m_RefFieldId = 0;
			private readonly string m_FieldName;

			private readonly EFieldType m_FieldType = EFieldType.Default;

			public FieldNameItem(string fieldName, DbDataItem dataItem, EFieldType fieldType = EFieldType.Default)
			{
				m_FieldName = fieldName;
				m_FieldType = fieldType;
				m_DataTypeInfo = dataItem.DataTypeInfo;
			}

			/// <summary>
			/// An id missing from MapByFieldId throws KeyNotFoundException; id 0 leaves FieldName
			/// null.
			/// </summary>
			public FieldNameItem(ulong fieldId, DbDataItem dataItem, EFieldType fieldType = EFieldType.Default, ulong refFieldId = 0)
			{
				m_FieldType = fieldType;
				this.m_RefFieldId = refFieldId;

				m_DataTypeInfo = dataItem.DataTypeInfo;

				if (fieldId != 0)
				{
					var dataItemDescription = this.DataTypeInfo.MapByFieldId[fieldId];
					m_FieldName = dataItemDescription.FieldName;
				}
			}

			public DataTypeInfo DataTypeInfo
			{
				get { return m_DataTypeInfo; }
			}

			public string FieldName
			{
				get { return m_FieldName; }
			}

			public EFieldType FieldType
			{
				get { return m_FieldType; }
			}

			public ulong RefFieldId
			{
				get { return m_RefFieldId; }
			}
		}

		public const uint AllFields = 0x00000000;

		private readonly TableNamesBuilder m_TableNamesBuilder;

		private readonly Dictionary<string, ulong> m_FieldBits = new Dictionary<string, ulong>();

		private readonly List<FieldNameItem> m_FieldNames = new List<FieldNameItem>();

		private bool m_ReadAllFields = false;

		public FieldNamesBuilder(TableNamesBuilder tableNamesBuilder)
		{
			m_TableNamesBuilder = tableNamesBuilder;
		}

		public void Add(ulong fieldId, DbDataItem dataItem, EFieldType fieldType = EFieldType.Default, ulong refFieldId = 0)
		{
			// This branch leaves the per-type mask untouched. GetFieldBits then throws for a type
			// added only this way, and a later single-id Add of an included field passes the
			// overlap check.
			if (fieldId == AllFields)
			{
				if (refFieldId != 0)
				{
					throw new ArgumentException("It is not possible to use reference field id for all fields");
				}

				ReadAllFields = true;

				// Only MapByName entries are taken, so fields with no name or marked
				// IgnoreReadingByFieldName are left out.
				foreach (var itemByName in dataItem.DataTypeInfo.MapByName)
				{
					var allFieldsItem = new FieldNameItem(itemByName.Value.FieldName, dataItem, EFieldType.Default);
					m_FieldNames.Add(allFieldsItem);
				}
			}
			else
			{
				var item = new FieldNameItem(fieldId, dataItem, fieldType, refFieldId);
				m_FieldNames.Add(item);

				// Проверки на одинаковые поля при чтении. Этого быть не должно, так что если приложение взлетает по этой ошибке, то это следует исправить
				ulong fieldMapForType;
				var dataItemFullTypeName = dataItem.GetType().FullName;

				// Смотрим есть ли для такого типа таблица полей
				if (m_FieldBits.ContainsKey(dataItemFullTypeName))
				{
					fieldMapForType = m_FieldBits[dataItemFullTypeName];
				}
				else
				{
					fieldMapForType = 0;
					m_FieldBits[dataItemFullTypeName] = fieldMapForType;
				}

				// Any overlapping bit counts: with mask 0x5, adding 0x4 throws, while adding 0x2
				// gives mask 0x7.
				if ((fieldMapForType & fieldId) != 0)
				{
					string fName = string.Empty;

					if (dataItem.DataTypeInfo.MapByFieldId.ContainsKey(fieldId))
					{
						fName = dataItem.DataTypeInfo.MapByFieldId[fieldId].FieldName;
					};
					throw new System.Data.DuplicateNameException($"Field id 0x{fieldId:X}({fName}) from type {dataItemFullTypeName} was already added for reading");
				}

				// После проверки, что поля нет в мапе - добавляем новое
				fieldMapForType |= fieldId;
				m_FieldBits[dataItemFullTypeName] = fieldMapForType;
			}

			m_TableNamesBuilder.Add(dataItem);
		}

		public void Add(ulong fieldId, DbDataItem dataItem, ulong refFieldId)
		{
			Add(fieldId, dataItem, EFieldType.Reference, refFieldId);
		}

		public string Generate(WhereBuilder.TransformValueHandler transformValueHandler = null)
		{
			string sqlFieldNames = string.Empty;

			// The shared TableNamesBuilder's duplicate-usage state is cleared first, on every
			// call.
			m_TableNamesBuilder.ClearDuplicateFieldUsage();

			foreach (var item in m_FieldNames)
			{
				if (sqlFieldNames.Length > 0)
				{
					sqlFieldNames += ", ";
				}

				if (item.FieldType == EFieldType.Count)
				{
					// The alias is the name of the id given to Add, giving COUNT (*) AS <that
					// name>.
					sqlFieldNames += ($"COUNT (*) AS {item.FieldName}");
				}
				else if (item.FieldType == EFieldType.Reference)
				{
					// Add(idA, item, idB) renders as <name of idB, possibly transformed> AS <name
					// of idA>. An unregistered idB throws here, not at Add.
					var dataItemDescription = item.DataTypeInfo.MapByFieldId[item.RefFieldId];
					string fieldName = dataItemDescription.FieldName;
					var fieldType = dataItemDescription.PropertyInfo.PropertyType;

					string sqlFieldName = fieldName;

					if (transformValueHandler != null)
					{
						sqlFieldName = transformValueHandler(fieldType, fieldName);
					}
					sqlFieldNames += ($"{sqlFieldName} AS {item.FieldName}");
				}
				else
				{
					// Passes true here, whereas GroupByBuilder and SortByBuilder pass false to the
					// same method.
					sqlFieldNames += m_TableNamesBuilder.GetFieldName(item.FieldName, item.DataTypeInfo, true);
				}
			}

			return sqlFieldNames;
		}

		/// <summary>
		/// Returns the accumulated id mask for the item's runtime type. Throws KeyNotFoundException
		/// when no single-id Add was made for that type.
		/// </summary>
		public ulong GetFieldBits(DbDataItem dataItem)
		{
			string fullTypeName = dataItem.GetType().FullName;

			if (m_FieldBits.ContainsKey(fullTypeName))
			{
				return m_FieldBits[fullTypeName];
			}

			throw new KeyNotFoundException($"We couldn't found {fullTypeName} in field bits map");
		}

		public bool IsActive
		{
			get
			{
				return m_FieldNames.Count > 0;
			}
		}

		public bool ReadAllFields
		{
			get
			{
				return m_ReadAllFields;
			}
			private set
			{
				m_ReadAllFields = value;
			}
		}
	}
}
