/*
 * Describes one table column: header text, value type, optional choice list, per-row getter and
 * setter delegates, and a width that defaults to 120.
 */
namespace CymeVia {
public class Column<TRow>{
public Column(){}
public string Text;
	public override string ToString() {
		return Text;
		}
public System.Type DataType;
public System.Collections.Generic.IEnumerable<object> List;
public System.Func<TRow, object> GetValue;
public System.Action<TRow,object> SetValue;
public int Width = 120;
};
}
