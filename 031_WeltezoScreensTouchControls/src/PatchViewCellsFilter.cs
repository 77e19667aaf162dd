/*
 * Decides which patch rows are hidden: fixture patch rows are filtered when they are cells, RDM
 * fixture rows never are, and any other view model always is.
 */
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
    public class PatchViewCellsFilter : IPatchViewFilter
    {
        #region Implementation of IPatchViewFilter

        /// <inheritdoc />
        public bool IsFiltered(HandleViewModel model)
        {
            if (model is FixturePatchViewModel fixturePatchViewModel)
            {
                return fixturePatchViewModel.IsCell;
            }
            if (model is RdmFixtureViewModel rdmFixtureViewModel)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
