/*
 * Tests two parts of the MelnoFen library: copying a struct that holds a string into a byte
 * buffer, and building SQL WHERE clauses from attribute-mapped items. The clauses are built with
 * either inlined values or named parameters. Expressions and operations are added in postfix
 * order, with two operands and then the operation that joins them, as the expected strings show.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Xunit;
using ZALLENIX.MelnoFen;
using ZALLENIX.MelnoFen.Attributes;
using ZALLENIX.MelnoFen.Db;

namespace ToolServiceInterface.Tests
{
    public class MelnoFenTests
    {
        /// <summary>
        /// The field numbers 1 to 3 given here are the numbers AddExpression takes to pick a
        /// column.
        /// </summary>
        [DbTable("ORDERS", TableAlias = "O")]
        public class OrderItem : DbDataItem
        {
            public override DataTypeInfo DataTypeInfo { get; protected set; }

            [DbField("NAME", 1)]
            public string Name { get; set; }

            [DbField("AMOUNT", 2)]
            public int Amount { get; set; }

            [DbField("CREATED", 3)]
            public DateTime Created { get; set; }
        }

        /// <summary>
        /// Sequential layout keeps Name first and Count right after it, which the offset check
        /// below depends on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ToolRecord
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;
            public int Count;
        }

        [Fact]
        public void StructWithStringToByteArray()
        {
            // Held as object because it is passed by ref to CastToByteArray.
            object record = new ToolRecord { Name = "TeGen2", Count = 7 };
            var buffer = new byte[Marshal.SizeOf(record)];
            Allgemein.CastToByteArray(ref record, ref buffer, 0);

            // LPStr marshals Name as a pointer, so Count starts at IntPtr.Size, which is 8 in a
            // 64-bit process and 4 in a 32-bit one.
            Assert.Equal(7, BitConverter.ToInt32(buffer, IntPtr.Size));
        }

        [Fact]
        public void WhereWithValuesQuotesStringsAndKeepsDates()
        {
            var sql = new SqlBuildingParameters();
            // Dates become a TO_DATE call and everything else is ToString; the quotes around the
            // name in the expected string come from the builder, not from this converter.
            sql.UseValuesInsteadOfParameters(true, v => v is DateTime d ? $"TO_DATE('{d:yyyy-MM-dd}','YYYY-MM-DD')" : v.ToString());
            var item = new OrderItem { Name = "Reset DATETIME", Created = new DateTime(2024, 5, 1) };
            sql.WhereBuilder.AddExpression(1, item);
            sql.WhereBuilder.AddExpression(3, item);
            sql.WhereBuilder.AddOperation(WhereBuilder.EOperation.And);

            // Null is passed because every value is inlined and no parameter collection is needed.
            Assert.Equal("NAME = 'Reset DATETIME' AND CREATED = TO_DATE('2024-05-01','YYYY-MM-DD')", sql.WhereBuilder.Generate(null));
        }

        [Fact]
        public void WhereWithParametersForARangeAndNotIn()
        {
            var sql = new SqlBuildingParameters();
            // Both range bounds use field 2, so the second parameter name gets the suffix 1
            // (@AMOUNT_W, then @AMOUNT_W1).
            sql.WhereBuilder.AddExpression(2, new OrderItem { Amount = 10 }, WhereBuilder.ESimpleOperation.BiggerOrEqual);
            sql.WhereBuilder.AddExpression(2, new OrderItem { Amount = 20 }, WhereBuilder.ESimpleOperation.SmallerOrEqual);
            sql.WhereBuilder.AddOperation(WhereBuilder.EOperation.And);
            // NotIn takes its values from this list rather than from the item, and they are
            // inlined even though the other values become parameters.
            sql.WhereBuilder.AddExpression(2, new OrderItem(), WhereBuilder.ESimpleOperation.NotIn, (IEnumerable)new[] { 12, 15 });
            sql.WhereBuilder.AddOperation(WhereBuilder.EOperation.And);
            var parameters = new KeyValueParameters { ParamPrefix = '@' };

            Assert.Equal("AMOUNT >= @AMOUNT_W AND AMOUNT <= @AMOUNT_W1 AND AMOUNT NOT IN (12, 15)", sql.WhereBuilder.Generate(parameters));
            Assert.Equal(10, parameters["@AMOUNT_W"]);
            Assert.Equal(20, parameters["@AMOUNT_W1"]);
        }
    }
}
