using CoSql.Runtime;
using Dependency;
using DependencyCollections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using NExtensions;
using FLib;
using System.Linq;
using NLog;
using NAlgorithms;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Diagnostics.Contracts;

namespace CymeVia.WinForms
{
    public class AppDataGridView : AppControl, IControl
    {
        /// <summary>
        /// Set only by the Configurator's Columns, List and SortOrder methods, each wrapping an
        /// Update whose action runs updateColumns, updateRows or updateSortOrder. columns is
        /// dereferenced by updateRows, updateSortOrder and the RowHolder updates, so Columns must
        /// be configured before any of those run.
        /// </summary>
        Visible columns = null, rows = null, sortOrder = null;

        /// <summary>
        /// Delegates stored by the Configurator; a null field switches the matching feature off,
        /// and readers test for null before calling. Column-level ones are read by ColumnHolder
        /// when it is constructed, so setting them later does not reach existing columns.
        /// </summary>
        Func<object, string> /* column */ getColumnHeaderText = null;
        Func<object, Type> getColumnType = null;
        Func<object, object, optref<Type>> /* row, column */ getCellType = null;
        Func<object, object, optref<object>> /* row, column */ getCellControl = null;
        Func<object, object, optref<object>> /* row, column */ getDropDownControl = null;
        Func<bool> getDropDownVisible = null;
        Func<object, object, bool> /* row, column*/ getDropDownEditable = null;
        Func<object, int> getColumnWidth = null;
        Func<object, ReferenceInfo> /* column */ getColumnListItems = null;
        Func<object, object, optref<ReferenceInfo>> /* row, column */ getCellListItems = null;
        Func<object, object, object> /* row, column */ getCellValue = null;
        /// <summary>
        /// The two optref fields are read through Do rather than a null test.
        /// </summary>
        optref<Func<object, object, string>> /* row, column */ getCellFormattedValue = null;
        Action<object, object, object> /* row, column, value */ setCellValue = null;
        Action<object> /* row */ locate = null;
        Action<object, object> /* row, column */ locate2 = null;
        Action<object> /* column */ toggleSortOrder = null;
        Action<object, object> /* row, column */ cellAction = null;
        Func<object, bool> /* column */ getColumnReadOnly = null;
        Func<object, object, bool> /* row, column */ getCellReadOnly = null;
        optref<Func<object, bool>> /* column */ isColumnHidden = null;

        private IContainer components = null;
        /// <summary>
        /// The inner grid that does all drawing and editing. ColumnCollectionEditor finds this
        /// field by reflection under the name Core, so renaming it breaks the designer's Columns
        /// editor.
        /// </summary>
        private DataGridView Core;

        public AppDataGridView()
        {
            InitializeComponent();
            // CellSelect here matches the DefaultValue on SelectionMode, so the designer only
            // serializes other modes.
            Core.SelectionMode = DataGridViewSelectionMode.CellSelect;
        }

        /* properties */

