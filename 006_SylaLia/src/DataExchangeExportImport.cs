using System;
using System.Collections.Generic;

namespace SylaLia
{
	/** @file DataExchangeExportImport.cs */

	/// <summary> Callback interface for reporting exchange progress. </summary>
	/// <param name="p"> Which data item is being reported. </param>
	/// <param name="value"> The value. </param>
	public delegate void DReportExchangeProgress(EDataExchangeProgress p, object value);

	/// <summary> Enum of data exchange progress items. </summary>
	public enum EDataExchangeProgress {
		/// <summary>
		/// Only a boolean true means completed; any other value means not completed.
		/// </summary>
		Completed,            // boolean: true;           any: not completed
		Progress,             // int: value
		ProgressMax,          // int: maximum value
		Subprogress,          // int: value
		SubprogressMax,       // int: maximum value
		/// <summary>
		/// A string reports an error message; any other value marks the end of errors.
		/// </summary>
		Error,                // string: error message;    any: end of errors
		/// <summary>
		/// The text items below are cleared by any non-string value.
		/// </summary>
		Text,                 // string: text;             any: clear text
		SecondaryText,        // string: text;             any: clear text
		Title,                // string: primary text;     any: clear text
		SetXExchange,         // XElement object
		SetImportedTableList, // List<TableTransportInfo>
		/// <summary>
		/// The value is the ImportOptions or ExportOptions object in use.
		/// </summary>
		Started,              // ImportOptions/ExportOptions object
		Canceled,             // boolean: true/false
		Stage,                // int: stage number
		Msg,                  // string: message
		Reset, Max, PartialProgress, PartialMax, // CSV import (003): restart; int: stages; int: value; int: maximum value
		Done, Fail, Exception,                   // CSV import: finished; string or nothing: failure; Exception object
	}
}
