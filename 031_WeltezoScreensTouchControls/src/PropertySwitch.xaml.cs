/*
 * A user control that exposes a nullable State value and two commands as dependency properties so
 * that XAML can bind to them; its behaviour lives in the markup loaded by InitializeComponent.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Ai;  
using Weltezo.Titan.Controllers.Info;  
using Weltezo.General.WpfControlLibrary;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Weltezo.Acw.Titan;
using Weltezo.Acw;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Interaction logic for PropertySwitch.xaml
    /// </summary>
    public partial class PropertySwitch : UserControl
    {
        /// <summary>
        /// The default is false, not null, so a switch with no State binding reads false rather
        /// than null.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool?), typeof(PropertySwitch), new PropertyMetadata(false));

        public bool? State
        {
            get { return (bool?)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Both commands default to null; this code only exposes them for binding and invokes
        /// neither.
        /// </summary>
        public static readonly DependencyProperty ForceOnCommandProperty = DependencyProperty.Register("ForceOnCommand", typeof(ICommand), typeof(PropertySwitch), new PropertyMetadata(null));

        public ICommand ForceOnCommand
        {
            get { return (ICommand)GetValue(ForceOnCommandProperty); }
            set { SetValue(ForceOnCommandProperty, value); }
        }

        public static readonly DependencyProperty ForceOffCommandProperty = DependencyProperty.Register("ForceOffCommand", typeof(ICommand), typeof(PropertySwitch), new PropertyMetadata(null));

        public ICommand ForceOffCommand
        {
            get { return (ICommand)GetValue(ForceOffCommandProperty); }
            set { SetValue(ForceOffCommandProperty, value); }
        }

        public PropertySwitch()
        {
            InitializeComponent();
        }
    }
}