        [Editor(typeof(ColumnCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DataGridViewColumnCollection Columns { get { return Core.Columns; } }

        /// <summary>
        /// These properties forward to Core so the designer can set grid options on the wrapper;
        /// each DefaultValue has to match the value Core actually starts with, or the designer
        /// serializes or resets it wrongly.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DataGridViewSelectionMode.CellSelect)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public DataGridViewSelectionMode SelectionMode { get { return Core.SelectionMode; } set { Core.SelectionMode = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DataGridViewEditMode.EditOnKeystrokeOrF2)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public DataGridViewEditMode EditMode { get { return Core.EditMode; } set { Core.EditMode = value; } }

        /// <summary>
        /// Forwarded to Core because Core fills the control and receives the right clicks;
        /// cellMouseDown moves the current cell first, so the menu acts on the clicked cell.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public override ContextMenuStrip ContextMenuStrip { get { return Core.ContextMenuStrip; } set { Core.ContextMenuStrip = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public bool RowHeadersVisible { get { return Core.RowHeadersVisible; } set { Core.RowHeadersVisible = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public bool AllowUserToResizeRows { get { return Core.AllowUserToResizeRows; } set { Core.AllowUserToResizeRows = value; } }

        /// <summary>
        /// Defaults to false as set in InitializeComponent. When true, the grid adds a placeholder
        /// row with no Tag, which isNewRow detects and the value, edit and locate handlers skip.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public bool AllowUserToAddRows { get { return Core.AllowUserToAddRows; } set { Core.AllowUserToAddRows = value; } }

        /* */

        private int CurrentColumn { get { if (Core.CurrentCell == null) return -1; else return Core.CurrentCell.ColumnIndex; } }

        /* event handlers */

        private void load(object sender, EventArgs e)
        {
            // Docking at Load overrides the Location and Size given to Core in
            // InitializeComponent, so the grid covers the whole control.
            Core.Dock = DockStyle.Fill;
        }

        private void dataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Errors the grid raises while reading, formatting or committing a cell value, such as
            // a value a combo box cell cannot show, are swallowed instead of thrown.
            e.ThrowException = false;
        }

        private void cellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only right clicks on real cells count; header clicks carry a row or column index of
            // -1. Setting CurrentCell raises currentCellChanged, so locate2 reports the clicked
            // cell before the context menu opens.
            if ((events_enabled) && ((e.Button & MouseButtons.Right) == MouseButtons.Right) && (e.RowIndex >= 0) && (e.ColumnIndex >= 0))
            {
                Core.CurrentCell = Core.Rows[e.RowIndex].Cells[e.ColumnIndex];
            }
        }

        private void currentCellChanged(object sender, EventArgs e)
        {
            // Reports the newly current cell as row and column objects. Cells in the placeholder
            // row or in columns without a ColumnHolder have a null Tag and are ignored.
            if ((locate2 != null) && events_enabled)
                if (Core.CurrentCell != null)
                {
                    RowHolder rh = (RowHolder)Core.Rows[Core.CurrentCell.RowIndex].Tag;
                    ColumnHolder ch = (ColumnHolder)Core.Columns[Core.CurrentCell.ColumnIndex].Tag;
                    if ((rh != null) && (ch != null))
                        locate2.Invoke(rh.Row, ch.Column);
                }
        }

        private void currentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Check box edits are committed as soon as the box is ticked, so cellValuePushed sends
            // the value to setCellValue right away instead of when the user leaves the cell.
            if (Core.Columns[CurrentColumn] is DataGridViewCheckBoxColumn)
                Core.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void columnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if ((events_enabled) && (toggleSortOrder != null))
            {
                // Sends the clicked column object to toggleSortOrder; the header glyph is set in
                // updateSortOrder, not here. The cast assumes the clicked grid column carries a
                // ColumnHolder.
                toggleSortOrder(((ColumnHolder)Core.Columns[e.ColumnIndex].Tag).Column);
            }
        }

        private void cellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Virtual mode asks for each displayed value here. Row and column objects come from
            // the holders in the row and column Tags; the placeholder row and untagged columns get
            // no value.
            if ((e.ColumnIndex >= 0) && (getCellValue != null))
            {
                ColumnHolder ch = (ColumnHolder)Core.Columns[e.ColumnIndex].Tag;
                if (!isNewRow(Core.Rows[e.RowIndex]))
                    if (ch != null)
                    {
                        RowHolder rh = (RowHolder)Core.Rows[e.RowIndex].Tag;
                        object val = getCellValue(rh.Row, ch.Column);
                        // An IntBool is converted to bool so a check box cell can show it; any
                        // other value, null included, is passed through unchanged.
                        if (val is IntBool)
                            e.Value = (bool)((IntBool)val);
                        else
                        {
                            e.Value = val;
                        }
                    }
            }
        }

