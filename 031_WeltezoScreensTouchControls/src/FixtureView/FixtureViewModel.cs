/*
 * Fixture view model that adds no behaviour to FixtureGenericPatchViewModel: its constructor and
 * both overrides only call into the base class.
 */
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.FixtureView
{
    public class FixtureViewModel : FixtureGenericPatchViewModel
    {

        #region Constructors

        public FixtureViewModel()
            : base()
        {
        }

        #endregion

        #region ViewModel Overrides

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        #endregion

    }
}
