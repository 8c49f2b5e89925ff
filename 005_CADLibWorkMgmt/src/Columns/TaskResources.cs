/*
 * Assignees column. It shows a work's resources as one comma-joined string, naming each by the
 * user's Alias or else by the resource's Caption. SetValue writes nothing. Instead, the column is
 * a button column whose cell editor asks the view to open resource assignment for the work.
 */
using System;
using System.Linq;
using CADLib.AccessControl;
using CADLibWorkMgmt.Facts;
using CoSql.StdLib;
using FLib;
using NExtensions;

namespace CADLibWorkMgmt.Columns
{
	class TaskResources : ViewColumn
	{

		public TaskResources(WorkGanttView view) : 
			base(view, "TaskResources__SYSTEM", typeof(String), 200)
		{
		}

		public override string Caption
		{
			get { return "Исполнители"; }
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        { 
			return base.ValidateAndReturnErrorText(rowNumber, value);
		}

		public override object GetValue(int nRow)
		{
			var work = (Work)getEditableItem(nRow);

			// Every resource is cast to User, so any other IAccessSubject kind throws here.
			return mView.Model.GetWorkResources(work)
						.Select(res => ((User)res.Resource).Alias.Or(res.Resource.Caption))
						.JoinWithComma(true); 
		}

		public override void SetValue(int nRow, object value)
		{}

		public override void InvokeCellEditor(int nRow)
		{
			var work = (Work) getEditableItem(nRow); 
			mView.EditResourceAssignment(work);
		}

		public override bool IsButtonColumn { get { return true; } }
	}
}