        private void cellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Runs whether or not events are enabled. A non-null string from getCellFormattedValue
            // replaces the value for display and FormattingApplied stops the grid's own
            // formatting; a null result leaves the value from cellValueNeeded for the grid to
            // format.
            if (e.ColumnIndex >= 0)
            {
                ColumnHolder ch = (ColumnHolder)Core.Columns[e.ColumnIndex].Tag;
                if (!isNewRow(Core.Rows[e.RowIndex]))
                    if (ch != null)
                    {
                        RowHolder rh = (RowHolder)Core.Rows[e.RowIndex].Tag;
                        string fmtVal = null;
                        getCellFormattedValue.Do(getVal =>
                        {
                            fmtVal = getVal(rh.Row, ch.Column);
                        });
                        if (fmtVal != null)
                        {
                            e.Value = fmtVal;
                            e.FormattingApplied = true;
                        }
                    }
            }
        }

        private void cellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            // Virtual mode hands each committed edit here; it reaches setCellValue only for rows
            // and columns that carry holders, so edits in the placeholder row are dropped.
            if ((events_enabled) && (setCellValue != null))
            {
                RowHolder rh = (RowHolder)Core.Rows[e.RowIndex].Tag;
                ColumnHolder ch = (ColumnHolder)Core.Columns[e.ColumnIndex].Tag;
                if ((rh != null) && (ch != null))
                {
                    setCellValue(rh.Row, ch.Column, e.Value);
                }
            }
        }

        private void editingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Only acts when getDropDownEditable is configured and the current row is a real row;
            // otherwise combo boxes keep the grid's default style and their values arrive only
            // through cellValuePushed.
            if ((events_enabled) && (getDropDownEditable != null) && !isNewRow(Core.Rows[Core.CurrentCell.RowIndex]))
            {
                RowHolder rh = (RowHolder)Core.Rows[Core.CurrentCell.RowIndex].Tag;
                ColumnHolder ch = (ColumnHolder)Core.Columns[Core.CurrentCell.ColumnIndex].Tag;
                // Editable lists get the DropDown style, which accepts typed text, and commit
                // their text on Leave; fixed lists use DropDownList and commit when the list
                // closes. Each handler is removed before being added because the grid reuses its
                // editing control, and a second subscription would call setCellValue twice.
                if (getDropDownEditable(rh.Row, ch.Column) == true)
                {
                    var cb = e.Control as ComboBox;
                    if (cb != null)
                    {
                        cb.DropDownStyle = ComboBoxStyle.DropDown;
                        cb.Leave -= new EventHandler(dropDown_Leave);
                        cb.Leave += new EventHandler(dropDown_Leave);
                    }
                }
                else
                {
                    var cb = e.Control as ComboBox;
                    if (cb != null)
                    {
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        cb.DropDownClosed -= new EventHandler(dropDown_Close);
                        cb.DropDownClosed += new EventHandler(dropDown_Close);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the combo box's Text, the displayed string rather than any ValueMember value, to
        /// setCellValue for the current cell.
        /// </summary>
        private void dropDown_Leave(object sender, EventArgs e)
        {
            if ((events_enabled) && (setCellValue != null))
                if ((Core.CurrentCell != null) && !isNewRow(Core.Rows[Core.CurrentCell.RowIndex]))
                {
                    RowHolder rh = (RowHolder)Core.Rows[Core.CurrentCell.RowIndex].Tag;
                    ColumnHolder ch = (ColumnHolder)Core.Columns[Core.CurrentCell.ColumnIndex].Tag;
                    setCellValue(rh.Row, ch.Column, ((ComboBox)sender).Text);
                }
        }

        /// <summary>
        /// Same write as dropDown_Leave, raised when a fixed list closes; closing without a new
        /// pick still writes the current Text.
        /// </summary>
        private void dropDown_Close(object sender, EventArgs e)
        {
            if ((events_enabled) && (setCellValue != null))
                if ((Core.CurrentCell != null) && !isNewRow(Core.Rows[Core.CurrentCell.RowIndex]))
                {
                    RowHolder rh = (RowHolder)Core.Rows[Core.CurrentCell.RowIndex].Tag;
                    ColumnHolder ch = (ColumnHolder)Core.Columns[Core.CurrentCell.ColumnIndex].Tag;
                    setCellValue(rh.Row, ch.Column, ((ComboBox)sender).Text);
                }
        }

        /// <summary>
        /// Reports the row object to locate whenever the grid enters a row; unlike the other
        /// handlers it does not check events_enabled.
        /// </summary>
        private void rowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Only the row holder is used here. Header and placeholder rows are skipped.
            if ((locate != null) && (e.RowIndex >= 0) && !isNewRow(Core.Rows[e.RowIndex]))
                locate(((RowHolder)Core.Rows[e.RowIndex].Tag).Row);
        }

        /// <summary>
        /// A row without a Tag counts as new; rows built by updateRows get a RowHolder at creation,
        /// so this matches rows the grid adds itself, such as the placeholder.
        /// </summary>
        private static bool isNewRow(DataGridViewRow row)
        {
            return row.Tag == null;
        }

        /* updaters */

        private void updateColumns(Func<IEnumerable<object>> getColumns)
        {
            // Does nothing while the control is hidden or no header text delegate is set, so
            // without getColumnHeaderText no columns are built at all.
            if ((Visible) && (getColumnHeaderText != null))
                update(() =>
                {
                    int i = 0;
                    // Columns are matched by ToString on both sides: keys of the new list against
                    // the ColumnHolder.Column of each existing grid column. Two distinct objects
                    // with the same ToString would collide, hence the uniqueness check first.
                    // Existing grid columns must already carry ColumnHolders, or the key lambda
                    // throws.
                    var uniqueColumns = assertSubcontrolsUnique(getColumns(), "Columns should have unique identities. Identity of a column is defined by its ToString() value.");
                    DependentList.StableUpdate(i, uniqueColumns, column => column.ToString(), Core.Columns.OfType<DataGridViewColumn>(),
                        column => ((ColumnHolder)column.Tag).Column.ToString(),
                        this.createGridColumn, pos => Core.Columns[pos], Core.Columns.Insert,
                        columns =>
                        {
                            // Dropped columns have their holder disposed before removal, ending
                            // that column's header, width, items, read-only and hidden updates.
                            columns.Iter(c =>
                            {
                                ((ColumnHolder)c.Tag).Dispose();
                                Core.Columns.Remove(c);
                            });
                        }, null);
                });
        }

        private void updateSortOrder(SortOrder<object> sortOrder)
        {
            // columns must be set by the Configurator before this runs, since OnGet is called on
            // it without a null test.
            columns.OnGet();
            // All glyphs are cleared first so at most one header shows a sort arrow; a null
            // sortOrder leaves them all clear.
            Core.Columns.OfType<DataGridViewColumn>().Iter(c => c.HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None);
            if (sortOrder != null)
            {
                // Column objects are compared with Equals here, while updateColumns matches them
                // by ToString.
                var gridCol = Core.Columns.OfType<DataGridViewColumn>().FirstOrDefault(c => ((ColumnHolder)c.Tag).Column.Equals(sortOrder.Column));
                if (gridCol != null)
                {
                    // SortMode is switched to Programmatic before the glyph is set, since the grid
                    // refuses a glyph on a column whose SortMode is NotSortable.
                    gridCol.SortMode = DataGridViewColumnSortMode.Programmatic;
                    // The enum cast is by number: Order must use the same values as
                    // System.Windows.Forms.SortOrder, where None is 0, Ascending 1 and Descending
                    // 2.
                    gridCol.HeaderCell.SortGlyphDirection = (System.Windows.Forms.SortOrder)sortOrder.Order;
                }
            }
        }

        private void updateRows(Func<IEnumerable<object>> getRows)
        {
            // Skipped while the control is hidden; columns must be configured, since OnGet is
            // called on it before the rows are built.
            if (Visible)
            {
                columns.OnGet();
                update(() =>
                {
                    int i = 0;
                    var newRows = getRows();
                    // Rows are keyed by the row object itself, and only grid rows whose Tag is a
                    // RowHolder take part, so the placeholder row is never matched or removed. New
                    // grid rows take the template height and get a RowHolder up front;
                    // insertGridRow then attaches it. Removed rows dispose their holders so their
                    // value and type updates stop.
                    DependentList.StableUpdate(i, newRows, Func.Identity<object>, Core.Rows.OfType<DataGridViewRow>().Where(r => r.Tag is RowHolder),
                       row => ((RowHolder)row.Tag).Row,
                       obj =>
                       { var row = new DataGridViewRow(); row.Height = Core.RowTemplate.Height; row.Tag = new RowHolder(this, obj, row); return row; }, pos => Core.Rows[pos], insertGridRow,
                       (rows) => rows.Iter(row => { if (row.Tag != null) ((RowHolder)row.Tag).Dispose(); Core.Rows.Remove(row); }),
                       null);
                });
            }
        }

        /* isolated things */

        private DataGridViewColumn createGridColumn(object column)
        {
            // Picks the grid column class from getColumnType. The tests ask whether an
            // IEnumerable, Image or bool value fits in ct, so ct of object picks a combo box
            // column, while ct of int, DateTime or Bitmap fits none and reaches the
            // InvalidOperationException.
            Type ct = null;
            if (getColumnType != null)
                ct = getColumnType(column);
            DataGridViewColumn gridCol;
            // A null ct means no type information, so a plain column with a text box cell is used.
            if (ct == null) // unknown, assume string
            {
                gridCol = new DataGridViewColumn();
                gridCol.CellTemplate = new DataGridViewTextBoxCell();
            }
            else if (getColumnType == null || ct == typeof(string)) // default, assume string
            {
                gridCol = new DataGridViewTextBoxColumn();
                gridCol.CellTemplate = new DataGridViewTextBoxCell();
            }
            else if (ct.IsAssignableFrom(typeof(IEnumerable))) // it's a reference
            {
                gridCol = new DataGridViewComboBoxColumn();
                gridCol.CellTemplate = new DataGridViewComboBoxCell();
            }
            else if (ct.IsAssignableFrom(typeof(Image))) // it's an image
            {
                gridCol = new DataGridViewImageColumn();
                gridCol.CellTemplate = new DataGridViewImageCell();
            }
            else if (ct.IsAssignableFrom(typeof(bool)) || ct == typeof(IntBool)) // it's boolean
            {
                gridCol = new DataGridViewCheckBoxColumn();
                gridCol.CellTemplate = new DataGridViewCheckBoxCell();
            }
            else throw new InvalidOperationException();
            // Building the ColumnHolder tests the column-level delegates and sets up that column's
            // updates.
            gridCol.Tag = new ColumnHolder(this, column, gridCol);
            return gridCol;
        }

        private DataGridViewRow createGridRow(object row)
        {
            return new DataGridViewRow() { Tag = row };
        }

        private void insertGridRow(int rowIndex, DataGridViewRow r)
        {
            RowHolder rh = (RowHolder)r.Tag;
            Core.Rows.Insert(rowIndex, r);
            // Attaching after Insert re-reads the row at rowIndex, so the holder and Tag refer to
            // the row instance the grid actually holds rather than the one passed to Insert.
            rh.AttachToDataGridViewRow(Core, rowIndex);
        }

        /* configurator */

        public override ControlConfigurator GetConfigurator()
        {
            // The Configurator is nested so it can write this control's private fields; each of
            // its methods stores one delegate or builds one Visible.
            return new Configurator
            {
                Control = this
            };
        }

        /* component */

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// VirtualMode is on, so the grid stores no cell values: they come from cellValueNeeded and
        /// edits go out through cellValuePushed. AllowUserToAddRows starts false to match the
        /// DefaultValue on the property.
        /// </summary>
        private void InitializeComponent()
        {
            this.Core = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.Core)).BeginInit();
            this.SuspendLayout();
            this.Core.AllowUserToAddRows = false;
            this.Core.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Core.Location = new System.Drawing.Point(28, 27);
            this.Core.Name = "Core";
            this.Core.Size = new System.Drawing.Size(240, 150);
            this.Core.TabIndex = 0;
            this.Core.VirtualMode = true;
            this.Core.CellFormatting += new DataGridViewCellFormattingEventHandler(this.cellFormatting);
            this.Core.CellMouseDown += new DataGridViewCellMouseEventHandler(this.cellMouseDown);
            this.Core.CellValueNeeded += new DataGridViewCellValueEventHandler(this.cellValueNeeded);
            this.Core.CellValuePushed += new DataGridViewCellValueEventHandler(this.cellValuePushed);
            this.Core.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.columnHeaderMouseClick);
            this.Core.CurrentCellChanged += new EventHandler(this.currentCellChanged);
            this.Core.CurrentCellDirtyStateChanged += new EventHandler(this.currentCellDirtyStateChanged);
            this.Core.DataError += new DataGridViewDataErrorEventHandler(this.dataError);
            this.Core.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.editingControlShowing);
            this.Core.RowEnter += new DataGridViewCellEventHandler(this.rowEnter);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Core);
            this.Name = "AppDataGridView";
            this.Size = new System.Drawing.Size(369, 267);
            this.Load += new EventHandler(this.load);
            ((System.ComponentModel.ISupportInitialize)(this.Core)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stores configuration delegates into the owning control. Order matters: ColumnHolder
        /// reads header text, Width, per-column List, ColumnReadOnly and Hidden when it is created,
        /// and RowHolder tests getCellType when attached, so those must be configured before the
        /// columns and rows they affect are built.
        /// </summary>
        class Configurator : CommonConfigurator<AppDataGridView>
        {
            /// <summary>
            /// Replaces any earlier columns Visible; the columns are built from getColumns by
            /// updateColumns when the Update runs.
            /// </summary>
            public override void Columns(Func<IEnumerable<object>> getColumns)
            {
                Control.columns = new Visible(new Update(() =>
                {
                    Control.updateColumns(getColumns);
                }));
            }

            public override void Columns(Action<DesignTimeItem> addColumn, Func<IEnumerable<object>> getColumns)
            {
                Control.columns = new Visible(new Update(() =>
                {
                    Control.updateColumns(getColumns);
                }));
                // Design-time variant: columns already placed in the designer are reported to
                // addColumn with their name, header text and read-only flag.
                Control.Core.Columns.Cast<DataGridViewColumn>().Select(column => new DesignTimeItem { Name = column.Name, Text = column.HeaderText, ReadOnly = column.ReadOnly }).Iter(addColumn);
                // Grid columns are paired with getColumns() by position and tagged with
                // ColumnHolders. Zip stops at the shorter list: with three designer columns and
                // two objects, the third column gets no holder. getColumns is also called here at
                // once, not only inside the Update.
                Control.Core.Columns.Cast<DataGridViewColumn>().Zip(getColumns(), (col1, col2) => NExtensions.TupleExtensions.Tuple(col1, col2)).Iter(col => col.Item1.Tag = new ColumnHolder(Control, col.Item2, col.Item1));
            }

            public override void Hidden(Func<object, bool> hidden)
            {
                // Only columns built after this call see it, since ColumnHolder captures
                // isColumnHidden when constructed.
                Control.isColumnHidden = hidden;
            }

            public override void List(Func<IEnumerable<object>> getRows)
            {
                Control.rows = new Visible(new Update(() =>
                {
                    Control.updateRows(getRows);
                }));
            }

            public override void value(Func<object, object, object> getCellValue)
            {
                // Used by cellValueNeeded and by RowHolder.updateRowValues, which calls it without
                // a null test, so it must be set whenever rows are shown.
                Control.getCellValue = getCellValue;
            }

            public override void text(Func<object, object, String> getText)
            {
                // Per-cell display text; the text overload taking only a column sets header text
                // instead.
                Control.getCellFormattedValue = getText;
            }

            public override void set_value(Action<object, object, object> setValue)
            {
                // Receives edits from cellValuePushed and the combo box Text from dropDown_Leave
                // and dropDown_Close.
                Control.setCellValue = setValue;
            }

            public override void text(Func<object, string> getText)
            {
                // Header text; without it updateColumns builds no columns at all.
                Control.getColumnHeaderText = getText;
            }

            public override void DataType(Func<object, Type> value)
            {
                // Column-level type, read only when createGridColumn builds a grid column.
                Control.getColumnType = value;
            }

            public override void DataType(Func<object, object, optref<Type>> value)
            {
                // Per-cell type; RowHolder only creates its type update if this is set before the
                // row is attached.
                Control.getCellType = value;
            }

            public override void CellControl(Func<object, object, optref<object>> value)
            {
                // Consulted by setCellType after the drop-down control; a returned object must be
                // a DataGridViewCell.
                Control.getCellControl = value;
            }

            public override void DropDownControl(Func<object, object, optref<object>> value)
            {
                // Takes priority over CellControl in setCellType; a returned object must be a
                // Control.
                Control.getDropDownControl = value;
            }

            public override void Width(Func<object, int> width)
            {
                Control.getColumnWidth = width;
            }

            public override void List(Func<object, ReferenceInfo> getList)
            {
                // Fills combo box columns; it only works for columns created as
                // DataGridViewComboBoxColumn, since updateColumnItems casts to that type.
                Control.getColumnListItems = getList;
            }

            public override void List(Func<object, object, optref<ReferenceInfo>> getList)
            {
                // Per-cell items for the combo box cells built by setCellType.
                Control.getCellListItems = getList;
            }

            public override void Locate(Action<object> locate)
            {
                // Called from rowEnter with the row object.
                Control.locate = locate;
            }

            public override void Locate(Action<object, object> locate)
            {
                // Called from currentCellChanged with the row and column objects.
                Control.locate2 = locate;
            }

            public override void SortOrder(Func<CymeVia.SortOrder<object>> getSortOrder)
            {
                Control.sortOrder = new Visible(new Update(() =>
                {
                    // getSortOrder is called each time the Update runs and its result goes to
                    // updateSortOrder; a null result clears all glyphs.
                    Control.updateSortOrder(getSortOrder());
                }), "SortOrder");
            }

            public override void ToggleSortOrder(Action<object> toggleSortOrder)
            {
                // Called from columnHeaderMouseClick with the clicked column object.
                Control.toggleSortOrder = toggleSortOrder;
            }

            public override void action(Action<object, object> action)
            {
                Control.cellAction = action;
            }

            public override void DropDownVisible(Func<bool> getDropDownVisible)
            {
                // Passed to each CustomDropDownCell that setCellType creates.
                Control.getDropDownVisible = getDropDownVisible;
            }

            public override void DropDownEditable(Func<object, object, bool> getDropDownEditable)
            {
                // Decides in editingControlShowing whether a combo box editor accepts typed text.
                Control.getDropDownEditable = getDropDownEditable;
            }

            public override void ColumnReadOnly(Func<object, bool> getColumnReadOnly)
            {
                Control.getColumnReadOnly = getColumnReadOnly;
            }

            public override void CellReadOnly(Func<object, object, bool> getCellReadOnly)
            {
                Control.getCellReadOnly = getCellReadOnly;
            }
        }

        /// <summary>
        /// Binds one column object to its grid column and owns up to five Visible updates, one per
        /// column-level delegate that was non-null when the holder was built; each writes one grid
        /// column property inside the control's update call, and Dispose disposes those that were
        /// created.
        /// </summary>
        private class ColumnHolder : IDisposable
        {
            public readonly object Column;
            private readonly AppDataGridView AppDataGridView;
            public readonly DataGridViewColumn DataGridViewColumn;

            readonly Visible columnText = null, columnWidth = null, columnItems = null, readOnly = null;
            Visible hidden = null;

            public ColumnHolder(AppDataGridView appDataGridView, object column, DataGridViewColumn dataGridViewColumn)
            {
                Column = column;
                AppDataGridView = appDataGridView;
                DataGridViewColumn = dataGridViewColumn;
                if (AppDataGridView.getColumnHeaderText != null)
                    columnText = new Visible(new Update(() =>
                    {
                        AppDataGridView.update(() =>
                        {
                            dataGridViewColumn.HeaderText = AppDataGridView.getColumnHeaderText(Column);
                        });
                    }));
                if (AppDataGridView.getColumnWidth != null)
                    columnWidth = new Visible(new Update(() =>
                    {
                        AppDataGridView.update(() =>
                        {
                            dataGridViewColumn.Width = AppDataGridView.getColumnWidth(Column);
                        });
                    }));
                if (AppDataGridView.getColumnListItems != null)
                    columnItems = new Visible(new Update(() =>
                    {
                        AppDataGridView.update(updateColumnItems);
                    }));
                if (AppDataGridView.getColumnReadOnly != null)
                    readOnly = new Visible(new Update(() =>
                    {
                        AppDataGridView.update(() =>
                        {
                            dataGridViewColumn.ReadOnly = AppDataGridView.getColumnReadOnly(Column);
                        });
                    }));
                // The isColumnHidden delegate in effect now is captured by the closure, so a later
                // Hidden call does not reach this holder.
                FLib.optref<Func<object, bool>> ih = AppDataGridView.isColumnHidden;
                ih.Do(isHidden =>
                    {
                        hidden = new Visible(new Update(() =>
                        {
                            AppDataGridView.update(() =>
                            {
                                dataGridViewColumn.Visible = !isHidden(column);
                            });
                        }));
                    });
            }

            private void updateColumnItems()
            {
                // A null result or a null List leaves the combo box column's current items in
                // place. The cast requires a DataGridViewComboBoxColumn, which createGridColumn
                // builds only when the column type passes its IEnumerable test.
                var itemsInfo = AppDataGridView.getColumnListItems(Column);
                if (itemsInfo != null)
                {
                    if (itemsInfo.List != null)
                    {
                        var gridColumn = (DataGridViewComboBoxColumn)DataGridViewColumn;
                        gridColumn.DataSource = itemsInfo.List;
                        gridColumn.DisplayMember = itemsInfo.DisplayProperty;
                        gridColumn.ValueMember = itemsInfo.ValueProperty;
                    }
                }
            }

            public void Dispose()
            {
                if (hidden != null)
                    hidden.Dispose();
                if (columnText != null)
                    columnText.Dispose();
                if (columnWidth != null)
                    columnWidth.Dispose();
                if (columnItems != null)
                    columnItems.Dispose();
                if (readOnly != null)
                    readOnly.Dispose();
            }
        }

        /// <summary>
        /// Binds one row object to its grid row. Its value and type updates are created in
        /// AttachToDataGridViewRow rather than the constructor, and the null checks there keep a
        /// repeated attach from creating a second pair.
        /// </summary>
        private class RowHolder : IDisposable
        {
            public readonly object Row;
            private readonly AppDataGridView AppDataGridView;
            /// <summary>
            /// Not readonly: AttachToDataGridViewRow replaces it with the row the grid returns at
            /// the inserted index.
            /// </summary>
            public DataGridViewRow DataGridViewRow;

            Visible rowValues = null, rowTypes = null;

            public RowHolder(AppDataGridView appDataGridView, object row, DataGridViewRow dataGridViewRow)
            {
                AppDataGridView = appDataGridView;
                Row = row;
                DataGridViewRow = dataGridViewRow;
            }

            public void AttachToDataGridViewRow(DataGridView grid, int rowIndex)
            {
                DataGridViewRow = grid.Rows[rowIndex];
                DataGridViewRow.Tag = this;
                if (rowValues == null)
                    rowValues = new Visible(new Update(() =>
                    {
                        AppDataGridView.update(updateRowValues);
                    }));
                if (rowTypes == null)
                    if (AppDataGridView.getCellType != null)
                        rowTypes = new Visible(new Update(() =>
                        {
                            AppDataGridView.update(updateRowTypes);
                        }));
            }

            private void updateRowValues()
            {
                // A row removed from the grid has a null DataGridView, so an update that arrives
                // after removal does nothing.
                if (DataGridViewRow.DataGridView != null)
                {
                    AppDataGridView.columns.OnGet();
                    if (rowTypes != null)
                        rowTypes.OnGet();
                    foreach (DataGridViewColumn c in DataGridViewRow.DataGridView.Columns)
                    {
                        ColumnHolder ch = (ColumnHolder)c.Tag;
                        if (ch != null)
                        {
                            // The returned value is discarded; invalidating the cell makes the
                            // grid fetch it again through cellValueNeeded. Columns without a
                            // ColumnHolder are skipped.
                            AppDataGridView.getCellValue(Row, ch.Column);
                            DataGridViewRow.DataGridView.InvalidateCell(ch.DataGridViewColumn.Index, DataGridViewRow.Index);
                        }
                    }
                }
            }

            private void updateRowTypes()
            {
                if (DataGridViewRow.DataGridView != null)
                {
                    AppDataGridView.columns.OnGet();
                    foreach (DataGridViewColumn c in DataGridViewRow.DataGridView.Columns)
                    {
                        ColumnHolder ch = (ColumnHolder)c.Tag;
                        // A cell whose getCellType result is empty keeps its current cell; a
                        // present type replaces it through setCellType.
                        if (ch != null)
                        AppDataGridView.getCellType(Row, ch.Column).Do(ct =>
                        {
                            setCellType(Row, ch.Column, DataGridViewRow.Index, ch.DataGridViewColumn.Index, ct);
                        });
                    }
                }
            }

            /// <summary>
            /// Sources are tried in order: getDropDownControl wraps its control in a
            /// CustomDropDownCell, then getCellControl supplies a ready cell, then a built-in cell
            /// is chosen from cellType; a source is skipped when its delegate is null or Do reports
            /// it empty. Unlike createGridColumn there is no null case: string gives a text box
            /// cell, a type an IEnumerable fits in, object included, a combo box cell, then Image,
            /// then bool or IntBool, and anything else throws InvalidOperationException.
            /// </summary>
            private void setCellType(object row, object column, int nrow, int ncolumn, Type cellType)
            {
                DataGridViewCell cell = null;
                if (AppDataGridView.getDropDownControl == null || !AppDataGridView.getDropDownControl(row, column).Do(ctl =>
                    {
                        // The cell reads its value through getCellValue each time the lambda runs,
                        // not once at creation.
                        cell = new CustomDropDownCell((Control)ctl, () => { return AppDataGridView.getCellValue(row, column); }, AppDataGridView.getDropDownVisible);
                    }))
                    if (AppDataGridView.getCellControl == null || !AppDataGridView.getCellControl(row, column).Do(ctl =>
                    {
                        cell = (DataGridViewCell)ctl;
                    }))
                    {
                        if (cellType == typeof(string))
                            cell = new DataGridViewTextBoxCell();
                        else if (cellType.IsAssignableFrom(typeof(IEnumerable))) // it's a reference
                        {
                            var cb = new DataGridViewComboBoxCell();
                            // Without getCellListItems, or when it returns nothing, the combo box
                            // cell gets no DataSource.
                            if (AppDataGridView.getCellListItems != null)
                            AppDataGridView.getCellListItems(row, column).Do(its =>
                            {
                                cb.DataSource = its.List;
                                cb.DisplayMember = its.DisplayProperty;
                                cb.ValueMember = its.ValueProperty;
                            });
                            cell = cb;
                        }
                        else if (cellType.IsAssignableFrom(typeof(Image))) // it's an image
                        {
                            cell = new DataGridViewImageCell();
                        }
                        else if (cellType.IsAssignableFrom(typeof(bool)) || cellType == typeof(IntBool)) // it's boolean
                        {
                            cell = new DataGridViewCheckBoxCell();
                        }
                        else throw new InvalidOperationException();
                    }
                if (cell != null)
                    DataGridViewRow.DataGridView[ncolumn, nrow] = cell;
            }

            public void Dispose()
            {
                if (rowValues != null) rowValues.Dispose();
                if (rowTypes != null) rowTypes.Dispose();
            }
        }

        /// <summary>
        /// Lets the designer edit the wrapper's Columns property with the DataGridView's own column
        /// editor.
        /// </summary>
        public class ColumnCollectionEditor : UITypeEditor
        {
            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return UITypeEditorEditStyle.Modal;
            }

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                // Reaches the private Core field by name on the edited instance, so it only works
                // on a type with an instance field named Core holding a DataGridView.
                FieldInfo coreField = context.Instance.GetType().GetField("Core", BindingFlags.NonPublic | BindingFlags.Instance);
                var grid = (DataGridView)coreField.GetValue(context.Instance);
                // The grid borrows the wrapper's Site so the inner editor can reach designer
                // services through TypeDescriptionContext.GetService; the Site is set back to null
                // after editing.
                grid.Site = ((Control)context.Instance).Site;

                PropertyDescriptor property = TypeDescriptor.GetProperties(grid)["Columns"];

                var contxtDesc = new TypeDescriptionContext(grid, property);
                // The editor registered on DataGridView.Columns does the editing, given a context
                // whose Instance is the inner grid.
                UITypeEditor editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
                var result = editor.EditValue(contxtDesc, provider, value);
                grid.Site = null;
                return result;
            }
        }

        /// <summary>
        /// Minimal context for that editor: Instance is the grid, change notifications are ignored
        /// and OnComponentChanging always allows the edit.
        /// </summary>
        public class TypeDescriptionContext : ITypeDescriptorContext, IServiceProvider
        {
            Control editingObject = null;
            PropertyDescriptor editingProperty = null;

            public TypeDescriptionContext(Control obj, PropertyDescriptor property)
            {
                editingObject = obj;
                editingProperty = property;
            }

            public IContainer Container { get { return editingObject.Container; } }

            public object Instance { get { return editingObject; } }

            public void OnComponentChanged()
            { }

            public bool OnComponentChanging()
            { return true; }

            public PropertyDescriptor PropertyDescriptor { get { return editingProperty; } }

            public object GetService(Type serviceType)
            {
                // Forwards to the edited control's Site, so that Site must be set, as EditValue
                // does, before the editor asks for services.
                return editingObject.Site.GetService(serviceType);
            }
        }
    }
}
