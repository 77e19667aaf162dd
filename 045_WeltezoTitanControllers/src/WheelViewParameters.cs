using System;
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Screens.Layout;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// An IWheelViewParameters implementation that takes a custom choice of <see cref="MenuProperty"/> to wire up to wheel views.
    /// </summary>
    public class WheelViewParameters : IWheelViewParameters
    {
        private readonly int wheelCount;
        private readonly string title;
        private readonly string info;
        private readonly bool wide;
        private IDictionary<int, MenuProperty> wheelValues;

        /// <summary>
        /// Initialises a new instance of the <see cref="WheelViewParameters"/> class.
        /// </summary>
        /// <param name="count">The number of available wheels in the control's view.</param>
        /// <param name="menuTitle">The name of the screen the provided control will be placed in.</param>
        /// <param name="captionInfo">Relevant information about the showfile contents.</param>
        /// <param name="wheelCaptionsAndValues">A pairing of wheel indexes and what <see cref="MenuProperty"/> should be bound to them, if any.</param>
        /// <exception cref="ArgumentOutOfRangeException">The number of captions provided exceeds the number of wheels supported by the view.</exception>
        public WheelViewParameters(int count, String menuTitle, String captionInfo, Boolean wideView, IDictionary<int, MenuProperty> wheelCaptionsAndValues)
        {
            // A dictionary with more entries than wheels is refused. Keys themselves are not
            // range-checked.
            if (count < wheelCaptionsAndValues.Count)
            {
                throw new ArgumentOutOfRangeException("wheelCaptionsAndValues", "There are fewer available wheels than there are provided caption/value pairs.");
            }

            wheelCount = count;
            title = menuTitle;
            info = captionInfo;
            wide = wideView;
            wheelValues = wheelCaptionsAndValues;
        }

        #region IWheelViewParameters Members

        /// <summary>
        /// Gets the number of available wheels in the control's view.
        /// </summary>
        public int AvailableWheels
        {
            get
            {
                return wheelCount;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public String Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// Gets any info text.
        /// </summary>
        public String Info
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use a wide membrane view.
        /// </summary>
        public Boolean Wide
        {
            get
            {
                return wide;
            }
        }

        /// <summary>
        /// Gets the collection of preconfigured wheel label/value links.
        /// </summary>
        public IReadOnlyDictionary<int, MenuProperty> WheelValues
        {
            get
            {
                // This cast fails at runtime if the supplied dictionary does not implement
                // IReadOnlyDictionary.
                return (IReadOnlyDictionary<int, MenuProperty>)wheelValues;
            }
        }
        #endregion
    }
}
