/*
 * Unit tests that build controllers, converters, handles and state-info objects directly, with no
 * console session, and check their results. They cover command-line parsing and printing, saving
 * and loading record masks and formatting them as text, colour matching, fan curves, property
 * converters, handle pages and sorting, cue-state lookups, and the fixture-exchange range edit.
 * Several tests first assign a new ScriptExecutor to the static ProviderBase.Executor, so the
 * masks and handle groups they build start from a fresh shared executor. The exchange test runs
 * FixtureController against ExchangeEngine. ExchangeEngine is a RealProxy that acts as both the
 * IFixtures client and the ITitanSession and answers only two method names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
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
            // Parse with a tree argument fills that tree. The one-argument overload used further
            // down returns a new tree, whose Errors are then checked.
            var parser = new Parser(new Scanner());
            var tree = new CommandTree();
            parser.Parse("1 THRU 5 @ 50", tree);

            Assert.Empty(tree.Errors);
            // The tree prints back exactly the text that was parsed.
            Assert.Equal("1 THRU 5 @ 50", tree.PrintCommand());
            // A range with no end value before the @ must leave at least one error.
            Assert.NotEmpty(parser.Parse("1 THRU @").Errors);
        }

        [Fact]
        public void AMaskSurvivesSaveAndLoad()
        {
            ProviderBase.Executor = new ScriptExecutor();
            var mask = new IpcgbesMask("t1", IpcgbesMask.MaskSelectionModes.Binary);
            // Colour and Time are combined as flags, and User is passed as the author credentials
            // of the change.
            mask.SetAttributeMask(AcwRecordMask.Colour | AcwRecordMask.Time, MenuPropertyAuthorCredentials.User);

            var text = new StringWriter();
            // Disposing the writer flushes the XML into the StringWriter, so the text is read only
            // after the using block ends.
            using (var writer = XmlWriter.Create(text))
            {
                mask.Save(writer);
            }

            var doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // The loaded mask has its own name, so only the XML carries the value across.
            var loaded = new IpcgbesMask("t2", IpcgbesMask.MaskSelectionModes.Binary);
            loaded.Load(doc.DocumentElement);
            Assert.Equal(AcwRecordMask.Colour | AcwRecordMask.Time, loaded.MaskValue);
            // Both the flag value and its text form must survive the round trip.
            Assert.Equal(mask.MaskText, loaded.MaskText);
        }

        [Fact]
        public void AMaskSetFromItsTextHoldsTheNamedGroups()
        {
            ProviderBase.Executor = new ScriptExecutor();
            var mask = new IpcgbesMask("t3", IpcgbesMask.MaskSelectionModes.Binary);
            // Space-separated group names must give the same flags as setting Colour | Time
            // directly.
            mask.SetAttributeMask("Colour Time");
            Assert.Equal(AcwRecordMask.Colour | AcwRecordMask.Time, mask.MaskValue);
        }

        [Fact]
        public void TriStateMaskTextTakesAMissingEntryAsIncluded()
        {
            // The tri-state map lists only the exception: Colour, marked Exclude.
            var triState = new Dictionary<AcwRecordMask, MaskStates> { { AcwRecordMask.Colour, MaskStates.Exclude } };
            // The binary map lists every entry from AllMaskEntries, with Colour excluded and all
            // others included.
            var binary = AcwRecordMaskExtensions.AllMaskEntries.ToDictionary(m => m, m => m == AcwRecordMask.Colour ? MaskStates.Exclude : MaskStates.Include);
            // Equal text shows that formatting treats any entry missing from the tri-state map as
            // Include.
            Assert.Equal(
                IpcgbesMask.FormatAttributeMaskToText(IpcgbesMask.MaskSelectionModes.Binary, binary, false),
                IpcgbesMask.FormatAttributeMaskToText(IpcgbesMask.MaskSelectionModes.TriState, triState, false));
        }

        [Fact]
        public void AMaskNeverResetHasNoEntryInIncludeAll()
        {
            // A mask from the parameterless constructor returns None from GetIncludeAllMask.
            Assert.Equal(AcwRecordMask.None, new IpcgbesMask().GetIncludeAllMask());
        }

        [Fact]
        public void AColourIconKeepsOneOfTwoColoursWithinMatchDistance()
        {
            // as PaletteController.GenerateColourIcon gathers them: 31 and 33 red lie either side of a band edge
            var colours = new HashSet<System.Drawing.Color>(new ColourDistanceComparer { MatchDistance = 4 })
            {
                System.Drawing.Color.FromArgb(255, 31, 0, 0), System.Drawing.Color.FromArgb(255, 33, 0, 0), System.Drawing.Color.FromArgb(255, 0, 0, 255),
            };
            // The count is 2 because the second red is 2 away from the first, within MatchDistance
            // 4, so the set treats it as a duplicate and drops it; blue stays.
            Assert.Equal(2, colours.Count);
        }

        [Fact]
        public void AZoomLegendShowsItsScaledValue()
        {
            // as PaletteController names a shared group palette after its zoom
            var zoom = new FixtureFunction { Name = "Zoom", HasRange = true, Range = AcwRangeValue.FromScaledValue(0.5f) };
            // A scaled value of 0.5 is shown as 50.0%, with one decimal, after the function name.
            Assert.Equal("Zoom 50.0%", zoom.GetScaledCaption(true));
        }

        [Fact]
        public void AFanMidPointMovedTwiceShiftsTheCurveOnceAndLeavesItsSource()
        {
            // Six flat values that FromArray turns into the source curve.
            var source = new[] { 0f, 1f, 0f, 1f, 0.5f, 1f };
            var fan = new FanCurveDefinition("Arrow", "Arrow") { FanCurve = Weltezo.Acw.Titan.Fixtures.FanCurve.FromArray(source) };
            fan.MidPoint = 1f;
            fan.MidPoint = 0.25f;
            // FanCurve, the source, is unchanged by both MidPoint assignments.
            Assert.Equal(source, fan.FanCurve.ToArray());
            // Curve lowers the first value of each pair by 0.25 (0 becomes -0.25, 0.5 becomes
            // 0.25). The earlier MidPoint of 1 leaves no trace, so only the last setting decides
            // the shift.
            Assert.Equal(new[] { -0.25f, 1f, -0.25f, 1f, 0.25f, 1f }, fan.Curve.ToArray());
        }

        [Fact]
        public void AFloatWithNoValueShowsItsDefault()
        {
            var converter = new FloatMenuPropertyConverter { Units = "s" };
            var parameter = new ConvertedActionParameter(new MenuProperty<float>(2f), converter);
            // With a null value, Convert uses the property's own value of 2, shown with the Units
            // suffix "s".
            Assert.Equal("2s", converter.Convert(null, parameter, null));
        }

        [Fact]
        public void ADmxAddressTypedWithAUniverseKeepsTheAssignmentWhenTheAddressIsNoNumber()
        {
            var assignment = new ObservableDmxAssignment(2 * Weltezo.Acw.DmxAssignment.MaxUniverseAddress + 9);
            var parameter = new ConvertedActionParameter(new MenuProperty<ObservableDmxAssignment>(assignment), new DmxAddressConverter());
            // The text is universe.address counted from 1: "4.15" is stored as Universe 3 and
            // Address 14.
            parameter.Value = "4.15";
            Assert.Equal(new[] { 3, 14 }, new[] { assignment.Universe, assignment.Address });
            // An address that is not a number rejects the whole entry, so universe 5 is not
            // applied either and 3 and 14 remain.
            parameter.Value = "5.x";
            Assert.Equal(new[] { 3, 14 }, new[] { assignment.Universe, assignment.Address });
        }

        [Fact]
        public void HandlePagesResolveToTheirOwnPage()
        {
            ProviderBase.Executor = new ScriptExecutor();
            var group = new HandleGroup("Playbacks", 10, 20);
            group.SetPageName(0, "Main");
            group.SetPageName(2, "Chases");
            // The view is bound to page 2, and PageName is read through the group, so a later
            // rename shows through the same view.
            var view = new HandleGroupView(null, group, 2, false, 0);
            Assert.Equal("Chases", view.PageName);
            group.SetPageName(2, "Effects");
            Assert.Equal("Effects", view.PageName);

            // A handle built with 7 as its second argument resolves to page index 7 of the
            // interlaced group.
            var interlaced = new InterlacedHandleGroup("All", 10, 30, group, new HandleGroup("Fx", 10, 20), new HandleGroup("Cues", 10, 20));
            Assert.Equal(7, interlaced.GetHandlePageIndex(new MacroLibraryHandle("All", 7, 0, "m")));

            // a menu location [group, page, index], counted from 1, names the handle on that page
            var handles = new HandleController(new MenuManager(), null, new DistributedPropertiesController(), null);
            handles.AddGroup(new HandleGroup("Playbacks", 10, 20));
            var onPage2 = new Handle("Playbacks", 1, 4);
            handles.ClaimHandle(null, new Handle("Playbacks", 0, 4));
            handles.ClaimHandle(null, onPage2);
            // Worked through: location [Playbacks, 2, 5] counted from 1 is page 1, index 4 counted
            // from 0. That is onPage2, not the handle at the same index on page 0.
            Assert.Same(onPage2, new Weltezo.Titan.Controllers.MenuConverters.HandleLocationCastConverter(handles).ConvertBack(new List<object> { "Playbacks", 2, 5 }, null, null));
        }

        [Fact]
        public void HandlesSortWithoutAGroupAndByFractionalGridOrder()
        {
            // a handle not placed yet has no group and sorts first
            var handles = new List<Handle> { new Handle("Playbacks", 0, 1), new Handle(), new Handle("Playbacks", 0, 2) };
            handles.Sort(new HandleComparer());
            Assert.Null(handles[0].Group);

            // OrderX decides first and OrderY only breaks ties. First (X 1) comes before right (X
            // 1.5) even though right's Y is 0. Below ties with first on X 1, so Y 2.5 against 2
            // puts it after.
            var grid = new HandleOrderXYComparer<HandleOrderPair<Handle>, Handle>();
            var first = new HandleOrderPair<Handle>(new Handle("Fixtures", 0, 1)) { OrderX = 1f, OrderY = 2f };
            var right = new HandleOrderPair<Handle>(new Handle("Fixtures", 0, 2)) { OrderX = 1.5f, OrderY = 0f };
            var below = new HandleOrderPair<Handle>(new Handle("Fixtures", 0, 3)) { OrderX = 1f, OrderY = 2.5f };
            Assert.True(grid.Compare(first, right) < 0);
            Assert.True(grid.Compare(below, first) > 0);
        }

        [Fact]
        public void AGroupWithNoPageMaximumStaysOnPageZeroAndTakesAnyRange()
        {
            ProviderBase.Executor = new ScriptExecutor();
            var group = new HandleGroup("Playbacks", 10, 0);
            // Stepping back from page 0 neither wraps nor goes negative when the third constructor
            // argument is 0.
            group.PreviousPage();
            Assert.Equal(0, group.Page);
            // With -1 as the third argument, asking for 12 references starting at 0 returns all
            // 12.
            Assert.Equal(12, new HandleGroup("Fixtures", 10, -1).GetPagedHandleReferences(0, 12).Count);
        }

        [Fact]
        public void AFixturesCueTrackingFollowsItsOnlyControlWhenItChanges()
        {
            // as PlaybackCueControlController.ProcessUpdateCueControls gives a held control the server's new data
            var control = new PlaybackCueControlStateInfo { PlaybackCueControlInfo = new PlaybackCueControlInformation { CueType = AcwPlaybackType.Cue, Tracking = AcwTrackingType.TrackingOn } };
            var fixture = new PlaybackCueFixtureStateInfo();
            fixture.ControlMap[1] = control;
            control.PlaybackCueControlInfo = new PlaybackCueControlInformation { CueType = AcwPlaybackType.Cue, Tracking = AcwTrackingType.TrackingOff };
            // After the control's info is replaced, OnSelfUpdated carries the change to the
            // fixture holding it under key 1, and its FixtureTracking becomes TrackingOff.
            control.OnSelfUpdated();
            Assert.Equal(AcwTrackingType.TrackingOff, fixture.FixtureTracking);
        }

        [Fact]
        public void APlaybacksCuesAreFoundByNumberBesideACueWithNoInfo()
        {
            var playback = new CueListStateInfo();
            playback.CuesInfo[1] = new PlaybackCueStateInfo { Cue = new PlaybackCueInformation { Id = 1, CueNumber = 1 } };
            playback.CuesInfo[2] = new PlaybackCueStateInfo { Cue = new PlaybackCueInformation { Id = 2, CueNumber = 2 } };
            playback.CuesInfo[3] = null; // as PlaybackCueController stores GetInfoItem's result
            // Cue numbers 2 to 3 are searched; the null entry for key 3 is skipped without
            // throwing, so only Id 2 is returned.
            Assert.Equal(new[] { 2 }, playback.GetCuesByNumber(2, 3).Select(cue => cue.Id));
            Assert.Equal(1, playback.GetCueByNumber(1).Id);
        }

        [Fact]
        public void AKeyProfileKeepsItsHaloThroughItsEntity()
        {
            var profile = new KeyProfile("Busk") { Halo = new Weltezo.Acw.AcwColour(255, 0, 128, 255) };
            // A profile rebuilt from another profile's Data must carry the same Halo colour.
            Assert.Equal(profile.Halo, new KeyProfile(profile.Data).Halo);
        }

        [Fact]
        public void TheSystemHaloViewShowsTheSystemColour()
        {
            var system = new Weltezo.Acw.AcwColour(255, 0, 128, 255);
            // The System view returns the second argument, the system colour, as the very same
            // instance, not the handle's red.
            Assert.Same(system, HandleHaloView.System.GetDisplayHalo(new Weltezo.Acw.AcwColour(255, 255, 0, 0), system));
        }

        [Fact]
        public void ChaseSpeedTypedInSecondsKeepsWithinTheMaximumTempo()
        {
            var seconds = new SpeedConverter(Weltezo.Titan.Controllers.Editor.PlaybackTimesEditor.MaxChaseSpeedValue) { OutputUnits = TempoUnitsSettings.Seconds };
            // 0.5 seconds per step converts back to a tempo of 120 (60 / 0.5).
            Assert.Equal(120f, seconds.ConvertBack("0.5", (ConvertedActionParameter)null, null));
            // 0.01 seconds would be a tempo of 6000. Given MaxChaseSpeedValue as the maximum, the
            // converter returns 0 for it.
            Assert.Equal(0f, seconds.ConvertBack("0.01", (ConvertedActionParameter)null, null));
        }

        /// <summary>The console's exchange service and session as far as one exchange goes: it lists the exchange and answers each edit with it.</summary>
        class ExchangeEngine : System.Runtime.Remoting.Proxies.RealProxy, System.Runtime.Remoting.IRemotingTypeInfo
        {
            readonly AcwFixtureExchangeInformation exchange;
            public ExchangeEngine(AcwFixtureExchangeInformation exchange) : base(typeof(IFixtures)) { this.exchange = exchange; }
            public string TypeName { get; set; }
            /// <summary>
            /// Casting the transparent proxy succeeds only for these two interfaces.
            /// </summary>
            public bool CanCastTo(System.Type type, object o) { return type == typeof(IFixtures) || type == typeof(Weltezo.Titan.Controllers.Session.ITitanSession); }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
                // GetFixtureExchangesCompleted returns a one-item list holding the exchange,
                // SetFixtureExchangeMapping returns the exchange, and every other method returns
                // null.
                object result = call.MethodName == "GetFixtureExchangesCompleted" ? new List<AcwFixtureExchangeInformation> { exchange } : call.MethodName == "SetFixtureExchangeMapping" ? exchange : null;
                // ReturnMessage hands the result back to the proxy's caller, with no out
                // arguments.
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ARangeEditedAfterRangeEditModeClearedTheSelectionIsAnnounced()
        {
            // The mapping whose destination range is edited starts at 0 to 100.
            var dimmer = new AcwFunctionMapping { DestRangeMin = 0, DestRangeMax = 100 };
            var exchange = new AcwFixtureExchangeInformation { NameInformation = new AcwExchangeNameInformation("Acme", "Spot", "Basic", 1, "Acme", "Wash", "Basic", 1) };
            exchange.MappedControls.Add(new AcwExchangeSingleControl { MappedFunctions = { dimmer }, Destinations = { new AcwExchangeControlData() } });
            // One proxy object serves as both the session and the fixtures client.
            var engine = new ExchangeEngine(exchange).GetTransparentProxy();
            var menus = new MenuManager(); // a fresh menu executor: the controllers register their properties in it
            var properties = new DistributedPropertiesController();
            var fixtures = new FixtureController(new HandleController(menus, null, properties, null), new SettingsController(null, properties), new TitanEngineController(), properties);
            fixtures.Session = (Weltezo.Titan.Controllers.Session.ITitanSession)engine;
            fixtures.TitanFixturesClient = new Weltezo.Titan.Controllers.Session.TitanAcwClientAdaptor<IFixtures, Weltezo.Acw.INullInterface> { ClientObject = engine };
            var controller = new FixtureExchangeController(fixtures);
            // Fills the cache through GetFixtureExchangesCompleted, which the proxy answers with
            // the one exchange. This lets the next call find the exchange by its name information.
            controller.UpdateCache();
            controller.SetContextExchange(exchange.NameInformation);
            controller.RangeFunctionSelected("Dimmer", dimmer);
            var announced = 0;
            // The counter is subscribed after the first selection, so only events from range edit
            // mode onward are counted.
            controller.RangeChanged += (sender, e) => announced++;

            // as PatchView enters range edit mode, then the same function is picked again and its minimum typed in the menu
            controller.SetRangeEditing(true);
            controller.RangeFunctionSelected("Dimmer", dimmer);
            // Writing the menu property through the static executor must change the mapping's
            // minimum and raise RangeChanged exactly once.
            ProviderBase.Executor.GetProperty("Fixtures.Exchange.ContextMinRange").Value = 20f;
            Assert.Equal(20f, dimmer.DestRangeMin);
            Assert.Equal(1, announced);
        }

        [Fact]
        public void AShowWhoseHandlesFailToLoadIsAFailureThoughTheirCompatibilityChildLoads()
        {
            // as the panel loads HandleController, which registers CompatibilityController as its child
            var handles = new HandleController(new MenuManager(), null, new DistributedPropertiesController(), null);
            var doc = new XmlDocument();
            // A handleController section that holds a macroHandle element with no attributes.
            doc.LoadXml("<acw.section><handleController><macroHandle/></handleController></acw.section>");
            var info = new Weltezo.Acw.Titan.Show.NewShowInformation { NewShowType = Weltezo.Acw.Titan.Show.AcwNewShowType.DefaultShow };
            // Load reports false for the whole show; the out value is discarded.
            Assert.False(handles.Load(doc, info, out _));
        }

        [Fact]
        public void AVisualiserPatchRowKeepsItsPendingDimmerApartFromItsExtensions()
        {
            // A 25-field row whose fields are kept as they stand.
            const string row = "7,Spot,A,1,12,100,200,300,90,S,1,2,3,4,5,6,7,8,10,20,30,0,B,5,gobo";
            var fixture = new Weltezo.Titan.Controllers.Visualiser.VisualiserFixture();
            Assert.True(fixture.TryParse(row));
            // ToCsvString must write the row back identically, with no field dropped, merged or
            // reordered.
            Assert.Equal(row, fixture.ToCsvString());
        }
    }
}
