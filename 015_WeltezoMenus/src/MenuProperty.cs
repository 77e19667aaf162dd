using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Base class for all properties
    /// </summary>
    public class MenuProperty : ActionParameter, IComparable
    {
        /// <summary>
        /// The delegate to use when implementing coercion methods
        /// </summary>
        /// <typeparam name="T">The property type being coerced, this must be an ActionParameter derivative</typeparam>
        /// <param name="value">The value to coerce</param>
        /// <returns>The coerced value</returns>
        public delegate T CoercionHandler<T>(T value);

        /// <summary>
        /// Initializes the base property class
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        public MenuProperty(object defaultValue)
            : base("", defaultValue, defaultValue)
        { }

        /// <summary>
        /// Gets/ sets the displayed name for this property
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets/ sets the displayed group name for this property (grouping on displays)
        /// </summary>
        public string DisplayGroup { get; set; }

        /// <summary>
        /// Gets/ sets the description for this property
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets/ sets the information for the wheel-displayed group for this property
        /// </summary>
        public string WheelDisplayGroup { get; set; }

        /// <summary>
        /// Gets/ sets the display index for this property (for ordering purposes)
        /// </summary>
        public double DisplayIndex { get; set; }

        /// <summary>
        /// Gets/ sets the FormatString property of this property.<br />
        /// This property is used to customize how this property is formatted when calling ToString on it, using the standards C# Format flags
        /// </summary>
        public string FormatString { get; set; }

        /// <summary>
        /// The Visible setter raises VisibilityChanged only when the value really changes, and
        /// passes null event arguments.
        /// </summary>
        private VisibilityMode visible;
        /// <summary>
        /// An event on whether the visibility property changes. Needs to be manually raised if the property itself is dynamically updated.
        /// </summary>
        public event EventHandler VisibilityChanged;

        /// <summary>
        /// Gets/sets the visible.
        /// </summary>
        /// <value>The visible.</value>
        public VisibilityMode Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    if (VisibilityChanged != null)
                        VisibilityChanged(this, null);
                }
            }
        }

        public bool MixedValuesHidesMenuItemHighlight { get; set; } = true;

        /// <summary>
        /// An event on whether the mixed values property changes. Needs to be manually raised if the property itself is dynamically updated
        /// </summary>
        public event EventHandler<bool> MixedValuesChanged;

        private bool mixedValues;
        /// <summary>
        /// Gets/ sets the mixed values-state of this property
        /// </summary>
        public bool MixedValues
        {
            get
            {
                return mixedValues;
            }
            set
            {
                if (mixedValues != value)
                {
                    mixedValues = value;
                    if (MixedValuesChanged != null)
                        MixedValuesChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Determines whether changed is based on whether to force the change; avoiding the default change check
        /// </summary>
        public override bool ForceChange()
        {
            // While values are mixed, every set counts as a change even when the new value equals
            // the old one.
            return MixedValues;
        }

        /// <summary>
        /// The callback to invoke to convert a value.
        /// Set to NULL to disable this.
        /// </summary>
        public CoercionHandler<Object> ConvertCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the property is about to be set to coerce the value being passed in.
        /// </summary>
        /// <param name="value">The value to coerce</param>
        /// <returns>The coerced value</returns>
        protected override Object CoerceValue(Object value)
        {
            // The convert callback runs first, and its result then goes through the base coercion.
            if (ConvertCallback == null)
                return base.CoerceValue(value);
            else
                return base.CoerceValue(ConvertCallback(value));
        }

        #region IComparable Members

        /// <summary>
        /// Compares to obj, using the DisplayGroup, DisplayIndex and DisplayName
        /// </summary>
        /// <param name="obj">The object to compare to</param>
        /// <returns>The compared value</returns>
        public int CompareTo(object obj)
        {
            // Comparing with anything that is not a MenuProperty throws instead of returning an
            // order.
            if (!(obj is MenuProperty))
                throw new NotImplementedException();

            MenuProperty mobj = (MenuProperty)obj;

            int result = String.Compare(DisplayGroup, mobj.DisplayGroup);

            // When either group is empty or null, the order is reversed so that grouped properties
            // sort before ungrouped ones.
            if (String.IsNullOrEmpty(DisplayGroup) || String.IsNullOrEmpty(mobj.DisplayGroup))
                result = result *-1;

            if (result == 0)
                result = DisplayIndex.CompareTo(mobj.DisplayIndex);

            // If either display name is null, the comparison ends at the index, and the two
            // properties count as equal.
            if (result == 0)
                if (DisplayName != null && mobj.DisplayName != null)
                    result = DisplayName.CompareTo(mobj.DisplayName);

            return result;
        }

        #endregion

        #region object override

        /// <summary>
        /// Returns a string representation of this <see cref="MenuProperty"/>
        /// </summary>
        /// <returns>A string representation</returns>
        public override String ToString()
        {
            // FormatString is inserted into a composite format, so for example "F2" gives "{0:F2}"
            // and shows 1.5 as "1.50".
            if (Value != null && !string.IsNullOrEmpty(FormatString))
                return String.Format("{0:"+ FormatString + "}", Value);
            else
                return base.ToString();
        }

        #endregion
    }
}
