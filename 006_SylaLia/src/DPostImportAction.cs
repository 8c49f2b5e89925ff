using LightweightDataAccess;

namespace SylaLia
{
	/// <summary> Perform post-import actions on the database and record them in the transaction log.
	/// The status for these actions is not reported to the user. </summary>
	/// <param name="txn">    The transaction. </param>
	/// <param name="iparams"> The import parameters object. </param>
	/// <param name="icr">  This data exchange object with import specific fields set. </param>
	/// <param name="report"> The data exchange progress return procedure. </param>
	public delegate void DPostImportAction(DbTransactionInfo txn, ImportParameters iparams, ImportConflictResolution icr, DReportExchangeProgress report);
}
