/*
 * Checks that each NumberStyleOptions reshapes a printf-style level: two decimals kept, rounded to
 * whole, or trailing zeros trimmed.
 */
using Weltezo.Titan.Controllers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// 045's CFormatString: the number styles the cue view formats its levels with.
    /// </summary>
    public class CFormatStringTests
    {
        [Fact]
        public void CueViewNumberStyleShapesFractionalLevels()
        {
            Assert.Equal("50.50%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Precise, "%.2f%%", 50.5f));
            // Rounded turns 50.6 into "51%" even though the format asks for two decimals.
            Assert.Equal("51%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Rounded, "%.2f%%", 50.6f));
            Assert.Equal("50.5%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Dynamic, "%.2f%%", 50.5f));
            // Dynamic trims 50.00 to "50" and leaves the following %d argument as it is.
            Assert.Equal("50% 7", CFormatString.SPrintfUltraLight(NumberStyleOptions.Dynamic, "%.2f%% %d", 50f, 7));
        }
    }
}
