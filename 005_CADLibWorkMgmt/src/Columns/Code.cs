/*
 * Grid column for a work item's code. It reads IWorkItem.Code for a row and sends edits to the
 * view's model as an ItemCode fact. Editing is allowed when the item permits name edits, and null
 * or whitespace-only input is rejected.
 */
using System;
using CADLibWorkMgmt.Facts;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	class Code : ViewColumn
	{
		public Code(WorkGanttView view) : 
			base(view, "Code__SYSTEM", typeof(String), 250)
		{
		}

		public override string Caption
		{
			get { return CoSql.StdLib.Common.Lang.Get("KOD", "Код"); }
		}

		public override object GetValue(int nRow)
		{
			var item = mView.GetItem(nRow);
			return item.Code;
		}

		public override void SetValue(int nRow, object value)
		{
			var item = mView.GetItem(nRow);
			
			// Null becomes an empty string. The change reaches the item only through the model's
			// UpdateItem, never by setting Code directly.
			mView.Model.UpdateItem(new ItemCode() { Item = item, Code = value != null ? value.ToString() : string.Empty });
		}

		public override bool AllowEdit(int nRow)
		{
			// Code shares the Names edit permission with the name column.
			return mView.GetItem(nRow).AllowEdit(EditableFields.Names);
		}
		
        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        {
            if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                return None<string>.Value;

            return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("KOD_NE", "Код не должен быть пустым"));
        }
	}
}
