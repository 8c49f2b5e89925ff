/*
 * Builds SQL text that copies parameter values from horizontal or vertical source tables into a
 * horizontal destination table. A caller fills the public fields, picks a subclass and calls
 * TransformText. Each subclass formats one kind of statement: adding rows for missing objects,
 * updating defined values, setting undefined ones, recording modified objects, or clearing
 * parameters. Conflict resolution is applied by appending a false condition that makes a statement
 * match no rows.
 */
using System.Collections.Generic;
using System.Linq;
using NExtensions;
using SyleVik;

namespace SylaLia.SqlTemplates
{
	/// <summary>
	/// SQL that copies parameters into a horizontal parameter table (one row per object, columns
	/// P, P#DEFINED, P#COMMENT). TransformText leaves {0} for the staging prefix; source objects
	/// map to destination objects through {0}Objects.idNew.
	/// </summary>
	public abstract class ParametersTemplate
	{
		/// <summary>
		/// The horizontal templates read SourceTables, the vertical ones read SourceTable and
		/// ParamName, and only DeleteExistingHorizontalParameters reads DestinationTableName and
		/// Parameters.
		/// </summary>
		public string DestinationTable, DestinationTableName, SourceTable, ParamName, TypeConversion, StringTruncation;
		public Dictionary<string, List<ParameterMappingInfo>> SourceTables;
		public string[] Parameters;
		public EParameterConflictResolution DefaultParameterResolution;

		/// <summary>
		/// Boolean literals with separate ms and pg sections, used for the P#DEFINED columns.
		/// </summary>
		protected const string TRUE = "\r\n--/*ms\r\n1 --*/\r\n/*pg\r\ntrue --*/\r\n", FALSE = "\r\n--/*ms\r\n0 --*/\r\n/*pg\r\nfalse --*/\r\n";

		public abstract string TransformText();

		protected static string p(string name) { return HParam.MakeParamName(name); }
		protected static string d(string name) { return HParam.MakeDefined(name); }
		protected static string c(string name) { return HParam.MakeComment(name); }
		/// <summary>
		/// Doubles each single quote before quoting, so it's becomes 'it''s'.
		/// </summary>
		protected static string literal(string s) { return s.Replace("'", "''").Quote('\''); }

		/// <summary> Keeps existing values unless the resolution replaces them; Discard imports nothing. </summary>
		protected string overwrite(bool bDefined)
		{
			// bDefined marks the templates that overwrite already-defined values: AddKeep blocks
			// only those, while Discard blocks every template that calls this.
			return DefaultParameterResolution == EParameterConflictResolution.Discard
				|| (bDefined && DefaultParameterResolution == EParameterConflictResolution.AddKeep) ? " AND 1 = 0" : "";
		}

		protected string fromVertical()
		{
			// The doubled braces leave {0} in the output for the staging prefix. The parameter
			// name is matched case-insensitively, and callers append further conditions starting
			// with " AND".
			return @"
    FROM {{0}}{0} S
        INNER JOIN {{0}}Objects O ON S.idObject = O.idObject
        INNER JOIN {{0}}ParamDefs PD ON S.idParamDef = PD.idParamDef
    WHERE UPPER(PD.Name) = UPPER({1})".With(SourceTable, literal(ParamName));
		}

		protected string value(string expression)
		{
			// Any cast is applied before truncation, giving SUBSTRING(CAST(S.Value AS t), 1, n).
			var v = TypeConversion != null ? "CAST({0} AS {1})".With(expression, TypeConversion) : expression;
			return StringTruncation != null ? "SUBSTRING({0}, 1, {1})".With(v, StringTruncation) : v;
		}
	}

	public class InsertHorizontalFromHorizontalParametersTemplate : ParametersTemplate
	{
		public override string TransformText()
		{
			// The "1 = 0" seed lets each source table add an " OR" term. With no source tables the
			// condition is false and nothing is selected.
			return "SELECT O.idNew FROM {{0}}Objects O WHERE O.idNew NOT IN (SELECT idObject FROM {0}) AND (1 = 0{1})".With(DestinationTable,
				SourceTables.Keys.Select(t => " OR O.idObject IN (SELECT idObject FROM {{0}}{0})".With(t)).JoinWith(""));
		}
	}

