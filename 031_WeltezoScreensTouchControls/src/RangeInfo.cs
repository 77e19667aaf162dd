namespace Weltezo.Screens.Touch.Controls
{
    using System.Collections.Generic;
    using Weltezo.Acw;
    using Weltezo.Titan.Controllers.Handles.Custom;

    /// <summary>
    /// One stretch of a DMX line in the patch screen's usage bar: the fixtures patched in a row
    /// from StartAddress (none for a free stretch), or a break between two lines. A value type, so
    /// that each range handed out keeps its values while the next one is built.
    /// </summary>
    public struct RangeInfo
    {
        public DmxAssignment StartAddress;
        public int RangeLength;
        public List<FixtureHandle> Fixtures;
        public bool IsLineBreak;

        /// <summary>
        /// The break before the line that starts at the given absolute address.
        /// </summary>
        public static RangeInfo GetLineBreak(int absoluteAddress)
        {
            return new RangeInfo
            {
                StartAddress = new DmxAssignment(absoluteAddress),
                RangeLength = 0,
                Fixtures = new List<FixtureHandle>(),
                IsLineBreak = true
            };
        }
    }
}
