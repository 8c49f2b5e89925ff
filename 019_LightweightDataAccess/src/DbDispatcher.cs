namespace LightweightDataAccess
{
	/// <summary>
	/// Builds a command wrapper for the given SQL text.
	/// </summary>
	public delegate DbCommandInfo DMakeDbCommandInfo(string commandText);
	public delegate DbCommandInfo DMakeDbParamCommandInfo(string commandText, System.Collections.Generic.IEnumerable<object> parms);
	/// <summary>
	/// Makes a select dispatcher for one table with the given join kind.
	/// </summary>
	public delegate SelectSyntaxDispatcher<TRowResult> DSelectSyntaxDispatcherMaker<TRowResult>(string tableName, eJoin join);
}
