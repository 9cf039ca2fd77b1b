/*
 * Builds the comma-separated ORDER BY list from field ids of DbDataItem types, keeping each
 * field's sort flags and property type. Generate qualifies each name through the shared
 * TableNamesBuilder when one is present. If a formatter is given, it renders name and flags, with
 * SortOrderForString added for string properties. Without a formatter the bare names are joined
 * and the flags are dropped.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
	public class SortByBuilder
	{
		/// <summary>
		/// Flags combine, so Descending | NullsLast is 0x09.
		/// </summary>
		[Flags]
		public enum ESortOrder
		{
			Default = 0x00,
			Descending = 0x01,
			Ascending = 0x02,
			NullsFirst = 0x04,
			NullsLast = 0x08,
		}

		/// <summary>
		/// Sits above every ESortOrder bit, so Ascending on a string field reaches the formatter as
		/// 0x10000002.
		/// </summary>
		public const int SortOrderForString = 0x10000000;

		private class SortByItem
		{
			/// <summary>
			/// An id not in MapByFieldId throws KeyNotFoundException at Add.
			/// </summary>
			public SortByItem(ulong fieldId, DbDataItem dataItem, ESortOrder sortOrder)
			{
				DataTypeInfo = dataItem.DataTypeInfo;
				DbDataItemDescription dataItemDescription = DataTypeInfo.MapByFieldId[fieldId];

				SortOrder = sortOrder;
				FieldName = dataItemDescription.FieldName;
				FieldType = dataItemDescription.PropertyInfo.PropertyType;
			}

			public DataTypeInfo DataTypeInfo { get; }
			public string FieldName { get; }
			public Type FieldType { get; }
			public ESortOrder SortOrder { get; }
		}

		private readonly TableNamesBuilder m_TableNamesBuilder;
		private readonly List<SortByItem> m_SortByFields = new List<SortByItem>();

		public SortByBuilder(TableNamesBuilder tableNamesBuilder)
		{
			m_TableNamesBuilder = tableNamesBuilder;
		}

		/// <summary>
		/// Call order is the order of the generated list, so the first Add sorts first.
		/// </summary>
		public void Add(ulong fieldId, DbDataItem dataItem, ESortOrder sortOrder = ESortOrder.Default)
		{
			var item = new SortByItem(fieldId, dataItem, sortOrder);
			m_SortByFields.Add(item);
		}

		public string Generate(Func<string, int, string> dbSortOrder)
		{
			string sqlFieldNames = string.Empty;

			foreach (var item in m_SortByFields)
			{
				if (sqlFieldNames.Length > 0)
				{
					sqlFieldNames += ", ";
				}

				string sqlFieldName = item.FieldName;

				if (m_TableNamesBuilder != null)
				{
					sqlFieldName = m_TableNamesBuilder.GetFieldName(sqlFieldName, item.DataTypeInfo, false);
				}

				if (dbSortOrder != null)
				{
					if (item.FieldType == typeof(string))
					{
						sqlFieldNames += dbSortOrder(sqlFieldName, (int)item.SortOrder | SortOrderForString);
					}
					else
					{
						sqlFieldNames += dbSortOrder(sqlFieldName, (int)item.SortOrder);
					}
				}
				else
				{
					sqlFieldNames += sqlFieldName;
				}
			}

			return sqlFieldNames;
		}

		public bool IsActive
		{
			get { return m_SortByFields.Count > 0; }
		}

		public TableNamesBuilder TableNamesBuilder
		{
			get { return m_TableNamesBuilder; }
		}
	}
}
