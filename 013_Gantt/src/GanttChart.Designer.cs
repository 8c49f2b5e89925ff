using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Gantt
{
    public partial class GanttChart
    {
        private IContainer components;
        private GanttGrid tableGrid;
        private GanttGrid ganttGrid;
        private SplitContainer splitContainerMain;

        private void InitializeComponent()
        {
            var tableCellStyle = new DataGridViewCellStyle();
            var resources = new ComponentResourceManager(typeof(GanttChart));
            var ganttCellStyle = new DataGridViewCellStyle();
            splitContainerMain = new SplitContainer();
            tableGrid = new GanttGrid();
            ganttGrid = new GanttGrid();
            ((ISupportInitialize)splitContainerMain).BeginInit();
            splitContainerMain.Panel1.SuspendLayout();
            splitContainerMain.Panel2.SuspendLayout();
            splitContainerMain.SuspendLayout();
            ((ISupportInitialize)tableGrid).BeginInit();
            ((ISupportInitialize)ganttGrid).BeginInit();
            SuspendLayout();

            splitContainerMain.Location = new Point(0, 0);
            splitContainerMain.Margin = new Padding(4);
            splitContainerMain.Name = "splitContainerMain";
            splitContainerMain.Panel1.Controls.Add(tableGrid);
            splitContainerMain.Panel2.Controls.Add(ganttGrid);
            splitContainerMain.Size = new Size(1073, 565);
            splitContainerMain.SplitterDistance = 502;
            splitContainerMain.SplitterWidth = 5;
            splitContainerMain.TabIndex = 1;

            tableGrid.AllowDrop = true;
            tableGrid.AllowUserToResizeRows = false;
            tableGrid.BackgroundColor = SystemColors.Window;
            tableGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            tableGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            tableCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            tableCellStyle.BackColor = SystemColors.Window;
            tableCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            tableCellStyle.ForeColor = SystemColors.ControlText;
            tableCellStyle.Padding = new Padding(0, 0, 1, 1);
            tableCellStyle.SelectionBackColor = SystemColors.Highlight;
            tableCellStyle.SelectionForeColor = SystemColors.HighlightText;
            tableCellStyle.WrapMode = DataGridViewTriState.False;
            tableGrid.DefaultCellStyle = tableCellStyle;
            tableGrid.Dock = DockStyle.Fill;
            tableGrid.GridColor = SystemColors.ControlLight;
            tableGrid.Location = new Point(0, 0);
            tableGrid.Margin = new Padding(0);
            tableGrid.Name = "tableGrid";
            tableGrid.RowHeadersWidth = 50;
            tableGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            tableGrid.ShortDaysOfWeek = (IList<string>)resources.GetObject("tableGrid.ShortDaysOfWeek");
            tableGrid.Size = new Size(502, 565);
            tableGrid.TabIndex = 0;
            tableGrid.VirtualMode = true;

            ganttGrid.AllowDrop = true;
            ganttGrid.AllowUserToResizeRows = false;
            ganttGrid.BackgroundColor = SystemColors.Window;
            ganttGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            ganttGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            ganttCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            ganttCellStyle.BackColor = SystemColors.Window;
            ganttCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            ganttCellStyle.ForeColor = SystemColors.ControlText;
            ganttCellStyle.Padding = new Padding(0, 0, 1, 1);
            ganttCellStyle.SelectionBackColor = SystemColors.Highlight;
            ganttCellStyle.SelectionForeColor = SystemColors.HighlightText;
            ganttCellStyle.WrapMode = DataGridViewTriState.False;
            ganttGrid.DefaultCellStyle = ganttCellStyle;
            ganttGrid.Dock = DockStyle.Fill;
            ganttGrid.GridColor = SystemColors.ControlLight;
            ganttGrid.Location = new Point(0, 0);
            ganttGrid.Margin = new Padding(0);
            ganttGrid.Name = "ganttGrid";
            ganttGrid.RowHeadersWidth = 50;
            ganttGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            ganttGrid.ShortDaysOfWeek = (IList<string>)resources.GetObject("ganttGrid.ShortDaysOfWeek");
            ganttGrid.Size = new Size(566, 565);
            ganttGrid.TabIndex = 1;
            ganttGrid.VirtualMode = true;

            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainerMain);
            Margin = new Padding(4);
            Name = "GanttChart";
            Size = new Size(1143, 607);
            Load += load;

            splitContainerMain.Panel1.ResumeLayout(false);
            splitContainerMain.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainerMain).EndInit();
            splitContainerMain.ResumeLayout(false);
            ((ISupportInitialize)tableGrid).EndInit();
            ((ISupportInitialize)ganttGrid).EndInit();
            ResumeLayout(false);
        }
    }
}
