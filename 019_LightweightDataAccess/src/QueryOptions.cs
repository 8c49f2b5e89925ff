/*
 * Holds query settings and quoting functions; a name-specific quote function wins over the general
 * Quote, and with neither set the name comes back unchanged.
 */
using System;

namespace LightweightDataAccess {
  public class QueryOptions {
    public bool Distinct;
    public FLib.opt<int> Limit;
    public FLib.opt<int> Timeout;
    public Func<string, string> Quote;
    public Func<string, string> TableNameQuote;
    public Func<string, string> ColumnNameQuote;

    public string QuoteTableName(string tableName) {
      if(this.TableNameQuote != null) {
        return this.TableNameQuote(tableName);
      }

      return this.Quote == null ? tableName : this.Quote(tableName);
    }

    /// <summary>
    /// Falls back the same way as QuoteTableName, using ColumnNameQuote first.
    /// </summary>
    public string QuoteColumnName(string columnName) {
      if(this.ColumnNameQuote != null) {
        return this.ColumnNameQuote(columnName);
      }

      return this.Quote == null ? columnName : this.Quote(columnName);
    }
  }
}
