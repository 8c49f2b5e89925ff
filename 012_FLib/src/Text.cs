using System;

namespace FLib
{
	/// <summary>
	/// A type similar to Str for Text - immutable strings with value semantics.
	/// Text has special behaviours as it is for representing purely textual things (not binary strings)
	/// </summary>
	public struct Text
	{
		private readonly string value;
		public Text (string s) { 
			// Normalising at construction means equality and hashing only ever see the collapsed
			// form.
			value = s != null ? TextNormalizer.Normalize(s) : string.Empty;
		}

		public static readonly Text Empty = (Text)String.Empty;

		public static implicit operator string(Text str) { return str.value ?? String.Empty; }
		public static implicit operator Text(string str) { return new Text(str); }
		public override string ToString() { return value ?? String.Empty; }
		public override bool Equals(Object obj) {
			return obj != null && obj.GetType() == GetType() && equals((Text)obj);
		}
		/// <summary>
		/// Upper-casing keeps the hash consistent with the case-insensitive equality; it uses the
		/// current culture like the comparison does.
		/// </summary>
		public override int GetHashCode() { return ToString().ToUpper().GetHashCode(); }
		public bool IsEmptyOrWhiteSpace { get { return String.IsNullOrWhiteSpace(value); } }
		public static bool operator ==(Text a,Text b) { return a.equals(b); }
		public static bool operator !=(Text a,Text b) { return !a.equals(b); }
		bool equals (Text other) {
			// The result depends on the current culture, so two values can compare differently on
			// machines with different culture settings.
			return String.Compare(ToString(), other.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0;
		}
	}
	
	internal static class TextNormalizer {

		private static readonly string[] newline = new[] { Environment.NewLine };
		private static readonly char[] tab = new[] { '\t' };
		private static readonly char[] space = new[] { ' ' };
		/// <summary>
		/// Sized for the newline characters plus one tab and one space; the static constructor
		/// fills it in that order.
		/// </summary>
		private static readonly char[] ws = new char[newline[0].Length+2];
		static TextNormalizer() {
			var n = 0;
			for (; n < newline[0].Length; ++n) {
				ws[n] = newline[0][n];
			}
			ws[n++] = tab[0];
			ws[n++] = space[0];
		}
		internal static string Normalize(string s) {
			// replace multiple consecutive instances of tabs and spaces with single instance of same
			// remove leading and trailing multiple tabs and spaces
			var lines = s.Split(newline,StringSplitOptions.RemoveEmptyEntries);
			for (var i = 0; i < lines.Length; i++){
				// Tabs are collapsed before spaces, so a mixed run like tab-space-tab keeps both
				// kinds.
				lines[i] = String.Join(tab[0].ToString(),lines[i].Split(tab,StringSplitOptions.RemoveEmptyEntries));
				lines[i] = String.Join(space[0].ToString(),lines[i].Split(space,StringSplitOptions.RemoveEmptyEntries));
				lines[i] = lines[i].Trim(ws);
			}
			return String.Join(newline[0].ToString(),lines);
		}

	}
}
