/*
 * Pairs a method with a parameter value as a composite key, comparing and hashing both parts by
 * value so equal pairs match in dictionaries or sets.
 */
using System;
using System.Reflection;

namespace NBuild
{
	public class ParamTargetKey3
	{
		public readonly MethodBase Target;
		public readonly object Param;

		public ParamTargetKey3(MethodBase target, object paramValue)
		{
			Target = target;
			Param = paramValue;
		}
		public override bool Equals(object obj)
		{
			var o = obj as ParamTargetKey3;
			if (o == null) return false;
			// Target and Param must be non-null, because Equals and GetHashCode call methods on
			// them directly.
			return Target.Equals(o.Target)
				&& Param.Equals(o.Param);
		}
		public override int GetHashCode()
		{
			return Target.GetHashCode() ^ Param.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", Target, Param);
		}
	}
}
