/*
 * Copies one personality function into this function's fields. The display format is the text
 * between the first two single quotes of the formatted display, e.g. abc'X'y gives X, and is left
 * unset with fewer than two quotes. The range is stored low to high, with Invert marking a
 * personality range that runs downward, so start 255 and end 0 give MinValue 0, MaxValue 255 and
 * Invert true.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Personality;

namespace Weltezo.TitanEmulator.Fixtures
{
    class FixtureControlFunction : FixtureControlFunctionInformation
    {
        internal void LoadFromPersonality(Function personality)
        {
            var displayText = Function.FormatDisplay(personality.DisplayText, personality.Display, personality.RangeStart, personality.RangeEnd);
            var idx = displayText.IndexOf("'");
            if (idx >= 0)
            {
                displayText = displayText.Substring(idx + 1);
                idx = displayText.IndexOf("'");
                if (idx >= 0)
                {
                    DisplayFormat = displayText.Substring(0, idx);
                }
            }

            Id = personality.Id;
            if (personality.RangeStart > personality.RangeEnd)
            {
                Invert = true;
                MinValue = personality.RangeEnd;
                MaxValue = personality.RangeStart;
            }
            else
            {
                Invert = false;
                MinValue = personality.RangeStart;
                MaxValue = personality.RangeEnd;
            }
            Precision = (float)personality.Display.DecimalPlaces;
            this.Name = personality.Name;
        }
    }
}
