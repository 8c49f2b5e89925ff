/*
 * Base class for grid columns bound to a WorkGanttView. It stores the identity, data type and
 * width passed by subclasses and supplies default behaviour: left alignment, no cell editor, plain
 * ToString formatting, editing always allowed, row appending through the view, and no validation
 * errors. Subclasses provide the caption and cell access, and reach row items through
 * getEditableItem.
 */
using FLib;
using CymeVia;
using System;
using Gantt;

namespace CADLibWorkMgmt.Columns
{
	abstract class ViewColumn : IDataColumn
	{
		protected readonly WorkGanttView mView;
		private readonly string   mIdentity;
		private readonly Type     mDataType;
		private readonly int      mWidth;

		public abstract string Caption { get; }
		public abstract void   SetValue(int nRow, object value);
		public abstract object GetValue(int nRow);

		public ViewColumn(WorkGanttView view, string strIdentity, Type dataType, int nWidth)
		{
			mView     = view;
			mIdentity = strIdentity;
			mDataType = dataType;
			mWidth    = nWidth;
		}
		public string Identity { get { return mIdentity; } }
		public Type   DataType { get { return mDataType ; } }
		public int    MaximumWidth { get { return mWidth; } }

		public virtual int    Alignment { get { return -1; } }
		public virtual void   InvokeCellEditor(int nRow) { }
		/// <summary>
		/// A null value formats as an empty string.
		/// </summary>
		public virtual string FormatValue(object value) { return value == null ? string.Empty : value.ToString(); }
		public virtual bool   AllowEdit(int nRow) { return true; }
		public virtual object AppendRow(int nRow) { return mView.AppendRow(nRow); }
		public virtual FLib.Option<string> ValidateAndReturnErrorText(FLib.Option<int> rowNumber, object value) { return FLib.None<string>.Value; }

		/// <summary>
		/// Maps a grid row index to its item through the view.
		/// </summary>
		protected IWorkItem getEditableItem(int nRow)
		{
			return mView.GetItem(nRow);
		}

		public virtual bool IsButtonColumn { get { return false; } }
	}
}
