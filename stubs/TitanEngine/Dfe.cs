// Stand-in for the console engine core (not in the repository): the DFE node services a media node builds on.
// Only the members that 023 calls, with minimal behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Dmx;
using Weltezo.Titan.Fixtures;
using Weltezo.Titan.Managers;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The engine's factory palettes (release, locate, highlight...). The stand-in has none.
    /// </summary>
    public static class AcwFactoryPaletteIds
    {
        public static readonly int[] Release = new int[0];
        public static readonly int[] Locate = new int[0];
        public static readonly int[] LocateInvertedColour = new int[0];
        public static readonly int[] Highlight = new int[0];
        public static readonly int[] Lowlight = new int[0];
    }

    /// <summary>
    /// Publishes the fade engine's events to its subscribers.
    /// </summary>
    public class AcwFadeEngineEventsBase
    {
        public void StartPulse() { }
    }
}

namespace Weltezo.Titan.Dfe
{
    /// <summary>
    /// The node's hub: hands out Titan ids and reports the node's status.
    /// </summary>
    public class DfeHubSink : ITitanIdSource
    {
        int lastId;

        public DfeHubSink(IDfeNodeFido fido) { }

        public int AllocateTitanId(EntityType type)
        {
            return System.Threading.Interlocked.Increment(ref lastId);
        }

        public virtual AcwDfeNodeInformation GetStatus()
        {
            return new AcwDfeNodeInformation();
        }

        protected void FillOwnerInformation(AcwDfeNodeInformation info) { }
    }

    /// <summary>
    /// The fade engine a node runs: fixtures patched to it, output sinks it writes to.
    /// </summary>
    public class FadeEngineSink : IDisposable
    {
        protected readonly List<IOutputSink> sinkOutputs = new List<IOutputSink>();
        readonly object engineLock = new object();

        readonly IDfeNodeFido fido;

        public FadeEngineSink(IDfeNodeFido fido, DfeHubSink hubSink)
        {
            this.fido = fido;
        }
        public FixtureStore FixtureStore => fido.FixtureStore;
        public bool Ping() { return true; }
        public virtual void Dispose() { }
        public virtual void Initialise() { }
        public virtual void New(string ownerDeviceId) { }
        public virtual void OnOwnerIdChange(string newOwnerId) { }
        protected virtual bool IsAddressOnThisNode(DmxLineKey key) { return false; }
        protected virtual bool IsSurfaceValidOnThisNode(SurfaceLayerKey surfaceKey) { return false; }
        protected virtual void DeleteFixtureLocal(Fixture fix) { }
        protected virtual void PatchFixturesLocal(IEnumerable<PatchFixtureInformation> fixturesToPatch, AcwInternalPaletteInformation sharedPaletteInformation) { }
        public virtual Stream AcquirePixelSamples() { return Stream.Null; }
        public virtual Task PublishEffectClock(Stream clockSource) { return Task.Delay(0); }
        protected virtual void PostLoadDatabase() { }

        public void RegisterOutputSink(ControlOutputSink id, IOutputSink sink)
        {
            sinkOutputs.Add(sink);
        }

        public void StartYourEngines() { }

        /// <summary>
        /// Runs the code on a task under the engine's lock; a fault is logged and passed on.
        /// </summary>
        protected Task WrapWriteFaults(Action code, bool throwFault)
        {
            return Task.Factory.StartNew(() => ExceptionHelper.WrapFaults(() => { lock (engineLock) code(); }, throwFault));
        }

        protected void WrapFaultsNoLock(Action code, bool throwFault)
        {
            ExceptionHelper.WrapFaults(code, throwFault);
        }

        public void PatchFixtures(List<PatchFixtureInformation> fixtures, AcwInternalPaletteInformation sharedPaletteInformation)
        {
            PatchFixturesLocal(fixtures, sharedPaletteInformation);
        }
    }

    public class FadeEngineStreaming : IDisposable
    {
        public FadeEngineStreaming(IDfeNodeFido fido, FadeEngineSink engine) { }
        public void Dispose() { }
    }

    /// <summary>
    /// The node's DMX configuration service: hands the calls on to the node's DMX manager.
    /// </summary>
    public class DfeDmx
    {
        IDfeNodeDmx dmx;

        public void Initialise(IDfeNodeDmx dmx)
        {
            this.dmx = dmx;
        }
    }
}

namespace Weltezo.Titan.Dmx
{
    public interface IOutputSink { }
}

namespace Weltezo.Titan.PixelMapper.Dfe
{
    public class PixelMapEngineSink
    {
        public PixelMapEngineSink(IDfeNodeFido fido) { }
    }
}
