/*
 * Holds named parameter values taken from a DbDataItem. FillFrom clears the dictionary. It then
 * takes each field id in the item's DataTypeInfo that overlaps filterFlags and has a readable
 * property, and stores its field name with the property value. An optional callback picks a
 * comparison per field id. Every choice other than Equal is kept in a name-to-operation map that
 * GetOperation reads later, returning Equal for unlisted names. For In, the stored value is
 * AdditionalParameter, which must be enumerable, so set it before calling FillFrom.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
	public class CommonSqlParameters : KeyValueParameters
	{
		public const string StoredProcedureName = "StoredProcedureName";
		public const string CommandTimeout = "CommandTimeout";

		/// <summary>
		/// The low nibble holds the simple operations, read through SimpleOpMask; the higher bits
		/// combine, so BiggerEqual is 0x50 and NotEqual is 0x30.
		/// </summary>
		[Flags]
		public enum EOperation : int
		{
			Like = 0x1,
			IsNull = 0x2,
			IsNotNull = 0x3,
			In = 0x4,
			SimpleOpMask = 0xF,

			Equal = 0x10,
			Not = 0x20,
			Bigger = 0x40,
			Smaller = 0x80,

			NotEqual = Equal | Not,
			BiggerEqual = Bigger | Equal,
			SmallerEqual = Smaller | Equal,
		}

		public object AdditionalParameter { get; set; }

		private Dictionary<string, EOperation> m_OperationsMap;

		public DataTypeInfo DataTypeInfo { get; private set; }

		public void FillFrom(ulong filterFlags, DbDataItem dataItem, Func<ulong, EOperation> setOperation = null)
		{
			if (dataItem == null)
			{
				throw new ArgumentNullException(nameof(dataItem));
			}

			Clear();
			m_OperationsMap?.Clear();

			DataTypeInfo = dataItem.DataTypeInfo;

			foreach (var item in DataTypeInfo.MapByFieldId)
			{
				// Any shared bit selects the field: filterFlags 0x6 takes ids 0x2 and 0x4.
				if ((filterFlags & item.Key) > 0 && item.Value.PropertyInfo.CanRead)
				{
					var paramName = item.Value.Attribute.FieldName;
					object paramValue;

					if (setOperation != null)
					{
						EOperation operation = setOperation(item.Key);

						if (operation != EOperation.Equal)
						{
							if (m_OperationsMap == null)
							{
								m_OperationsMap = new Dictionary<string, EOperation>();
							}

							m_OperationsMap.Add(paramName, operation);

							if (operation == EOperation.In)
							{
								if (AdditionalParameter is System.Collections.IEnumerable)
								{
									paramValue = AdditionalParameter;
								}
								else
								{
									throw new ArgumentException("For IN parameter type additional parameter must be enumerable");
								}
							}
							else
							{
								paramValue = item.Value.PropertyInfo.GetValue(dataItem, null);
							}
						}
						else
						{
							paramValue = item.Value.PropertyInfo.GetValue(dataItem, null);
						}
					}
					else
					{
						paramValue = item.Value.PropertyInfo.GetValue(dataItem, null);
					}

					// If two selected ids carry the same field name, the second Add throws
					// ArgumentException.
					Add(paramName, paramValue);
				}
			}
		}

		public EOperation GetOperation(string fieldName)
		{
			if (m_OperationsMap != null && m_OperationsMap.ContainsKey(fieldName))
			{
				return m_OperationsMap[fieldName];
			}

			return EOperation.Equal;
		}

		public ulong FieldsForReading { get; set; }

		public ulong SetFieldsForReading()
		{
			return FieldsForReading;
		}

		public string TransactionId { get; set; }

		public CommonSqlParameters()
		{
		}
	}
}
