/*
 * Tests for the control library's view-model collection syncing and its HSI and RGB conversions,
 * run without creating any window. SyncModels is tried in two forms: one reuses existing models by
 * position, and the other matches models to sources by key and builds missing ones through a
 * factory. In both forms the tests check that models left over are disposed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Weltezo.General.WpfControlLibrary;
using Xunit;

namespace Weltezo.Tests
{
    // WPF does not run under Mono: these cover the control library's logic that needs no window.
    public class WpfControlLibraryTests
    {
        /// <summary>
        /// Records the id set by the sync callbacks and whether OnDispose has run, so the tests can
        /// tell reused models from discarded ones.
        /// </summary>
        class Model : ViewModelBase
        {
            public int Id;
            public bool Disposed;
            protected override void OnDispose() { Disposed = true; }
        }

        [Fact]
        public void SyncModelsReusesByPositionAndDisposesTheRest()
        {
            var models = new ObservableCollection<Model>();
            models.SyncModels(new[] { 1, 2, 3 }, (s, m) => m.Id = s);
            var first = models[0];
            var dropped = models[2];
            // Two sources against three models: the first two are updated in place, and the third
            // is removed and disposed.
            models.SyncModels(new[] { 5, 6 }, (s, m) => m.Id = s);
            Assert.Equal(new[] { 5, 6 }, models.Select(m => m.Id));
            Assert.Same(first, models[0]);
            Assert.True(dropped.Disposed);
            // An empty source list empties the collection and disposes every model still in it.
            models.SyncModels(new int[0], (s, m) => m.Id = s);
            Assert.Empty(models);
            Assert.True(first.Disposed);
        }

        [Fact]
        public void SyncModelsWithReuseIdsTakesPooledModelsAndDisposesUnclaimedOnes()
        {
            var models = new ObservableCollection<Model>();
            // Arguments are the sources, the source key, the model key, a factory for keys with no
            // model, and an update callback.
            models.SyncModels(new[] { 1, 2 }, s => s, m => m.Id, id => new Model { Id = id }, (s, m) => { });
            Model one = models[0], two = models[1];
            // Key 3 has no model, so one is built; 1 claims its existing model, which moves to the
            // second position; 2 is unclaimed and disposed.
            models.SyncModels(new[] { 3, 1 }, s => s, m => m.Id, id => new Model { Id = id }, (s, m) => { });
            Assert.Equal(new[] { 3, 1 }, models.Select(m => m.Id));
            Assert.Same(one, models[1]);
            Assert.False(one.Disposed);
            Assert.True(two.Disposed);
        }

        [Fact]
        public void HsiAndRgbConvertBothWaysInEverySextant()
        {
            foreach (var hue in new[] { 30.0, 90, 150, 210, 270, 330 })
            {
                // One hue per 60-degree sextant, each converted to RGB and back; null gives no
                // source colour whose hue could be kept.
                var back = new HSI(hue, 0.5, 0.8).ToRGB().ToHSI(null);
                Assert.Equal(hue, back.Hue, 3);
                Assert.Equal(0.5, back.Saturation, 3);
                Assert.Equal(0.8, back.Intensity, 3);
            }
            // a grey has no hue of its own: the source's hue is kept
            var grey = new RGB { Red = 0.4, Green = 0.4, Blue = 0.4 }.ToHSI(new HSI(120, 1, 1));
            Assert.Equal(120, grey.Hue);
            Assert.Equal(0, grey.Saturation);
        }
    }
}
