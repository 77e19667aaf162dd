/*
 * Shows a string split around a selection: a change to Text, SelectionStart or SelectionLength
 * queues UpdateText on the dispatcher, which recomputes three text segments and a caret visibility
 * into dependency properties. Updates start only once OnApplyTemplate has found the required
 * "Caret" element, and that method also queues the first update. The caret is shown only when the
 * selection is empty, and it is brought into view whenever the end of the selection moves.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Weltezo.General.WpfControlLibrary
{
    public partial class TextBoxDisplay : Control
    {
        public TextBoxDisplay()
        {
            // Initialize the xaml based control generated code.
            this.InitializeComponent();
            // A method group can't be passed where Delegate is expected, so the Action is built
            // once here and reused by every BeginInvoke.
            this.UpdateTextDelegate = this.UpdateText;
        }

        /// <summary>
        /// Apply the control template and set up critical member values.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The caret lookup also gates updates: OnTextChanged queues nothing while this field
            // is null, so changes made before the template applies are picked up only by the
            // update queued below.
            this.caret = this.Template.FindName("Caret", this) as FrameworkElement;
            if (this.caret == null)
            {
                // A template without an element named Caret stops here; UpdateText needs it to
                // bring the caret into view.
                throw new ArgumentException("FrameworkElement called \"Caret\" required for TextBoxDisplay control");
            }

            // Init the text display.
            this.Dispatcher.BeginInvoke(this.UpdateTextDelegate, new object[] { });
        }

        #region DependencyProperties

        /// <summary>
        /// Text, SelectionStart and SelectionLength share OnTextChanged, so a change to any of them
        /// refreshes all three segments.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(string.Empty, OnTextChanged));

        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register(
            "SelectionStart",
            typeof(int),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(0, OnTextChanged));

        public static readonly DependencyProperty SelectionLengthProperty = DependencyProperty.Register(
            "SelectionLength",
            typeof(int),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(0, OnTextChanged));

        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register(
            "SelectionBrush",
            typeof(Brush),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(SystemColors.HighlightBrush, null));

        /// <summary>Highlighting text before the text selection.</summary>
        protected internal static readonly DependencyProperty PreSelectionTextProperty = DependencyProperty.Register(
            "PreSelectionText",
            typeof(string),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(string.Empty, null));

        /// <summary>Text selection visible text.</summary>
        protected internal static readonly DependencyProperty SelectionTextProperty = DependencyProperty.Register(
            "SelectionText",
            typeof(string),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(string.Empty, null));

        /// <summary>Highlighting text after the text selection.</summary>
        protected internal static readonly DependencyProperty PostSelectionTextProperty = DependencyProperty.Register(
            "PostSelectionText",
            typeof(string),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(string.Empty, null));

        /// <summary>Visibility of the caret mark after the visible display text.</summary>
        protected internal static readonly DependencyProperty CaretVisibilityProperty = DependencyProperty.Register(
            "CaretVisibility",
            typeof(Visibility),
            typeof(TextBoxDisplay),
            new UIPropertyMetadata(Visibility.Visible, null));

        #endregion

        #region Member variables

        private FrameworkElement caret;
        /// <summary>
        /// End of the selection as of the last update, used to call BringIntoView only when that
        /// end moves; it starts at 0, so a first update whose selection ends at 0 does not scroll.
        /// </summary>
        private int caretPosition;
        private readonly Action UpdateTextDelegate;

        #endregion

        #region DependencyProperty CLR acessors

        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        public int SelectionStart
        {
            get
            {
                return (int)this.GetValue(SelectionStartProperty);
            }

            set
            {
                this.SetValue(SelectionStartProperty, value);
            }
        }

        public int SelectionLength
        {
            get
            {
                return (int)this.GetValue(SelectionLengthProperty);
            }

            set
            {
                this.SetValue(SelectionLengthProperty, value);
            }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)this.GetValue(SelectionBrushProperty); }
            set { this.SetValue(SelectionBrushProperty, value); }
        }

        protected internal string PreSelectionText
        {
            get { return (string)this.GetValue(PreSelectionTextProperty); }
            set { this.SetValue(PreSelectionTextProperty, value); }
        }

        protected internal string SelectionText
        {
            get { return (string)this.GetValue(SelectionTextProperty); }
            set { this.SetValue(SelectionTextProperty, value); }
        }

        protected internal string PostSelectionText
        {
            get { return (string)this.GetValue(PostSelectionTextProperty); }
            set { this.SetValue(PostSelectionTextProperty, value); }
        }

        protected internal Visibility CaretVisibility
        {
            get { return (Visibility)this.GetValue(CaretVisibilityProperty); }
            set { this.SetValue(CaretVisibilityProperty, value); }
        }

        #endregion

        #region Text and selection change handling

        /// <summary>Dependency property notify that the text or selection has changed.</summary>
        private static void OnTextChanged(DependencyObject ob, DependencyPropertyChangedEventArgs e)
        {
            // Static callback shared by the three properties, which finds the instance from the
            // sender. Several changes in a row each queue an update, and each reads the current
            // values when it runs, so the last one shows the final state.
            TextBoxDisplay display = ob as TextBoxDisplay;
            if (display != null && display.caret != null)
            {
                // If text or selection information has changed, update display.
                display.Dispatcher.BeginInvoke(display.UpdateTextDelegate, new object[] { });
            }
        }

        /// <summary>Update visible text information.</summary>
        private void UpdateText()
        {
            // A null Text is treated as empty, and start and length are capped at the text end so
            // an oversized start or length yields shorter segments. Example: Text "hello",
            // SelectionStart 3 and SelectionLength 10 give start 3 and length min(10, 2) = 2, so
            // the segments are "hel", "lo" and empty.
            string text = this.Text ?? string.Empty;
            int selectionStart = Math.Min(this.SelectionStart, text.Length);
            int selectionLength = Math.Min(this.SelectionLength, text.Length - selectionStart);

            this.PreSelectionText = text.Substring(0, selectionStart);
            this.SelectionText = text.Substring(selectionStart, selectionLength);
            this.PostSelectionText = text.Substring(selectionStart + selectionLength);
            // Any selected text collapses the caret; it shows only for an empty selection.
            this.CaretVisibility = selectionLength == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Scrolls only when the selection end differs from the recorded one, so an update that
            // changes only text after that end does not scroll.
            if ((selectionStart + selectionLength) != this.caretPosition)
            {
                this.caretPosition = (selectionStart + selectionLength);
                this.caret.BringIntoView();
            }
        }

        #endregion
    }
}
