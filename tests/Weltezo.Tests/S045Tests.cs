using Weltezo.Titan.Controllers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// Rules written for the console parts' calls into 045.
    /// </summary>
    public class S045Tests
    {
        [Fact]
        public void CueViewNumberStyleShapesFractionalLevels()
        {
            // Precise keeps two decimals. Rounded drops them (50.6 gives 51). Dynamic trims
            // trailing zeros (50.5 gives 50.5, 50 gives 50), and later arguments are still
            // formatted.
            Assert.Equal("50.50%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Precise, "%.2f%%", 50.5f));
            Assert.Equal("51%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Rounded, "%.2f%%", 50.6f));
            Assert.Equal("50.5%", CFormatString.SPrintfUltraLight(NumberStyleOptions.Dynamic, "%.2f%%", 50.5f));
            Assert.Equal("50% 7", CFormatString.SPrintfUltraLight(NumberStyleOptions.Dynamic, "%.2f%% %d", 50f, 7));
        }
    }
}
