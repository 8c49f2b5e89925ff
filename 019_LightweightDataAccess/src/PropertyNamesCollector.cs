using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Dynamic;

using FLib ;

namespace LightweightDataAccess
{
	/// <summary>
	/// Column name-retrieving implementation of Columns
	/// </summary>
	public class PropertyNamesCollector : DynamicObject
	{
		public PropertyNamesCollector ()
		{
		}
		// Propertyアクセスを取得し、メンバー名を記録する。
		public override bool TryGetMember (GetMemberBinder binder, out object result)
		{
			// Duplicates are skipped and first-access order is kept; reading a, b, a gives [a, b].
			if ( !mInvokedPropertyNames.Contains(binder.Name) )
				mInvokedPropertyNames.Add(binder.Name) ;
			result = sDefaultValue ;
			return true ;
		}

		/// <summary>
		/// The ReadOnlyCollection wraps the live list, so names read later also show up in it.
		/// </summary>
		public ReadOnlyCollection<string>	InvokedPropertyNames	{ get { return new ReadOnlyCollection<string>(mInvokedPropertyNames) ; } }
		private readonly List<string>		mInvokedPropertyNames	= new List<string>() ;

		private static readonly _DefaultValue_	sDefaultValue	= new _DefaultValue_() ;
		/// <summary>
		/// Numeric conversions give 1, bool gives false, string and Str give empty values, DateTime
		/// gives MinValue, Guid gives Guid.Empty, and the nullable Guid, nullable Str and byte[]
		/// conversions give null.
		/// </summary>
		public class _DefaultValue_
		{
			public static implicit operator string    (_DefaultValue_ a) { return string.Empty ; }
			public static implicit operator int       (_DefaultValue_ a) { return 1 ; }
			public static implicit operator int?      (_DefaultValue_ a) { return 1 ; }
			public static implicit operator short     (_DefaultValue_ a) { return 1 ; }
			public static implicit operator byte      (_DefaultValue_ a) { return 1 ; }
			public static implicit operator double    (_DefaultValue_ a) { return 1 ; }
			public static implicit operator bool      (_DefaultValue_ a) { return false ; }
			public static implicit operator bool?     (_DefaultValue_ a) { return false ; }
			public static implicit operator DateTime  (_DefaultValue_ a) { return DateTime.MinValue ; }
			public static implicit operator Guid      (_DefaultValue_ a) { return Guid.Empty ; }
			public static implicit operator Guid?     (_DefaultValue_ a) { return null ; }
			public static implicit operator Str       (_DefaultValue_ a) { return Str.Empty ; }
			public static implicit operator Str?      (_DefaultValue_ a) { return null ; }
			public static implicit operator byte[]    (_DefaultValue_ a) { return null ; }
		}
	}
}
