/*
 * Column bound to one user-defined attribute of a work item. The attribute's data type picks the
 * grid value type, the alignment and which validator runs. valueIndex selects which of the item's
 * custom values is read, and writes go to the model's UpdateCustomValue together with idAttr and
 * that index. The caption can be replaced after construction through UpdateCaption.
 */
using System;

using CADLibWorkMgmt.Facts;
using Dependency;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	internal class CustomColumn : ViewColumn
	{
		public readonly idCustomAttribute idAttr;
		private readonly eCustomAttributeDataType dataType;
		private readonly int valueIndex;

		/// <summary>
		/// UpdateCaption casts this field to Independent&lt;string&gt;, so the object the
		/// constructor creates must support that cast.
		/// </summary>
		private readonly I<string> caption;

		public CustomColumn(WorkGanttView view, string identity, string caption, idCustomAttribute idAttr, eCustomAttributeDataType dataType, int valueIndex) :
			base(view, identity, getDataType(dataType), 250)
		{
			this.caption = new I<string>(caption);
			this.idAttr = idAttr;
			this.dataType = dataType;
			this.valueIndex = valueIndex;
		}

		public void UpdateCaption(string caption)
		{
			((Independent<string>)this.caption).Value = caption;
		}

		public override string Caption
		{
			get { return caption; }
		}

		public override int Alignment
		{
			get
			{
				// Text and dates align left (-1) and numbers align right (1). Any other data type
				// throws ArgumentException, as it does in the validator and in getDataType.
				switch(dataType)
				{
					case eCustomAttributeDataType.Text:     return -1;
					case eCustomAttributeDataType.Integer:	return 1;
					case eCustomAttributeDataType.Real:     return 1;
					case eCustomAttributeDataType.DateTime:	return -1;
					default: throw new ArgumentException();
				}
			}
		}

		public override object GetValue(int nRow)
		{
			var item = mView.GetItem(nRow);
			return item.CustomAttributeValue(valueIndex);
		}

		public override void SetValue(int nRow, object value)
		{
			var item = mView.GetItem(nRow);
			mView.Model.UpdateCustomValue(item, idAttr, valueIndex, value);
		}

		public override bool AllowEdit(int nRow)
		{
			return mView.GetItem(nRow).AllowEdit(EditableFields.Names);
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        { 
			switch(dataType)
			{
				case eCustomAttributeDataType.Text:		return validateText(value);
				case eCustomAttributeDataType.Integer:  return validateInteger(value);
				case eCustomAttributeDataType.Real:		return validateReal(value);
				case eCustomAttributeDataType.DateTime: return validateDateTime(value);
				default: throw new ArgumentException();
			}
		}

		private Option<string> validateText(object value)
		{
			// Null passes. Anything longer than 4000 characters fails, so exactly 4000 is
			// accepted.
			if (value != null && value.ToString().Length > 4000)
				return Option.ToOption<string>("Введённое значение не должно содержать более 4000 символов");

            return None<string>.Value;
        }

		private Option<string> validateInteger(object value)
		{
			Int32 dummy;
			if (value != null && ! Int32.TryParse(value.ToString(), out dummy))
				return Option.ToOption<string>("Введённое значение не целым числом");

			return None<string>.Value;
		}

		private Option<string> validateReal(object value)
		{
			Double dummy;
			// Parsing uses en-US with NumberStyles.Float, so "1.5" and "2e3" pass while "1,5"
			// fails whatever the user's culture.
			if (value != null && ! Double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, 
				System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), out dummy))
				return Option.ToOption<string>("Введённое значение не вещественным числом");

			return None<string>.Value;
		}

		private Option<string> validateDateTime(object value)
		{
			DateTime dt;
			// Null is accepted; only a non-null value that DateTime.TryParse rejects yields an
			// error.
			if (value == null)
				dt = DateTime.Now;
			else
				if (! DateTime.TryParse(value.ToString(), out dt))
            		return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("VVEDYONNOE", "Введённое значение не является датой"));
            return None<string>.Value;
		}

		private static Type getDataType(eCustomAttributeDataType dataType)
		{
			switch(dataType)
			{
				// Integer and Real columns carry strings in the grid, so their numeric checks
				// happen in the validators by parsing the text.
				case eCustomAttributeDataType.Text:		return typeof(String);
				case eCustomAttributeDataType.Integer:	return typeof(String);
				case eCustomAttributeDataType.Real:		return typeof(String);
				case eCustomAttributeDataType.DateTime:	return typeof(DateTime);
				default: throw new ArgumentException();
			}
		}
	}
}
