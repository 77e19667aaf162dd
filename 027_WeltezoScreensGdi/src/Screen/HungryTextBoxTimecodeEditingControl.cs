/*
 * Hungry text box editing control for timecode entry, which only hands a new
 * TimecodeTextInputInformation to the base constructor.
 */
using System.Windows.Forms;
using Weltezo.Screens.Framework;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.TextInput;

namespace Weltezo.Screens.Gdi.Screen
{
    public class HungryTextBoxTimecodeEditingControl : HungryTextBoxEditingControl
    {
        public HungryTextBoxTimecodeEditingControl()
            : base(new TimecodeTextInputInformation())
        {
            
        }
    }
}
