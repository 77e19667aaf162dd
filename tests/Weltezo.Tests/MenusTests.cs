using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Weltezo.Menus;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The menu system shares one static executor, so these tests run one at a time.</summary>
    public class MenusTests
    {
        [MenuProvider("Test")]
        public class LevelProvider
        {
            [MenuProperty("Level")]
            private readonly MenuProperty<int> level = new MenuProperty<int>(20);

            public readonly List<int> Received = new List<int>();

            [MenuAction("Apply")]
            public void Apply(int value) => Received.Add(value);
        }

        private static MenuManager Load(string menus)
        {
            var manager = new MenuManager();
            var xml = "<weltezo.menus>" + menus + "</weltezo.menus>";
            manager.AddMenus(new Dictionary<string, Stream> { { "test.amx", new MemoryStream(Encoding.UTF8.GetBytes(xml)) } }, name => null);
            manager.FinishLoad();
            return manager;
        }

        [Fact]
        public void MenuInputRunsScriptThatReadsPropertyAndCallsProviderAction()
        {
            var manager = Load(
                "<mainMenu id='Main' stack='Primary'><input id='Go'><events>" +
                "<event type='OnSelect'>Test.Apply(Test.Level * 2 + 1)</event>" +
                "</events></input></mainMenu>");
            Assert.Empty(manager.MenuLoadErrors);
            var target = new LevelProvider();
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(target);
                manager.InjectInput(MenuEventTypes.OnSelect, "Go", null, 0);
                manager.Executor.FlushWorkQueue(System.TimeSpan.FromSeconds(5));
                Assert.Equal(new[] { 41 }, target.Received);
            }
        }
    }
}
