using Weltezo.Menus;
using System.Runtime.CompilerServices;

namespace Weltezo.Screens.Layout
{
    public enum WheelEditorType
    {
        /// <summary>
        /// Unknown is 0, so an unset WheelEditorType field reads as Unknown.
        /// </summary>
        Unknown,
        Seconds,
        Percentage,
        PhaseAngle,
        IntegerValue,
        DoubleValue,
        MenuProperty,
        Cue,
        /// <summary>
        /// A wheel editor shown without its image.
        /// </summary>
        EditorNoImage
    }
}
