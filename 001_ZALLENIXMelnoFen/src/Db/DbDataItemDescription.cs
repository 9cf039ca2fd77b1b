/*
 * Pairs a property with its DbFieldAttribute and an optional ParamFieldAttribute, and derives the
 * names used for the column and for the parameter.
 */
using ZALLENIX.MelnoFen.Attributes;
using System.Reflection;

namespace ZALLENIX.MelnoFen.Db
{
	public class DbDataItemDescription
	{
		private DbFieldAttribute m_attribute;
		private readonly ParamFieldAttribute m_paramFieldAttribute;
		private PropertyInfo m_propertyInfo;

		public DbDataItemDescription(DbFieldAttribute attribute, ParamFieldAttribute paramFieldAttribute, PropertyInfo propertyInfo)
		{
			m_attribute = attribute;
			m_paramFieldAttribute = paramFieldAttribute;
			m_propertyInfo = propertyInfo;
		}

		/// <summary>
		/// Without a DbFieldAttribute the name reads "NotDefined".
		/// </summary>
		public string FieldName
		{
			get
			{
				if (m_attribute != null)
				{
					return m_attribute.FieldName;
				}
				return "NotDefined";
			}
		}

		/// <summary>
		/// Falls back to FieldName, so a property with neither attribute gets "NotDefined" here as
		/// well.
		/// </summary>
		public string ParamName
		{
			get
			{
				if (m_paramFieldAttribute != null)
				{
					return m_paramFieldAttribute.Name;
				}
				return FieldName;
			}
		}

		public DbFieldAttribute Attribute
		{
			get { return m_attribute; }
		}

		public PropertyInfo PropertyInfo
		{
			get { return m_propertyInfo; }
		}
	}
}
