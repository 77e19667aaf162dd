/*
 * Code-behind for an attribute editor control with no logic of its own; the constructor only loads
 * its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.BlankControl
{
    /// <summary>
    /// Interaction logic for BlankAttributeControl.xaml
    /// </summary>
    public partial class BlankAttributeControl : UserControl
    {
        public BlankAttributeControl()
        {
            InitializeComponent();
        }
    }
}
