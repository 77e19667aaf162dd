/*
 * xUnit tests that fix the observable contracts of the Acw, timeline, effect, shape and
 * pixel-mapper types. They cover DataContractSerializer round trips, XML save and load of info
 * trees with a later Sync to a cloned source, and binary blob round trips. They also cover
 * frame-rate and drop-frame timecode maths, show-file discovery in a temporary directory, and
 * event filters that hand batches to client callbacks. The helpers RoundTrip and Reload each write
 * a value out and build a fresh copy, so assertions compare the copy with the original. Tests
 * share no state, and the show-file test deletes its directory in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Panel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Menus.Language;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Direction;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Xunit;

namespace Weltezo.Tests
{
    public class ContractsTests
    {
        /// <summary>
        /// Serialises with a serializer built for the static type T and reads the result back into
        /// a new instance, so each test checks what survives the data contract rather than the
        /// original reference.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // WriteObject leaves the position at the end of the written data, and ReadObject
                // would find nothing there, so the stream is rewound first.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void TransactionTokensTravelWithTheirIdAndANewTokenIsANewTransaction()
        {
            // Checks that TransactionId, ClientId and the System flag all survive serialisation.
            var token = new AcwTransactionToken(AcwClientId.Parse("Panel"), 3, "Record") { System = true };
            var copy = RoundTrip(token);

            Assert.Equal(token.TransactionId, copy.TransactionId);
            Assert.Equal(AcwClientId.Parse("Panel"), copy.ClientId);
            Assert.True(copy.System);
            // A second token built from the same client, number and name still gets a different
            // TransactionId, so the id does not come from the constructor arguments.
            Assert.NotEqual(token.TransactionId, new AcwTransactionToken(token.ClientId, 3, "Record").TransactionId);
            Assert.Equal(Guid.Empty, AcwTransactionToken.Null.TransactionId);
        }

        [Fact]
        public void HandlesKeepDimensionsThroughSerialisationAndRefuseMultiRow()
        {
            // Dimensions are given as (width, rows), since (2, 1) reads back with Width 2; the
            // later (1, 2) handle asks for two rows and is expected to throw.
            var handle = new AcwHandle(new AcwHandleLocation("Playbacks", 1, 4), (2, 1), "Playback", 12,
                new Dictionary<string, string> { { "Legend", "Wash" } });
            var copy = RoundTrip(handle);

            Assert.Equal(12, copy.TitanId);
            Assert.Equal(2, copy.Dimensions.Width);
            Assert.Equal(handle.HandleLocation, copy.HandleLocation);
            Assert.Equal("Wash", copy.Properties["Legend"]);
            Assert.Throws<NotImplementedException>(() => new AcwHandle(handle.HandleLocation, (1, 2), "Playback", 1, new Dictionary<string, string>()));
            // a location with no group, as a default one, hashes like any other
            Assert.Contains(default(AcwHandleLocation), new HashSet<AcwHandleLocation> { default(AcwHandleLocation) });
        }

        [Fact]
        public void IdPairsParseTheirOwnTextAndProgrammerPairsCompareByIds()
        {
            // Whatever text ToString produces must parse back to an equal pair, while a three-part
            // string such as "12.3.1" is rejected.
            Assert.True(AcwPlaybackIdPair.TryParse(new AcwPlaybackIdPair(12, 3).ToString(), out var pair));
            Assert.Equal(new AcwPlaybackIdPair(12, 3), pair);
            Assert.False(AcwPlaybackIdPair.TryParse("12.3.1", out _));
            // Swapping the two numbers must change the hash, so the hash depends on their order.
            Assert.NotEqual(new AcwPlaybackIdPair(1, 2).GetHashCode(), new AcwPlaybackIdPair(2, 1).GetHashCode());

            // A programmer pair built from a playback pair, once serialised, still compares equal
            // through == with one built from the same two ints.
            var programmer = RoundTrip(new AcwProgrammerIdPair(new AcwPlaybackIdPair(5, 1)));
            Assert.True(programmer == new AcwProgrammerIdPair(5, 1));
            Assert.True(AcwProgrammerIdPair.Empty.IsEmpty);
        }

        [Fact]
        public void FrameCountsConvertBetweenRates()
        {
            // 50 frames at 25 fps are 2 seconds, and 2 seconds at 100 fps are 200 frames.
            Assert.Equal(200, AcwFrameRateConverter.ConvertFrameRateValue(50, AcwFrameRate.Fps25, AcwFrameRate.Fps100));
            Assert.Equal(AcwFrameRate.Fps29DF, AcwFrameRateConverter.GetFrameRateFromFrames(29));
            // The drop-frame rate is found from 29 frames but reports 30 as its frame value.
            Assert.Equal(30, AcwFrameRateConverter.GetFrameRateValue(AcwFrameRate.Fps29DF));
        }

        /// <summary>
        /// Standard drop-frame counting skips frame numbers 0 and 1 at the start of each minute,
        /// except every tenth minute. So 00:01:00:00 parses to frame 2, mid-minute 00:01:05:00
        /// keeps 0, and 00:10:00:01 keeps 1.
        /// </summary>
        [Theory]
        [InlineData("00:01:00:00", 2)]
        [InlineData("00:01:05:00", 0)]
        [InlineData("00:10:00:01", 1)]
        public void DropFrameTimecodeSkipsFramesOnlyAtTheStartOfAMinute(string text, int frames)
        {
            // The second out value is not used by this test.
            Assert.True(TimecodeTime.TryParse(text, AcwFrameRate.Fps29DF, out var time, out _));
            Assert.Equal(frames, time.Frames);
        }

        [Fact]
        public void AttributeTimesMarkOnlyFixedTimesInSeconds()
        {
            // The first four constructor arguments stay as given; only Delay and Fade matter to
            // the assertions.
            var times = new AttributeTimes(1, 2, 3, AcwRecordMask.Colour)
            {
                Delay = new AttributeTime(2f),
                Fade = new AttributeTime(AcwTimeUsage.Global)
            };
            Assert.True(times.IsGroup());
            // All four flags are false; the text starts with the delay entry.
            Assert.StartsWith("D=", times.ToString(false, false, false, false));
            // The fixed delay of 2 is written in seconds with an "s" suffix, followed by the
            // global fade.
            Assert.EndsWith("s,F=Global", times.ToString(false, false, false, false));

            times.Delay = new AttributeTime(AcwTimeUsage.Global);
            // Once Delay is global too, the whole text is empty, even though Fade appeared as
            // F=Global while Delay was fixed.
            Assert.Equal("", times.ToString(false, false, false, false));
        }

        /// <summary>
        /// A stub client: only OnMasterABModeChange keeps what it receives, so the test can see
        /// which callback the filter chose.
        /// </summary>
        class MasterClient : INotifyMasterEvents
        {
            public AcwEventDataCollection<ABMasterChangedData> ABChanges;
            public void OnEvent(MasterEvents id, AcwEventData eventData) { }
            public void OnMasterLevelChanged(AcwEventDataCollection<MasterChangedData> masters) { }
            public void OnMasterLegendChanged(AcwEventDataCollection<MasterChangedData> masters) { }
            public void OnSpeedMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters) { }
            public void OnMasterReleased(AcwEventDataCollection<MasterChangedData> masters) { }
            public void OnMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters) { }
            public void OnMasterABModeChange(AcwEventDataCollection<ABMasterChangedData> masters) => ABChanges = masters;
        }

        [Fact]
        public void MasterFilterHandsABModeChangesOnAsABData()
        {
            var data = new AcwEventDataCollection<ABMasterChangedData>();
            var change = new ABMasterChangedData(4, ABMasterChange.Committed, 0.5f, "AB", AcwClientId.Parse("Panel"));
            // The change is stored under the key it builds for itself.
            data.Add(change.BuildKey(), change);
            var client = new MasterClient();

            // The filter must report success and pass the very same collection instance to the A/B
            // callback, not a copy.
            Assert.True(new MasterCallbackFilter().NotifyClient(client, MasterEvents.MasterABModeChange, data));
            Assert.Same(data, client.ABChanges);
            // The key read back after serialisation is the master number 4 given to the
            // constructor.
            Assert.Equal(4, RoundTrip(change).Key);
        }

        [Fact]
        public void TimelinesSaveAndLoadTheirTreeAndSyncToASource()
        {
            // Builds timeline 1, holding track 2, holding trigger 5 whose action fires a playback
            // at level 0.5.
            var timeline = new TimelineInfo { Id = 1 };
            var track = new TimelineTrackInfo { Id = 2 };
            timeline.AddTrack(track);
            track.AddTrigger(new TimelineTriggerInfo { Id = 5, Action = new FirePlaybackActionInfo { Id = 9, Level = 0.5 } });

            var xml = new StringBuilder();
            // Disposing the writer flushes the XML into the StringBuilder; reading xml before this
            // block ends could give incomplete text.
            using (var writer = XmlWriter.Create(xml))
                timeline.Save(writer);
            // The empty timeline is made by the factory from the type id, just as a loader would
            // make it.
            var loaded = (TimelineInfo)EffectInfoFactory.CreateInfoObject(TimelineInfo.ItemTypeId);
            // "*" selects the root element that Save wrote.
            var node = new XPathDocument(new StringReader(xml.ToString())).CreateNavigator().SelectSingleNode("*");
            // Load gets the factory delegate so that child tracks, triggers and actions can be
            // made by their type while reading.
            loaded.Load(node, new MenuLanguage(), EffectInfoFactory.CreateInfoObject);

            var trigger = loaded.Tracks.Single().Triggers.Single();
            // The path joins each ancestor's type and id from the root down to the trigger.
            Assert.Equal("Timeline:1/TimelineTrack:2/TimelineTrigger:5", trigger.Path.ToString());
            Assert.Equal(0.5, ((FirePlaybackActionInfo)trigger.Action).Level);

            // The clone gains track 3 and loses its first track, leaving only track 3. Sync must
            // then make loaded match it exactly, removing track 2 as well as adding track 3.
            var source = EffectInfoFactory.Clone(timeline);
            source.AddTrack(new TimelineTrackInfo { Id = 3 });
            source.DeleteTrack(source.Tracks[0]);
            loaded.Sync(source, EffectInfoFactory.CreateInfoObject);
            Assert.Equal(new[] { 3 }, loaded.Tracks.Select(t => t.Id));
        }

        [Fact]
        public void TimelineActionsComeBackFromTheirBlobAsTheirKind()
        {
            var stream = new MemoryStream();
            // A kill-playback action with level 0.25 is written to a binary blob.
            new FirePlaybackActionInfo { Id = 4, Command = AcwEngineQueueCommands.KillPlayback, Level = 0.25 }.Write(new BinaryWriter(stream));

            // ToArray copies the bytes into a fresh stream that starts at position 0, so no rewind
            // is needed. The static Read on the base type must return the concrete
            // FirePlaybackActionInfo.
            var action = (FirePlaybackActionInfo)TimelineActionInfo.Read(new BinaryReader(new MemoryStream(stream.ToArray())));
            Assert.Equal(4, action.Id);
            Assert.Equal(AcwEngineQueueCommands.KillPlayback, action.Command);
            Assert.Equal(0.25, action.Level);
        }

        /// <summary>
        /// Same XML save and load as the timeline test, made generic. TypeId picks the factory
        /// product, and the cast to T fails if the factory made another kind.
        /// </summary>
        static T Reload<T>(T item) where T : EffectInfoBase
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
                item.Save(writer);
            var loaded = EffectInfoFactory.CreateInfoObject(item.TypeId);
            loaded.Load(new XPathDocument(new StringReader(xml.ToString())).CreateNavigator().SelectSingleNode("*"), new MenuLanguage(), EffectInfoFactory.CreateInfoObject);
            return (T)loaded;
        }

        [Fact]
        public void EffectsSaveAndLoadTheirLayersElementsAndAnimationsAndSyncToASource()
        {
            // Effect 1 holds layer 2 and its own animation 3; layer 2 holds element 4, which holds
            // animation 5.
            var effect = new EffectInfo { Id = 1, MasterSpeed = 120, RunCycles = 2 };
            var layer = new LayerInfo { Id = 2, UseMaster = true };
            effect.Layers.Add(layer);
            effect.AddAnimation(new AnimationInfo { Id = 3 });
            var element = new ElementInfo { Id = 4 };
            layer.AddElement(element);
            element.AddAnimation(new AnimationInfo { Id = 5 });

            var loaded = Reload(effect);
            Assert.Equal(120, loaded.MasterSpeed);
            Assert.True(loaded.Layers.Single().UseMaster);
            // Only animation 3 belongs to the effect; animation 5 must stay under its element
            // after reloading.
            Assert.Equal(new[] { 3 }, loaded.Animations.Select(a => a.Id));
            var animation = loaded.Layers[0].Elements.Single().Animations.Single();
            Assert.Equal("Effect:1/Layer:2/Element:4/Animation:5", animation.Path.ToString());

            // In the clone, element 4 is deleted (DeleteElement reports true) and element 6 added.
            // After Sync the loaded layer must hold only element 6.
            var source = EffectInfoFactory.Clone(effect);
            Assert.True(source.Layers[0].DeleteElement(4));
            source.Layers[0].AddElement(new ElementInfo { Id = 6 });
            loaded.Sync(source, EffectInfoFactory.CreateInfoObject);
            Assert.Equal(new[] { 6 }, loaded.Layers[0].Elements.Select(e => e.Id));
        }

        [Fact]
        public void ShapesKeepTheirLayersKeyFramesAndTransitionsThroughXmlAndBlobs()
        {
            // Super shape 1 has Cycles 3, Size tagged, and one key-frame layer 2 holding key frame
            // 7 with a linear transition.
            var super = new SuperShapeInfo { Id = 1, Cycles = 3, TaggedProperties = AcwShapeTaggedProperty.Size };
            var layer = new KeyFrameShapeInfo { Id = 2 };
            super.Layers.Add(layer);
            layer.KeyFrames.Add(new KeyFrameInfo { Id = 7, StartTime = 0.5, CueId = 9, Transition = new LinearKeyFrameTransitionInfo { Id = 1 } });

            var loaded = Reload(super);
            Assert.Equal(3, loaded.Cycles);
            Assert.Equal(AcwShapeTaggedProperty.Size, loaded.TaggedProperties);
            Assert.IsType<KeyFrameShapeInfo>(loaded.Layers.Single());
            // The layer is reloaded on its own here, so CreatePath(2, 7) is checked against a key
            // frame whose parent is the layer.
            var keyFrame = Reload(layer).KeyFrames.Single();
            Assert.Equal(KeyFrameInfo.CreatePath(2, 7), keyFrame.Path);
            Assert.Equal(9, keyFrame.CueId);
            Assert.IsType<LinearKeyFrameTransitionInfo>(keyFrame.Transition);

            var stream = new MemoryStream();
            // The transition must also survive a binary blob and come back from the base Read as
            // the linear kind.
            keyFrame.Transition.Write(new BinaryWriter(stream));
            Assert.IsType<LinearKeyFrameTransitionInfo>(KeyFrameTransitionInfo.Read(new BinaryReader(new MemoryStream(stream.ToArray()))));

            int changes = 0;
            loaded.PropertyBehaviourChanged += (s, e) => changes++;
            // Setting the value it already has raises no event; changing it to Phase raises one,
            // giving the count of 1.
            loaded.TaggedProperties = AcwShapeTaggedProperty.Size;
            loaded.TaggedProperties = AcwShapeTaggedProperty.Phase;
            Assert.Equal(1, changes);
        }
        [Fact]
        public void ShowFilesAreFoundByNameWithTheirTagsAndTheNextQuickSaveNumber()
        {
            // A random folder under the temp path keeps runs apart; the finally block deletes it
            // with all its contents.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "Gala"));
            try
            {
                // Three show-file versions plus a text file that must not count as a version.
                foreach (var name in new[] { "Gala.shw", "Gala [QuickSave] [4].d4z", "Gala [Rehearsal].d4b", "notes.txt" })
                    File.WriteAllText(Path.Combine(dir, "Gala", name), "");
                // Dating the rehearsal file a day ahead makes it the newest, so it must become
                // LatestVersion.
                File.SetLastWriteTime(Path.Combine(dir, "Gala", "Gala [Rehearsal].d4b"), DateTime.Now.AddDays(1));

                var shows = new Dictionary<string, AcwShowInformation>();
                AcwShowInformation.DiscoverShows(dir, SearchOption.AllDirectories, "LocalDevice", shows);

                var gala = Assert.Single(shows.Values);
                Assert.Equal(3, gala.Versions.Count);
                Assert.Equal(new AcwPathDeviceKey(Path.Combine(dir, "Gala"), "LocalDevice"), gala.ShowDirectory);
                Assert.Equal("Rehearsal", gala.LatestVersion.Tag);
                Assert.Equal(AcwTitanShowFileType.Binary, gala.LatestVersion.FileType);
                // The highest quick-save number present is 4, so the next free one is 5.
                Assert.Equal(5, AcwShowInformation.FindNextFreeId(gala.ShowDirectory));
                Assert.False(AcwShowVersionInformation.TryParse(new AcwPathDeviceKey(Path.Combine(dir, "Gala", "notes.txt"), "LocalDevice"), out _));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DirectionsOrderFixturesAwayFromTheirLineOrCentre()
        {
            // All three masks place the same fixture in a 4 by 4 grid. Bottom-up and left-to-right
            // each give 3, radial-middle gives the square root of 2 rounded to four places, and
            // Random gives no mask at all.
            var up = DirectionMaskFactory.Create(Direction.BottomUp);
            var right = DirectionMaskFactory.Create(Direction.LeftToRight);
            var circle = DirectionMaskFactory.Create(Direction.RadialMiddle);
            var fixture = new AcwFixtureLocation(1, 3, 1);

            Assert.Equal(3f, up.GetConvertedFixtureLocation(fixture, 4, 4));
            Assert.Equal(3f, right.GetConvertedFixtureLocation(fixture, 4, 4));
            Assert.Equal((float)Math.Round(Math.Sqrt(2), 4), circle.GetConvertedFixtureLocation(fixture, 4, 4));
            Assert.Null(DirectionMaskFactory.Create(Direction.Random));
        }

        /// <summary>
        /// Records script ids in the order the filter delivers them.
        /// </summary>
        class RecordingClient : IAcwEventNotify<PanelEvents>, IActionScriptClientNotify
        {
            public List<string> Recorded = new List<string>();
            public void OnEvent(PanelEvents id, AcwEventData eventData) { }
            public void OnActionRecorded(ActionScriptInformation script) => Recorded.Add(script.Id);
        }

        [Fact]
        public void RecordedActionsAreEachKeptInTheirBatchAndHandedToClientsOneByOne()
        {
            // Each Publishing call takes the batch returned by the previous one, starting from
            // null, so both events end up in one batch.
            var queue = new EventDataQueuePublishFilter<ActionScriptEvent>();
            AcwEventData batch = null;
            foreach (var id in new[] { "Go", "Go" })
                batch = queue.Publishing(new ActionScriptEvent(new ActionScriptInformation { Id = id }), batch);

            var client = new RecordingClient();
            // Both "Go" entries arrive, one call each and in order, so a repeated id is neither
            // merged nor dropped.
            Assert.True(new PanelCallBackFilter().NotifyClient(client, PanelEvents.CallRecorded, batch));
            Assert.Equal(new[] { "Go", "Go" }, client.Recorded);
        }

        [Fact]
        public void BoundedTransitionsRunFromTheFirstKeyFrameToTheSecond()
        {
            // Each bounded transition must map 0 to 0 and 1 to 1 within six decimal places.
            foreach (var transition in new BoundedKeyFrameTransitionInfo[] { new EaseKeyFrameTransitionInfo(), new EaseBothKeyFrameTransitionInfo(), new BounceTransitionInfo() })
            {
                Assert.Equal(0, transition.GetFunctionValue(0), 6);
                Assert.Equal(1, transition.GetFunctionValue(1), 6);
            }
            // Ease-both is expected to pass exactly through the midpoint.
            Assert.Equal(0.5, new EaseBothKeyFrameTransitionInfo().GetFunctionValue(0.5), 6);
        }

        [Fact]
        public void EffectItemsFindTheirParentAndDropAnimationsById()
        {
            var effect = new EffectInfo { Id = 1 };
            var layer = new LayerInfo { Id = 2 };
            effect.Layers.Add(layer);
            var element = new ElementInfo { Id = 4 };
            layer.AddElement(element);
            var animation = new AnimationInfo { Id = 5 };
            element.AddAnimation(animation);

            // PopHead on the animation's path yields the element's path, one level up.
            Assert.Equal(element.Path, animation.Path.PopHead());
            // The first delete removes animation 5 and reports true; repeating it finds nothing
            // and reports false.
            Assert.True(element.DeleteAnimation(5));
            Assert.False(element.DeleteAnimation(5));
            // The effect has no video effect until a VideoOverlayVisualEffect is added through
            // AddAnimation.
            Assert.Null(effect.GetVideoEffect());
            effect.AddAnimation(new VideoOverlayVisualEffect { Id = 6 });
            Assert.IsType<VideoOverlayVisualEffect>(effect.GetVideoEffect());
        }
    }
}
