/*
 * Extends CommonSqlParameters with field, where, group-by and sort builders that all share one
 * TableNamesBuilder, which Initialize creates from either constructor.
 * UseValuesInsteadOfParameters passes the switch and converter on to WhereBuilder and stores the
 * opposite value in UseParameters.
 */
namespace ZALLENIX.MelnoFen.Db
{
	public class SqlBuildingParameters : CommonSqlParameters
	{
		public TableNamesBuilder TableNamesBuilder { get; private set; }

		public FieldNamesBuilder FieldNamesBuilder { get; private set; }

		public GroupByBuilder GroupByBuilder { get; private set; }

		public WhereBuilder WhereBuilder { get; private set; }

		public SortByBuilder SortByBuilder { get; private set; }

		public void UseValuesInsteadOfParameters(bool set, WhereBuilder.ConvertDataValueToStringHandler dbConvertor)
		{
			UseParameters = !set;
			WhereBuilder.UseValuesInsteadOfParameters(set, dbConvertor);
		}

		/// <summary>
		/// False after construction; only UseValuesInsteadOfParameters(false, ...) makes it true.
		/// </summary>
		public bool UseParameters { get; private set; }

		public SqlBuildingParameters()
		{
			Initialize();
		}

		public SqlBuildingParameters(string transactionId)
		{
			this.TransactionId = transactionId;
			Initialize();
		}

		private void Initialize()
		{
			// Created first because every other builder receives it.
			this.TableNamesBuilder = new TableNamesBuilder();
			this.FieldNamesBuilder = new FieldNamesBuilder(this.TableNamesBuilder);
			this.WhereBuilder = new WhereBuilder(this.TableNamesBuilder);
			this.GroupByBuilder = new GroupByBuilder(this.TableNamesBuilder);
			this.SortByBuilder = new SortByBuilder(this.TableNamesBuilder);
		}
	}
}
