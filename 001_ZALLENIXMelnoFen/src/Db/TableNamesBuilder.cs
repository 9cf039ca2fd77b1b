/*
 * Collects the distinct tables a query touches and writes the table list for the SQL text, with
 * aliases once two or more tables are present. WhereBuilder registers tables through Add and asks
 * GetFieldName for column names. A column name that occurs in more than one registered table is
 * then qualified with its table alias. One left outer join between a fixed pair of tables is
 * recorded through AddJoin. Its ON condition is kept in an internal WhereBuilder that shares this
 * instance. Generate emits the plain tables separated by commas, followed by that join clause.
 */
using System;
using System.Collections.Generic;

namespace ZALLENIX.MelnoFen.Db {
    public class TableNamesBuilder {
        #region private fields

        /// <summary>
        /// Field names found in more than one registered table, each mapped to how often
        /// GetFieldName has qualified it since the last ClearDuplicateFieldUsage; keys are only
        /// ever added, never removed.
        /// </summary>
        private readonly Dictionary<string, int> m_DuplicateFields = new Dictionary<string, int>();
        /// <summary>
        /// Registered tables keyed by table name; the first data item added under a name is kept
        /// and supplies that table's alias.
        /// </summary>
        private readonly Dictionary<string, DbDataItem> m_TablesMap = new Dictionary<string, DbDataItem>();
        private WhereBuilder m_OuterJoinBuilder;
        /// <summary>
        /// Left and right tables of the single outer join; both are left out of the plain comma
        /// list in Generate and written in the JOIN clause instead.
        /// </summary>
        private string m_JoinTable;
        private string m_JoinTableOn;
        private bool m_IsActive = true;

        #endregion;

        #region public methods

        public void Add(DbDataItem dataItem)
        {
            if (dataItem == null)
            {
                throw new ArgumentNullException("dataItem");
            }

            var tableName = dataItem.DataTypeInfo.TableName;
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException(string.Format("You must define table name for type {0}", dataItem.GetType().Name));
            }

            // A repeated table name is ignored, so each table appears once in the list; duplicate
            // field names are recomputed only when a new table arrives, since only then can new
            // duplicates appear.
            if (!m_TablesMap.ContainsKey(tableName))
            {
                m_TablesMap[tableName] = dataItem;
                FindDuplicateFieldsName();
            }
        }

        /// <summary>
        /// The internal builder is created on the first call of any join type, but only LeftOuter
        /// is recorded; other types leave the state otherwise unchanged.
        /// </summary>
        internal void AddJoin(ulong fieldIdLeft, DbDataItem dataItemLeft, ulong fieldIdRight, DbDataItem dataItemRight, WhereBuilder.EJoinType joinType)
        {
            if (m_OuterJoinBuilder == null)
            {
                m_OuterJoinBuilder = new WhereBuilder(this);
            }

            if (m_OuterJoinBuilder != null)
            {
                if (joinType == WhereBuilder.EJoinType.LeftOuter)
                {
                    var tableNameLeft = dataItemLeft.DataTypeInfo.TableName;
                    // Every outer join must reuse the same left table and the same right table,
                    // and the two must differ; repeating a left outer join on the same pair adds
                    // another ON condition.
                    if (m_JoinTable != null && m_JoinTable != tableNameLeft)
                    {
                        throw new ArgumentException("Outer join could be between two tables only. But you use first " + m_JoinTable + " and " + tableNameLeft);
                    }
                    m_JoinTable = tableNameLeft;

                    var tableNameRight = dataItemRight.DataTypeInfo.TableName;
                    if (m_JoinTableOn != null && m_JoinTableOn != tableNameRight)
                    {
                        throw new ArgumentException("Outer join could be between two tables only. But you use " + m_JoinTableOn + " and " + tableNameRight + " and " + m_JoinTable);
                    }
                    m_JoinTableOn = tableNameRight;

                    if (m_JoinTableOn != null && m_JoinTable == m_JoinTableOn)
                    {
                        throw new ArgumentException("Outer join could be between two different tables only. But you use " + m_JoinTable + " and " + m_JoinTableOn);
                    }


                    // Passing InternLeftOuter makes the internal builder add the equality
                    // condition itself; passing LeftOuter would route the call straight back here.
                    m_OuterJoinBuilder.AddJoin(fieldIdLeft, dataItemLeft, fieldIdRight, dataItemRight, WhereBuilder.EJoinType.InternLeftOuter);
                }
            }
        }

