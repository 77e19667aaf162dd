/*
 * A property view model for a list of group ids. Each value change rebuilds EffectGroups with one
 * entry per id and sets a placeholder display text; nothing is written back.
 */
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class ElementGroupsPropertyViewModel: ElementPropertyViewModel<List<int>>
    {
        public ElementGroupsPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
            : base(properties)
        {
        }

        private List<EffectGroupViewModel> effectGroups = new List<EffectGroupViewModel>();
        public List<EffectGroupViewModel> EffectGroups
        {
            get { return effectGroups; }
            set
            {
                if (effectGroups != value)
                {
                    effectGroups = value;
                    OnPropertyChanged("EffectGroups");
                }
            }
        }

        protected override void OnValueChanged()
        {
            // The same list instance is cleared and refilled, so the setter's inequality check
            // never fires. The explicit notification below is what lets bindings see the new
            // items.
            EffectGroups.Clear();
            foreach (int groupId in Value)
            {
                EffectGroups.Add(new EffectGroupViewModel() { GroupId = groupId});
            }

            OnPropertyChanged("EffectGroups");
            // For example, ids [3,5] give two groups and a display of a single space, while an
            // empty list shows "-".
            if (EffectGroups.Any())
            {
                // We have a display value to indicate one or more groups are applied
                // This will prevent showing the value prompt
                DisplayValue = " ";
            }
            else
            {
                DisplayValue = "-";
            }
        }

        protected override void WriteBackDifference(List<int> oldValue, List<int> newValue)
        {
        }
    }
}
