using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Dmx;
using Weltezo.Titan.Fixtures;
using System.Threading;
using Weltezo.General.ExceptionHandling;
using Weltezo.TitanMedia.Managers;

namespace Weltezo.TitanMedia.AI
{
    /// <summary>
    /// Collects media control bytes per layer and sends them to the media server, both at the end
    /// of each fixture pass and from a pulse thread.
    /// </summary>
    public class AIFadeOutputSink : IOutputSink
    {
        /// <summary>
        /// Reference to the lead dog, with Kennel⦠retriever one day.
        /// </summary>
        private Kennel fido;

        /// <summary>
        /// When set, every send is skipped, but values keep being cached and buffered.
        /// </summary>
        public bool BlockSurfaceLayerFadeOutput;

        Thread pulseThread;

        public AIFadeOutputSink(Kennel fido)
        {
            this.fido = fido;
        }

        public ControlOutputSink SinkId
        {
            get { return ControlOutputSink.AIMediaSystem; }
        }

        /// <summary>
        /// Output rate in frames per second; setting it also recomputes RenderFrameInterval.
        /// </summary>
        int renderFrameRate = 40;
        public int SystemRenderFrameRate {
            get
            {
                return renderFrameRate;
            }
            set
            {
                if (renderFrameRate != value)
                {
                    renderFrameRate = value;
                    // Integer division: 40 gives 25 ms, 30 gives 33 ms. Zero throws
                    // DivideByZeroException.
                    RenderFrameInterval = TimeSpan.FromMilliseconds(1000 / renderFrameRate);
                }
            }
        }

        /// <summary>
        /// Starts at 20 ms (50 per second) and stays there until SystemRenderFrameRate changes.
        /// </summary>
        TimeSpan renderFrameInterval = TimeSpan.FromMilliseconds(1000d / 50d);
        /// <summary>
        /// Output interval, how often we rebuild the control vector and
        /// make a call to the AI system. (Might not be the same as SystemRenderFrameRate)
        /// </summary>
        /// <remarks>
        /// In a perfect world, this would adapt to the ideal send rate, as responded to by the 
        /// renderer, but for now it is fixed at 50FPS unless manually modified within the core.
        /// </remarks>
        public TimeSpan RenderFrameInterval
        {
            get
            {
                return renderFrameInterval;
            }
            protected set
            {
                renderFrameInterval = value;
            }
        }

        /// <summary>
        /// A lock to the manage the data buffer. The output thread will add/remove layers
        /// on demand. Kind of inefficient, so LayerData should be left persistent 
        /// where/when possible. Each thread should set/gather the output data in
        /// <seealso cref="LayerCache"/>.
        /// </summary>
        object bufferLock = new object();

        // LayerData has been removed and converted into a circular buffer. Layer contents can be updated as much
        // as needed, and won't be cleared unless explicitly removed. 

        object cacheLock = new object();
        /// <summary>
        /// Written by CacheMediaControl under cacheLock and keyed by layer id.
        /// </summary>
        AiLayerDataCache LayerCache = new AiLayerDataCache();
        /// <summary>
        /// Snapshot of LayerCache that the sends read, guarded by bufferLock.
        /// </summary>
        AiLayerDataBuffer LayerBuffer = new AiLayerDataBuffer();

        bool runPulseThread = true;

        /// <summary>
        /// Lets Pulse and StopPulseThread wake the pulse thread before its 25 ms wait ends.
        /// </summary>
        AutoResetEvent manualPulseWait = new AutoResetEvent(false);

        public void CacheControlLevel(AcwOutputStream stream, int addressOffset, int controlId, string functionName, float value)
        {
            // Currently not caching anything apart from media controls
        }

        /// <summary>
        /// Write control data to an internal structure, in preparation for the render/pulse threads 
        /// to send it to the socket. Should always be called in one pass after media output. 
        /// Will make the media endpoint's resync the control values. NOTE: Control values must be
        /// set in a single pass, and can't be updated after they have been sent. (or images will update late)
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="controlOffsets"></param>
        /// <param name="dmx"></param>
        public void CacheMediaControl(AcwOutputStream stream, int surfaceId, int layerIndex, int layerId, List<int> controlOffsets, int dmx)
        {
            // Only cache control levels for  output streams (not control)
            if (stream != AcwOutputStream.OutputStream)
                return;

            // Values for a surface with no index are dropped without notice.
            int surfaceIndex;
            if (fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out surfaceIndex))
            {
                lock (cacheLock)
                {
                    for (int i = 0; i < controlOffsets.Count; i++)
                    {
                        // Each offset takes the low byte of dmx, then dmx shifts right. For dmx
                        // 0x1234 and two offsets, the first gets 0x34 and the second 0x12; any
                        // offset past the fourth gets 0.
                        LayerCache.SetValue(surfaceIndex, layerIndex, layerId, controlOffsets[i], (byte)dmx);
                        dmx >>= 8;
                    }
                }
            }
        }
        public void CacheChannel(int offset, byte value, AcwOutputStream stream)
        {
            // not currently implemented, DMX offsets should never hit this
        }

