/*
 * Lets a grid column hold and edit timecode values. TimecodeColumn fills the grid with
 * TimecodeCell templates, and each cell names HungryTextBoxTimecodeEditingControl as its edit
 * type. When editing starts, the cell links itself to that control, copies its value's text into
 * it, gives it focus and forwards its repaints to the grid. DetachEditingControl takes the focus
 * and the repaint handler back off. Add and Subtract change the stored TimecodeTime by another
 * TimecodeTime.
 */
using System;
using System.Windows.Forms;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Framework;
using Weltezo.Menus.Keyboard;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Gdi.Screen
{
	public class TimecodeCell : NumericCell
	{
        public TimecodeCell() : base() { }


        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The base call runs first, so the grid's editing control is prepared before the cell
            // attaches its own text, focus and handler.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The grid builds its editing control from EditType, so this cast matches the control
            // type named below.
            HungryTextBoxTimecodeEditingControl hungryTextBox = DataGridView.EditingControl as HungryTextBoxTimecodeEditingControl;
            hungryTextBox.EditingControlCell = this;
            // The control's text starts from the cell value's string form, for example
            // TimecodeTime.Zero on a new row.
            hungryTextBox.TextInputInfo.Text = Value.ToString();
            Focusable.SetFocus(hungryTextBox);
            hungryTextBox.Invalidated += editingControl_Invalidated;
        }

        public override void DetachEditingControl()
        {
            base.DetachEditingControl();

            HungryTextBoxTimecodeEditingControl hungryTextBox = DataGridView.EditingControl as HungryTextBoxTimecodeEditingControl;
            // Releases the focus and the repaint handler that InitializeEditingControl gave the
            // editing control, which the grid keeps for the next edit.
            Focusable.RemoveFocus(hungryTextBox);
            hungryTextBox.Invalidated -= editingControl_Invalidated;
        }

        private void editingControl_Invalidated(object sender, InvalidateEventArgs e)
        {
            // Refresh the content otherwise there will be rendering artefacts
            DataGridView.Invalidate(e.InvalidRect);
        }


        public override Type EditType { get { return (typeof(HungryTextBoxTimecodeEditingControl)); } }
        public override Type ValueType { get { return (typeof(TimecodeTime)); } }
        /// <summary>
        /// New rows start at TimecodeTime.Zero, so Add and Subtract have a value to act on.
        /// </summary>
        public override object DefaultNewRowValue { get { return (TimecodeTime.Zero); } }

        /// <summary>
        /// Any increment that is not a TimecodeTime, including null, is rejected. If the cell's own
        /// value is not a TimecodeTime, the call does nothing.
        /// </summary>
        public override void Add(object increment)
        {
            if (!(increment is TimecodeTime))
                throw new System.ArgumentException("The value to increment must be of type TimecodeTime.");

            TimecodeTime myValue = Value as TimecodeTime;
            TimecodeTime toAdd = increment as TimecodeTime;
            if (myValue != null)
                myValue.Add(toAdd);
        }

        /// <summary>
        /// Follows the same rules as Add: a null or non-TimecodeTime cell value is left unchanged
        /// without error.
        /// </summary>
        public override void Subtract(object decrement)
        {
            if (!(decrement is TimecodeTime))
                throw new System.ArgumentException("The value to decrement must be of type TimecodeTime.");
            TimecodeTime myValue = Value as TimecodeTime;
            TimecodeTime toAdd = decrement as TimecodeTime;
            if (myValue != null)
                myValue.Subtract(toAdd);
        }
    }

    public class TimecodeColumn : DataGridViewColumn
    {
        /// <summary>
        /// The column's default template is a fresh TimecodeCell, so new cells get its edit type,
        /// value type and default value.
        /// </summary>
        public TimecodeColumn() : base(new TimecodeCell()) { }

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            // A non-null template is accepted only when TimecodeCell can be assigned to the
            // template's type. A null template goes straight to the base setter.
            set
            {
                // Ensure that the cell used for the template is a TimecodeCell.
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(TimecodeCell)))
                {
                    throw new InvalidCastException("Must be a TimecodeCell");
                }
                base.CellTemplate = value;
            }
        }
    }
}
