/*
 * Tests the GDI screen layouts and the controls around them. It covers how a menu's layout XML
 * becomes nested WinForms panels and is drawn to a panel's screen, how a layout reference
 * resolves, how a workspace saves and recalls a window, and how the parser rejects bad XML. It
 * also tests the extended grid's selection moves, console text entry into a grid cell, numeric
 * cells and entry labels. All tests share the static Screens manager and the Load helper. Each
 * test gives Screens its own MenuManager before it loads menus or adds a screen, and the Menu
 * system collection keeps these tests from running alongside the other menu tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw.UsbExpert;
using PanelScreens = Weltezo.Acw.UsbExpert.Screens;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Framework;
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
            // A GUID in the folder name gives every call a new folder, so one test's menus.xml is
            // never read by another.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid()));
            // Callers pass only the inner menu elements; the weltezo.menus root is added here.
            File.WriteAllText(Path.Combine(folder.FullName, "menus.xml"), "<weltezo.menus>" + xml + "</weltezo.menus>");
            menus.LoadMenuFolder(folder, name => null);
        }

        /// <summary>
        /// A Primary-stack main menu that defines region Top for the Desk group and layout Main for
        /// Desk screen 0. The layout has a 30% row that references Top, then a row of two columns:
        /// a 40-wide column holding a Blank control with a margin, and an auto-width column whose
        /// control type is Unknown.
        /// </summary>
        const string Layout =
            "<mainMenu id='Test' stack='Primary'><screens><screenRegion id='Top' screenGroup='Desk'><control type='Blank'/></screenRegion>" +
            "<screenLayout id='Main' screenGroup='Desk' screenIndex='0'><rows>" +
            "<row height='30%'><screenRegion id='Top'/></row>" +
            "<row><columns>" +
            "<column width='40'><screenRegion margin='4,2,4,2'><control type='Blank'/></screenRegion></column>" +
            "<column width='auto'><screenRegion><control type='Unknown'/></screenRegion></column>" +
            "</columns></row></rows></screenLayout></screens></mainMenu>";

        // One manager a process (its "Blank" factory is registered once), left open: Mono's
        // duplex close waits for its timeout.
        static readonly GdiScreenManager Screens = new GdiScreenManager();

        [Fact]
        public void GdiScreenManagerBuildsTheLayoutIntoWinFormsControlsAndDrawsItOnThePanel()
        {
            // the panel-service stand-in that the USB tests start, and a panel with two screens on it
            RuntimeHelpers.RunClassConstructor(typeof(UsbExpertTests).TypeHandle);
            // RunClassConstructor, just above, makes UsbExpertTests start its panel service host
            // on localhost:18765 even if no USB test has run. This panel answers each property
            // request with two screens, index 0 at 120x64 and index 1 at 50x20.
            var panel = new PanelScreens();
            // Images can be added from whatever thread raises OnDrawScreen; the UI-thread loop
            // below only polls Count and takes from the collection.
            var images = new BlockingCollection<ScreenImage>();
            panel.OnDrawScreen += images.Add;
            panel.OnRequestProperties += item => panel.NewProperties(new List<ScreenProperties>
            {
                new ScreenProperties { PanelId = item.PanelId, Index = 0, Width = 120, Height = 64 },
                new ScreenProperties { PanelId = item.PanelId, Index = 1, Width = 50, Height = 20 },
            });

            // Setting MenuSystem before Load and AddScreen binds this test's MenuManager to the
            // shared manager.
            var screens = Screens;
            var menus = new MenuManager();
            screens.MenuSystem = menus;
            Load(menus, Layout);
            Assert.Empty(menus.MenuLoadErrors);
            // The first argument, 9, comes back as the PanelId of the drawn image; Desk, 0 and
            // Main pick the layout defined in the menu.
            var view = (ScreenView)screens.AddScreen(9, 0, "Desk", 0, "Main");

            // The view holds a single WinForms child, the panel built from the layout's rows
            // element.
            var rows = Assert.IsType<ScreenPanel>(Assert.Single(view.Controls.OfType<WinForms.Control>()));
            Assert.Equal(2, rows.RowStyles.Count);
            Assert.Equal(WinForms.SizeType.Percent, rows.RowStyles[0].SizeType);
            // height='30%' becomes a Percent row style of 30.
            Assert.Equal(30f, rows.RowStyles[0].Height);
            // no height: an even share (Size 100 as a percentage)
            Assert.Equal(WinForms.SizeType.Percent, rows.RowStyles[1].SizeType);
            Assert.Equal(100f, rows.RowStyles[1].Height);
            // the reference takes the menu's definition of "Top" for the screen group
            Assert.IsType<ScreenBlankControl>(rows.GetControlAtPosition(0, 0));

            // The second row holds, at column 0 and row 1, a nested panel built from the columns
            // element.
            var columns = Assert.IsType<ScreenPanel>(rows.GetControlAtPosition(0, 1));
            Assert.Equal(2, columns.ColumnStyles.Count);
            Assert.Equal(WinForms.SizeType.Absolute, columns.ColumnStyles[0].SizeType);
            // width='40' with no unit becomes an Absolute style of 40, and width='auto' becomes
            // AutoSize.
            Assert.Equal(40f, columns.ColumnStyles[0].Width);
            Assert.Equal(WinForms.SizeType.AutoSize, columns.ColumnStyles[1].SizeType);
            var blank = Assert.IsType<ScreenBlankControl>(columns.GetControlAtPosition(0, 0));
            // margin='4,2,4,2' maps to Padding in left, top, right, bottom order.
            Assert.Equal(new WinForms.Padding(4, 2, 4, 2), blank.Margin);
            // a control type no factory makes shows the error placeholder
            var placeholder = Assert.IsType<WinForms.Label>(columns.GetControlAtPosition(1, 0));
            // The placeholder's text names the type it could not make.
            Assert.Contains("Unknown", placeholder.Text);

            // shown, the screen takes the size of its own screen on the panel and draws itself there
            panel.Connect();
            screens.ShowAll();
            // the panel's answer comes back on the UI thread, as in the program's message loop
            for (int i = 0; i < 200 && images.Count == 0; i++)
            {
                // DoEvents pumps the message queue so the panel's reply, posted to this thread, is
                // handled. 200 tries at 50 ms give the panel about 10 seconds to answer.
                WinForms.Application.DoEvents();
                Thread.Sleep(50);
            }
            // One more pump handles messages still queued when the loop ends, before the size is
            // checked.
            WinForms.Application.DoEvents();
            Assert.True(images.TryTake(out var image));
            Assert.Equal(9, image.PanelId);
            // The view takes screen 0's 120x64, not screen 1's 50x20, because it was added for
            // index 0.
            Assert.Equal(new Size(120, 64), view.Size);
            // LocalBitmap turns the sent image back into a bitmap so its pixel size can be
            // compared.
            using (var bitmap = AcwBitmap.LocalBitmap(image.Image))
                Assert.Equal(new Size(120, 64), bitmap.Size);
        }

        [Fact]
        public void ConsoleGdiPromptIsBuiltFromItsLayoutAndFollowsTheMenuStack()
        {
            // as the console's panel manager registers it
            Screens.AddControl<Weltezo.Screens.Gdi.MainPrompt>(new ScreenControlFactory<Weltezo.Screens.Gdi.MainPrompt>());
            // Each test makes a new MenuManager and sets it on the shared Screens manager,
            // replacing the previous one.
            var menus = new MenuManager();
            Screens.MenuSystem = menus;
            Load(menus, "<mainMenu id='Top' stack='Primary'><prompts><prompt id='Main' caption='Select fixtures'/></prompts>" +
                "<screens><screenLayout id='Lcd' screenGroup='Lcd' screenIndex='0'><rows>" +
                "<row><screenRegion><control type='Prompt'/></screenRegion></row></rows></screenLayout></screens></mainMenu>");
            try
            {
                // The group and the layout are both named Lcd. The finally block removes this
                // screen from the shared manager so that later tests do not see it.
                var view = (ScreenView)Screens.AddScreen(10, 0, "Lcd", 0, "Lcd");
                var rows = Assert.IsType<ScreenPanel>(Assert.Single(view.Controls.OfType<WinForms.Control>()));
                var prompt = Assert.IsType<Weltezo.Screens.Gdi.MainPrompt>(rows.GetControlAtPosition(0, 0));
                prompt.PromptId = "Main";
                // Top must be on the Primary stack before MenuStack is set, so the prompt finds a
                // menu holding the prompt Main.
                menus.Stacks["Primary"].PushMenu("Top");
                prompt.MenuStack = menus.Stacks["Primary"];
                // the prompt takes the menu's prompt on the thread it was made on
                var entry = prompt.Controls.OfType<EntryLabel>().Single();
                // The text is set on the prompt's own thread, so the loop pumps messages for up to
                // about 2 seconds (100 tries at 20 ms) until it arrives.
                for (int i = 0; i < 100 && entry.Text != "Select fixtures"; i++)
                {
                    WinForms.Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.Equal("Select fixtures", entry.Text);
            }
            finally { Screens.RemoveScreen("Lcd", 0); }
        }

        [Fact]
        public void ScreenLayoutReferenceTakesItsMenusDefinition()
        {
            var menus = new MenuManager();
            // The layout plugin is registered before Load so the screens element is parsed into a
            // LayoutMenuExtension.
            menus.PluginManager.RegisterPlugin(new LayoutMenuPlugin());
            // The first Split has rows; the second is an empty element that only ties Split to
            // group Side, index 0.
            Load(menus, "<mainMenu id='Shared' stack='Primary'><screens>" +
                "<screenLayout id='Split'><rows><row><screenRegion><control type='Blank'/></screenRegion></row></rows></screenLayout>" +
                "<screenLayout id='Split' screenGroup='Side' screenIndex='0'/></screens></mainMenu>");
            // the screen's reference names the layout; the menu's definition of that id is shown
            var layout = ((LayoutMenuExtension)menus.Library["Shared"].Extensions[typeof(LayoutMenuPlugin)]).GetLayout("Side", 0);
            // Definition being true shows that the element with rows came back, not the empty
            // reference.
            Assert.True(layout.Definition);
            Assert.Equal("Split", layout.Id);
        }

        [Fact]
        public void WorkspaceSavesAndRecallsAWindowPosition()
        {
            var menus = new MenuManager();
            menus.PluginManager.RegisterPlugin(new LayoutMenuPlugin());
            // Both plugins must be registered before Load, so the windowStacks and window elements
            // are parsed into a WindowStack and a LayoutWindow.
            menus.PluginManager.RegisterPlugin(new WindowStackMenuPlugin());
            Load(menus, "<mainMenu id='Main' stack='Primary'><description>main</description></mainMenu>" +
                "<windowStacks><stack id='Windows'/></windowStacks>" +
                "<window id='Patch'><properties><location x='0' y='0'/><size width='1' height='1'/></properties></window>");
            var stack = (WindowStack)menus.Stacks["Windows"];
            var window = (LayoutWindow)menus.Library["Patch"];
            stack.PushOrRaise("Patch");
            // The position is set after the push, so the workspace recorded below holds these
            // values.
            window.DisplayX = 1;
            window.DisplayY = 0.5f;

            var saved = new StringBuilder();
            using (var writer = XmlWriter.Create(saved))
                Workspace.Record(menus, false, WorkspaceOrigin.User).Save(writer);
            // The position is reset and the window closed, so only Apply can bring back both the
            // position and the stack entry.
            window.DisplayX = 0;
            window.DisplayY = 0;
            stack.Remove("Patch", MenuStack.RemovalReason.CloseButton);

            var workspace = new Workspace();
            // The saved text is parsed again, and its workspace element is what Load reads.
            var node = new XPathDocument(new StringReader(saved.ToString())).CreateNavigator().SelectSingleNode("workspace");
            using (var provider = new ActionProvider())
                workspace.Load(node, provider);
            workspace.Apply(menus, false);

            Assert.Equal(1f, window.DisplayX);
            Assert.Equal(0.5f, window.DisplayY);
            Assert.Contains("Patch", stack.Stack);

            // a stored window with no region, recalled into given regions, goes to the first of them
            var unplaced = new Workspace();
            // The Replace works because the recorded XML writes regionId="" for a window that has
            // no region.
            node = new XPathDocument(new StringReader(saved.ToString().Replace(" regionId=\"\"", ""))).CreateNavigator().SelectSingleNode("workspace");
            using (var provider = new ActionProvider())
                unplaced.Load(node, provider);
            // The fourth argument lists the regions to recall into.
            unplaced.Apply(menus, false, null, new[] { "Left" });
            Assert.Equal("Left", window.RegionId);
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
            // Each case asserts that the exception message names the problem: a screenLayout
            // without an id, and a table element where rows is expected.
            Assert.Contains("has no id", Assert.ThrowsAny<Exception>(() => parse("<screenLayout><rows/></screenLayout>")).Message);
            Assert.Contains("is table not a row set", Assert.ThrowsAny<Exception>(() => parse("<screenLayout id='L'><table/></screenLayout>")).Message);
        }
        /// <summary>
        /// Builds a 300x400 grid with three text columns A, B and C, and one row per argument whose
        /// cells hold the argument plus a, b or c. AllowUserToAddRows is off, so there is no
        /// trailing new row. Putting the grid on a Form and calling CreateControl gives it a
        /// handle, so visibility and selection act as they do on screen.
        /// </summary>
        static ExtendedDataGridView Grid(params string[] rows)
        {
            var grid = new ExtendedDataGridView { Size = new Size(300, 400), AllowUserToAddRows = false };
            grid.Columns.Add(new HungryTextBoxColumn { Name = "A" });
            grid.Columns.Add(new HungryTextBoxColumn { Name = "B" });
            grid.Columns.Add(new HungryTextBoxColumn { Name = "C" });
            foreach (var row in rows)
                grid.Rows.Add(row + "a", row + "b", row + "c");
            new WinForms.Form().Controls.Add(grid);
            grid.CreateControl();
            return grid;
        }

        [Fact]
        public void GridSelectionMovesOverShownRowsAndColumnsOnly()
        {
            // Rows 0 to 3 exist. Column B and row 1 are hidden, so every move below skips them.
            var grid = Grid("0", "1", "2", "3");
            grid.Columns["B"].Visible = false;
            grid.Rows[1].Visible = false;
            grid.SelectFirstVisibleCell(grid.Rows[0]);
            Assert.Equal("0a", grid.SelectedCell().Value);
            // Moving right from A skips hidden B and lands on 0c.
            grid.MoveSelectionColumnRight();
            Assert.Equal("0c", grid.SelectedCell().Value);
            // Moving down from row 0 skips hidden row 1 and lands on 2c.
            grid.MoveSelectionRowDown();
            Assert.Equal("2c", grid.SelectedCell().Value);
            // past the last column, on to the next row's first shown cell
            grid.MoveSelectionNext();
            Assert.Equal("3a", grid.SelectedCell().Value);
            // Row 3 is the last shown row, so moving down stays on 3a.
            grid.MoveSelectionRowDown();
            Assert.Equal("3a", grid.SelectedCell().Value);
            // a filter hides the selected row: the selection goes to the nearest shown row
            grid.Rows[3].Visible = false;
            // With row 3 hidden, the selection moves to row 2 and stays in column A, giving 2a.
            grid.EnsureSelectionIsVisible();
            Assert.Equal("2a", grid.SelectedCell().Value);
        }

        [Fact]
        public void TextTypedOnTheConsoleIsCommittedToTheEditedCell()
        {
            var grid = Grid("0");
            grid.CurrentCell = grid.Rows[0].Cells[0];
            // The editing control is bound straight to the grid with CurrentCell already set,
            // without entering edit mode.
            var box = new HungryTextBoxEditingControl { EditingControlDataGridView = grid };
            box.EditingControlFormattedValue = "0a";
            // the first key replaces the text, as the console's text input does, and dirties the cell
            box.TextInputInfo.InsertText("Q7");
            Assert.Equal("Q7", box.Text);
            // A caret at 2 sits after the two inserted characters.
            Assert.Equal(2, box.SelectionStart);
            Assert.True(box.EditingControlValueChanged);
            Assert.Equal("Q7", box.GetEditingControlFormattedValue(WinForms.DataGridViewDataErrorContexts.Commit));
        }

        [Fact]
        public void NumericCellStepsItsValueAndEntryLabelSwapsInTheTextBox()
        {
            // Add takes a double and Subtract a string: 2.5 - 4 = -1.5. A string that is not a
            // number throws FormatException.
            var cell = new NumericCell();
            cell.Add(2.5);
            Assert.Equal(2.5m, cell.Value);
            cell.Subtract("4");
            Assert.Equal(-1.5m, cell.Value);
            Assert.Throws<FormatException>(() => cell.Add("x"));

            var label = new EntryLabel { Text = "Record" };
            Assert.True(label.Label.Visible);
            Assert.False(label.TextBox.Visible);
            // Setting TextInputInfo shows the text box with that text and hides the label; setting
            // it back to null shows the label again.
            label.TextBox.TextInputInfo = new Weltezo.Menus.TextInput.BaseTextInputInformation(null, true, false) { Text = "Cue 1" };
            Assert.False(label.Label.Visible);
            Assert.Equal("Cue 1", label.TextBox.Text);
            label.TextBox.TextInputInfo = null;
            Assert.True(label.Label.Visible);
        }
    }
}
