/*
 * Filter item whose value comes from a related child object. UpdateObjectCondition rewrites every
 * "O.idObject" in a WHERE string into getFirstChildObject calls built from a formula such as
 * child('name').child(12). ReplaceObjectByChild parses one child(...) segment, then recurses on
 * the text after the dot, so each segment wraps the expression built so far. Malformed formulas
 * throw.
 */
using System;
using System.Globalization;

using NExtensions; 


namespace CADLibKernel
{
	/// <summary>
	/// Параметр, из которого будут брать значение связанного объекта коллизии.
	/// Например, Child.Деталь
	/// </summary>
	public class CLibFilterItemCollision : CLibFilterItem
	{
		/// <summary>
		/// Formula of one or more dot-chained child('text') or child(number) segments, matched
		/// case-sensitively.
		/// </summary>
		public string ChildObject { get; set; }

		public CLibFilterItemCollision(int nParam, string strCond, string strVal, string childObject) : base(nParam, strCond, strVal)
		{
			ChildObject = childObject;
		}

		/// <summary>
		/// Reads the formula from the passed filter, not this instance. A non-collision filter or
		/// an empty formula returns strWhere unchanged; a null formula throws.
		/// </summary>
		public override string UpdateObjectCondition(CLibFilterItem filter, string strWhere)
		{
			string updatedWhere = strWhere;

			string realObjectId = "O.idObject";

			var collisionFilter = filter as CLibFilterItemCollision;
			if (collisionFilter != null && collisionFilter.ChildObject.Length > 0)
			{
				updatedWhere = ReplaceObjectByChild(collisionFilter.ChildObject, realObjectId);
				updatedWhere = strWhere.Replace(realObjectId, updatedWhere);
			}

			return updatedWhere;
		}

		/// <summary>
		/// Замена идентификатора объекта на идентификатор объекта-потомка
		/// </summary>
		private string ReplaceObjectByChild(string conditionString, string idObject)
		{
			const string childKeyword = "child";

			int charindex = 0;

			string meaning = "''";
			string paramId = "-1";

			// A formula shorter than five characters makes Substring throw instead of raising the
			// formula error.
			if (conditionString.Substring(0, childKeyword.Length) != childKeyword)
				throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", childKeyword));

			charindex += childKeyword.Length;

			if (conditionString[charindex] != '(')
				throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", "("));

			charindex++;

			var endBracketPosition = conditionString.IndexOf(')', charindex);

			if (endBracketPosition < 0)
				throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", ")"));

			// Quoted argument: the text between the quotes becomes an SQL literal with inner
			// quotes doubled, and paramId stays -1. The first ')' ends the argument, so text
			// containing ')' is cut there.
			if (conditionString[charindex] == '\'')
			{
				if (endBracketPosition - charindex < 2 || conditionString[endBracketPosition - 1] != '\'')
					throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", "'"));

				string meaningText = conditionString.Substring(charindex + 1, endBracketPosition - charindex - 2);
				meaning = "'" + meaningText.Replace("'", "''") + "'";
			}
			else
			{
				int idParam;
				// Numeric argument: meaning stays '' and the number becomes paramId.
				if (!int.TryParse(conditionString.Substring(charindex, endBracketPosition - charindex), NumberStyles.Integer, CultureInfo.InvariantCulture, out idParam))
					throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", "число"));

				paramId = idParam.ToString(CultureInfo.InvariantCulture);
			}

			// For child(7) and O.idObject this yields getFirstChildObject(O.idObject, '', 7) after
			// the marker lines.
			string updatedStr = string.Format("\r\n--/*ms\r\ndbo. --*/\r\ngetFirstChildObject({0}, {1}, {2})", idObject, meaning, paramId);

			charindex = endBracketPosition + 1;

			if (charindex < conditionString.Length)
			{
				if (conditionString[charindex] != '.')
					throw new Exception(string.Format("Ошибка в формуле определения параметра дочернего объекта (ожидается \"{0}\").", "."));

				charindex++;

				var restStr = conditionString.Substring(charindex);
				// For child(7).child('x') the inner call becomes the first argument, giving
				// getFirstChildObject(getFirstChildObject(O.idObject, '', 7), 'x', -1).
				updatedStr = ReplaceObjectByChild(restStr, updatedStr);
			}

			return updatedStr;
		}
	}
}
