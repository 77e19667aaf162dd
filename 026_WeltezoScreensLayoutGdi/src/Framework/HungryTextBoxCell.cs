/*
 * Lets grid columns edit text through a HungryTextBoxEditingControl. The column's template is a
 * HungryTextBoxCell, whose EditType makes the grid create that control. InitializeEditingControl
 * then loads the cell's starting value into it.
 */
using System;
using System.Windows.Forms;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A text cell edited through a HungryTextBoxEditingControl.
    /// </summary>
    public class HungryTextBoxCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(HungryTextBoxEditingControl); }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The as-cast leaves any other editing control untouched.
            HungryTextBoxEditingControl editingControl = DataGridView.EditingControl as HungryTextBoxEditingControl;
            if (editingControl != null)
            {
                editingControl.EditingControlCell = this;
                editingControl.EditingControlFormattedValue = initialFormattedValue;
                // Cleared after the starting value is loaded, so the edit starts clean and only
                // later input marks the cell dirty.
                editingControl.EditingControlValueChanged = false;
            }
        }
    }

    /// <summary>
    /// Column whose cell template is a new HungryTextBoxCell.
    /// </summary>
    public class HungryTextBoxColumn : DataGridViewColumn
    {
        public HungryTextBoxColumn() : base(new HungryTextBoxCell()) { }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                // Null is let through. Any other template must be a HungryTextBoxCell or a
                // subclass such as NumericCell; a plain DataGridViewTextBoxCell throws.
                if (value != null && !(value is HungryTextBoxCell))
                {
                    throw new InvalidCastException("Must be a HungryTextBoxCell");
                }
                base.CellTemplate = value;
            }
        }
    }
}
