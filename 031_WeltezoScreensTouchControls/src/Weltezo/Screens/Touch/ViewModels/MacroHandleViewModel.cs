/*
 * Handle view model for macros that takes UserNumber from the macro state info's entity
 * information rather than from the handle.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.ViewModels
{
    public class MacroHandleViewModel : HandleViewModel
    {
        public MacroHandleViewModel() : base() { }
        MacroStateInfo MacroInfo => Info as MacroStateInfo;


        protected override void FillUserNumber()
        {
            if (MacroInfo != null)
            {

                UserNumber = ((AcwTitanEntityInformation)MacroInfo.EntityInfo).UserNumber;
            }
        }
    }
}
