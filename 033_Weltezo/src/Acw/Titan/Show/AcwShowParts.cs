using System;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// All has every bit set, so a new part must also be added to All.
    /// </summary>
    [Flags]
    public enum AcwShowParts
    {
        DmxSettings = 1,
        UserSettings = 1 << 1,
        Fixtures = 1 << 2,
        Playbacks = 1 << 3,
        SharedDfeData = 1 << 4,
        DatabaseOutput = 1 << 5,
        // the new-show options a remote keeps in its settings; All leaves them out
        SmartFixtureHandling = 1 << 6,
        UserInterface = 1 << 7,
        Director = 1 << 8,
        All = DmxSettings | UserSettings | Fixtures | Playbacks | SharedDfeData | DatabaseOutput
    }
}
