/*
 * An integer property view model for a source surface. It shows the value as text and writes edits
 * back as a relative change to every selected element. SelectorPropertyId and DefaultValue are
 * stored with change notification.
 */
using System.Collections.Generic;
using Weltezo.Menus.Property;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class ElementSourceSurfacePropertyViewModel : ElementPropertyViewModel<int>
    {
        public ElementSourceSurfacePropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
            : base(properties)
        {
        }

        private string selectorPropertyId = string.Empty;
        /// <summary>
        /// The id of the cue only action property used to select the source surface
        /// </summary>
        public string SelectorPropertyId
        {
            get { return selectorPropertyId; }
            set
            {
                if (selectorPropertyId != value)
                {
                    selectorPropertyId = value;
                    OnPropertyChanged("SelectorPropertyId");
                }
            }
        }

        private int defaultValue;
        public int DefaultValue
        {
            get { return defaultValue; }
            set
            {
                if (defaultValue != value)
                {
                    defaultValue = value;
                    OnPropertyChanged("DefaultValue");
                }
            }
        }

        protected override void OnValueChanged()
        {
            // The base runs first, then the display text is set from the new value.
            base.OnValueChanged();

            DisplayValue = Value.ToString();
        }

        protected override void WriteBackDifference(int oldValue, int newValue)
        {
            // With old 2 and new 5, the delta is 3. Each selected element receives a PropertyDelta
            // of +3 rather than the absolute value 5.
            var delta = newValue - oldValue;

            foreach (ElementPropertyContainer effectElement in SelectedElements)
            {
                effectElement.WriteBack(new PropertyDelta(delta));
            }
        }
    }
}
