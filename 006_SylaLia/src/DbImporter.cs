/*
 * Reads rows from a source database so the base importer can copy them into the destination.
 * OpenContainer builds a DbContainer. Its Open connects using the locator and runs an ExportBuild
 * that limits the Objects table to the given source object ids. The build also finds the existing
 * tables and counts their rows. ScanTables then gives one DbTableReader per exported table. Each
 * reader queries the container's open connection with the table's columns and its exported WHERE
 * text, so Open must run first and Dispose must come last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Permissions;
using System.Xml.Linq;

using SyleVik;
using FLib;
using LightweightDataAccess;
using NAlgorithms;
using NData;
using NExtensions;

namespace SylaLia {

	public partial class DbImporter : Importer {

		public const string SourceObjectIdsTableName = "_ObjectIds";

		readonly XElement mxExchange;
		IEnumerable<int> mSourceObjectIds;

		/// <summary>
		/// The exchange and id list are kept so that every container made by OpenContainer gets the
		/// same ones.
		/// </summary>
		public DbImporter(XElement xExchange, DbConnectionInfo connDestination, IEnumerable<int> sourceObjectIds, DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress, DPostImportAction postImportAction):base(connDestination, false, resolveConflicts, reportProgress, postImportAction) {
			mxExchange=xExchange;
			mSourceObjectIds=sourceObjectIds;
		}

		/// <summary>
		/// The xExchange argument goes only to Open; the container's ExportBuild uses the exchange
		/// captured by the constructor instead.
		/// </summary>
		public override Importer.TableContainer OpenContainer(object locator, XElement xExchange) {
			var c=new DbContainer(mxExchange, mSourceObjectIds);
			c.Open(locator, xExchange);
			return c;
		}

		public partial class DbContainer : Importer.TableContainer {
			readonly XElement mxExchange;
			internal DbConnectionInfo mConn;
			IEnumerable<int> mSourceObjectIds;
			internal ExportBuild exportBuild;

			public DbContainer(XElement xExchange, IEnumerable<int> sourceObjectIds) {
				mxExchange=xExchange;
				mSourceObjectIds=sourceObjectIds;
			}

			public override bool Open(object locator, XElement xExchange) {
				// The locator must be a DbConnectParameters, otherwise the cast throws
				// InvalidCastException.
				var cp=(DbConnectParameters)locator;
				mConn=cp.CreateConnection();
				// The connection stays open after Open returns, because every reader's query runs
				// on it until Dispose closes it.
				mConn.Open();

				var pk=new TableColumnPair { TableName="Objects", ColumnName="idExport" };
				// Progress reports are discarded. For the Objects table, getTableKeysToExport
				// returns the source ids as the first branch of the Either. For every other table
				// it returns None.
				exportBuild=new ExportBuild(mConn, mConn.BeginTransaction, ()=>mConn.SP(DataExtensions.DefaultTimeout), true, new ExportParameters(), pk) {
					makeExchange=()=>mxExchange,
					makeCommand=mConn.Command,
					conn=mConn,
					reportProgress=(d, v)=>{},
					shouldExportTable=DataExchange.GetShouldExportObjectRelatedTable(mxExchange),
					getTableKeysToExport=(tempPrefix, xt)=>
						xt.name()=="Objects"
						? Option.ToOption(Either.ToFirst<Option<IEnumerable<int>>, string>(Option.ToOption(mSourceObjectIds)))
						: None<Either<Option<IEnumerable<int>>, string>>.Value
					};

				// The three steps are passed in this order. ScanTables and DbTableReader.CountRows
				// later read this build's ExportedTables and RowCount.
				exportBuild.Execute(
					exportBuild.GetDefinedExistingTables,
					exportBuild.CreateHParametersMapping,
					exportBuild.CountRows
				);

				// Open has no false path here; any failure shows up as an exception thrown by the
				// calls above.
				return true;
			}

			public override void Dispose() {
				mConn.Close();
			}

			public override Option<int> DbVersion => None<int>.Value;

			/// <summary>
			/// The Select is lazy, so each enumeration creates new reader objects over the same
			/// exported tables.
			/// </summary>
			public override IEnumerable<Importer.TableReader> ScanTables() {
				return exportBuild.ExportedTables.Select(t=>new DbTableReader(this, t) {
					TableName=t.XTable.name(),
					Version=0,
					VersionString=string.Empty,
					IsExtended=t.XTable.extended(),
					Columns=t.XTable.ColumnNames().ToList(),
				});
			}
			partial class TableQuery {
				readonly EvalStack evalStack;
				public XElement XTable ;
				readonly bool IsPivot ;
				readonly Lazy<Option<string>> baseQuery;
				readonly Dictionary<string, TableQuery> all;
				readonly Lazy<List<TableQuery>> ancestors;
				readonly Lazy<List<TableQuery>> descendants;

				/// <summary>
				/// The links are Lazy and are resolved through the shared dictionary only when
				/// first read, so every linked table must be in all by then or the indexer throws
				/// KeyNotFoundException.
				/// </summary>
				public TableQuery(XElement xTable, bool bPivot, Dictionary<string, TableQuery> all, EvalStack evalStack) {
					XTable =xTable ;
					IsPivot =bPivot ;
					baseQuery=bPivot ? new Lazy<Option<string>>(makePivotBaseQuery) : new Lazy<Option<string>>(makeBaseQuery);
					this.all=all;
					this.evalStack=evalStack;
					// Ancestors are the tables this table's reference columns point to.
					// Descendants are the tables whose reference columns point to this table,
					// which matches how makeBaseQuery joins them.
					ancestors=makeLinks(XExchange.DirectlyReferencedTables);
					descendants=makeLinks(XExchange.DirectlyReferencingTables);
				}

				public override string ToString() {
					return XTable.name();
				}

				Lazy<List<TableQuery>> makeLinks(Func<XElement, IEnumerable<XElement>> getLinks) {
					return new Lazy<List<TableQuery>>(()=>{
						return getLinks(XTable).Select(xt=>all[xt.name()]).ToList();
					});
				}

				public Option<string > BaseQuery => baseQuery.Value;
				public List<TableQuery> Ancestors => ancestors.Value;
				public List<TableQuery> Descendants => descendants.Value;

				List<List<TableQuery>> paths() {
					return IsPivot
						? new List<List<TableQuery>>()
						: null;
				}

				Option<string> makePivotBaseQuery() {
					return "FROM [{0}] WHERE {1} IN (...)".With(
						XTable.name(),
						XTable.PrimaryKeyColumns().First().name()
					).ToOption();
				}

				/// <summary>
				/// Linked tables already on the shared stack are skipped, which breaks reference
				/// cycles. For ancestor A with key Id and a reference column AId here, the clause
				/// is "FROM [this] WHERE [AId] IN (SELECT [Id] &lt;A's query&gt;)"; clauses are
				/// joined with OR. Because baseQuery is Lazy, the first result is cached even
				/// though it depended on what was on the stack at that moment.
				/// </summary>
				Option<string> makeBaseQuery() {
					try {
						evalStack.Stack.Push(this);
						var otherQueries=
							this.Ancestors.Where(a=>!evalStack.Stack.Contains(a)).Where(a=>a.canReachPivot(this.ToEnumerable())).Where(a=>a.BaseQuery.HasValue).Select(a=>"FROM [{0}] WHERE [{1}] IN (SELECT [{2}] {3})".With(
								XTable.name(),
								XTable.ReferenceColumns().First(xc=>xc.Str("references")==a.XTable.name()).name(),
								a.XTable.PrimaryKeyColumns().Single().name(),
								a.BaseQuery.ValueOrError()
							)).Concat(
							this.Descendants.Where(d=>!evalStack.Stack.Contains(d)).Where(d=>d.canReachPivot(this.ToEnumerable())).Where(d=>d.BaseQuery.HasValue).Select(d=>"FROM [{0}] WHERE [{1}] IN (SELECT [{2}] {3})".With(
								XTable.name(),
								XTable.PrimaryKeyColumns().Single().name(),
								d.XTable.ReferenceColumns().First(xc=>xc.Str("references")==XTable.name()).name(),
								d.BaseQuery.ValueOrError()
							))
						);
						return otherQueries.Any()
							? otherQueries.JoinWith("\r\n\tOR\r\n".Inf()).ToOption()
							: None<string>.Value;
					} finally {
						// Popping in finally keeps the shared stack balanced even if building a
						// clause throws.
						evalStack.Stack.Pop();
					}
				}

				/// <summary>
				/// One instance is shared by all TableQuery objects of a single evaluation.
				/// </summary>
				public class EvalStack {
					public Stack<TableQuery> Stack=new Stack<TableQuery>();
				}
			}
		}

		class DbTableReader : Importer.TableReader {
			readonly DbContainer mContainer;
			readonly ExportedTableInfo mExportedTableInfo;

			public DbTableReader(DbContainer container, ExportedTableInfo exportedTableInfo) {
				mContainer=container;
				mExportedTableInfo=exportedTableInfo;
			}

			public override Option<int> CountRows() {
				// The result is None when the build recorded no count under this table's name.
				return mContainer.exportBuild.RowCount.TryGet(mExportedTableInfo.XTable.name());
			}

			public override void SkipTable() {
				// no op...
			}

			public override IDataReader GetDataReader() {
				// For extended tables on PGSQL, every column except idObject is selected through
				// HParam.MakeParamName rather than by its plain name.
				var select=mExportedTableInfo.XTable.ActualColumns().Select(xc=>
					(mExportedTableInfo.IsExtended && mContainer.mConn.ServerType==EServerType.PGSQL && xc.name()!="idObject")
						? (string)HParam.MakeParamName(xc.name())
						: xc.name()
				).JoinWithComma(true);
				// Where is inserted verbatim after WHERE, so it must hold a complete SQL
				// condition.
				var query=string.Format("SELECT {0} FROM {1} WHERE {2}", select, mExportedTableInfo.XTable.name(), mExportedTableInfo.Where);
				var cmd=mContainer.mConn.CreateCommand();
				cmd.CommandText=query;
				return cmd.ExecuteReader();
			}

			/// <summary>
			/// The xTable argument is ignored. The mapping is positional, with the same index and
			/// name on both sides, and the types come from each column's "type" attribute.
			/// </summary>
			public override IEnumerable<ColumnMappingInfo> GetColumnMapping(XElement xTable) {
				return mExportedTableInfo.XTable.ActualColumns().Select((xc, pos)=>
					new ColumnMappingInfo(xc) {
						SourceIndex=pos,
						SourceName=xc.name(),
						TargetIndex=pos,
						TargetName=xc.name(),
						SqlType=DataExchangeColumnType.FromXmlType(xc.Str("type")).SqlType,
						SqlDbType=DataExchangeColumnType.FromXmlType(xc.Str("type")).SqlDbType
					}
				);
			}
		}
	}

}
