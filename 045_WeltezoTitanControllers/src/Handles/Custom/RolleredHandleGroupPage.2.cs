/*
 * Handle group page whose display text numbers unnamed pages from one rather than zero.
 */
using System;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class RolleredHandleGroupPage : HandleGroupPage
    {
        public RolleredHandleGroupPage(int index)
            : base(index)
        {
        }

        public RolleredHandleGroupPage(int index, int defaultWidth)
            : base(index, defaultWidth)
        {
        }

        public override string ToString()
        {
            // A null or empty Name falls back to Index + 1, so index 0 shows "1".
            if (string.IsNullOrEmpty(Name))
                return (Index + 1).ToString();
            else
                return Name;
        }
    }
}
