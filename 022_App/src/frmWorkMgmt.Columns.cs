using System;
using System.Linq;
using CADLibWorkMgmt;
using CymeVia;
using Dependency;
using Row = CADLibWorkMgmt.CADLibWorks.ui.SCHEMA__workmgmtcustomattributedatatype.ROW__list;

namespace App
{
    /// <summary>
    /// The custom columns of a project: the column menu's commands and the column dialog
    /// (frmWorkMgmtColumn), bound by name through 023's CADLibWorks to the model's custom
    /// attributes.
    /// </summary>
    public partial class frmWorkMgmt
    {
        /// <summary>
        /// The window the column commands and the column dialog act on: the last one opened.
        /// </summary>
        public static frmWorkMgmt Current;

        static readonly string[] typeNames = { "Текст", "Целое число", "Вещественное число", "Дата" };

        // The dialog's column (its index among the custom columns, -1 for a new one) and values.
        static readonly Independent<int> dialogColumn = new Independent<int>(-1);
        static readonly Independent<string> dialogCaption = new Independent<string>(""), dialogSysName = new Independent<string>("");
        static readonly Independent<eCustomAttributeDataType> dialogType = new Independent<eCustomAttributeDataType>(eCustomAttributeDataType.Text);

        /// <summary>
        /// The functions of the column dialog's and the column menu's controls; CymeVia binds them
        /// through Main.AddControlConfigurer(new ConfigureControlHolder(Works).ConfigureControl).
        /// </summary>
        public static readonly CADLibWorks Works = makeWorks();

        readonly Independent<string> menuColumn = new Independent<string>(null);

        /// <summary>
        /// The index among the custom columns of the column the column menu was opened on, or -1.
        /// </summary>
        public int MenuColumnIndex => View.CustomColumns.Select(c => c.Identity).ToList().IndexOf(menuColumn.Value);

        static CADLibWorks makeWorks()
        {
            var works = new CADLibWorks();
            var type = works.__ui__workmgmtcustomattributedatatype;
            foreach (eCustomAttributeDataType t in Enum.GetValues(typeof(eCustomAttributeDataType)))
                type.list.Add(new Row { id = (int)t, name = typeNames[(int)t - 1] });
            type.enabled.invoke = () => dialogColumn.Value < 0;
            type.text.invoke = () => typeNames[(int)dialogType.Value - 1];
            type.item_text.invoke = row => ((Row)row).name;
            type.locate.invoke = row => { if (row != null) dialogType.Value = (eCustomAttributeDataType)((Row)row).id; };
            works.__ui__workmgmtcustomattribute.text.invoke = () => dialogColumn.Value < 0 ? "Новый столбец" : "Изменение столбца";
            works.__ui__workmgmtcustomattributecaption.text.invoke = () => dialogCaption.Value;
            works.__ui__workmgmtcustomattributecaption.set_text.invoke = text => dialogCaption.Value = text;
            works.__ui__workmgmtcustomattributesysname.text.invoke = () => dialogSysName.Value;
            works.__ui__workmgmtcustomattributesysname.set_text.invoke = text => dialogSysName.Value = text;
            works.__ui__workmgmtcustomattributeaccept.enabled.invoke = () => !string.IsNullOrWhiteSpace(dialogCaption.Value) && !string.IsNullOrWhiteSpace(dialogSysName.Value);
            works.__ui__workmgmtcustomattributeaccept.text.invoke = () => dialogColumn.Value < 0 ? "Добавить" : "Сохранить";

            Func<bool> column = () => Current != null && Current.View.AllowEdit && Current.MenuColumnIndex >= 0;
            works.__ui__workmgmtaddattribute.enabled.invoke = () => Current != null && Current.View.AllowEdit && Current.CurrentProject != null;
            works.__ui__workmgmtaddattribute.action.invoke = () => Current.EditColumn(-1);
            works.__ui__workmgmteditcolumn.enabled.invoke = () => column();
            works.__ui__workmgmteditcolumn.action.invoke = () => Current.EditColumn(Current.MenuColumnIndex);
            works.__ui__workmgmtdeletecolumnmenu.enabled.invoke = () => column();
            works.__ui__workmgmtdeletecolumn.action.invoke = () => Current.DeleteColumn(Current.MenuColumnIndex);
            works.__ui__workmgmtmovecolumnleft.enabled.invoke = () => column() && Current.MenuColumnIndex > 0;
            works.__ui__workmgmtmovecolumnleft.action.invoke = () => Current.MoveColumn(Current.MenuColumnIndex, -1);
            works.__ui__workmgmtmovecolumnright.enabled.invoke = () => column() && Current.MenuColumnIndex < Current.View.CustomColumns.Count - 1;
            works.__ui__workmgmtmovecolumnright.action.invoke = () => Current.MoveColumn(Current.MenuColumnIndex, 1);
            return works;
        }

        /// <summary>
        /// The column dialog for custom column index (-1 for a new column); on OK the column is
        /// added or changed (its type stays).
        /// </summary>
        public void EditColumn(int index)
        {
            var attr = index < 0 ? null : Model.CustomAttributes().ElementAt(index);
            dialogColumn.Value = index;
            dialogCaption.Value = attr?.Caption ?? "";
            dialogSysName.Value = attr?.SysName ?? "";
            dialogType.Value = attr?.DataType ?? eCustomAttributeDataType.Text;
            if (!FormManager.OkCancel("workmgmtcustomattributecaption"))
                return;
            if (attr == null)
                Model.AddCustomAttribute(CurrentProject, dialogSysName.Value.Trim(), dialogType.Value, dialogCaption.Value.Trim());
            else
                View.UpdateCustomColumn(index, dialogSysName.Value.Trim(), dialogCaption.Value.Trim());
        }

        /// <summary>
        /// The works' values follow the custom columns as the project loads, so it is loaded again
        /// after a column is deleted or moved.
        /// </summary>
        public void DeleteColumn(int index)
        {
            Model.DeleteCustomAttribute(Model.CustomAttributes().ElementAt(index).idAttr);
            Model.Load(CurrentProject);
        }

        public void MoveColumn(int index, int move)
        {
            View.MoveCustomColumn(index, move);
            Model.Load(CurrentProject);
        }
    }
}
