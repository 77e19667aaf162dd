/*
 * Code-behind for a colour picker user control that forwards user interaction to the
 * ColourControlViewModel held in a dependency property. The constructor binds the text-input click
 * and filter-selection commands. Mouse presses toggle UserDrag, and size changes set the view
 * model's orientation. Every handler dereferences the view model, so it must be set before the
 * control takes input or is laid out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using Weltezo.General.WpfControlLibrary;
using Weltezo.General.Utilities.Colour.Filters;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    /// <summary>
    /// Interaction logic for ColourPickerControl.xaml
    /// </summary>
    public partial class ColourPickerControl : UserControl
    {
        /// <summary>
        /// Static routed command that elements in the control can raise with a Filter as its
        /// parameter; OnFilterSelect casts and forwards it.
        /// </summary>
        public static RoutedCommand FilterSelectionCommand = new RoutedCommand("FilterSelectionCommand", typeof(ColourPickerControl));

        public static readonly DependencyProperty ColourControlViewModelProperty =
            DependencyProperty.Register("ColourControlViewModel", typeof(ColourControlViewModel), typeof(ColourPickerControl),
                new PropertyMetadata());


        public ColourPickerControl()
        {
            // A TextInputControl.Click executed within this control starts a filter search on the
            // view model.
            this.CommandBindings.Add(new CommandBinding(TextInputControl.Click, StartFilterSearchEvent));
            this.CommandBindings.Add(new CommandBinding(FilterSelectionCommand, OnFilterSelect));
            InitializeComponent();
        }

        private void StartFilterSearchEvent(object sender, ExecutedRoutedEventArgs e)
        {
            ColourControlViewModel.FilterSearchStarted();
        }

        public ColourControlViewModel ColourControlViewModel
        {
            get { return (ColourControlViewModel)GetValue(ColourControlViewModelProperty); }
            set { SetValue(ColourControlViewModelProperty, value); }
        }


        /// <summary>
        /// Preview (tunnelling) events set the flag before child elements handle the press, so
        /// UserDrag is true from press until release.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ColourControlViewModel.UserDrag = true;
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ColourControlViewModel.UserDrag = false;
            base.OnPreviewMouseUp(e);
        }

        protected void OnFilterSelect(object sender, ExecutedRoutedEventArgs e)
        {
            ColourControlViewModel.SelectFilter((Filter)e.Parameter);
        }

        private void FilterLibrarySelect_Click(object sender,RoutedEventArgs e)
        {
            // Marking the event handled stops it bubbling further. The button's DataContext must
            // be an IFilterLibrary, or the cast throws.
            e.Handled = true;
            IFilterLibrary fl = (IFilterLibrary)((Button)e.Source).DataContext;
            ColourControlViewModel.SelectFilterLibrary(fl.UserId);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Taller than wide selects Vertical, e.g. 300 wide by 500 high; equal sides fall to
            // Horizontal.
            if (sizeInfo.NewSize.Height > sizeInfo.NewSize.Width)
            {
                ColourControlViewModel.Orientation = Orientation.Vertical;
            }
            else
            {
                ColourControlViewModel.Orientation = Orientation.Horizontal;
            }
        }
    }
}