        /// <summary>
        /// A full pass of the fixtures performed. Do rendering if required or something.
        /// </summary>
        public void EndCache(TimeSpan timeSpan)
        {
            if (fido.MediaServer != null)
            {
                // Lock order is always bufferLock, then cacheLock, here and in the clear methods;
                // reversing it elsewhere could deadlock.
                lock (bufferLock)
                {
                    lock (cacheLock)
                        LayerBuffer.FillFromCache(LayerCache);

                    for (int i = 0; i < LayerBuffer.Count; i++)
                    {
                        AiLayerData layerData = LayerBuffer[i];
                        // Only changed layers are sent here; DoPulse resends every layer whatever
                        // its flag.
                        if (layerData.Dirty)
                        {
                            SendAiLayerData(layerData);
                            layerData.Dirty = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Actually send media values to the media server. Must not be called
        /// from the render thread.
        /// </summary>
        /// <param name="layerDataBuffer"></param>
        private void SendAiLayerData(AiLayerData layerData)
        {
            if (BlockSurfaceLayerFadeOutput)
                return;

            // Titan now changes free wheel speeds on layers in MultiFrameMix
            // as it's required for layers with free wheeling animations and
            // animations with free wheels but bars that don't start counting
            // at the correct point

            AcwMaster speedSource = AcwMaster.None;
            // A layer id with no fixture is removed from the cache below, but stays in the buffer
            // until the next FillFromCache.
            Fixture fixture = fido.FixtureStore.GetFixture(layerData.layerId);
            if (fixture != null)
            {
                speedSource = fixture.SpeedSource;

                // Calculate/append speed modifers that are defined in Titan to weltezo_media.exe

                float overrideSpeedMultiplier = -1;
                float overrideStepMultiplier = -1;

                switch (speedSource.Type)
                {
                    // decimal master
                    case AcwMasterType.DecimalMaster:
                        // Example: master 0.5 with rate grand master 2 gives a speed multiplier of
                        // 1.0.
                        overrideSpeedMultiplier = fido.PlaybackInfoCache.GetMasterLevel(speedSource) * fido.PlaybackInfoCache.GetRateGrandMasterLevel();
                        break;
                    // bpm master
                    case AcwMasterType.BPMMaster:
                        overrideStepMultiplier = fido.PlaybackInfoCache.GetMasterLevel(speedSource) * fido.PlaybackInfoCache.GetBpmMasterMultiplier(speedSource);
                        // The mode flag chooses the rounded rate grand master level over the raw
                        // level.
                        if (fido.PlaybackInfoCache.GetBpmMasterMultiplerMode(speedSource))
                            overrideStepMultiplier *= fido.PlaybackInfoCache.GetRoundedRateGrandMasterLevel();
                        else
                            overrideStepMultiplier *= fido.PlaybackInfoCache.GetRateGrandMasterLevel();
                        break;
                    // none - decimal master with value 1 - ignore bpm and decimal master pages
                    case AcwMasterType.None:
                    default:
                        overrideSpeedMultiplier = fido.PlaybackInfoCache.GetRateGrandMasterLevel();
                        break;
                }
                fido.MediaServer.SetLayerControlValues(layerData.surfaceIndex, layerData.layerIndex, layerData.data, overrideSpeedMultiplier, overrideStepMultiplier);
                return;
            }

            // Takes cacheLock while the callers already hold bufferLock, which keeps the lock
            // order.
            lock (cacheLock)
                LayerCache.Remove(layerData.layerId);
        }

        public void StopOutput()
        {
            this.ClearLayerOutputCaches();
        }

        public void ClearLayerOutputCaches()
        {
            lock (bufferLock)
            {
                // Buffer and cache are both cleared under bufferLock, so no fill can take place
                // between the two clears.
                LayerBuffer.Clear();
                lock (cacheLock)
                    LayerCache.Clear();
            }
        }

        public void ClearMissingLayersFromCache(HashSet<int> layersOnNode)
        {
            lock (bufferLock)
            {
                // The same ids are dropped from the cache too, otherwise the next FillFromCache
                // would add them back.
                List<int> layerDataToRemove = LayerBuffer.RemoveMissingLayers(layersOnNode);
                lock (cacheLock)
                    LayerCache.Clear(layerDataToRemove);
            }
        }

        /// <summary>
        /// Wake the pulse thread so the buffered layer data is sent again.
        /// </summary>
        /// <param name="timeStamp"></param>
        public void Pulse(TimeSpan timeStamp)
        {
            manualPulseWait.Set();
        }

        public void StartPulseThread()
        {
            // Set before the alive check, so a call during shutdown keeps a running thread alive.
            runPulseThread = true;
            // A new thread is started only if none is running.
            if (pulseThread == null || pulseThread.IsAlive == false)
            {
                pulseThread = new Thread(PulseThreadStart);
                pulseThread.Priority = ThreadPriority.AboveNormal;
                pulseThread.Name = "Ai Layer Pulse Thread";
                pulseThread.Start();
            }
        }

        public void StopPulseThread()
        {
            runPulseThread = false;

            // Wakes the thread so it sees the flag without waiting out its 25 ms sleep.
            manualPulseWait.Set();

            if (pulseThread != null)
            {
                // Abort is used only when the thread has not ended within 5 seconds.
                if (pulseThread.Join(TimeSpan.FromSeconds(5)) == false)
                    pulseThread.Abort();

                pulseThread = null;
            }
        }

        private void PulseThreadStart()
        {
            try
            {
                while (runPulseThread)
                {
                    DoPulse();

                    // Returns after 25 ms or as soon as Pulse is called, whichever comes first.
                    manualPulseWait.WaitOne(25);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        private void DoPulse()
        {
            if (fido.MediaServer != null)
            {
                lock (bufferLock)
                {
                    for (int i = 0; i < LayerBuffer.Count; i++)
                    {
                        SendAiLayerData(LayerBuffer[i]);
                    }
                }
            }
        }
    }
}
