namespace CoSql.StdLib.Common {
	/// <summary>
	/// The CoSql library's text lookup, served by this part's own language table.
	/// </summary>
	static class Lang {
		public static string Get(string strTextId, string strDefaultText) { return global::Common.Lang.Get(strTextId, strDefaultText); }
	}
}
