/*
 * Classifies patch handle view models for the patch display: IsFiltered gives false only for a
 * fixture patch model whose controls have been modified, and true for every other model. It also
 * holds a selected behaviour filter value that callers can get and set.
 */
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    public class FixtureBehaviourFilter : IPatchViewFilter
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FixtureBehaviourFilter()
        {
        }

        /// <summary>
        /// Provides a way of filtering fixtures by a fixture behaviour
        /// </summary>
        public SelectedBehaviourFilter FixtureBehaviourSelectedFilter
        {
            get
            {
                return this.fixtureBehaviourId;
            }

            set
            {
                if (value != this.fixtureBehaviourId)
                {
                    this.fixtureBehaviourId = value;
                }
            }
        }

        private SelectedBehaviourFilter fixtureBehaviourId;

        public bool IsFiltered(HandleViewModel model)
        {
            // Anything that is not a FixturePatchViewModel, null included, makes the pattern fail
            // and returns true.
            if (!(model is FixturePatchViewModel fpvm))
            {
                return true;
            }

            return !fpvm.HasModifiedControls;
        }
    }
}