        /// <summary>
        /// Example: ORDERS (o), ITEMS (i) and SHIPS (s), with a left outer join from ITEMS to
        /// SHIPS, give "ORDERS o, ITEMS i LEFT OUTER JOIN SHIPS s ON (...)"; the plain tables
        /// follow dictionary enumeration order, and the ON conditions may add entries to sqlParam.
        /// </summary>
        public string Generate(KeyValueParameters sqlParam)
        {
            var tableNamesResult = string.Empty;

            foreach (var tablePair in m_TablesMap)
            {
                if (m_JoinTable != tablePair.Key && m_JoinTableOn != tablePair.Key)
                {
                    if (tableNamesResult.Length > 0)
                    {
                        tableNamesResult += ", ";
                    }

                    tableNamesResult += GetTableNameWithAlias(tablePair.Key, tablePair.Value);
                }
            }

            // The join clause needs both join tables; WhereBuilder.AddJoin registers both through
            // Add before it records the join, so the lookups below find them.
            if (m_OuterJoinBuilder != null && !string.IsNullOrEmpty(m_JoinTable) && !string.IsNullOrEmpty(m_JoinTableOn))
            {
                var dataItemLeft = m_TablesMap[m_JoinTable];
                var dataItemRight = m_TablesMap[m_JoinTableOn];

                var tableNameLeft = GetTableNameWithAlias(m_JoinTable, dataItemLeft);
                var tableNameRight = GetTableNameWithAlias(m_JoinTableOn, dataItemRight);

                var ons = m_OuterJoinBuilder.Generate(sqlParam);

                if (tableNamesResult.Length > 0)
                {
                    tableNamesResult += ", ";
                }

                tableNamesResult += tableNameLeft + " LEFT OUTER JOIN " + tableNameRight + " ON (" + ons + ")";
            }

            return tableNamesResult;
        }

        private string GetTableNameWithAlias(string tableName, DbDataItem dataItem)
        {
            string result;
            // An alias is required only once more than one table is registered; a lone table is
            // written by its bare name.
            if (m_TablesMap.Count > 1)
            {
                if (string.IsNullOrEmpty(dataItem.DataTypeInfo.TableAlias))
                {
                    throw new ArgumentException("For class " + dataItem.GetType().Name + ", you must define db table alias");
                }
                result = tableName + " " + dataItem.DataTypeInfo.TableAlias;
            }
            else
            {
                result = tableName;
            }
            return result;
        }

        /// <summary>
        /// Resolves the column name from the field id, then qualifies it as the string overload
        /// does; returns the literal "Error" when the type's table was never added.
        /// </summary>
        public string GetFieldName(ulong fieldId, DataTypeInfo dataTypeInfo, bool useDbFieldDeclaration)
        {
            var result = "Error";

            if (m_TablesMap.ContainsKey(dataTypeInfo.TableName))
            {
                var dataItemDescription = dataTypeInfo.MapByFieldId[fieldId];
                result = GetFieldName(dataItemDescription.FieldName, dataTypeInfo, useDbFieldDeclaration);
            }

            return result;
        }

        /// <summary>
        /// Resets each usage counter to zero but keeps the duplicate names; the keys are copied
        /// first so the dictionary isn't modified while it is being enumerated.
        /// </summary>
        public void ClearDuplicateFieldUsage()
        {
            #region Not suppored - several Where parameters for the same field

            var keys = new List<string>();

            foreach (var v in m_DuplicateFields)
            {
                keys.Add(v.Key);
            }

            foreach (var key in keys)
            {
                m_DuplicateFields[key] = 0;
            }

            #endregion;
        }

        public string GetFieldName(string fieldName, DataTypeInfo dataTypeInfo, bool useDbFieldDeclaration)
        {
            var result = "Error";

            if (m_TablesMap.ContainsKey(dataTypeInfo.TableName))
            {
                #region generate full field name with DB field declaration

                // Example: with ID in both ORDERS (o) and ITEMS (i), a call for ITEMS gives
                // "i.ID", or "i.ID AS i_ID" when useDbFieldDeclaration is set; non-duplicate names
                // stay bare, and each qualified call increments the counter.
                if (m_DuplicateFields.ContainsKey(fieldName))
                {
                    result = dataTypeInfo.TableAlias + "." + fieldName;
                    if (useDbFieldDeclaration)
                    {
                        result += " AS " + dataTypeInfo.TableAlias + "_" + fieldName;
                    }
                    m_DuplicateFields[fieldName]++;
                }
                else
                {
                    result = fieldName;
                }

                #endregion;
            }
            return result;
        }

        #endregion;

        #region private methods

        /// <summary>
        /// Runs only with two or more tables; a name is marked as duplicate when an earlier
        /// enumerated table already had it. Example: ORDERS{ID, DATE} and ITEMS{ID, QTY} mark only
        /// ID.
        /// </summary>
        private void FindDuplicateFieldsName()
        {
            if (m_TablesMap.Count > 1)
            {
                var previousFields = new Dictionary<string, DbDataItem>();

                foreach (var tablePair in m_TablesMap)
                {
                    var currentFields = tablePair.Value.DataTypeInfo.MapByName;
                    foreach (var currentField in currentFields)
                    {
                        string currentFieldName = currentField.Key;
                        if (previousFields.ContainsKey(currentFieldName))
                        {
                            if (!m_DuplicateFields.ContainsKey(currentFieldName))
                            {
                                m_DuplicateFields.Add(currentFieldName, 0);
                            }
                        }
                        else
                        {
                            previousFields[currentFieldName] = tablePair.Value;
                        }
                    }
                }
            }
        }

        #endregion;

        #region public fields

        /// <summary>
        /// Once the getter sees an empty table map it latches to false, even if tables are added
        /// later, until the setter changes it; a true result needs at least one table.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (m_IsActive)
                {
                    m_IsActive = (m_TablesMap.Count > 0);
                }
                return m_IsActive;
            }
            set
            {
                m_IsActive = value;
            }
        }

        #endregion;
    }
}
