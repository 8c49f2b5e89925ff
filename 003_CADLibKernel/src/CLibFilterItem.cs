using System;
using System.Text.RegularExpressions;
using NExtensions;
using LightweightDataAccess;
using FLib;

namespace CADLibKernel
{
	/// <summary>
	/// Represents a condition constraints of a parameter
	/// </summary>
	public class CLibFilterItem
	{
		/// <summary>
		/// Parameter ID
		/// </summary>
		public int nParamID;

		/// <summary>
		/// Condition expression
		/// <example>=, Like, Between</example>
		/// </summary>
		public string mStrCondition;

		/// <summary>
		/// значение параметра(ов)
		/// </summary>
		public string mStrValue;

		/// <summary>
		/// Тип связи с объектом, для которого будет учитываться фильтр.
		/// </summary>
		public opt<int> idObjectRelationType;

		#region Конструкторы
		/// <summary>
		/// A null condition becomes "=" and a null value becomes "", so GetHashCode can call both
		/// fields without a null check.
		/// </summary>
		public CLibFilterItem(int nParam, string strCond, string strVal)
		{
			nParamID = nParam;
			mStrCondition = strCond != null ? strCond : "=";
			mStrValue = strVal != null ? strVal : "";
		}

		public CLibFilterItem(int nParam, string strCond, string strVal, opt<int> relationType)
		{
			nParamID = nParam;
			mStrCondition = strCond != null ? strCond : "=";
			mStrValue = strVal != null ? strVal : "";
			this.idObjectRelationType = relationType;
		}
		#endregion

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns> Hash code</returns>
		public override int GetHashCode()
		{
			// idObjectRelationType is left out here and in Equals, so items that differ only in
			// relation type are equal.
			return nParamID.GetHashCode() * 1024 + mStrCondition.GetHashCode() * 256 + mStrValue.GetHashCode(); // утверждается, что такой способ достаточно быстр и эффективен
		}

		/// <summary>
		/// Compares the specified object i.e. whether the object is equal to the current CLibFilterItem.
		/// </summary>
		/// <param name="obj">Object for comparison</param>
		/// <returns> Returns TRUE if the obj equals with the current CLibFilterItem</returns>
		public override bool Equals(object obj)
		{
			// The exact type check means a base item never equals a derived one. The fields added
			// by a subclass are not compared.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			var fi = (CLibFilterItem)obj;

			return nParamID == fi.nParamID && mStrCondition == fi.mStrCondition && mStrValue == fi.mStrValue;
		}

		/// <summary>
		/// Returns a string that represents the current CLibFilterItem.
		/// </summary>
		/// <returns> A string that represents the current CLibFilterItem.</returns>
		public override String ToString()
		{
			return "ParamId {0}: {1} {2}".With(nParamID, mStrCondition, mStrValue);
		}

		/// <summary>
		/// Формирует условие с учётом, что в дату могут быть включены как время, так и дата
		/// </summary>
		public string GetDateFilterExpression(EServerType dbmsType, string mainTableAlias, string strTablesPrefix = "")
		{
			// If no date is recognised the result is null, which picks the same date-only formats
			// as false.
			var hasTimeComponentNullable = hasTimeComponent(mStrValue);
			string convertedDate = CADLibraryBase.ConvertDateValueToSql(dbmsType, mStrValue);

			if (dbmsType == EServerType.MSSQL)
			{
				// The char length cuts off the styled text: 16 characters of style 120 give
				// "yyyy-mm-dd hh:mi", dropping the seconds. 8 characters of style 112 give
				// "yyyymmdd".
				int styleIndex = hasTimeComponentNullable == true ? 0x10 : 0x8;

				int convertStyle = hasTimeComponentNullable == true ? 0x78 /* yyyy-mm-dd hh:mi:ss */ : 0x70 /*yyyymmdd*/;

				// приводим дату к времени пользователя и после этого производим сравнение условия, ибо ранее фильтр не корректно работал с различными временными сдвигами
				return "(CAST(CONVERT(char({0}), DATEADD(hour, DATEDIFF(hour, GETUTCDATE(), GETDATE()), {1}.ModifiedDate), {2}) AS DATETIME))  {3}  CONVERT(datetime, {4}, 120)".With(
					styleIndex,
					strTablesPrefix + mainTableAlias,
					convertStyle,
					mStrCondition,
					convertedDate);
			}
			else if (dbmsType == EServerType.PGSQL)
			{
				// The cast to date drops the time here even when the value has one. The empty {0}
				// and {2} keep the same placeholder numbers as the MSSQL template.
				return "({1}.ModifiedDate + (now() - timezone('UTC', now()))::interval)::date  {3}  {4}".With(
					string.Empty,
					strTablesPrefix + mainTableAlias,
					string.Empty,
					mStrCondition,
					convertedDate);
			}
			else
			{
				// Only MSSQL and PostgreSQL are supported. Any other server type throws.
				throw new InvalidOperationException();
			}
		}

		// https://regex101.com/r/LDNqB8/1
		static private Regex regex_datetime = new Regex(@"\s*(\d{2,4})[-/\.](\d{2})[-/\.](\d{2,4})\s+(\d{2}):(\d{2})\s*");
		// https://regex101.com/r/tL2yZ4/1
		static private Regex regex_date = new Regex(@"\s*(\d{2,4})[-/\.](\d{2})[-/\.](\d{2,4})\s*");

		/// <summary>
		/// Проверка даты на наличие в ней времени
		/// </summary>
		/// <param name="strDateTime">проверяемая дата</param>
		/// <returns>Дата содержит время: true, false если это дата без времени, null если нет даты. </returns>
		private static bool? hasTimeComponent(string strDateTime)
		{

			// The date-and-time pattern is tried first because the date-only pattern also matches
			// a string that carries a time. Neither pattern is anchored, so text around the date
			// is accepted.
			if (regex_datetime.Matches(strDateTime).Count > 0) // формат дата + время
				return true;

			if (regex_date.Matches(strDateTime).Count > 0) // формат дата
				return false;

			return null;
		}

		/// <summary>
		/// Обновляет условие запроса обектов для фильтруемого параметра
		/// </summary>
		public virtual string UpdateObjectCondition(CLibFilterItem filter, string strWhere)
		{
			// The base version returns the condition unchanged. Subclasses rewrite it.
			return strWhere;
		}
	}
}
