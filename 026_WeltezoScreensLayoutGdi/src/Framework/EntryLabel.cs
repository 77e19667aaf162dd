using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Menus;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A soft-key or prompt box: a label showing an item's text, which turns into a HungryTextBox
    /// while the item takes text input. A highlighted box shows white on black.
    /// </summary>
    public class EntryLabel : UserControl
    {
        private readonly Label label = new Label();
        private readonly HungryTextBox textBox = new HungryTextBox();
        private bool highlight;

        public EntryLabel()
        {
            label.Dock = DockStyle.Fill;
            label.UseMnemonic = false;
            label.TextAlign = ContentAlignment.MiddleLeft;
            textBox.Dock = DockStyle.Fill;
            textBox.BorderStyle = BorderStyle.None;
            textBox.Visible = false;
            textBox.TextInputInfoChanged += textBox_TextInputInfoChanged;
            textBox.TextChanged += (sender, e) => Invalidate(true);
            Controls.Add(textBox);
            Controls.Add(label);
            ShowColours();
        }

        public Label Label
        {
            get { return label; }
        }

        public HungryTextBox TextBox
        {
            get { return textBox; }
        }

        public override string Text
        {
            get { return label.Text; }
            set
            {
                label.Text = value;
                Invalidate(true);
            }
        }

        public ContentAlignment TextAlign
        {
            get { return label.TextAlign; }
            set { label.TextAlign = value; }
        }

        public DisplayStyles DisplayStyle { get; set; }

        public bool Highlight
        {
            get { return highlight; }
            set
            {
                if (highlight != value)
                {
                    highlight = value;
                    ShowColours();
                }
            }
        }

        /// <summary>
        /// The icon library key of the item's icon
        /// </summary>
        public string Icon { get; set; }

        public HorizontalAlignment IconAlignment { get; set; }

        private void ShowColours()
        {
            label.BackColor = textBox.BackColor = highlight ? Color.Black : Color.White;
            label.ForeColor = textBox.ForeColor = highlight ? Color.White : Color.Black;
            Invalidate(true);
        }

        private void textBox_TextInputInfoChanged(object sender, EventArgs e)
        {
            // The text box stands in for the label while there is text to take.
            bool editing = textBox.TextInputInfo != null;
            textBox.Visible = editing;
            label.Visible = !editing;
            Invalidate(true);
        }
    }
}
