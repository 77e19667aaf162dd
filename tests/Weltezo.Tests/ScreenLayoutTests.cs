using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Layout.Stack;
using Xunit;
using WinForms = System.Windows.Forms;

namespace Weltezo.Tests
{
    /// <summary>The menu system shares one static executor, so these run apart from the other menu tests.</summary>
    [Collection("Menu system")]
    public class ScreenLayoutTests
    {
        /// <summary>
        /// Writes the menu XML to a folder of its own and loads it, as the program loads its menu
        /// folder.
        /// </summary>
        static void Load(MenuManager menus, string xml)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid()));
            File.WriteAllText(Path.Combine(folder.FullName, "menus.xml"), "<weltezo.menus>" + xml + "</weltezo.menus>");
            menus.LoadMenuFolder(folder, name => null);
        }

        const string Layout =
            "<mainMenu id='Test' stack='Primary'><screens><screenRegion id='Top' screenGroup='Desk'><control type='Blank'/></screenRegion>" +
            "<screenLayout id='Main' screenGroup='Desk' screenIndex='0'><rows>" +
            "<row height='30%'><screenRegion id='Top'/></row>" +
            "<row><columns>" +
            "<column width='40'><screenRegion margin='4,2,4,2'><control type='Blank'/></screenRegion></column>" +
            "<column width='auto'><screenRegion><control type='Unknown'/></screenRegion></column>" +
            "</columns></row></rows></screenLayout></screens></mainMenu>";

        [Fact]
        public void GdiScreenManagerBuildsTheLayoutIntoWinFormsControls()
        {
            using (var screens = new GdiScreenManager())
            {
                var menus = new MenuManager();
                screens.MenuSystem = menus;
                Load(menus, Layout);
                Assert.Empty(menus.MenuLoadErrors);
                var view = (ScreenView)screens.AddScreen(7, 0, "Desk", 0, "Main");

                var rows = Assert.IsType<ScreenPanel>(Assert.Single(view.Controls.OfType<WinForms.Control>()));
                Assert.Equal(2, rows.RowStyles.Count);
                Assert.Equal(WinForms.SizeType.Percent, rows.RowStyles[0].SizeType);
                Assert.Equal(30f, rows.RowStyles[0].Height);
                // no height: an even share (Size 100 as a percentage)
                Assert.Equal(WinForms.SizeType.Percent, rows.RowStyles[1].SizeType);
                Assert.Equal(100f, rows.RowStyles[1].Height);
                // the reference takes the menu's definition of "Top" for the screen group
                Assert.IsType<ScreenBlankControl>(rows.GetControlAtPosition(0, 0));

                var columns = Assert.IsType<ScreenPanel>(rows.GetControlAtPosition(0, 1));
                Assert.Equal(2, columns.ColumnStyles.Count);
                Assert.Equal(WinForms.SizeType.Absolute, columns.ColumnStyles[0].SizeType);
                Assert.Equal(40f, columns.ColumnStyles[0].Width);
                Assert.Equal(WinForms.SizeType.AutoSize, columns.ColumnStyles[1].SizeType);
                var blank = Assert.IsType<ScreenBlankControl>(columns.GetControlAtPosition(0, 0));
                Assert.Equal(new WinForms.Padding(4, 2, 4, 2), blank.Margin);
                // a control type no factory makes shows the error placeholder
                var placeholder = Assert.IsType<WinForms.Label>(columns.GetControlAtPosition(1, 0));
                Assert.Contains("Unknown", placeholder.Text);
            }
        }

        [Fact]
        public void WorkspaceSavesAndRecallsAWindowPosition()
        {
            var menus = new MenuManager();
            menus.PluginManager.RegisterPlugin(new LayoutMenuPlugin());
            menus.PluginManager.RegisterPlugin(new WindowStackMenuPlugin());
            Load(menus, "<mainMenu id='Main' stack='Primary'><description>main</description></mainMenu>" +
                "<windowStacks><stack id='Windows'/></windowStacks>" +
                "<window id='Patch'><properties><location x='0' y='0'/><size width='1' height='1'/></properties></window>");
            var stack = (WindowStack)menus.Stacks["Windows"];
            var window = (LayoutWindow)menus.Library["Patch"];
            stack.PushOrRaise("Patch");
            window.DisplayX = 1;
            window.DisplayY = 0.5f;

            var saved = new StringBuilder();
            using (var writer = XmlWriter.Create(saved))
                Workspace.Record(menus, false, WorkspaceOrigin.User).Save(writer);
            window.DisplayX = 0;
            window.DisplayY = 0;
            stack.Remove("Patch", MenuStack.RemovalReason.CloseButton);

            var workspace = new Workspace();
            var node = new XPathDocument(new StringReader(saved.ToString())).CreateNavigator().SelectSingleNode("workspace");
            using (var provider = new ActionProvider())
                workspace.Load(node, provider);
            workspace.Apply(menus, false);

            Assert.Equal(1f, window.DisplayX);
            Assert.Equal(0.5f, window.DisplayY);
            Assert.Contains("Patch", stack.Stack);
        }

        [Fact]
        public void LayoutParserRejectsBadXml()
        {
            var plugin = new LayoutMenuPlugin();
            new MenuManager().PluginManager.RegisterPlugin(plugin);
            Action<string> parse = screens =>
            {
                var doc = new XmlDocument();
                doc.LoadXml("<weltezo.menus><screens>" + screens + "</screens></weltezo.menus>");
                plugin.LoadXmlDocument(doc, plugin.MenuSystem.LanguageLibrary.Lookup(string.Empty));
            };
            Assert.Contains("has no id", Assert.ThrowsAny<Exception>(() => parse("<screenLayout><rows/></screenLayout>")).Message);
            Assert.Contains("is table not a row set", Assert.ThrowsAny<Exception>(() => parse("<screenLayout id='L'><table/></screenLayout>")).Message);
        }
    }
}
