using System.Windows.Forms;
using Weltezo.Menus.TextInput;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// The editing control of a HungryTextBoxCell: a HungryTextBox hosted by the grid, whose value
    /// is the text of its text input information.
    /// </summary>
    public class HungryTextBoxEditingControl : HungryTextBox, IDataGridViewEditingControl
    {
        public HungryTextBoxEditingControl()
            : this(new BaseTextInputInformation(null, true, false))
        {
        }

        public HungryTextBoxEditingControl(BaseTextInputInformation textInputInfo)
        {
            BorderStyle = BorderStyle.None;
            TextInputInfo = textInputInfo;
        }

        /// <summary>
        /// The cell being edited
        /// </summary>
        public DataGridViewCell EditingControlCell { get; set; }

        public DataGridView EditingControlDataGridView { get; set; }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public object EditingControlFormattedValue
        {
            get { return GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting); }
            set
            {
                string text = value as string ?? string.Empty;
                if (TextInputInfo != null)
                {
                    TextInputInfo.Text = text;
                }
                Text = text;
            }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursors.IBeam; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return TextInputInfo != null ? TextInputInfo.Text : Text;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        /// <summary>
        /// Hungry: the box takes every key while it edits, so the grid does not move away.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
            {
                SelectAll();
            }
        }

        protected override void ShowTextInput()
        {
            base.ShowTextInput();
            // Text typed on the console makes the cell dirty, so the grid commits it at the end
            // of the edit.
            if (EditingControlDataGridView != null && !EditingControlValueChanged)
            {
                EditingControlValueChanged = true;
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }
    }
}