	public class UpdateHorizontalFromHorizontalParametersTemplate : ParametersTemplate
	{
		public override string TransformText()
		{
			// Emits one UPDATE per parameter per source table, copying value, defined flag and
			// comment only where both sides are defined. The trailing SELECT returns no rows.
			return SourceTables.SelectMany(st => st.Value.Select(pm => @"
UPDATE {0} SET {1} = S.{1}, {2} = S.{2}, {3} = S.{3}
    FROM {{0}}{4} S INNER JOIN {{0}}Objects O ON S.idObject = O.idObject
    WHERE {0}.idObject = O.idNew AND S.{2} = {5} AND {0}.{2} = {5}{6};".With(
				DestinationTable, p(pm.ParamName), d(pm.ParamName), c(pm.ParamName), st.Key, TRUE, overwrite(true)))).JoinWith("") + "\r\nSELECT 1 WHERE 1 = 0";
		}
	}

	public class SetHorizontalFromHorizontalParametersTemplate : ParametersTemplate
	{
		public override string TransformText()
		{
			// Like the update template, but it writes only where the destination flag is NULL or
			// false, and it is blocked only by Discard.
			return SourceTables.SelectMany(st => st.Value.Select(pm => @"
UPDATE {0} SET {1} = S.{1}, {2} = S.{2}, {3} = S.{3}
    FROM {{0}}{4} S INNER JOIN {{0}}Objects O ON S.idObject = O.idObject
    WHERE {0}.idObject = O.idNew AND S.{2} = {5} AND ({0}.{2} IS NULL OR {0}.{2} = {6}){7};".With(
				DestinationTable, p(pm.ParamName), d(pm.ParamName), c(pm.ParamName), st.Key, TRUE, FALSE, overwrite(false)))).JoinWith("") + "\r\nSELECT 1 WHERE 1 = 0";
		}
	}

	public class FindAddedHFromHParameters : ParametersTemplate
	{
		public override string TransformText()
		{
			// Records conflicting objects that appear in any source table. The "1 = 0" seed makes
			// an empty SourceTables add nothing.
			return "INSERT INTO {{0}}ModifiedObjects (idObject) SELECT DISTINCT O.idNew FROM {{0}}Objects O WHERE (O.is_identity_conflict = 1 OR O.is_key_conflict = 1) AND (1 = 0{0})".With(
				SourceTables.Keys.Select(t => " OR O.idObject IN (SELECT idObject FROM {{0}}{0})".With(t)).JoinWith(""));
		}
	}

	public class InsertHorizontalFromVerticalParametersTemplate : ParametersTemplate
	{
		public override string TransformText()
		{
			// Adds an idObject row for each mapped object that has the parameter and no
			// destination row yet.
			return "INSERT INTO {0} (idObject) SELECT DISTINCT O.idNew{1} AND O.idNew NOT IN (SELECT idObject FROM {0})".With(DestinationTable, fromVertical());
		}
	}

	public class UpdateHorizontalFromVerticalParametersTemplate : ParametersTemplate
	{
		public override string TransformText()
		{
			// Sets value, defined flag and comment only on destination rows whose flag is already
			// true.
			return "UPDATE {0} SET {1} = {2}, {3} = {4}, {5} = S.Comment{6} AND {0}.idObject = O.idNew AND {0}.{3} = {4}{7}".With(
				DestinationTable, p(ParamName), value("S.Value"), d(ParamName), TRUE, c(ParamName), fromVertical(), overwrite(true));
		}
	}

	public class AddHFromVParameters : ParametersTemplate
	{
		public override string TransformText()
		{
			// Fills the parameter only where the destination flag is NULL or false.
			return "UPDATE {0} SET {1} = {2}, {3} = {4}, {5} = S.Comment{6} AND {0}.idObject = O.idNew AND ({0}.{3} IS NULL OR {0}.{3} = {7}){8}".With(
				DestinationTable, p(ParamName), value("S.Value"), d(ParamName), TRUE, c(ParamName), fromVertical(), FALSE, overwrite(false));
		}
	}

	public class FindAddedHFromVParameters : ParametersTemplate
	{
		public override string TransformText()
		{
			return "INSERT INTO {{0}}ModifiedObjects (idObject) SELECT DISTINCT O.idNew{0} AND (O.is_identity_conflict = 1 OR O.is_key_conflict = 1)".With(fromVertical());
		}
	}

	/// <summary> With ReplaceAll, clears the listed parameters of the conflicting objects. </summary>
	public class DeleteExistingHorizontalParameters : ParametersTemplate
	{
		public override string TransformText()
		{
			// Without ReplaceAll or without parameters this is a no-op query. Otherwise each
			// listed parameter gets a NULL value and comment and a false defined flag.
			return DefaultParameterResolution != EParameterConflictResolution.ReplaceAll || !Parameters.Any()
				? "SELECT 1 WHERE 1 = 0"
				: "UPDATE {0} SET {1} WHERE idObject IN (SELECT idNew FROM {{0}}Objects WHERE is_identity_conflict = 1)".With(DestinationTableName,
					Parameters.Select(n => "{0} = NULL, {1} = {2}, {3} = NULL".With(p(n), d(n), FALSE, c(n))).JoinWithComma(true));
		}
	}
}
