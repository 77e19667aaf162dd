/*
 * Code-behind for the quad editor control. ViewModel returns the DataContext as a
 * QuadControlViewModel, or null when the DataContext is of another type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    /// <summary>
    /// Interaction logic for QuadControl.xaml
    /// </summary>
    public partial class QuadControl : UserControl
    {
        public QuadControl()
        {
            InitializeComponent();
        }


        public QuadControlViewModel ViewModel
        {
            get { return this.DataContext as QuadControlViewModel; }
        }


    }
}
