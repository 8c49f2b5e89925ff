using System;
using System.Collections.Generic;

namespace CADLibKernel.DataExchangeUnit
{
	/// <summary>DimType: each data row is a copy of the template object; Parameters: each row sets parameters of an existing object.</summary>
	public enum eCsvImportMode { DimType, Parameters }

	public enum eHeaderLine { Path, ParamName, ParamCaption, Formula }

	public delegate IEnumerable<string> DGetParamRefs(string formula);

	public delegate object DEvaluateFormula(string formula, Func<string, object> getParamValue, object currentValue);
}
