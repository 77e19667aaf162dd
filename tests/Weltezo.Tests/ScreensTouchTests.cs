/*
 * Tests touch-screen view models and helpers that work without a WPF window. They cover NDI source
 * lookup by section or stream name and the reference-counted NDI finder. They also cover a
 * collection that relays its items' property changes only while those items are in it, and the
 * range slider's scaled value. The rest cover media browser selections, translated dashboard text
 * and key profile display. NdiHelper.Instance and Translate.Library are shared static state, so
 * the tests that change them undo it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using NewTek;
using NewTek.NDI;
using Weltezo.Menus.Language;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Screens.Touch.Controls.AttributeEditor;
using Weltezo.Screens.Touch.Controls.LayoutEditor;
using Weltezo.Screens.Touch.Controls.ShowLibraryDisplay;
using Weltezo.Screens.Touch.Helper;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Xunit;

namespace Weltezo.Tests
{
    // WPF does not run under Mono: these follow 031's jobs through its window-free view models and helpers.
    public class ScreensTouchTests
    {
        /// <summary>
        /// A minimal notifying item; Move raises PropertyChanged for X, so the test can see which
        /// items the collection still watches.
        /// </summary>
        class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Move() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("X"));
        }

        [Fact]
        public void VideoSectionShowsTheStreamMappedToIt()
        {
            // SourceName joins the machine and the stream as machine (stream).
            var crowd = new Source("STUDIO-PC1", "Crowd");
            // Sections are resolved through the second map to a stream name and then to a source,
            // and stream names also resolve directly. Section2 maps to Stage, which has no source,
            // so it gives null.
            var lookup = new SourceLookup(new Dictionary<string, Source> { { "Crowd", crowd } },
                                          new Dictionary<string, string> { { "Section1", "Crowd" }, { "Section2", "Stage" } });
            Assert.Same(crowd, lookup["Section1"]);
            Assert.Same(crowd, lookup["Crowd"]);
            Assert.Null(lookup["Section2"]);
            Assert.Equal("STUDIO-PC1 (Crowd)", crowd.SourceName);
        }

        [Fact]
        public void StreamFinderLivesWhileAnyScreenSearches()
        {
            // NDIlib.initialize must succeed before the finder is used, and destroy in finally
            // balances it.
            Assert.True(NDIlib.initialize());
            try
            {
                var helper = NdiHelper.Instance;
                int disposed = 0;
                EventHandler counter = (s, e) => disposed++;
                helper.NdiFinderDisposed += counter;
                // After two subscriptions, one unsubscribe leaves the finder alive and undisposed.
                // The second unsubscribe disposes it once, and the extra third one does not raise
                // the event again.
                helper.SubscribeToFinder();
                helper.SubscribeToFinder();
                helper.UnsubscribeFromFinder();
                Assert.True(helper.HasFinderInstance);
                Assert.Equal(0, disposed);
                helper.UnsubscribeFromFinder();
                helper.UnsubscribeFromFinder();
                Assert.False(helper.HasFinderInstance);
                Assert.Equal(1, disposed);
                // The handler is removed because NdiHelper.Instance outlives the test.
                helper.NdiFinderDisposed -= counter;
            }
            finally
            {
                NDIlib.destroy();
            }
        }

        [Fact]
        public void LayoutCollectionPassesOnItemChangesWhileTheItemIsIn()
        {
            var items = new ObservableNotifiableCollection<Item>();
            var changes = new List<ItemPropertyChangedEventArgs>();
            int cleared = 0;
            items.ItemPropertyChanged += (s, e) => changes.Add(e);
            items.CollectionCleared += (s, e) => cleared++;
            Item a = new Item(), b = new Item();
            items.Add(a);
            items.Add(b);
            a.Move();
            Assert.Same(a, changes[0].Item);
            Assert.Equal("X", changes[0].PropertyName);
            // After Remove(a) and replacing b through the indexer, neither a nor b is watched, so
            // their later Move calls add nothing and changes keeps only the first entry.
            items.Remove(a);
            items[0] = new Item();
            a.Move();
            b.Move();
            items.Clear();
            Assert.Single(changes);
            Assert.Equal(1, cleared);
        }

        [Fact]
        public void EditorSliderReportsLevelChangesAsValueOnly()
        {
            // For the range 100 to 1000, Value 550 gives ScaledValue (550-100)/(1000-100) = 0.5,
            // and ScaledValue 1 gives Value 1000.
            var level = new RangeValue { StartValue = 100, EndValue = 1000 };
            var names = new List<string>();
            level.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            level.Value = 550;
            Assert.Equal(0.5, level.ScaledValue, 6);
            level.ScaledValue = 1;
            Assert.Equal(1000, level.Value, 6);
            level.EndValue = 200;
            // Setting Value or ScaledValue raises only Value, and changing EndValue raises
            // EndValue.
            Assert.Equal(new[] { "Value", "Value", "EndValue" }, names);
        }

        [Fact]
        public void MediaBrowserSelectionsOutliveADeletedFileAndARepeatedRestore()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                string gone = Path.Combine(folder, "gone.mov"), kept = Path.Combine(folder, "kept.mov");
                File.WriteAllBytes(gone, new byte[10]);
                File.WriteAllBytes(kept, new byte[3]);
                var browser = new MediaBrowserViewModel { CurrentPath = folder };
                // gone.mov is selected while it exists and then deleted. The later selection keeps
                // it, making a count of 2, while the total size counts only kept.mov's 3 bytes.
                browser.SelectFiles(new HashSet<string> { gone }, false);
                File.Delete(gone);
                browser.SelectFiles(new HashSet<string> { kept }, false);
                Assert.Equal(2, browser.SelectedFilesCount);
                Assert.Equal("3 Bytes", browser.TotalFileSizeText);

                var restore = new Dictionary<string, string> { { "server1", "Bank 1" } };
                // Setting, clearing and setting again with the same dictionary must leave server1
                // selected.
                browser.SetServerSelection(restore);
                browser.ClearServerSelection();
                browser.SetServerSelection(restore);
                Assert.Contains("server1", browser.SelectedServers);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DashboardItemShowsItsTextInTheMenuLanguage()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<language link='EditorScreen.Dashboard'><text><invariant>Scene</invariant><value language='fr-FR'>Scène</value></text></language>");
            var library = new LanguageLibrary { Language = new CultureInfo("fr-FR") };
            library.Add(new MenuLanguage(xml.DocumentElement, library.Language));
            // With no Translate.Library set, ItemText is the untranslated text and the value
            // joined by a space.
            Assert.Equal("Scene 3", new HandleViewModel.DashboardItem(HandleViewModel.DashboardItem.ItemType.ModeAlert, "Scene", "3").ItemText);
            Translate.Library = library;
            try
            {
                // With the fr-FR library, Scene becomes Scène; with no value argument, nothing is
                // appended.
                Assert.Equal("Scène 3", new HandleViewModel.DashboardItem(HandleViewModel.DashboardItem.ItemType.ModeAlert, "Scene", "3").ItemText);
                Assert.Equal("Scène", new HandleViewModel.DashboardItem(HandleViewModel.DashboardItem.ItemType.ModeAlert, "Scene").ItemText);
            }
            finally
            {
                // Translate.Library is static, so it is reset for the other tests.
                Translate.Library = null;
            }
        }

        [Fact]
        public void ShowLibraryKeyProfileShowsEachKeyWithItsLabelAndColour()
        {
            // A KeyProfile named Default gives a Cue handle whose Touch key is labelled Touch and
            // coloured White.
            var display = new KeyProfileViewModel { Info = new KeyProfileStateInfo { Info = new KeyProfile("Default") } };
            var cue = display.HandleProfiles.Single(p => p.HandleTypeName == "Cue").Keys;
            var touch = cue.Single(k => k.Type == KeyType.Touch);
            Assert.Equal("Touch", touch.Label);
            Assert.Equal("White", touch.Colour);
        }
    }
}
