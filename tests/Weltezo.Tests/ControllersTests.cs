using Weltezo.Titan.Controllers.CommandParser;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// The command line as CommandController joins it: a Scanner, the Parser over it, and the tree printed back.
    /// </summary>
    public class ControllersTests
    {
        [Fact]
        public void CommandLineParsesARangeAtALevelAndFlagsAMissingOne()
        {
            var parser = new Parser(new Scanner());
            var tree = new CommandTree();
            parser.Parse("1 THRU 5 @ 50", tree);

            Assert.Empty(tree.Errors);
            Assert.Equal("1 THRU 5 @ 50", tree.PrintCommand());
            Assert.NotEmpty(parser.Parse("1 THRU @").Errors);
        }
    }
}
