/*
 * A DataGridView editing control made of a read-only text box and a "..." button. Clicking the
 * button opens the owning cell's drop-down control. If that control is a Form, it is shown modally
 * just below the cell. Otherwise it is hosted in a borderless frmCustomDropDown that is created on
 * first use, kept for reuse, and whose visibility is driven by the cell's GetDropDownVisible
 * callback. The IDataGridViewEditingControl members store the grid, row index, formatted value and
 * changed flag for the grid without interpreting them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace CymeVia.WinForms
{
  [ToolboxItem(false)]
  public class ctlCustomDropDownCell : UserControl, IDataGridViewEditingControl
  {
    CustomDropDownCell cell;
    
    public ctlCustomDropDownCell()
    {
      InitializeComponent();   
    }
    
    DataGridView dataGridView;
    
    object value;
    
    int rowIndex;
    
    bool valueChanged = false;
    
    /// <summary>
    /// Rectangle of the edited cell relative to the grid's client area; combined with the grid's
    /// screen position, it places the drop-down.
    /// </summary>
    internal Rectangle CellBounds;
    
    Dependency.Visible cellValue;
    Dependency.Visible dropDownVisible;
    
    frmCustomDropDown dropDownForm;
    
    IContainer components;
    
    Button dropDownButton;
    
    TextBox txtCustomDropDownCell;
        
    internal CustomDropDownCell Cell
    {
      get
      {
        return cell;
      }
      set
      {
        cell = value;
        
        // A fresh binding is created on every Cell assignment and refreshes the text from the
        // cell's FormattedValue; a null value shows as an empty string.
        cellValue = new Dependency.Visible(() => {
          var v = cell.FormattedValue; 
          txtCustomDropDownCell.Text = v != null ? v.ToString() : String.Empty; 
        });
      }
    }
    
    public string DisplayedValue
    {
      set
      {
        txtCustomDropDownCell.Text = value;
      }
    }
    
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      
      layout();
    }
    
    void layout()
    {
      dropDownButton.Height = this.Height;
      // Centers the text box vertically with integer division: for a height of 22 and a text box
      // height of 13, Top = 11 - 6 = 5.
      txtCustomDropDownCell.Top = this.Height / 2 - txtCustomDropDownCell.Height / 2;
    }
    
    void dropDownButton_Click(object sender, EventArgs e)
    {
      if (Cell.DropDownControl is Form)
      {
        // inline form display
        
        var f = (Form)Cell.DropDownControl;
        
        var dgvBounds =  dataGridView.RectangleToScreen(dataGridView.ClientRectangle);
    
        // The top-left corner goes directly under the cell. For example, a grid client area at
        // screen (100, 200) and a cell at (40, 60) with height 22 give (140, 282).
        f.Location = new Point(dgvBounds.Location.X + CellBounds.Location.X, dgvBounds.Location.Y + CellBounds.Location.Y + CellBounds.Size.Height);
        
        if (f.ShowDialog() == DialogResult.OK)
        {
          // Only an OK result refreshes the shown text; other dialog results leave it unchanged.
          DisplayedValue = Cell.FormattedValue.ToString();
        }
      }
      else
      {
        // standard dropdown display
        
        if (dropDownForm == null)
        {
          dropDownForm = new frmCustomDropDown();
          
          dropDownForm.Visible = false;
          
          dropDownForm.Controls.Add(Cell.DropDownControl);
          
          // Owner is set to the nearest enclosing Form, which the popup reactivates when it loses
          // focus. If there is none, Owner stays null.
          for (var p = dataGridView.Parent; p != null; p = p.Parent)
          {
            if (p is Form)
            {
              dropDownForm.Owner = (Form)p;
              break;
            }
          }
          
          // Visibility follows the cell's GetDropDownVisible callback; OnGet is called once right
          // away to evaluate it.
          dropDownVisible = new Dependency.Visible(() => dropDownForm.Visible = Cell.GetDropDownVisible());
          
          dropDownVisible.OnGet();
        }
        else if (!dropDownForm.Controls.Contains(Cell.DropDownControl))
        {
          // The editing control may be reused for a cell with a different drop-down control.
          dropDownForm.Controls.Clear();
          dropDownForm.Controls.Add(Cell.DropDownControl);
          // OnShown sizes the form only on its first show.
          dropDownForm.Size = Cell.DropDownControl.Size;
        }
        
        // The form is shown before its Location is set, so it is positioned after appearing.
        dropDownForm.Show();
    
        var dgvBounds =  dataGridView.RectangleToScreen(dataGridView.ClientRectangle);
    
        dropDownForm.Location = new Point(dgvBounds.Location.X + CellBounds.Location.X, dgvBounds.Location.Y + CellBounds.Location.Y + CellBounds.Size.Height);
      }
    }

    void IDataGridViewEditingControl.ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
    {      
      // Each chained assignment copies the grid style to both this control and the text box.
      this.Font = txtCustomDropDownCell.Font = dataGridViewCellStyle.Font;
      this.ForeColor = txtCustomDropDownCell.ForeColor = dataGridViewCellStyle.ForeColor;
      this.BackColor = txtCustomDropDownCell.BackColor = dataGridViewCellStyle.BackColor;
    }

    DataGridView IDataGridViewEditingControl.EditingControlDataGridView
    {
      get
      {
        return dataGridView;
      }
      set
      {
        dataGridView = value;
      }
    }
    
    /// <summary>
    /// The formatted value is the private value field, which is separate from the text box text;
    /// GetEditingControlFormattedValue returns the same field.
    /// </summary>
    object IDataGridViewEditingControl.EditingControlFormattedValue
    {
      get
      {
        return this.value;
      }
      set
      {
        this.value = value;
      }
    }

    int IDataGridViewEditingControl.EditingControlRowIndex
    {
      get
      {
        return rowIndex;
      }
      set
      {
        rowIndex = value;
      }
    }

    bool IDataGridViewEditingControl.EditingControlValueChanged
    {
      get
      {
        return valueChanged;
      }
      set
      {
        valueChanged = value;
      }
    }

    bool IDataGridViewEditingControl.EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
    {
      var keyCode = key & Keys.KeyCode;
    
      // The control keeps Tab and the range PageUp through Down (PageUp, PageDown, End, Home and
      // the four arrows); the grid handles every other key.
      if (keyCode == Keys.Tab || (keyCode >= Keys.PageUp && keyCode <= Keys.Down))
      {
        return true;
      }

      return false;
    }

    Cursor IDataGridViewEditingControl.EditingPanelCursor
    {
      get
      {
        return Cursor;
      }
    }

    object IDataGridViewEditingControl.GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
    {
      return this.value;
    }

    /// <summary>
    /// Nothing is prepared, since the text box is read-only and editing happens in the drop-down.
    /// </summary>
    void IDataGridViewEditingControl.PrepareEditingControlForEdit(bool selectAll)
    {
    }

    bool IDataGridViewEditingControl.RepositionEditingControlOnValueChange
    {
      get
      {
        return false;
      }
    }
    
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      
      base.Dispose(disposing);
    }
    
    void InitializeComponent()
    {
      this.dropDownButton = new Button();
      this.txtCustomDropDownCell = new TextBox();
      this.SuspendLayout();
      
      this.dropDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.dropDownButton.Location = new Point(235, 0);
      this.dropDownButton.Margin = new Padding(0);
      this.dropDownButton.Name = "dropDownButton";
      this.dropDownButton.Size = new Size(25, 23);
      this.dropDownButton.TabIndex = 0;
      this.dropDownButton.Text = "...";
      this.dropDownButton.UseVisualStyleBackColor = true;
      this.dropDownButton.Click += new EventHandler(this.dropDownButton_Click);
      
      this.txtCustomDropDownCell.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.txtCustomDropDownCell.BorderStyle = BorderStyle.None;
      this.txtCustomDropDownCell.Location = new Point(0, 0);
      this.txtCustomDropDownCell.Name = "txtCustomDropDownCell";
      this.txtCustomDropDownCell.ReadOnly = true;
      this.txtCustomDropDownCell.Size = new Size(234, 13);
      this.txtCustomDropDownCell.TabIndex = 2;
      
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.txtCustomDropDownCell);
      this.Controls.Add(this.dropDownButton);
      this.Name = "ctlCustomDropDownCell";
      this.Size = new Size(260, 100);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
