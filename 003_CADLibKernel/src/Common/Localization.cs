/*
 * Supplies three attributes whose display name, description and category text are resolved through
 * Lang.Get from a text id and a default text when the attribute is constructed. The resolved
 * string goes to the framework base attribute, and the overrides hand that stored value back
 * unchanged.
 */
using System;
using System.ComponentModel;

namespace Common
{
	[AttributeUsage(AttributeTargets.All)]
	internal class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		public LocalizedDisplayNameAttribute(string strTextId, string strDefaultText) : base(Lang.Get(strTextId, strDefaultText))
		{
		}

		public override string DisplayName
		{
			get
			{
				return base.DisplayName;
			}
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	internal class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string strTextId, string strDefaultText) : base(Lang.Get(strTextId, strDefaultText))
		{
		}

		public override string Description
		{
			get
			{
				return base.Description;
			}
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	internal class LocalizedCategoryAttribute : CategoryAttribute
	{
		public LocalizedCategoryAttribute(string strTextId, string strDefaultText) : base(Lang.Get(strTextId, strDefaultText))
		{
		}

		/// <summary>
		/// Returning the already-resolved Category keeps the Lang.Get text as the category. It does
		/// not go through the base class's own resource lookup.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			return this.Category;
		}
	}
}
