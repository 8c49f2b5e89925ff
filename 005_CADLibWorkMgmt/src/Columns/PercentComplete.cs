/*
 * Completion column. It reads the item's nullable PercentComplete and writes edits as a
 * PercentCompleteChanged fact for the row's Work. Edits are allowed under the PercentComplete
 * permission, and only numbers from 0 to 100 inclusive are accepted.
 */
using System;
using System.Linq;
using CADLibWorkMgmt.Facts;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	class PercentComplete : ViewColumn
	{
		public PercentComplete(WorkGanttView view) : 
			base(view, "PercentComplete__SYSTEM", typeof(Double), 80)
		{
		}

		public override string Caption
		{
			get { return CoSql.StdLib.Common.Lang.Get("PROCENT", "% выполнено"); }
		}

		public override int Alignment
		{
			get { return 1; }
		}

		public override object GetValue(int nRow)
		{
			var item = getEditableItem(nRow);

			Double? percent = item.PercentComplete;
			object val = null;
			if (percent.HasValue)
			{
				// Items with subitems are rounded to two places, so 33.3333 shows as 33.33. Leaf
				// values pass unrounded, and no value gives null.
				if (item.Subitems.Any())
					val = Math.Round(percent.Value, 2);
				else
					val = percent;
			}
			return val;
		}

		public override void SetValue(int nRow, object value)
		{
			// Null or unparseable text sends 0, since TryParse zeroes its out value on failure.
			Double val = 0;
			if(value != null)
				Double.TryParse(value.ToString(), out val);

			// The cast requires the editable item to be a Work; any other type throws
			// InvalidCastException.
			mView.Model.UpdatePercentComplete(new PercentCompleteChanged() { Work = (Work)getEditableItem(nRow), NewValue = val });
		}

		public override bool AllowEdit(int nRow)
		{
			return getEditableItem(nRow).AllowEdit(EditableFields.PercentComplete);
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        {
            if(value != null)
            {
                Double newValue;
                if(! Double.TryParse(value.ToString(), out newValue) || newValue < 0 || 100 < newValue)
                    return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("_VYPOLNENIYA", "% выполнения должен быть числом в диапазоне от 0 до 100"));
            }

            return None<string>.Value;
        }
	}
}
