namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The control ids the engine reserves for the common attributes (the same ids the emulator's
    /// IdManager reserves); other controls get ids of their own.
    /// </summary>
    public enum FixtureControlId
    {
        Dimmer = 16,
        Pan = 32,
        Tilt = 48,
        Cyan = 64,
        Magenta = 80,
        Yellow = 96,
        Red = 240,
        Green = 256,
        Blue = 272
    }
}
