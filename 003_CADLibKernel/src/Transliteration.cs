using System.Collections.Generic;
using System.Text;

namespace CADLibKernel
{
	// Latin spelling of Cyrillic (after ISO 9, system B, without the signs for ъ and ь) and Greek letters.
	public static class Transliteration
	{
		public enum TransliterationType { ISO, Greek }

		static readonly Dictionary<TransliterationType, KeyValuePair<string, string[]>> sTables = new Dictionary<TransliterationType, KeyValuePair<string, string[]>>
		{
			{ TransliterationType.ISO, new KeyValuePair<string, string[]>("абвгдеёжзийклмнопрстуфхцчшщъыьэюяіїєґ",
				"a b v g d e yo zh z i j k l m n o p r s t u f x c ch sh shh  y  e yu ya i yi ye g".Split(' ')) },
			{ TransliterationType.Greek, new KeyValuePair<string, string[]>("αβγδεζηθικλμνξοπρσςτυφχψωάέήίόύώ",
				"a v g d e z i th i k l m n x o p r s s t y f ch ps o a e i i o y o".Split(' ')) },
		};

		// Replaces the letters of the alphabet in place; true when something was replaced.
		public static bool Front(StringBuilder sb, TransliterationType type)
		{
			var table = sTables[type];
			bool bChanged = false;
			for (int i = 0; i < sb.Length; i++)
			{
				int k = table.Key.IndexOf(char.ToLowerInvariant(sb[i]));
				if (k < 0)
					continue;
				string s = table.Value[k];
				if (char.IsUpper(sb[i]) && s.Length > 0)
					s = char.ToUpperInvariant(s[0]) + s.Substring(1);
				sb.Remove(i, 1).Insert(i, s);
				i += s.Length - 1;
				bChanged = true;
			}
			return bChanged;
		}
	}
}
