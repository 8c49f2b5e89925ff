/*
 * Imports rows of a CSV file into a CAD library inside one database transaction, with change
 * logging turned off while it runs. ImportCsv opens a native connection, starts the transaction
 * and hands the mode, template object, options and progress callbacks to CsvImportBuild, whose
 * Start does the work. The transaction is committed only when the builder reports a structure
 * match (or difference is allowed) and no input format errors; otherwise it is rolled back.
 * Progress, failure reasons and exceptions all go back through the IProgress sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using NData;
using System.Xml.XPath;
using SyleVik;
using SylaLia;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel.DataExchangeUnit
{
	/// <summary>
	/// Предварительно проверяет строки ввода на правильность формата, и структурные
	/// совпадения между вводом и объектом-образцом.
	/// 
	/// Все изменения выполняются в одной транзакции.  В случае сбоя изменения отменяются.
	/// </summary>
	public static class CsvImport
	{
		public class Options
		{
			/// <summary>
			/// отдельно чтобы плагину было проще сначала отобразить форму а потом разбирать файл
			/// </summary>
			public FileInfo CsvFile;
			public Encoding CsvEncoding;
			
			public bool AllowStructuralDifference;
			public bool UpdateCalculatedParameters;

			public Action<DbContext, ObjectTreeQuery, IEnumerable<ObjectTreeQuery.ParamKey>>
				UpdateCalculatedParametersAction;

			public DGetParamRefs GetParamRefs;
			public DEvaluateFormula EvaluateFormula;
		}

		static public bool ImportCsv(
			eCsvImportMode mode,
			CADLibraryBase library,
			CLibObjectInfo templateObject,
			Options options,
			IProgress<ProgressInfo> progress)
		{
			var progress_ = progress;
			var options_ = options;
			var mode_ = mode;
			var templateObject_ = templateObject;
			var library_ = library;
			// Starts at -1, so the first overall message reports stage 0 and each later message
			// advances it by one.
			int stage = -1;
			var overall = (Action<string>)(msg =>
				{
					progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Stage, Value = ++stage });
					progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Msg, Value = msg });
				});

			var partial = (Action<int, int>)((cur, max) =>
				{
					progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.PartialProgress, Value = cur });
					progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.PartialMax, Value = max });
				});

			progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Reset });
			// The overall bar is sized for ten stages, counted by the stage number that overall
			// reports.
			progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Max, Value = 10 });

			// Each call builds a new CsvEnumerable over the same file and encoding.
			Func<CsvEnumerable> makeCsvEnum = () => new CsvEnumerable(options_.CsvFile, options_.CsvEncoding);

			DbTransactionInfo txn = null;
			try
			{
				library.WithNativeConnection(conn =>
				{
					using (txn = conn.BeginTransaction())
					{
						ChangeLog.WithDisabledChangeLog(txn, delegate
						{
							idObject templateObject__ = templateObject_ == null ? default(idObject) : new idObject(templateObject_.idObject);

							var builder = new CsvImportBuild(
								mode_,
								templateObject__,
								options_,
								library_,
								txn,
								overall,
								partial,
								makeCsvEnum);

							builder.Execute(() => builder.Start());

							// Both conditions are needed: with a matching structure but one format
							// error, the import still rolls back.
							if (builder.StructureMatch || options_.AllowStructuralDifference)
							{
								bool anyErrors = builder.InputFormatErrors.Any();

								if (!anyErrors)
								{
									overall("Завершение импорта");

									txn.Commit();
									progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Done });
									// Returns from the delegate only; ImportCsv itself then
									// returns true.
									return;
								}
							}

							overall("Отмена импорта");
							txn.Rollback();
							// Cleared so the catch block does not roll back a second time if a
							// later report throws.
							txn = null;
							progress_.Report(new ProgressInfo { Key = EDataExchangeProgress.Fail });

							bool anyErrors_ = builder.InputFormatErrors.Any();
							if (anyErrors_)
							{
								builder.InputFormatErrors.Iter(ife => progress_.Report(new ProgressInfo
								{
									Key = EDataExchangeProgress.Fail,
									Value = ife
								}));
							}
							else
							{
								progress_.Report(new ProgressInfo
								{
									Key = EDataExchangeProgress.Fail,
									Value = "не совпадают структуры объекта-шаблона и импортируемых объектов",
								});

							}
						});
					}
				});

				// True means no exception escaped; a rolled-back import also returns true and is
				// signalled only through the Fail reports.
				return true;
			}
			catch (Exception ex)
			{
				progress_.Report(new ProgressInfo
				{
					Key = EDataExchangeProgress.Exception,
					Value = ex,
				});

				if (txn != null && txn.Transaction != null && txn.Transaction.Connection != null)
					txn.Rollback();

				return false;
			}
		}

		public const char NODE_PREFIX = 'N';

		/// <summary>
		/// The match ignores case under the current culture, so "n12" counts as a node path as well
		/// as "N12".
		/// </summary>
		public static bool IsNodePath(string path)
		{
			return path.StartsWith(NODE_PREFIX.ToString(), StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
