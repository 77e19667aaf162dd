/*
 * Unit tests for the general utility library. They load a filter library from an in-memory XML
 * document and search it, and check the invoke queue's ordering, merging and failure handling and
 * the deferred task's single delayed run. They also cover colour mixing and conversions, enum
 * descriptions, display settings and monitor hardware ids, metrics levels, natural string
 * ordering, letter formatting and a list that reports its changes. Each test builds its own
 * objects, so no test shares state with another. The threading tests wait on the queue and the
 * task with a five-second limit, so a hang fails the test instead of blocking the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Schema;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Colour;
using Weltezo.General.Utilities.Colour.Filters;
using Weltezo.General.Utilities.Threading;
using Xunit;

namespace Weltezo.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Wraps the given filter elements in a library root with name Test, id 7 and prefix L. The
        /// UTF-8 bytes are returned as a stream, so LoadLibrary reads them without touching the
        /// file system. The prefix is what turns up in DisplayIndex and in search terms such as
        /// L30.
        /// </summary>
        private static Stream Library(string filters) => new MemoryStream(Encoding.UTF8.GetBytes(
            "<filterLibrary xmlns='http://weltezo.example/FilterLibrary.xsd' name='Test' id='7' prefix='L'>" + filters + "</filterLibrary>"));

        /// <summary>
        /// Shared filter measured under illuminant A with a high x chromaticity, so its converted
        /// RGB is expected to have more red than blue.
        /// </summary>
        private const string RosePink = "<filter index='2' name='Rose Pink'><colour illuminant='A' chromaticityX='0.65' chromaticityY='0.32' luminance='0.3' /></filter>";

        [Fact]
        public void FilterIsFoundByNameAndIndexWithItsColour()
        {
            var manager = new FilterManager();
            manager.LoadLibrary(Library(RosePink +
                "<filter index='30' name='Pale Blue'><colour illuminant='A' chromaticityX='0.2' chromaticityY='0.25' luminance='0.5' /></filter>" +
                "<filter index='31' name='Unmeasured'><colour illuminant='D65' chromaticityX='0.3' chromaticityY='0.3' luminance='0.5' /></filter>"));

            var rose = Assert.Single(manager.SearchFilters("rose", manager.AllFilters));
            // Index 2 with prefix L is shown zero-padded to three digits, giving L002.
            Assert.Equal("L002", rose.DisplayIndex);
            Assert.True(rose.ColourRGB.Red > rose.ColourRGB.Blue);
            // A search term made of the prefix and the unpadded index also matches, here L plus
            // 30.
            Assert.Equal("Pale Blue", Assert.Single(manager.SearchFilters("L30", manager.AllFilters)).Name);
            // only colours measured under an accepted illuminant count
            Assert.Equal(2, manager.AllFilters.Count());
            // Loading one stream registers exactly one library, named from the root's name
            // attribute.
            Assert.Equal("Test", Assert.Single(manager.Libraries).Name);
        }

        [Fact]
        public void FilterLibraryErrors()
        {
            var manager = new FilterManager();
            // The string overload is expected to throw FileNotFoundException for a path that does
            // not exist.
            Assert.Throws<FileNotFoundException>(() => manager.LoadLibrary("NoSuchLibrary"));
            // A filter without its index attribute fails schema validation, so loading checks the
            // document against the library schema.
            Assert.Throws<XmlSchemaValidationException>(() => manager.LoadLibrary(Library("<filter name='No index' />")));
        }

        [Fact]
        public void InvokeQueueRunsQueuedWorkInOrder()
        {
            var queue = new InvokeQueue();
            var done = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                // Copying the loop variable gives each closure its own value; capturing i directly
                // would make every action see 5, its value after the loop.
                int n = i;
                queue.Invoke(() => done.Add(n));
            }
            // The result must be true, meaning the queued work finished within the limit, before
            // the list can be read safely.
            Assert.True(queue.FlushCurrent(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, done);
        }

        [Fact]
        public void InvokeQueueMergesUniqueCallsAndCanRunOnlyTheLast()
        {
            // The same sequence runs once with and once without processOnlyLastSentAction, so the
            // two modes can be compared.
            foreach (var lastOnly in new[] { false, true })
            {
                var queue = new InvokeQueue(processOnlyLastSentAction: lastOnly);
                var gate = new ManualResetEvent(false);
                var done = new List<string>();
                Action<string> record = s => done.Add(s);
                // The first action blocks the worker on the gate, so all three unique calls are
                // queued before any of them can run, which makes the merging deterministic.
                queue.Invoke(() => gate.WaitOne());
                queue.UniqueInvoke(1, record, "a");
                // Same key 1 as the previous call, so this call is expected to replace the pending
                // 'a' call rather than run after it.
                queue.UniqueInvoke(1, record, "b");
                queue.UniqueInvoke(2, record, "c");
                gate.Set();
                Assert.True(queue.Flush(5000));
                // Without lastOnly, 'a' is replaced by 'b' and then 'c' runs; with lastOnly only
                // the last sent call, 'c', runs.
                Assert.Equal(lastOnly ? new[] { "c" } : new[] { "b", "c" }, done);
            }
        }

        [Fact]
        public void InvokeQueueReportsAFailureAndGoesOn()
        {
            var queue = new InvokeQueue();
            Exception reported = null;
            // The handler receives the failure wrapped: ExceptionObject is an exception whose
            // InnerException is the one thrown by the action.
            queue.UnhandledException += (s, e) => reported = (Exception)e.ExceptionObject;
            bool ranAfter = false;
            // A lambda whose body only throws can convert to delegates both with and without a
            // result, so it is wrapped in an Action to fix its type.
            queue.Invoke(new Action(() => throw new InvalidOperationException("boom")));
            queue.Invoke(() => ranAfter = true);
            Assert.True(queue.FlushCurrent(5000));
            Assert.Equal("boom", reported.InnerException.Message);
            // The failing action does not stop the queue, because the next queued action still
            // runs.
            Assert.True(ranAfter);
        }

        [Fact]
        public void DeferredTaskRunsOnceAfterTheLastRequest()
        {
            int runs = 0;
            var ran = new ManualResetEvent(false);
            // runs counts executions, and ran is signalled so the test can wait for the first one;
            // the second delegate takes an exception and ignores it.
            var task = new DeferredTask(() => { runs++; ran.Set(); }, e => { });
            task.RunDefered(TimeSpan.FromMilliseconds(100));
            // A second request within the delay is expected to restart the wait rather than
            // schedule another run.
            task.RunDefered(TimeSpan.FromMilliseconds(100));
            Assert.True(ran.WaitOne(5000));
            // Waiting past the 100 ms delay again would catch a second run if both requests had
            // been scheduled.
            Thread.Sleep(200);
            Assert.Equal(1, runs);
            // With nothing pending, CompleteDefered returns false and runs nothing.
            Assert.False(task.CompleteDefered());

            // An hour-long delay keeps the request pending, so CompleteDefered is expected to run
            // it at once and return true.
            task.RunDefered(TimeSpan.FromHours(1));
            Assert.True(task.CompleteDefered());
            Assert.Equal(2, runs);
            // After the forced run nothing is left pending.
            Assert.False(task.IsPending);
        }

        [Fact]
        public void ColourModelMixesComponentsForATarget()
        {
            // Three fully saturated primaries at hues 0, 120 and 240, each at full intensity.
            var model = new ColourModel<string>();
            model.AddComponent("red", new HSI(0, 1, 1));
            model.AddComponent("green", new HSI(120, 1, 1));
            model.AddComponent("blue", new HSI(240, 1, 1));
            // Yellow at hue 60 lies halfway between red and green, so those two split the output
            // at 0.5 each and blue gets 0.
            model.Target = new HSI(60, 1, 1);
            // without over-saturation the outputs share the target's intensity
            Assert.Equal(new[] { 0.5, 0.5, 0.0 }, new[] { model["red"], model["green"], model["blue"] });
            // a copy mixes as the model does
            var copy = model.Clone(false);
            copy.Target = new HSI(60, 1, 1);
            Assert.Equal(new[] { 0.5, 0.5, 0.0 }, new[] { copy["red"], copy["green"], copy["blue"] });

            // components that are not fully saturated take the vector path
            var pastel = new ColourModel<string>();
            pastel.AddComponent("pink", new HSI(0, 0.5, 1));
            pastel.AddComponent("cyan", new HSI(180, 0.5, 1));
            // The target matches pink exactly, so all output goes to pink and none to cyan at the
            // opposite hue.
            pastel.Target = new HSI(0, 0.5, 1);
            Assert.Equal(1.0, pastel["pink"]);
            Assert.Equal(0.0, pastel["cyan"]);
            // Asking for a name that was never added throws KeyNotFoundException rather than
            // returning zero.
            Assert.Throws<KeyNotFoundException>(() => pastel["amber"]);
        }

        [Fact]
        public void ColourConversions()
        {
            var green = new HSI(120, 1, 1).ToRGB();
            // Pure green at hue 120 with full saturation and intensity gives exactly 0, 1, 0.
            Assert.Equal((0.0, 1.0, 0.0), (green.Red, green.Green, green.Blue));
            var warm = new ColourTemperature(1800).ToRGB();
            // At 1800 K, red is expected to be clamped to 1 and blue to 0; green is not checked.
            Assert.Equal((1.0, 0.0), (warm.Red, warm.Blue));
            var cmy = new CMY(0, 1, 1).ToRGB();
            // CMY is subtractive, so zero cyan with full magenta and full yellow leaves pure red.
            Assert.Equal((1.0, 0.0, 0.0), (cmy.Red, cmy.Green, cmy.Blue));
        }

        [Fact]
        public void EnumDescriptionsRoundTrip()
        {
            // D90 carries the description Portrait, and both the static helper and the extension
            // method read it.
            Assert.Equal("Portrait", StringEnum.GetDescription(ScreenManager.Rotation.D90));
            Assert.Equal("Landscape (Flipped)", ScreenManager.Rotation.D180.GetDescription());
            // Parse accepts a description as well as a member name such as D270; text that is
            // neither throws ArgumentException.
            Assert.Equal(ScreenManager.Rotation.D90, StringEnum.Parse(typeof(ScreenManager.Rotation), "Portrait"));
            Assert.Equal(ScreenManager.Rotation.D270, StringEnum.Parse(typeof(ScreenManager.Rotation), "D270"));
            Assert.Throws<ArgumentException>(() => StringEnum.Parse(typeof(ScreenManager.Rotation), "Sideways"));
        }

        [Fact]
        public void DisplaySettingsMatchOnlyTheFieldsThatAreSet()
        {
            var current = new ScreenManager.DisplaySettings(1280, 800, 60, 32, ScreenManager.Rotation.D0, 0, 0);
            // Matches compares only the fields a preset sets, so the plain 1280 by 800 preset
            // matches and the rotated one does not.
            Assert.True(current.Matches(ScreenManager.DisplaySettings.TouchScreen1280));
            Assert.False(current.Matches(ScreenManager.DisplaySettings.TouchScreen1280Rotated));
            // The copy constructor yields an equal value, while equality compares all fields, so
            // the preset that matched above is still not equal.
            Assert.Equal(current, new ScreenManager.DisplaySettings(current));
            Assert.NotEqual(current, ScreenManager.DisplaySettings.TouchScreen1280);
        }

        [Fact]
        public void MonitorsSortWithConsolePanelsFirst()
        {
            // Ids are given out of order; the second carries a GUID segment and an instance
            // segment after the id.
            var ids = new[] { @"MONITOR\XYZ4", @"MONITOR\ADA3\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002", @"MONITOR\AAA1", @"MONITOR\AMD2" }
                .Select(ScreenManager.MonitorDevice.HardwareId.Parse);
            // PrefixComparer is expected to order these as AAA1, AMD2, ADA3, XYZ4, which is not
            // plain alphabetical order, since that would put ADA3 before AMD2.
            var sorted = ids.OrderBy(id => id, new ScreenManager.MonitorDevice.PrefixComparer()).Select(id => id.Id);
            Assert.Equal(new[] { "AAA1", "AMD2", "ADA3", "XYZ4" }, sorted);

            // A lower-case prefix and a trailing backslash still parse, and the result is equal
            // under == to the upper-case form.
            var aaa = ScreenManager.MonitorDevice.HardwareId.Parse(@"monitor\AAA1\");
            Assert.True(aaa == ScreenManager.MonitorDevice.HardwareId.Parse(@"MONITOR\AAA1"));
            Assert.False(aaa == null);
            // Equals against the bare id string is false.
            Assert.False(aaa.Equals("AAA1"));
            // The cast makes == use the HardwareId operator with two nulls, which gives true.
            Assert.True((ScreenManager.MonitorDevice.HardwareId)null == null);
            // A prefix other than MONITOR is rejected: TryParse returns false and Parse throws
            // ArgumentException.
            Assert.False(ScreenManager.MonitorDevice.HardwareId.TryParse(@"DISPLAY\AAA1", out _));
            // a key that is no class GUID, as the documented MONITOR\AAC0003\0DE130, still gives the id
            Assert.Equal("AAC0003", ScreenManager.MonitorDevice.HardwareId.Parse(@"MONITOR\AAC0003\0DE130").Id);
            Assert.Throws<ArgumentException>(() => ScreenManager.MonitorDevice.HardwareId.Parse(@"DISPLAY\AAA1"));
        }

        [Fact]
        public void MetricsLevelRules()
        {
            Assert.Equal(MetricsLevel.Scaled, SystemParametersInfo.GetMetricsLevelForConsoleType(16));
            Assert.Equal(MetricsLevel.Default, SystemParametersInfo.GetMetricsLevelForConsoleType(-1));
            Assert.Equal(MetricsLevel.Normal, SystemParametersInfo.GetMetricsLevelForConsoleType(0));
            // Zero cast to MetricsLevel is a level SetNonClientMetrics rejects with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((MetricsLevel)0).SetNonClientMetrics());
        }

        [Fact]
        public void NamesSortNaturallyAndNumbersBecomeLetters()
        {
            var names = new List<string> { "Fixture 10", "Fixture 9", "Fixture", "Fixture 1" };
            // Digit runs compare by numeric value, so 9 sorts before 10, and the bare name sorts
            // before the names that extend it.
            names.Sort(new NaturalStringComparer());
            Assert.Equal(new[] { "Fixture", "Fixture 1", "Fixture 9", "Fixture 10" }, names);
            // The L format turns a zero-based number into letters: 0 is A, 25 is Z and 26 rolls
            // over to AA.
            Assert.Equal("A Z AA", string.Format(new NumberToLettersFormatter(), "{0:L} {1:L} {2:L}", 0, 25, 26));
        }

        [Fact]
        public void NotifyListReportsAddedAndRemovedItems()
        {
            var added = new List<int>();
            var removed = new List<int>();
            // Each callback receives the batch of items added or removed.
            var list = new NotifyList<int>(items => added.AddRange(items), items => removed.AddRange(items));
            list.AddRange(new[] { 1, 2, 3 });
            // RemoveAll reports the removed items, here 2 and 3, and only 1 stays.
            list.RemoveAll(i => i > 1);
            Assert.Equal(new[] { 1, 2, 3 }, added);
            Assert.Equal(new[] { 2, 3 }, removed);
            Assert.Equal(new[] { 1 }, list);
        }
    }
}
