/*
 * Builds the text of an SQL condition from a list of instructions in postfix order.
 * SimpleExpression operands compare one field of a data item with a value, and
 * OperationInstruction entries join the two latest results with AND or OR. Callers add expressions
 * and joins, combine them with AddOperation, and then call Generate, which evaluates the list with
 * a stack. Values go into the caller's KeyValueParameters as named parameters, or are written
 * inline as literals after UseValuesInsteadOfParameters(true, ...). Column names and aliases come
 * from the shared TableNamesBuilder, which also receives the tables used and handles left outer
 * joins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALLENIX.MelnoFen.Db {
    public class WhereBuilder {
        #region types

        public delegate string TransformValueHandler(Type valueType, string fieldName);

        /// <summary>
        /// Turns a raw property value into the literal SQL text used when values are written inline
        /// instead of bound as parameters.
        /// </summary>
        public delegate string ConvertDataValueToStringHandler(object value);

        /// <summary>
        /// Base of the entries in the postfix list; InstructionType tells Generate whether to push
        /// the entry as an operand or to combine the stack with an operation.
        /// </summary>
        private class Instruction {
            #region public types

            public enum EInstructionType {
                None,
                Operand,
                Operation
            };

            #endregion;

            #region constructor/destructor

            protected Instruction(EInstructionType instructionType) {
                m_instructionType = instructionType;
            }

            #endregion;

            #region public properties

            public EInstructionType InstructionType {
                get {
                    return m_instructionType;
                }
            }

            #endregion;

            #region private fields

            private readonly EInstructionType m_instructionType;

            #endregion;
        }

        private class OperationInstruction: Instruction {
            #region constructor/destructor

            public OperationInstruction(EOperation operation): base(EInstructionType.Operation) {
                m_operation = operation;
            }

            #endregion;

            #region public methods

            /// <summary>
            /// Maps the operation to its SQL keyword; None yields the placeholder "NotDefined", and
            /// an unknown value throws.
            /// </summary>
            public string Generate() {
                string operationString = "NotDefined";

                switch (m_operation) {
                    case EOperation.None:
                        break;
                    case EOperation.And:
                        operationString = "AND";
                        break;
                    case EOperation.Or:
                        operationString = "OR";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return operationString;
            }

            #endregion;

            #region public properties

            public EOperation Operation {
                get {
                    return m_operation;
                }
            }

            #endregion;

            #region private fields

            private readonly EOperation m_operation;

            #endregion;
        }

        /// <summary>
        /// One comparison on one field of a data item. The constructors decide where the right-hand
        /// side comes from: the item's current property value, an enumerable, an inline string or
        /// an inline object. m_expressionValue is bound as a parameter, while
        /// m_constExpressionValue is written into the SQL text.
        /// </summary>
        private class SimpleExpression: Instruction {
            #region constructor/destructor

            public SimpleExpression (ulong fieldId, ESimpleOperation simpleOperation, DbDataItem dataItem)
                : base(EInstructionType.Operand) {
                m_fieldId = fieldId;
                m_simpleOperation = simpleOperation;
                m_dataTypeInfo = dataItem.DataTypeInfo;

                // The property value is read at construction, so later changes to the data item
                // don't alter the parameter value that is generated.
                var dataItemDescription = m_dataTypeInfo.MapByFieldId[fieldId];
                m_expressionValue = dataItemDescription.PropertyInfo.GetValue(dataItem, null);
            }

            public SimpleExpression (ulong fieldId, ESimpleOperation simpleOperation, DbDataItem dataItem, IEnumerable expressionValue)
                : base(EInstructionType.Operand) {
                m_fieldId = fieldId;
                m_simpleOperation = simpleOperation;
                m_expressionValue = expressionValue;
                m_dataTypeInfo = dataItem.DataTypeInfo;
            }

            /// <summary>
            /// The cast to object selects the object constructor; without it a string would bind to
            /// the IEnumerable overload, because string implements IEnumerable and that parameter
            /// type is more specific.
            /// </summary>
            public SimpleExpression(ulong fieldId, ESimpleOperation simpleOperation, DbDataItem dataItem, string constExpressionValue, bool isStringData)
                : this(fieldId, simpleOperation, dataItem, (object)constExpressionValue) {
                m_isStringData = isStringData;
            }

            public SimpleExpression (ulong fieldId, ESimpleOperation simpleOperation, DbDataItem dataItem, object constExpressionValue)
                : base(EInstructionType.Operand) {
                m_fieldId = fieldId;
                m_simpleOperation = simpleOperation;
                m_constExpressionValue = constExpressionValue;
                m_dataTypeInfo = dataItem.DataTypeInfo;
            }

            #endregion;

            #region public methods

            /// <summary>
            /// Builds "field op value"; the TableNamesBuilder property must be set first, since it
            /// resolves the column name and may qualify it with an alias.
            /// </summary>
            public string Generate(KeyValueParameters parameters) {
                string simpleOperation;
                var paramIndicator = "ParNotDefined";
                string fieldName = "NotDefined";

                if (m_tableNamesBuilder == null) {
                    throw new ArgumentNullException("m_tableNamesBuilder");
                }

                if (m_dataTypeInfo != null) {
                    if (m_dataTypeInfo.MapByFieldId != null && m_dataTypeInfo.MapByFieldId.ContainsKey(m_fieldId)) {
                        var dataItemDescription = m_dataTypeInfo.MapByFieldId[m_fieldId];
                        // The parameter name comes from the field's ParamName and falls back to
                        // the resolved column name when that is empty.
                        paramIndicator = dataItemDescription.ParamName;
                        if (!string.IsNullOrEmpty(dataItemDescription.FieldName)) {
                            fieldName = dataItemDescription.FieldName;
                        }
                        fieldName = m_tableNamesBuilder.GetFieldName(fieldName, m_dataTypeInfo, false);
                        if (string.IsNullOrEmpty(paramIndicator)) {
                            paramIndicator = fieldName;
                        }
                    }
                }

                var parameterPrefix = string.Empty;
                if (parameters != null) {
                    parameterPrefix = parameters.ParamPrefix.ToString();
                }

                // Example: prefix "@" and ParamName "Id" give "@Id_W".
                var sqlParamId = string.Format("{0}{1}{2}", parameterPrefix, paramIndicator, WhereParameterSuffix);

                var simpleLocalOperation = m_simpleOperation;
                // With no value at all, Equal and NotEqual become IS NULL and IS NOT NULL, because
                // "= NULL" matches nothing in SQL; other operators are kept as they are.
                if (m_expressionValue == null && m_constExpressionValue == null) {
                    if (m_simpleOperation == ESimpleOperation.Equal) {
                        simpleLocalOperation = ESimpleOperation.IsNull;
                    } else if (m_simpleOperation == ESimpleOperation.NotEqual) {
                        simpleLocalOperation = ESimpleOperation.IsNotNull;
                    }
                }

                // Inline values: a char is single-quoted; a string that isn't flagged as string
                // data and contains TO_DATE or DATETIME is taken as a ready SQL expression; other
                // strings are quoted with inner quotes doubled; anything else, such as
                // FieldNameString or a number, goes through ToString.
                if (m_constExpressionValue != null) {
                    if (m_constExpressionValue is char) {
                        sqlParamId = "'" + m_constExpressionValue + "'";
                    } else if (m_constExpressionValue is string) {
                        var s = ((string)m_constExpressionValue);
                        if (!m_isStringData && (s.Contains("TO_DATE") || s.Contains("DATETIME"))) {
                            sqlParamId = s;
                        } else {
                            sqlParamId = "'" + EscapeDbString(m_constExpressionValue.ToString()) + "'";
                            // Restores a trailing LIKE escape clause that the quoting doubled: the
                            // value abc% ESCAPE '\' first becomes 'abc% ESCAPE ''\''' and then
                            // 'abc%' ESCAPE '\'.
                            sqlParamId = sqlParamId.Replace(" ESCAPE ''\\'''", "' ESCAPE '\\'");
                        }
                    } else {
                        sqlParamId = m_constExpressionValue.ToString();
                    }
                }


                // Operators that take no bound value clear sqlParamId, which sends them to the
                // two-part "field op" format below.
                switch (simpleLocalOperation) {
                    case ESimpleOperation.IsNull:
                        simpleOperation = "IS NULL";
                        sqlParamId = null;
                        break;
                    case ESimpleOperation.IsNotNull:
                        simpleOperation = "IS NOT NULL";
                        sqlParamId = null;
                        break;
                    case ESimpleOperation.Like:
                        simpleOperation = "LIKE";
                        break;
                    // SpecialIn and InQuery write the whole ToString text of the expression value
                    // inside IN ( ) unchanged.
                    case ESimpleOperation.SpecialIn: {
                        var expressions = (m_expressionValue).ToString();
                        simpleOperation = string.Format("IN ({0})", expressions);
                        sqlParamId = null;
                    }
                        break;
                    case ESimpleOperation.In:
                    case ESimpleOperation.NotIn: {
                        var expressions = string.Empty;
                        // Each element's ToString is joined with ", " and not quoted; example: 1,
                        // 2, 3 give "IN (1, 2, 3)", and a value that isn't enumerable gives "IN
                        // ()".
                        var ens = m_expressionValue as IEnumerable;
                        if (ens != null) {
                            foreach (var expValue in ens) {
                                if (expressions.Length > 0) {
                                    expressions += ", ";
                                }
                                expressions += expValue.ToString();
                            }
                        }
                        simpleOperation = string.Format(simpleLocalOperation == ESimpleOperation.NotIn ? "NOT IN ({0})" : "IN ({0})", expressions);
                        sqlParamId = null;
                    }
                        break;
                    case ESimpleOperation.InQuery: {
                        var expressions = (m_expressionValue).ToString();
                        simpleOperation = string.Format("IN ({0})", expressions);
                        sqlParamId = null;
                    }
                        break;
                    case ESimpleOperation.Equal:
                        simpleOperation = "=";
                        break;
                    case ESimpleOperation.NotEqual:
                        simpleOperation = "<>";
                        break;
                    case ESimpleOperation.Bigger:
                        simpleOperation = ">";
                        break;
                    case ESimpleOperation.BiggerOrEqual:
                        simpleOperation = ">=";
                        break;
                    case ESimpleOperation.Smaller:
                        simpleOperation = "<";
                        break;
                    case ESimpleOperation.SmallerOrEqual:
                        simpleOperation = "<=";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                string result;
                if (string.IsNullOrEmpty(sqlParamId)) {
                    result = string.Format("{0} {1}", fieldName, simpleOperation);
                } else {
                    // Inline constants need no parameter entry; with no parameters collection the
                    // name is still written, but no value is stored.
                    if (parameters != null && m_constExpressionValue == null) {
                        // another condition on the same field with another value gets its own parameter
                        var baseParamId = sqlParamId;
                        // Tries base, base1, base2 and so on until a name is free or already holds
                        // an equal value. Example: Id = 5 then Id = 7 store "@Id_W" = 5 and
                        // "@Id_W1" = 7, while a second Id = 5 reuses "@Id_W".
                        for (var index = 1; parameters.ContainsKey(sqlParamId) && !Equals(parameters[sqlParamId], m_expressionValue); index++) {
                            sqlParamId = baseParamId + index;
                        }
                        if (!parameters.ContainsKey(sqlParamId)) {
                            parameters.Add(sqlParamId, m_expressionValue);
                        }
                    }
                    result = string.Format("{0} {1} {2}", fieldName, simpleOperation, sqlParamId);
                }
                return result;
            }

            /// <summary>
            /// Doubles each single quote, so it's becomes it''s.
            /// </summary>
            public string EscapeDbString(string text) {
                var builder = new StringBuilder();
                foreach (char ch in text) {
                    builder.Append(ch);
                    if (ch == '\'')
                        builder.Append(ch); // double up
                }

                return builder.ToString();
            }

            #endregion;

            #region public properties

            public object ExpressionValue {
                get {
                    return m_expressionValue;
                }
            }

            public ulong FieldId {
                get {
                    return m_fieldId;
                }
            }

            public ESimpleOperation SimpleOperation {
                get {
                    return m_simpleOperation;
                }
            }

            /// <summary>
            /// Must be assigned before Generate, which throws ArgumentNullException while it is
            /// null; every Add method of WhereBuilder assigns it.
            /// </summary>
            public TableNamesBuilder TableNamesBuilder {
                get {
                    return m_tableNamesBuilder;
                }
                set {
                    m_tableNamesBuilder = value;
                }
            }

            #endregion;

            #region private fields

            /// <summary>
            /// Appended to every parameter name built by Generate.
            /// </summary>
            private const string WhereParameterSuffix = "_W";
            private readonly object m_constExpressionValue;
            private readonly DataTypeInfo m_dataTypeInfo;
            private readonly object m_expressionValue;
            private readonly bool m_isStringData;
            private readonly ulong m_fieldId;
            private readonly ESimpleOperation m_simpleOperation;
            private TableNamesBuilder m_tableNamesBuilder;

            #endregion;
        }

        /// <summary>
        /// Carries a right-hand column name for join conditions. Being a plain object rather than a
        /// string or IEnumerable, it reaches the inline-object constructor and is written through
        /// ToString without quotes.
        /// </summary>
        private class FieldNameString {
            #region constructor/destructor

            public FieldNameString(string fieldNameRight) {
                m_fieldNameRight = fieldNameRight;
            }

            #endregion;

            #region public methods

            public override string ToString() {
                return m_fieldNameRight;
            }

            #endregion;

            #region public properties

            public string FieldNameRight {
                get {
                    return m_fieldNameRight;
                }
            }

            #endregion;

            #region private fields

            private readonly string m_fieldNameRight;

            #endregion;
        }

        /// <summary>
        /// Default adds the join equality to this builder's condition; LeftOuter hands the join to
        /// the TableNamesBuilder; InternLeftOuter is what the TableNamesBuilder passes to its own
        /// builder, so that the equality lands in the ON clause.
        /// </summary>
        public enum EJoinType {
            Default,
            LeftOuter,
            InternLeftOuter
        };

        public enum EOperation {
            None,
            And,
            Or
        };

        public enum ESimpleOperation {
            None,
            Equal,
            NotEqual,
            Bigger,
            Smaller,
            BiggerOrEqual,
            SmallerOrEqual,
            Like,
            In,
            NotIn,
            IsNull,
            IsNotNull,
            SpecialIn,
            InQuery
        };

        #endregion;

        #region constructor/destructor

        /// <summary>
        /// The builder is shared with every expression added; when it is null, tables aren't
        /// registered and generating any expression throws.
        /// </summary>
        public WhereBuilder(TableNamesBuilder tableNamesBuilder) {
            m_tableNamesBuilder = tableNamesBuilder;
        }

        #endregion;

        #region public methods

        /// <summary>
        /// In parameter mode the property value is bound later as a parameter. In value mode it is
        /// converted now and written inline, with isStringData set for raw strings, so only
        /// converted non-string values can pass through as TO_DATE/DATETIME expressions. The item's
        /// table is registered as well.
        /// </summary>
        public void AddExpression(ulong fieldId, DbDataItem dataItem, ESimpleOperation simpleOperation = ESimpleOperation.Equal) {
            SimpleExpression simpleExpression;
            if (m_useParameters) {
                simpleExpression = new SimpleExpression(fieldId, simpleOperation, dataItem);
            } else {
                var dataItemDescription = dataItem.DataTypeInfo.MapByFieldId[fieldId];
                var dataValue = dataItemDescription.PropertyInfo.GetValue(dataItem, null);
                var dataValueString = m_dbConvertor(dataValue);
                simpleExpression = new SimpleExpression(fieldId, simpleOperation, dataItem, dataValueString, dataValue is string);
            }
            simpleExpression.TableNamesBuilder = m_tableNamesBuilder;

            m_instructions.Add(simpleExpression);
            if (m_tableNamesBuilder != null) {
                m_tableNamesBuilder.Add(dataItem);
            }
        }

        /// <summary>
        /// Writes dataValue into the SQL text as it is. Unlike the first overload, this one doesn't
        /// register the table, so the table must already be in the TableNamesBuilder, or the field
        /// name comes out as "Error".
        /// </summary>
        public void AddExpression(ulong fieldId, DbDataItem dataItem, ESimpleOperation simpleOperation, object dataValue) {
            var simpleExpression = new SimpleExpression(fieldId, simpleOperation, dataItem, dataValue);
            simpleExpression.TableNamesBuilder = m_tableNamesBuilder;
            m_instructions.Add(simpleExpression);
        }

        /// <summary>
        /// Serves In, NotIn, SpecialIn and InQuery lists, and is also chosen for any string
        /// argument, since string is IEnumerable; operators that bind a value store it as a
        /// parameter. The table isn't registered here either.
        /// </summary>
        public void AddExpression(ulong fieldId, DbDataItem dataItem, ESimpleOperation simpleOperation, IEnumerable expressionValue) {
            var simpleExpression = new SimpleExpression(fieldId, simpleOperation, dataItem, expressionValue);
            simpleExpression.TableNamesBuilder = m_tableNamesBuilder;
            m_instructions.Add(simpleExpression);
        }

        /// <summary>
        /// Both items need a table name and an alias. The right column name is resolved now,
        /// qualified if duplicated, and becomes the inline right side of "left = right"; the left
        /// side is resolved at Generate.
        /// </summary>
        public void AddJoin(ulong fieldIdLeft, DbDataItem dataItemLeft, ulong fieldIdRight, DbDataItem dataItemRight, EJoinType joinType = EJoinType.Default) {
            #region Check attributes

            if (dataItemRight == null) {
                throw new ArgumentNullException("dataItemRight");
            }

            if (string.IsNullOrEmpty(dataItemRight.DataTypeInfo.TableName) || string.IsNullOrEmpty(dataItemRight.DataTypeInfo.TableAlias)) {
                throw new ArgumentException(string.Format("You must define table name and table alias for data type {0}", dataItemRight.GetType().Name));
            }

            if (string.IsNullOrEmpty(dataItemLeft.DataTypeInfo.TableName) || string.IsNullOrEmpty(dataItemLeft.DataTypeInfo.TableAlias)) {
                throw new ArgumentException(string.Format("You must define table name and table alias for data type {0}", dataItemLeft.GetType().Name));
            }

            #endregion;

            if (m_tableNamesBuilder != null) {
                m_tableNamesBuilder.Add(dataItemLeft);
                m_tableNamesBuilder.Add(dataItemRight);
                string fieldNameRight = m_tableNamesBuilder.GetFieldName(fieldIdRight, dataItemRight.DataTypeInfo, false);

                // A left outer join adds nothing to this condition; its equality goes into the ON
                // clause built by the TableNamesBuilder.
                if (joinType == EJoinType.LeftOuter) {
                    m_tableNamesBuilder.AddJoin(fieldIdLeft, dataItemLeft, fieldIdRight, dataItemRight, joinType);
                }

                if (joinType == EJoinType.Default || joinType == EJoinType.InternLeftOuter) {
                    var fieldNameString = new FieldNameString(fieldNameRight);

                    var simpleExpression = new SimpleExpression(fieldIdLeft, ESimpleOperation.Equal, dataItemLeft,
                        fieldNameString);
                    simpleExpression.TableNamesBuilder = m_tableNamesBuilder;
                    m_instructions.Add(simpleExpression);

                    // Each join after the first instruction is ANDed with what precedes it, so a
                    // chain of joins needs no AddOperation calls.
                    if (m_instructions.Count > 1) {
                        AddOperation(EOperation.And);
                    }
                }
            }
        }

        /// <summary>
        /// The operation combines the top two results at Generate; with fewer than two instructions
        /// in the list it is dropped, so the list never starts with an operation.
        /// </summary>
        public void AddOperation(EOperation operation) {
            if (m_instructions.Count > 1) {
                var operationInstruction = new OperationInstruction(operation);
                m_instructions.Add(operationInstruction);
            }
        }

        /// <summary>
        /// Operands push their SQL text, and an operation pops the top two and pushes "earlier op
        /// later". Example: A, B, Or, C, And gives "(A OR B) AND C". An empty list fails on the
        /// final Pop with InvalidOperationException.
        /// </summary>
        public string Generate(KeyValueParameters parameters) {
            var stack = new Stack<string>();

            #region check if we use different operations in expression

            // Detects whether both AND and OR occur; if so, each OR result is wrapped in
            // parentheses, since SQL binds AND tighter than OR and would otherwise regroup the
            // list.
            var duplicateOperations = false;
            var firstOperation = EOperation.None;
            foreach (var instruction in m_instructions) {
                if (instruction.InstructionType == Instruction.EInstructionType.Operation) {
                    var operationInstruction = (OperationInstruction)instruction;
                    if (firstOperation == EOperation.None) {
                        firstOperation = operationInstruction.Operation;
                    }
                    if (firstOperation != operationInstruction.Operation) {
                        duplicateOperations = true;
                        break;
                    }
                    firstOperation = operationInstruction.Operation;
                }
            }

            #endregion;

            for (int i = 0; i < m_instructions.Count; i++) {
                Instruction instruction = m_instructions[i];
                if (instruction.InstructionType == Instruction.EInstructionType.Operand) {
                    var simpleExpression = (SimpleExpression)instruction;
                    string translatedExpression = simpleExpression.Generate(parameters);
                    stack.Push(translatedExpression);
                } else if (instruction.InstructionType == Instruction.EInstructionType.Operation) {
                    var operationInstruction = (OperationInstruction)instruction;

                    string operation = operationInstruction.Generate();

                    string expression;
                    // Lists of more than three entries may need parentheses; exactly three entries
                    // means one operation over two operands; other shapes, such as an operation
                    // without two operands, throw.
                    if (m_instructions.Count > 3 && stack.Count >= 2) {
                        string leftOperand = stack.Pop();
                        string rightOperand = stack.Pop();

                        if (duplicateOperations && operationInstruction.Operation != EOperation.And) {
                            expression = string.Format("({0} {1} {2})", rightOperand, operation, leftOperand);
                        } else {
                            expression = string.Format("{0} {1} {2}", rightOperand, operation, leftOperand);
                        }
                    } else if (m_instructions.Count == 3 && stack.Count == 2) {
                        string leftOperand = stack.Pop();
                        string rightOperand = stack.Pop();

                        expression = string.Format("{0} {1} {2}", rightOperand, operation, leftOperand);
                    } else if (m_instructions.Count == 1 &&
                               stack.Count == 1) {
                        expression = stack.Pop();
                    } else {
                        throw new ArgumentException("Wrong expression construction");
                    }

                    stack.Push(expression);
                }
            }

            return stack.Pop();
        }

        /// <summary>
        /// true writes values inline through dbConvertor for expressions added afterwards by the
        /// first AddExpression overload; false goes back to parameters and drops the converter.
        /// </summary>
        public void UseValuesInsteadOfParameters(bool set, ConvertDataValueToStringHandler dbConvertor) {
            m_useParameters = !set;
            if (set) {
                m_dbConvertor = dbConvertor;
            } else {
                m_dbConvertor = null;
            }
        }

        #endregion;

        #region public properties

        public bool IsActive {
            get {
                return m_instructions.Count > 0;
            }
        }

        public TableNamesBuilder NamesBuilder {
            get {
                return m_tableNamesBuilder;
            }
        }

        public bool UseParameters {
            get {
                return m_useParameters;
            }
        }

        #endregion;

        #region private fields

        private readonly TableNamesBuilder m_tableNamesBuilder;
        private ConvertDataValueToStringHandler m_dbConvertor;
        /// <summary>
        /// Operands and operations in postfix order, appended by the Add methods and read in
        /// sequence by Generate.
        /// </summary>
        private readonly List<Instruction> m_instructions = new List<Instruction>();
        private bool m_useParameters = true;

        #endregion;
    }
}
