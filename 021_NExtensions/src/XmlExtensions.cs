/*
 * Reads XElement attributes as strings or ints, giving a default or an empty Option when the
 * attribute is absent.
 */
using System.Xml.Linq;
using FLib;

namespace NExtensions
{
	public static class XmlExtensions
	{
		public static string Str( this XElement x, string name, string defaultValue = "" ) { var a = x.Attribute( name ); return a == null ? defaultValue : a.Value; }
		/// <summary>
		/// The default is used only when the attribute is absent; a present but non-numeric value
		/// makes int.Parse throw FormatException.
		/// </summary>
		public static int Int( this XElement x, string name, int defaultValue = 0 ) { var a = x.Attribute( name ); return a == null ? defaultValue : int.Parse( a.Value ); }
		/// <summary>
		/// When the attribute is absent, the value is null and the found flag is false.
		/// </summary>
		public static Option<string> SafeStr( this XElement x, string name ) { var a = x.Attribute( name ); return Option.Create( a == null ? null : a.Value, a != null ); }
		public static Option<int> SafeInt( this XElement x, string name ) { var a = x.Attribute( name ); return Option.Create( () => int.Parse( a.Value ), a != null ); }
	}
}
