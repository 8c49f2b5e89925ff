/*
 * Name column. It shows IWorkItem.Name, sends edits to the model as ItemName facts with null
 * stored as an empty string, and allows editing under the Names permission.
 */
using System;

using CADLibWorkMgmt.Facts;
using Dependency;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	class Name : ViewColumn
	{
		public Name(WorkGanttView view) : 
			base(view, "Name__SYSTEM", typeof(String), 250)
		{
		}

		public override string Caption
		{
			get { return CoSql.StdLib.Common.Lang.Get("NAIMENOVANIE", "Наименование"); }
		}

		public override object GetValue(int nRow)
		{
			var item = mView.GetItem(nRow);
			return item.Name;
		}

		public override void SetValue(int nRow, object value)
		{
			var item = mView.GetItem(nRow);

			mView.Model.UpdateItem(new ItemName() { Item = item, Name = value != null ? value.ToString() : string.Empty });
		}

		public override bool AllowEdit(int nRow)
		{
			return mView.GetItem(nRow).AllowEdit(EditableFields.Names);
		}
	}
}
