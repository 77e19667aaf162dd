/*
 * Declares the WheelEditorType value kinds and the read-only parameters of a wheel view: the wheel
 * count, title, info text, a wide flag and a MenuProperty per integer key.
 */
#region Using Directives
using System.Collections.Generic;

using Weltezo.Menus;
#endregion
namespace Weltezo.Screens.Layout
{
    public enum WheelEditorType
    {
        Unknown,
        Seconds,
        Percentage,
        PhaseAngle,
        IntegerValue,
        DoubleValue,
        MenuProperty
    }

    public interface IWheelViewParameters
    {
        int AvailableWheels{get;}
        string Title{get;}
        string Info { get; }
        bool Wide { get; }

        IReadOnlyDictionary<int, MenuProperty> WheelValues { get; }
    }
}
