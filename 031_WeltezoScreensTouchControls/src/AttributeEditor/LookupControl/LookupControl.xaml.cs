using System.Windows;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl
{
    /// <summary>
    /// Generic class for all master lookup controls, that comprises of a header title, a list of parent lookup values (e.g. color buckets)
    /// and child lookup values (e.g. color wheel) that act dependent on the parent.
    /// </summary>
    public partial class LookupControl 
    {
        /// <summary>
        /// This is null until assigned, and every click handler dereferences it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(LookupControlViewModel), 
            typeof(LookupControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Initialises a new instance of the <see cref="LookupControl"/> class.
        /// </summary>
        public LookupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the viewModel.
        /// </summary>
        public LookupControlViewModel ViewModel
        {
            get
            {
                return (LookupControlViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Sets the parent control values to the touched value.
        /// </summary>
        private void ParentFunction_Click(object sender, RoutedEventArgs e)
        {
            // get the current function
            var function = (LookupControlFunctionViewModel)((System.Windows.Controls.Button)sender).DataContext;

            // The buttons come from the ItemTemplate, so DataContext is the item, and the cast
            // throws for any other item type. The state is passed before it is flipped, so a
            // function already in the programmer is released rather than set again.
            ControlFunctionClicked(ViewModel.ParentAttribute.ControlId, function.Function.Id, function.InProgrammer);

            // The flag is flipped locally straight away, without waiting for the console to report
            // the change.
            function.InProgrammer = !function.InProgrammer;
        }

        /// <summary>
        /// Sets the child child control values to the touched value.
        /// </summary>
        private void ChildFunction_Click(object sender, RoutedEventArgs e)
        {
            // get the current function
            var function = (LookupControlFunctionViewModel)((System.Windows.Controls.Button)sender).DataContext;

            ControlFunctionClicked(ViewModel.ChildAttribute.ControlId, function.Function.Id, function.InProgrammer);

            function.InProgrammer = !function.InProgrammer;
        }

        /// <summary>
        /// Sets the child or parent control id values to the touched value.
        /// </summary>
        private void ControlFunctionClicked(int controlId, int functionId, bool inProgrammer)
        {
            // apply the value
            if (inProgrammer)
            {
                // This releases the control from the programmer and skips setting a value.
                ViewModel.ControlSetter.SetControlProgrammer(controlId, false);
                return;
            }

            // A function not yet in the programmer is set by id with a value of 0.
            ViewModel.ControlSetter.SetControlValueById(controlId, functionId, 0);
        }

        /// <summary>
        /// Toggles the display of fixture attribute function legends
        /// </summary>
        private void ToggleLegend_Click(object sender, RoutedEventArgs e)
        {
            // toggle between the friendly and standard view
            ViewModel.ShowChildLegends = !ViewModel.ShowChildLegends;
        }
    }
}
