/*
 * Combo-box members that internal code needs beyond IControl: the item list, selection, text,
 * drop-down style and visibility, plus an Update call that wraps an action.
 */
using System;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    /// <summary>
    /// Specialize IControl for ComboBox controls.
    /// </summary>
    internal interface IComboBox : IControl
    {
        ComboBox.ObjectCollection Items { get; }
        bool Visible { get; }
        ComboBoxStyle DropDownStyle { get; }
        object SelectedItem { get; }
        int SelectedIndex { get; set; }
        string Text { get; set; }
        void Update(Action update);
    }
}
