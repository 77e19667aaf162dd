using System.Linq;
using Weltezo.Titan.Controllers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// The selection pattern as a pattern-filtered selection runs it: each item takes the slot its position gives.
    /// </summary>
    public class SelectionPatternTests
    {
        [Fact]
        public void ItemsAreFilteredByTheirPositionsNotTheirOrder()
        {
            var pattern = new SelectionPattern(true, false) { Repeat = true };
            var items = new[] { "a", "b", "c", "d" };

            Assert.Equal(new[] { "b", "d" }, pattern.GetFilteredEnumerable(items, new[] { 1, 0, 3, 2 }).ToArray());
            Assert.Equal(new[] { "a", "c" }, pattern.GetFilteredEnumerable(items, null).ToArray());
        }
    }
}
