/*
 * Builds the comma-separated GROUP BY list from field ids of DbDataItem types. Each GroupByItem
 * looks up the field's name and property type when it is created, so Add throws
 * KeyNotFoundException for an id unknown to the item's DataTypeInfo. Unlike FieldNamesBuilder, Add
 * neither registers the item with TableNamesBuilder nor checks for repeated ids. Generate renders
 * items in insertion order. Reference items use the name of the field RefFieldId points to,
 * optionally transformed. The rest pass through TableNamesBuilder.GetFieldName when a builder was
 * given, and are otherwise used as bare names.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db
{
    public class GroupByBuilder
    {
        public enum EFieldType
        {
            Default = 0,
            Reference = 1,
        }

        private class GroupByItem
        {
            public GroupByItem(ulong fieldId, DbDataItem dataItem)
            {
                DataTypeInfo = dataItem.DataTypeInfo;
                DbDataItemDescription dataItemDescription = DataTypeInfo.MapByFieldId[fieldId];
                FieldName = dataItemDescription.FieldName;
                FieldType = dataItemDescription.PropertyInfo.PropertyType;
            }

            /// <summary>
            /// Chains to the first constructor, so fieldId must be registered even for a Reference
            /// item, whose name Generate then replaces.
            /// </summary>
            public GroupByItem(ulong fieldId, DbDataItem datatItem, EFieldType fieldType = EFieldType.Default, ulong refFieldId = 0)
                :
            this(fieldId, datatItem)
            {
                EFieldType = fieldType;
                RefFieldId = refFieldId;
            }

            public DataTypeInfo DataTypeInfo { get; }
            public string FieldName { get; }
            public Type FieldType { get; }
            public EFieldType EFieldType { get; }
            public ulong RefFieldId { get; }
        }

        private readonly TableNamesBuilder m_TableNamesBuilder;
        private readonly List<GroupByItem> m_GroupByFields = new List<GroupByItem>();

        public GroupByBuilder(TableNamesBuilder tableNamesBuilder)
        {
            m_TableNamesBuilder = tableNamesBuilder;
        }

        /// <summary>
        /// Fields are kept in call order, which becomes the order of the generated list.
        /// </summary>
        public void Add(ulong fieldId, DbDataItem dataItem, EFieldType fieldType = EFieldType.Default, ulong refFieldId = 0)
        {
            var item = new GroupByItem(fieldId, dataItem, fieldType, refFieldId);
            m_GroupByFields.Add(item);
        }

        public void Add(ulong fieldId, DbDataItem dataItem, ulong refFieldId)
        {
            Add(fieldId, dataItem, EFieldType.Reference, refFieldId);
        }

        /// <summary>
        /// Returns an empty string when no fields were added; IsActive tells callers this
        /// beforehand.
        /// </summary>
        public string Generate(WhereBuilder.TransformValueHandler transformValueHandler = null)
        {
            string sqlFieldNames = string.Empty;

            foreach (var item in m_GroupByFields)
            {
                if (sqlFieldNames.Length > 0)
                {
                    sqlFieldNames += ", ";
                }

                string sqlFieldName = item.FieldName;

                if (item.EFieldType == EFieldType.Reference)
                {
                    // Unlike FieldNamesBuilder, a reference here emits no alias: Add(idA, item,
                    // idB) renders only the name of idB, possibly transformed.
                    var dataItemDescription = item.DataTypeInfo.MapByFieldId[item.RefFieldId];
                    sqlFieldName = dataItemDescription.FieldName;
                    var fieldType = dataItemDescription.PropertyInfo.PropertyType;
                    if (transformValueHandler != null)
                    {
                        sqlFieldName = transformValueHandler(fieldType, sqlFieldName);
                    }
                    sqlFieldName = $"{sqlFieldName}";
                }
                else if (m_TableNamesBuilder != null)
                {
                    sqlFieldName = m_TableNamesBuilder.GetFieldName(sqlFieldName, item.DataTypeInfo, false);
                }
                sqlFieldNames += sqlFieldName;
            }

            return sqlFieldNames;
        }

        public bool IsActive
        {
            get
            {
                return m_GroupByFields.Count > 0;
            }
        }

        /// <summary>
        /// Exposes the builder shared with the other builders of one SqlBuildingParameters.
        /// </summary>
        public TableNamesBuilder TableNamesBuilder
        {
            get { return m_TableNamesBuilder; }
        }
    }
}
