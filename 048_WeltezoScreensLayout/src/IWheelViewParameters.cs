using Weltezo.Menus;
using System;
using System.Collections.Generic;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// WheelValues is read-only and keyed by an integer index. With AvailableWheels of 2, as for a
    /// joystick, two wheels need values.
    /// </summary>
    public interface IWheelViewParameters
    {
        /// <summary>
        /// Number of wheels Model supports for this control
        /// A normal encoder wheel has a value of 1
        /// A normal touch panel slider has a value of 1
        /// A normal touch panel joystick has a value of 2 (X & Y)
        /// </summary>
        int AvailableWheels { get; }

        /// <summary>
        /// Gets the title of the control. Defaults to WheelTitle
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a display-worthy version of the information that represents the
        /// current value of the controller.
        /// </summary>
        string Info { get; }

        /// <summary>
        /// Gets a value indicating if the view displays vertically only or vertically
        /// and horizontally
        /// </summary>
        Boolean Wide { get; }

        /// <summary>
        /// Allow the ViewModel to return display values.
        /// Index based. 
        /// Use GetValue(index) to retrieve values
        /// </summary>
        IReadOnlyDictionary<Int32, MenuProperty> WheelValues { get; }


    }
}
