// Contract values that only the emulator names; 033's contracts hold no copy of them.
namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Well-known control ids; they match the names IdManager reserves ("Dimmer" is 16).
    /// </summary>
    public enum AcwFixtureControl
    {
        Bright = 16
    }

    /// <summary>
    /// The kind of value a ControlValue carries when it names no function.
    /// </summary>
    public enum AcwValueType
    {
        RangeValue
    }
}

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// Event types of FixtureControlData.
    /// </summary>
    public static class ChangeType
    {
        public const int StaticValueChange = 0;
    }
}
