/*
 * Exercises the menu system end to end. Menus are loaded from XML into a MenuManager. Scripts
 * attached to menu events are compiled and run by a ScriptExecutor against the properties and
 * actions a provider class exposes through attributes. Trigger mappings fire actions from stimuli
 * through registered adaptors. Load wraps markup in the root element and feeds it as one in-memory
 * stream, so each test starts from a loaded library and stacks. The static constructor registers
 * the recording action and level adaptor with Trigger; their recorders are static lists that tests
 * clear and read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Weltezo.Menus;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Triggers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The menu system shares one static executor, so these tests run one at a time.</summary>
    [Collection("Menu system")]
    public class MenusTests
    {
        /// <summary>
        /// Provider registered under the name Test. Scripts read its Level property, which starts
        /// at 20, and call Apply. Every change to Level is recorded, so tests can see what the menu
        /// system did to it.
        /// </summary>
        [MenuProvider("Test")]
        public class LevelProvider
        {
            /// <summary>
            /// A private field is still found through its attribute. The starting value 20 is what
            /// the expression tests rely on, e.g. 20 * 2 + 1 = 41 and Level + Level = 40.
            /// </summary>
            [MenuProperty("Level")]
            private readonly MenuProperty<int> level = new MenuProperty<int>(20);

            /// <summary>
            /// Every value passed to Apply, in call order.
            /// </summary>
            public readonly List<int> Received = new List<int>();

            [MenuAction("Apply")]
            public void Apply(int value) => Received.Add(value);

            /// <summary>
            /// Change events received for Level, in order; the executor test indexes into this list
            /// to read the second change.
            /// </summary>
            public readonly List<ActionParameterChangedEventArgs> Changes = new List<ActionParameterChangedEventArgs>();

            [MenuPropertyChanged("Level")]
            private void LevelChanged(object sender, ActionParameterChangedEventArgs e) => Changes.Add(e);
        }

        /// <summary>
        /// Builds a manager from menu markup without touching disk, and the name resolver returns
        /// null for every name. FinishLoad follows AddMenus here, so inheritance and stacks are in
        /// place before tests read the library or the load errors.
        /// </summary>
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
            // The OnSelect script doubles Level and adds one, so with Level at 20 it passes 41 to
            // Apply.
            var manager = Load(
                "<mainMenu id='Main' stack='Primary'><input id='Go'><events>" +
                "<event type='OnSelect'>Test.Apply(Test.Level * 2 + 1)</event>" +
                "</events></input></mainMenu>");
            Assert.Empty(manager.MenuLoadErrors);
            var target = new LevelProvider();
            using (var provider = new ActionProvider())
            {
                // Registering the target is what makes Test.Apply resolvable by the injected
                // script; without a provider the call throws, as the unregistered-action test
                // shows.
                provider.RegisterProvider(target);
                manager.InjectInput(MenuEventTypes.OnSelect, "Go", null, 0);
                // The injected input is run through the executor's work queue; flushing it, with a
                // five-second limit, lets the script finish before Received is read.
                manager.Executor.FlushWorkQueue(System.TimeSpan.FromSeconds(5));
                Assert.Equal(new[] { 41 }, target.Received);
            }
        }
    
        [Fact]
        public void AnItemsMenuLinksOpenTheirMenusOnTheirStacksAndSaveBack()
        {
            // The item carries two links. Sub names no stack and opens on Primary, the stack of
            // the menu holding the item. Pop names the Touch stack and a PushOrRaise behaviour, as
            // the stack assertions below confirm.
            var manager = Load(
                "<mainMenu id='Main' stack='Primary'><menuItem id='Open' caption='Open'>" +
                "<menuLink id='Sub'/><menuLink id='Pop' stack='Touch' behaviour='PushOrRaise'/></menuItem></mainMenu>" +
                "<menu id='Sub'><description>Sub</description></menu><menu id='Pop'><description>Pop</description></menu>");
            Assert.Empty(manager.MenuLoadErrors);
            // The links are taken from Main's single visible item so they can be saved apart from
            // the loaded menu.
            var links = manager.Library["Main"].VisibleItems.Single().ChildMenuLinks;
            manager.SelectMenuItemById("Primary", "Open");
            Assert.Equal("Sub", manager.Stacks["Primary"].CurrentMenuId);
            Assert.Equal("Pop", manager.Stacks["Touch"].CurrentMenuId);

            // SaveXml is called between an event start and end element written here, and the text
            // is parsed back into a fresh MenuEvent to check the links round trip.
            var saved = new StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(saved, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                var menuEvent = new MenuEvent();
                menuEvent.ChildMenuLinks.AddRange(links);
                writer.WriteStartElement("event");
                menuEvent.SaveXml(writer);
                writer.WriteEndElement();
            }
            var node = new System.Xml.XmlDocument();
            node.LoadXml(saved.ToString());
            var read = new MenuEvent();
            read.LoadXml(node.DocumentElement, null);
            Assert.Equal(new[] { "Sub", "Pop" }, read.ChildMenuLinks.Select(l => l.MenuId));
            // A link with no stack reads back as a plain link, while one naming a stack reads back
            // as a PopUpMenuLink keeping its behaviour.
            Assert.IsNotType<PopUpMenuLink>(read.ChildMenuLinks[0]);
            var popUp = Assert.IsType<PopUpMenuLink>(read.ChildMenuLinks[1]);
            Assert.Equal(MenuLinkBehaviour.PushOrRaise, popUp.Behaviour);
        }

        [Fact]
        public void AMenuInheritingTwoMenusWithACommonBaseTakesTheBaseGroupOnce()
        {
            // Main inherits A and B, and both inherit Base, so the Levels group reaches Main by
            // two paths yet appears only once.
            var manager = Load(
                "<mainMenu id='Main' stack='Primary'><inherit><menuLink id='A'/><menuLink id='B'/></inherit></mainMenu>" +
                "<menu id='A'><inherit><menuLink id='Base'/></inherit></menu><menu id='B'><inherit><menuLink id='Base'/></inherit></menu>" +
                "<menu id='Base'><group id='Levels' caption='Levels'><menuItem id='Up' caption='Up'/></group></menu>");
            Assert.Empty(manager.MenuLoadErrors);
            Assert.Equal("Main", manager.Stacks["Primary"].CurrentMenuId);
            Assert.Equal("Levels", Assert.Single(((Menu)manager.Library["Main"]).Groups).Id);
        }

        [Fact]
        public void AMenuFolderBuildsItsTemplatesIntoTheMenusThatInheritThem()
        {
            // A GUID-named temp folder keeps repeated runs apart. LoadMenuFolder reads the XML
            // file in it, and the Shared template's item becomes Main's only visible item.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "menus-" + System.Guid.NewGuid()));
            File.WriteAllText(Path.Combine(folder.FullName, "menus.xml"),
                "<weltezo.menus><mainMenu id='Main' stack='Primary'><inherit><template id='Shared'/></inherit></mainMenu>" +
                "<templateMenu id='Shared'><menuItem id='Up' caption='Up'/></templateMenu></weltezo.menus>");
            var manager = new MenuManager();
            manager.LoadMenuFolder(folder, name => null);
            Assert.Empty(manager.MenuLoadErrors);
            Assert.Equal("Up", Assert.Single(manager.Library["Main"].VisibleItems).Id);
        }

        [Fact]
        public void PropertySetThroughExecutorIsReadBackAndReportsChanges()
        {
            // Properties are registered on a bare executor under the Test prefix, so Test.Level
            // names the provider's field without any menu loaded.
            var executor = new ScriptExecutor();
            var target = new LevelProvider();
            executor.RegisterProperties(target, "Test");

            // The value is set twice, yet exactly one change is recorded: from 20 to 30, with the
            // User author.
            executor.SetProperty("Test.Level", 30, MenuPropertyAuthorCredentials.User);
            executor.SetProperty("Test.Level", 30, MenuPropertyAuthorCredentials.User);

            Assert.Equal(30, executor.GetProperty("Test.Level").Value);
            var change = Assert.Single(target.Changes);
            Assert.Equal(20, change.OldValue);
            Assert.Equal(30, change.NewValue);
            Assert.Equal(MenuPropertyAuthorCredentials.User, change.Author);
            // A name that was never registered throws rather than creating a property.
            Assert.Throws<ObvolinPropertyException>(() => executor.SetProperty("Test.Missing", 1, MenuPropertyAuthorCredentials.User));

            // A PropertyDelta adjusts the current value, 30 + (-5) = 25, and this is recorded as
            // the second change with its new value.
            executor.SetProperty("Test.Level", new PropertyDelta(-5), MenuPropertyAuthorCredentials.Owner);
            Assert.Equal(25, target.Changes[1].NewValue);
        }

        /// <summary>
        /// Trigger action that stores each run's parameters in a static list. The factory creates a
        /// new action for every node, and the test holds only the mapping, so the list has to be
        /// shared.
        /// </summary>
        private class RecordingAction : ITriggerAction
        {
            public static readonly List<ActionParameter[]> Runs = new List<ActionParameter[]>();
            public void Run(params ActionParameter[] actionVariables) => Runs.Add(actionVariables);
            public string TypeId => "record";
            public void Save(System.Xml.XmlWriter writer) { }
            public string Description { get; set; }
        }

        private class RecordingFactory : ITriggerActionFactory
        {
            /// <summary>
            /// Returns a new recorder for every action element, whatever the element holds.
            /// </summary>
            public ITriggerAction CreateInstance(System.Xml.XPath.XPathNavigator node) => new RecordingAction();
        }

        /// <summary>
        /// Stimulus whose only key is Fader1, matching the key in the test mapping; Level carries a
        /// raw value on a 0-255 scale.
        /// </summary>
        private class LevelStimulus : Stimulus
        {
            public int Level;
            public override IEnumerable<string> Keys => new[] { "Fader1" };
            public override string ClassName => "Fader";
            public override string Group => null;
            public override int Index => 1;
        }

        private class LevelAdaptor : ITriggerStimulusAdaptor
        {
            /// <summary>
            /// Scales the raw level to 0..1 by dividing by 255, so 255 gives 1 and 50 gives about
            /// 0.196.
            /// </summary>
            public TriggerEventArgs GetData(Stimulus stimulus) => new TriggerEventArgs { RawLevel = ((LevelStimulus)stimulus).Level, Level = ((LevelStimulus)stimulus).Level / 255f };
            /// <summary>
            /// Currently armed keys; Arm adds and Disarm removes, which lets the test see that
            /// loading an enabled mapping arms its trigger.
            /// </summary>
            public static readonly HashSet<string> Armed = new HashSet<string>();
            public void Arm(string key, ITriggerAction action) { Armed.Add(key); }
            public void Disarm(string key) { Armed.Remove(key); }
            public string TypeId => "level";
            public void Save(System.Xml.XmlWriter writer) { }
            public void Load(System.Xml.XPath.XPathNavigator node) { }
        }

        /// <summary>
        /// A static constructor runs before the class is first used, so the record action and level
        /// adaptor are resolvable by type when the mapping XML loads.
        /// </summary>
        static MenusTests()
        {
            Trigger.RegisterActionType("record", new RecordingFactory());
            Trigger.RegisterAdaptorType(new LevelAdaptor());
        }

        [Fact]
        public void TriggerMappingFiresItsActionOnlyAtOrAboveThreshold()
        {
            // The mapping's one action trigger on Fader1 uses the recording action, the level
            // adaptor and a threshold of 100.
            var mapping = new TriggerMapping();
            var xml = "<triggerMapping id='1' enabled='true'><actionTrigger key='Fader1'><action type='record'/>" +
                "<adaptor type='level'/><threshold value='100'/></actionTrigger></triggerMapping>";
            var navigator = new System.Xml.XPath.XPathDocument(new StringReader(xml)).CreateNavigator();
            // Steps from the document root onto the triggerMapping element, so that element is
            // what Load receives.
            navigator.MoveToFirstChild();
            mapping.Load(navigator);
            // the mapping is enabled, so the trigger it loads is armed
            Assert.Contains("Fader1", LevelAdaptor.Armed);
            // Cleared after loading because the list is static and may hold runs from elsewhere.
            RecordingAction.Runs.Clear();

            // Level 50 stays below the threshold and records nothing; 255 fires once, with the
            // level parameter at 255 / 255 = 1.
            mapping.Fire(new LevelStimulus { Level = 50 });
            mapping.Fire(new LevelStimulus { Level = 255 });

            var run = Assert.Single(RecordingAction.Runs);
            Assert.Equal(1f, run.Single(p => p.Id == "level").Value);
        }

        /// <summary>
        /// Each row checks one rule. Subtraction groups left to right (10 - 3 - 2 * 2 = 3), and
        /// parentheses override precedence. Comparisons bind tighter than &amp;&amp; and ||, and a
        /// doubled quote in a string is one quote. A block yields the value of its taken branch,
        /// since Level 20 passes &gt; 10 but fails &gt; 30. A propertyLink tag reads a property
        /// like its name does (20 + 20).
        /// </summary>
        [Theory]
        [InlineData("10 - 3 - 2 * 2", 3)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("!(1 > 2) && 2 >= 2", true)]
        [InlineData("1 == 2 || 1.5 < 2", true)]
        [InlineData("\"a\"\"b\"", "a\"b")]
        [InlineData("{ if (Test.Level > 10) { 1; } else { 2; } }", 1)]
        [InlineData("{ if (Test.Level > 30) { } else { 2; } }", 2)]
        [InlineData("{propertyLink id='Test.Level'} + {propertyLink id='Test.Level'}", 40)]
        public void ScriptExpressionsFollowPrecedenceAndLeftToRightOrder(string script, object expected)
        {
            // A fresh executor and a fresh provider for each row, so Level is always 20 at the
            // start.
            var executor = new ScriptExecutor();
            executor.RegisterProperties(new LevelProvider(), "Test");
            Assert.Equal(expected, executor.Run(new MenuEvent { Script = script }));
        }

        [Theory]
        [InlineData("Test.Apply(1", "CLOSEBRACKET")]
        [InlineData("1 + 2; 3", "EOF")]
        [InlineData("{ Test.Apply(1) }", "SEMICOLON")]
        public void BadScriptFailsToCompileNamingTheExpectedToken(string script, string expected)
        {
            // Compile errors surface when Script is assigned, and the message names the token the
            // parser wanted. The three rows are a missing close bracket, text after a finished
            // expression, and a missing semicolon inside a block.
            var e = Assert.Throws<ObvolinActionScriptException>(() => new MenuEvent { Script = script });
            Assert.Contains("Expected " + expected, e.Message);
        }

        [Fact]
        public void CallingAnUnregisteredActionThrows()
        {
            // Nobody.Home has no registered provider, so the not-found exception is thrown.
            Assert.Throws<ObvolinActionScriptNotFoundException>(() => new ScriptExecutor().Run(new MenuEvent { Script = "Nobody.Home(1)" }));
        }

        [Fact]
        public void ASavedParameterReadsBackAsItsType()
        {
            // Writes one parameter as XML and parses it back. The value returns as the float
            // 0.25f, not as text, so the saved form keeps its type.
            var saved = new StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(saved, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
                new ActionParameter("Level", 0.25f).Save(writer);
            var node = new System.Xml.XPath.XPathDocument(new StringReader(saved.ToString())).CreateNavigator();
            node.MoveToFirstChild();
            var read = ActionParameter.ParseValue(node, null);
            Assert.Equal("Level", read.Id);
            Assert.Equal(0.25f, read.Value);
        }

        [Fact]
        public void ASelectionSetsTheSharedValueOrTheMixedMarker()
        {
            var property = new MenuProperty<float>(0f);
            // Compares items by their first element. When every selected item agrees the property
            // takes that value; when they differ it takes the marker -7.
            var test = new ActionParameterTestMultipleValues<float[], float>(property, item => item[0], -7f);
            test.TestValuesAndSet(new[] { new[] { 2f }, new[] { 2f } });
            Assert.Equal(2f, property.Value);
            test.TestValuesAndSet(new[] { new[] { 2f }, new[] { 3f } });
            Assert.Equal(-7f, property.Value);
        }

        [Fact]
        public void CursorMovesLeaveReplaceModeAtTheSelectionsEnds()
        {
            // The pattern accepts digits only, so ReplaceText drops the letter from 12a34.
            var input = new Weltezo.Menus.TextInput.BaseTextInputInformation("[0-9]", true, false);
            input.ReplaceText("12a34");
            Assert.Equal("1234", input.Text);
            // With a replace pending, moving right lands at the text end (4) and moving left then
            // sits at 3. Inserting there gives 123 + 5 + 4 = 12354.
            input.PendingReplace = true;
            input.MoveCursorRight();
            Assert.Equal(4, input.CursorPos);
            input.MoveCursorLeft();
            input.InsertText("5");
            Assert.Equal("12354", input.Text);
            // Moving left at the start keeps the cursor at 0.
            input.MoveCursorToStart();
            input.MoveCursorLeft();
            Assert.Equal(0, input.CursorPos);
        }
    }
}
