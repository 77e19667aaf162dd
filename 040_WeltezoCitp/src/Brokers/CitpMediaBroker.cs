/*
 * Connects to a CITP media server, turns the layers it reports into fixtures with personalities,
 * and keeps the Titan ActiveFixture service in step with them. ProcessPacket hands each recognised
 * packet to the worker. Server information fixes the MSEX version and the fixture set, then starts
 * a chain of library and element information requests. The chain sends one element request at a
 * time through libraryInformationQueue. When that queue drains, every personality is finalised and
 * uploaded. Thumbnails are gathered in thumbnailQueue and sent in batches by library, at most one
 * batch per 10 seconds, with a one-shot timer retrying until every queued thumbnail has arrived.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Acn.Rdm;
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Citp.ActiveFixture;
using Weltezo.Citp.PersonalityMapping;
using Weltezo.Citp.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Personality;
using Weltezo.Personality.Library;
using Citp.Packets;
using Citp.Packets.FPtc;
using Citp.Packets.Msex;
using Citp.Packets.PInf;

#endregion

namespace Weltezo.Citp.Brokers
{
    /// <summary>
    ///     Defines the broker to be used for CITP media servers
    /// </summary>
    public class CitpMediaBroker : CitpBroker
    {
        /// <summary>
        /// Supplies personality lookups by product and layer, fixture mode searches, and the
        /// Mapping passed to every personality change.
        /// </summary>
        private PersonalityManager personalityLibrary;
        /// <summary>
        /// One-shot timer that calls ProcessThumbnailQueue again while thumbnails are still
        /// outstanding; it is disarmed whenever the queue is empty.
        /// </summary>
        private Timer thumbnailSafetyTimer;

        public CitpMediaBroker(TcpClient tcp, TitanSessionManager acw, IconManager icons,
            PersonalityManager personalityLibrary)
            : base(tcp, acw, icons)
        {
            // The single-argument Timer constructor leaves the timer disabled, so nothing fires
            // until ProcessThumbnailQueue arms it with Change.
            thumbnailSafetyTimer = new Timer(ProcessThumbnailQueue);

            this.personalityLibrary = personalityLibrary;
            worker.UnhandledException += OnUnhandledException;
        }

        public override void Start()
        {
            base.Start();

            SendClientInformation();
        }

        /// <summary>
        /// The setter moves the RequestSwatches subscription from the old session to the new one,
        /// so swatch requests only come from the current session and a replaced session keeps no
        /// handler on this broker.
        /// </summary>
        protected override TitanSessionManager Acw
        {
            get => base.Acw;
            set
            {
                if (base.Acw != null)
                {
                    Acw.RequestSwatches -= ActiveFixture_RequestSwatches;
                }

                base.Acw = value;

                if (base.Acw != null)
                {
                    Acw.RequestSwatches += ActiveFixture_RequestSwatches;
                }
            }
        }

        /// <summary>
        /// Setting a different count sends client information again; setting the same count sends
        /// nothing. ProcessServerInformation writes the backing field directly, so it never causes
        /// a resend.
        /// </summary>
        public int LayerCount
        {
            get => layerCount;
            protected set
            {
                if (layerCount != value)
                {
                    layerCount = value;
                    SendClientInformation();
                }
            }
        }

        public override AcwClientId PanelId => panelId;

        /// <summary>
        /// PInf packets are ignored. Each recognised MSEX or FPtc packet is queued on the worker
        /// for its handler, and unrecognised packets are dropped. The result is always null, so no
        /// reply is ever sent from here.
        /// </summary>
        public override CitpPacket ProcessPacket(CitpPacket packet)
        {
            if (packet is CitpPInfHeader)
            {
                return null;
            }

            if (packet is FPtcPatch)
            {
                worker.Invoke(new Action<FPtcPatch>(ProcessPatch), (FPtcPatch)packet);
            }
            if (packet is FPtcUnpatch)
            {
                worker.Invoke(new Action<FPtcUnpatch>(ProcessUnPatch), (FPtcUnpatch)packet);
            }
            if (packet is CitpMsexServerInformation)
            {
                worker.Invoke(new Action<CitpMsexServerInformation>(ProcessServerInformation), (CitpMsexServerInformation)packet);
            }
            if (packet is CitpMsexLayerStatus)
            {
                worker.Invoke(new Action<CitpMsexLayerStatus>(ProcessLayerStatus), (CitpMsexLayerStatus)packet);
            }
            if (packet is CitpMsexElementLibraryInformation)
            {
                worker.Invoke(new Action<CitpMsexElementLibraryInformation>(ProcessLibraryInformation), (CitpMsexElementLibraryInformation)packet);
            }
            if (packet is CitpMsexMediaElementInformation)
            {
                worker.Invoke(new Action<CitpMsexMediaElementInformation>(ProcessMediaElementInformation), (CitpMsexMediaElementInformation)packet);
            }
            if (packet is CitpMsexElementLibraryUpdated)
            {
                worker.Invoke(new Action<CitpMsexElementLibraryUpdated>(ProcessLibraryUpdated), (CitpMsexElementLibraryUpdated)packet);
            }

            if (packet is CitpMsexElementThumbnail)
            {
                worker.Invoke(new Action<CitpMsexElementThumbnail>(ProcessElementThumbnails), (CitpMsexElementThumbnail)packet);
            }

            return null;
        }

        /// <summary>
        /// Stamps the negotiated MSEX version on the packet; until server information arrives this
        /// is version 1.0.
        /// </summary>
        private void BeginVersionedSend(CitpMsexHeader packet)
        {
            packet.MsexVersion = serverVersion;
            BeginSend(packet);
        }

        /// <summary>
        /// Offers every version the packet library knows, and the server picks from these. This is
        /// also sent on Start and whenever LayerCount changes.
        /// </summary>
        protected void SendClientInformation()
        {
            var packet = new CitpMsexClientInformation();
            packet.SupportedMSEXVersions.AddRange(global::Citp.Packets.Msex.CitpMsexVersions.AllVersions);
            BeginVersionedSend(packet);
        }

        /// <summary>
        /// The version chosen is the highest one both sides support. For example, if the server
        /// lists 1.0, 1.1, 1.2 and 1.3, the result is 1.2. Max over an empty sequence of Version
        /// returns null, so with no common version this falls back to 1.0. A server that lists no
        /// versions is treated as 1.1 if its header says 1.1, and as 1.0 otherwise.
        /// </summary>
        protected void ProcessServerInformation(CitpMsexServerInformation packet)
        {
            if (packet.SupportedMsexVersions.Any())
            {
                var version = packet.SupportedMsexVersions.Where(x => supportedVersions.Contains(x)).Max();
                if (version == null)
                {
                    serverVersion = global::Citp.Packets.Msex.CitpMsexVersions.Msex10Version;
                }
                else
                {
                    serverVersion = version;
                }
            }
            else
            {
                if (packet.MsexVersion == global::Citp.Packets.Msex.CitpMsexVersions.Msex11Version)
                {
                    serverVersion = global::Citp.Packets.Msex.CitpMsexVersions.Msex11Version;
                }
                else
                {
                    serverVersion = global::Citp.Packets.Msex.CitpMsexVersions.Msex10Version;
                }
            }

            var addresses = new List<DmxAssignment>();
            var personalities = new List<Guid>();

            // Detect patch and personalities
            foreach (var layer in packet.DmxLayers)
            {
                // A negative universe or a channel of zero parks the layer. The channel is reduced
                // by one, so universe 0, channel 1 becomes DmxAssignment(0, 0).
                var address = layer.Universe >= 0 && layer.Channel > 0
                    ? new DmxAssignment((int)layer.Universe, (int)layer.Channel - 1)
                    : DmxAssignment.Parked;

                // The first layer to claim an address keeps it; a later layer reporting the same
                // address is logged and parked.
                if (addresses.Any(x => x == address))
                {
                    this.LogEventError(Acw, "Media server has reported a conflicting DMX address",
                        $"The media server has returned a conflicting DMX address at {address}. Please correct the DMX conflict to correctly patch the device.");
                    address = DmxAssignment.Parked;
                }

                // addresses and personalities are filled in layer order, so a mapping's LayerIndex
                // indexes both lists and packet.DmxLayers.
                addresses.Add(address);
                personalities.Add(layer.PersonalityID);
            }
            var mappings = personalityLibrary.LookupLayerPersonalities(packet.ProductName, personalities);
            // Matching by personality id is tried first; only when it yields nothing are layers
            // matched by their DMX patch.
            if (mappings.Count() == 0) mappings = personalityLibrary.LookupLayerPatch(packet.ProductName, addresses);

            // Get Patch
            var toBeRemovedFixtures = Fixtures.GetFixtureIds();
            if (mappings != null)
            {
                foreach (var mapping in mappings)
                {
                    // The fixture id combines this device's id with the layer index, so each layer
                    // keeps the same id across repeated server information packets.
                    var fixtureId = new FixtureId(DeviceId, (ushort)mapping.LayerIndex);
                    // Mappings that name a layer index the server did not report are skipped, and
                    // any existing fixture for that index is removed.
                    if (mapping.LayerIndex < packet.DmxLayers.Count && mapping.LayerIndex < addresses.Count)
                    {
                        var dmx = addresses[mapping.LayerIndex];
                        Fixtures.Add(fixtureId, mapping.LayerName, mapping.ChannelCount, dmx.Universe, dmx.Address);

                        Fixtures.SetPersonalityFile(fixtureId, mapping.Filename, mapping.ModeName, mapping.LayerName,
                            personalityLibrary.Mapping);

                        SynchronizeFixture(fixtureId);
                        toBeRemovedFixtures.Remove(fixtureId);
                    }
                }
            }

            // Remove unmapped fixtures
            foreach (var tbrf in toBeRemovedFixtures)
            {
                Fixtures.Remove(tbrf);
            }

            // Writes the field rather than the property, so the new count does not trigger another
            // client information packet.
            layerCount = Fixtures.Count();

            // The library request is sent only when at least one fixture exists to receive media
            // functions.
            if (LayerCount > 0)
            {
                RequestLibraryInformation();
            }
        }

        public void ProcessLayerStatus(CitpMsexLayerStatus packet)
        {
            // Only the number of reported layers matters; a change in count resends client
            // information through the setter.
            LayerCount = packet.Layers.Count(x => true);
        }

        public void RequestLibraryInformation()
        {
            // Asks for the media libraries under the root library id (0,0,0,0).
            var packet = new CitpMsexGetElementLibraryInformation
            {
                LibraryType = MsexElementType.Media,
                LibraryParentId = new CitpMsexLibraryId(0, 0, 0, 0)
            };

            BeginVersionedSend(packet);
        }

        public void ProcessLibraryInformation(CitpMsexElementLibraryInformation packet)
        {
            // Only media libraries are handled; any other library type is ignored.
            switch (packet.LibraryType)
            {
                case MsexElementType.Media:
                    ProcessMediaLibraryInformation(packet);
                    break;
            }
        }

        private void ProcessMediaLibraryInformation(CitpMsexElementLibraryInformation packet)
        {
            foreach (var library in packet.Libraries)
            {
                // For each non-empty library, every fixture gains a library-level media function
                // with element number -1 and no swatch. The library's elements are then requested.
                if (library.ElementCount > 0) // Library is not empty
                {
                    try
                    {
                        if (Fixtures != null)
                        {
                            foreach (var fixtureId in Fixtures.GetFixtureIds())
                            {
                                Fixtures.AddMediaFunctionToPersonality(fixtureId,
                                    library.LibraryNumber, -1,
                                    library.DmxRangeMin,
                                    library.DmxRangeMax,
                                    library.Name,
                                    null,
                                    personalityLibrary.Mapping);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged for this library only; its clip information is still
                        // requested and the other libraries are still processed.
                        ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    }
                    RequestClipInformation(library.LibraryId);
                }
            }
        }

        public void ProcessLibraryUpdated(CitpMsexElementLibraryUpdated packet)
        {
            RequestClipInformation(packet.LibraryId);
        }

        /// <summary>
        /// Element requests run one at a time. The queue is keyed by library id, so a second
        /// request for a queued library replaces the first. A packet is sent only when the queue
        /// goes from empty to one entry; otherwise ProcessMediaElementInformation sends the next
        /// one when a reply arrives. For example, requesting libraries A, B and C in a row sends
        /// only A.
        /// </summary>
        private void RequestClipInformation(CitpMsexLibraryId libraryId)
        {
            var packet = new CitpMsexGetElementInformation
            {
                LibraryType = MsexElementType.Media,
                LibraryId = libraryId
            };

            lock (libraryInformationQueue)
            {
                libraryInformationQueue[libraryId] = packet;
                if (libraryInformationQueue.Count == 1)
                {
                    BeginVersionedSend(packet);
                }
            }
        }

        public void ProcessMediaElementInformation(CitpMsexMediaElementInformation packet)
        {
            lock (libraryInformationQueue)
            {
                // Removing the library that just replied and sending whichever queued request the
                // dictionary yields first keeps exactly one element request in flight.
                libraryInformationQueue.Remove(packet.LibraryId);

                var packetToSend = libraryInformationQueue.Values.FirstOrDefault();
                if (packetToSend != null)
                {
                    BeginVersionedSend(packetToSend);
                }
            }

            if (Fixtures != null)
            {
                foreach (var element in packet.Elements)
                {
                    try
                    {
                        foreach (var fixtureId in Fixtures.GetFixtureIds())
                        {
                            // Each element becomes a media function on every fixture, named by the
                            // last segment of its media path. Its swatch id is later used to
                            // request and match the element's thumbnail.
                            Fixtures.AddMediaFunctionToPersonality(fixtureId,
                                packet.LibraryNumber, element.Number,
                                element.DmxRangeMin,
                                element.DmxRangeMax,
                                ReFormatMediaName(element.MediaName),
                                BuildSwatchId(packet.LibraryId, element.Number),
                                personalityLibrary.Mapping);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    }
                }

                // An empty queue means no library replies are outstanding, so every fixture's
                // personality is finalised and uploaded.
                if (libraryInformationQueue.Count == 0)
                {
                    foreach (var fixtureId in Fixtures.GetFixtureIds())
                    {
                        FixtureCompleted(fixtureId);
                    }
                }
            }
        }

        /// <summary>
        /// Marking the personality Complete also lets SynchronizeFixture upload it on later
        /// resyncs. Timeouts and communication failures during the upload are swallowed, and the
        /// fixture stays complete locally.
        /// </summary>
        protected void FixtureCompleted(FixtureId fixtureId)
        {
            var fixture = Fixtures.GetFixture(fixtureId);
            if (fixture != null)
            {
                if (fixture.Personality != null)
                {
                    fixture.Personality.FinalisePersonalityMediaLibrary(personalityLibrary.Mapping);
                    fixture.Personality.Complete = true;

                    if (Acw != null)
                    {
                        if (Acw.ActiveFixture != null)
                        {
                            try
                            {
                                Acw.ActiveFixture.UpdateFixturePersonality(fixtureId.ToString(),
                                    fixture.Personality.SaveXml(),
                                    string.Empty);
                            }
                            catch (TimeoutException)
                            {
                            }
                            catch (CommunicationException)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the text after the last forward or back slash. For example,
        /// "clips/intro/logo.mov" gives "logo.mov", and a name ending in a slash gives an empty
        /// string.
        /// </summary>
        private string ReFormatMediaName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            var segments = name.Split('/', '\\');

            return segments[segments.Length - 1];
        }

        /// <summary>
        /// The set absorbs duplicate swatch ids. Processing runs at once, but the 10-second
        /// throttle may hold the batch back until the timer fires.
        /// </summary>
        public void RequestLibraryThumbnails(IEnumerable<Uri> swatchIds)
        {
            lock (thumbnailQueue)
            {
                foreach (var swatchId in swatchIds)
                {
                    thumbnailQueue.Add(swatchId);
                }
            }

            ProcessThumbnailQueue(null);
        }

        /// <summary>
        /// Runs both from callers and from the safety timer. The whole queue is sent only when more
        /// than 10 seconds have passed since the last batch. lastThumbnailRequest starts at
        /// MinValue, so the first batch goes out at once. Entries leave the queue only when their
        /// thumbnail arrives, so unanswered ids are sent again in later batches. While anything is
        /// queued, the timer is re-armed for a single call 5 seconds later.
        /// </summary>
        private void ProcessThumbnailQueue(object state)
        {
            try
            {
                List<Uri> swatchIds = null;

                if (!IsDisposed())
                {
                    lock (thumbnailQueue)
                    {
                        var wait = DateTime.Now.Subtract(lastThumbnailRequest);
                        if (wait.TotalSeconds > 10 && thumbnailQueue.Count > 0)
                        {
                            swatchIds = new List<Uri>();
                            swatchIds.AddRange(thumbnailQueue);
                            lastThumbnailRequest = DateTime.Now;
                        }

                        if (thumbnailQueue.Count == 0)
                        {
                            thumbnailSafetyTimer.Change(-1, -1);
                        }
                        else
                        {
                            thumbnailSafetyTimer.Change(5000, -1);
                        }
                    }

                    if (swatchIds != null && swatchIds.Count > 0)
                    {
                        SendThumbnailRequest(swatchIds);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than thrown, since they may arise on a timer
                // thread.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Swatch ids are grouped by library, and only the library with the lowest ToNumber value
        /// is requested, with up to 255 of its elements in ascending order. Ids for other libraries
        /// stay in thumbnailQueue and go out in later batches. An empty list throws.
        /// </summary>
        public void SendThumbnailRequest(List<Uri> swatchIds)
        {
            var libraryGroup = swatchIds.Select(swatchId =>
                {
                    CitpMsexLibraryId libraryId;
                    byte elementNumber;
                    ParseSwatchId(swatchId, out libraryId, out elementNumber);
                    return new { Library = libraryId, Element = elementNumber };
                })
                .GroupBy(a => a.Library, a => a.Element, new PredicateEqualityComparer<CitpMsexLibraryId>((l1, l2) => l1 == l2))
                .OrderBy(g => g.Key.ToNumber())
                .FirstOrDefault();
            if (libraryGroup == null || !libraryGroup.Any())
            {
                throw new InvalidOperationException("No elements found for requested swatches!");
            }
            // Asks for 160x120 JPEG thumbnails with the aspect ratio preserved.
            var packet = new CitpMsexGetElementThumbnail
            {
                ThumbnailFormat = "JPEG",
                ThumbnailWidth = 160,
                ThumbnailHeight = 120,
                ThumbnailFlags = ThumbnailOptions.PreserveAspectRatio,
                LibraryType = MsexElementType.Media,
                LibraryId = libraryGroup.Key
            };

            packet.ElementNumbers.AddRange(libraryGroup.OrderBy(e => e).Take(255));
            BeginVersionedSend(packet);
        }

        /// <summary>
        /// A swatch id built by BuildSwatchId has the path segments "/", "{library}/" and
        /// "{element}", so Segments[1] holds the library and Segments[2] the element. The element
        /// must parse as a byte, so numbers above 255 throw.
        /// </summary>
        private void ParseSwatchId(Uri swatchId, out CitpMsexLibraryId libraryNumber, out byte elementNumber)
        {
            if (swatchId.Segments.Length != 3)
            {
                throw new ArgumentException(
                    "Incorrectly formed swatch id. Should be in the format '{device}:{library}:{index}'.");
            }

            libraryNumber = CitpMsexLibraryId.Parse(swatchId.Segments[1].Trim('/'));
            elementNumber = byte.Parse(swatchId.Segments[2].Trim('/'));
        }

        /// <summary>
        /// Colons become underscores, and slashes in the library id become '@', so the device stays
        /// a single host and the library a single path segment. Element 7 of a library therefore
        /// ends in "/7".
        /// </summary>
        private Uri BuildSwatchId(CitpMsexLibraryId libraryId, int elementNumber)
        {
            return new Uri(string.Format("citp://{0}/{1}/{2}", DeviceId.ToString().Replace(':', '_'),
                libraryId.ToString().Replace(':', '_').Replace('/', '@'), elementNumber));
        }

        public void ProcessElementThumbnails(CitpMsexElementThumbnail packet)
        {
            // Rebuilding the swatch id from the reply must give a Uri equal to the queued one, or
            // the entry stays queued and is requested again.
            var swatchId = BuildSwatchId(packet.LibraryId, packet.ElementNumber);
            lock (thumbnailQueue)
            {
                thumbnailQueue.Remove(swatchId);
            }

            Fixtures.AddSwatch(DeviceId, swatchId, packet.ThumbnailBuffer);
            UpdateSwatch(swatchId);
            // Processing the queue again lets the next library batch go out once the 10-second
            // throttle allows it.
            ProcessThumbnailQueue(null);
        }

        public ActiveFixtures Fixtures
        {
            get => fixtures;

            set => fixtures = value;
        }

        /// <summary>
        /// Only device-not-found faults are logged here; any other exception reaches the caller.
        /// </summary>
        public void ClearDeviceFixtures(UId deviceId)
        {
            try
            {
                if (Acw != null && Acw.ActiveFixture != null)
                {
                    Acw.ActiveFixture.ClearDeviceFixtures(deviceId.ToString());
                }
            }
            catch (FaultException<TitanDeviceNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        public void RemoveFixture(string fixtureId)
        {
            if (Acw != null && Acw.ActiveFixture != null)
            {
                Acw.ActiveFixture.RemoveFixture(fixtureId);
            }
        }

        /// <summary>
        /// Asks the ActiveFixture service whether this device id is registered, and returns false
        /// when no session or service is available.
        /// </summary>
        public bool IsDeviceInTitan()
        {
            return Acw != null && Acw.ActiveFixture != null && Acw.ActiveFixture.DoesDeviceExist(DeviceId.ToString());
        }

        /// <summary>
        /// Returns an empty list when the device is not registered or no session exists.
        /// </summary>
        public List<string> GetDeviceFixtures()
        {
            if (IsDeviceInTitan())
            {
                return Acw.ActiveFixture.GetDeviceFixtures(DeviceId.ToString()).ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// On any reason except Disconnect, the device's fixtures on Titan are cleared and every
        /// local fixture is pushed again. Communication failures abandon the resync silently.
        /// </summary>
        protected override void Synchronize(SynchonizeReasons reason)
        {
            try
            {
                if (reason != SynchonizeReasons.Disconnect)
                {
                    if (IsDeviceInTitan())
                    {
                        Acw.ActiveFixture.ClearDeviceFixtures(DeviceId.ToString());
                    }
                    foreach (var fixtureId in Fixtures.GetFixtureIds())
                    {
                        SynchronizeFixture(fixtureId);
                    }
                }
            }
            catch (CommunicationException)
            {
            }
        }

        /// <summary>
        /// The device is registered before each fixture, on every call. The personality is uploaded
        /// only once it is Complete and its XML is non-empty; before that, FixtureCompleted uploads
        /// it when the media libraries finish.
        /// </summary>
        private void SynchronizeFixture(FixtureId fixtureId)
        {
            try
            {
                var fixture = Fixtures.GetFixture(fixtureId);
                if (Acw != null && fixture != null && Acw.ActiveFixture != null)
                {
                    var device = new ActiveFixtureDeviceInformation
                    {
                        Id = DeviceId.ToString(),
                        Name = Name,
                        IpAddress = Endpoint.Address.ToString(),
                        DeviceType = ActiveFixtureDeviceType.MediaServer
                    };

                    Acw.ActiveFixture.NewDevice(device);

                    var deviceFixture = new ActiveFixtureInformation
                    {
                        Id = fixtureId.ToString(),
                        Name = fixture.Name,
                        DmxChannelCount = fixture.DmxChannels,
                        DmxAddress = new DmxAssignment(fixture.DmxUniverse, fixture.DMXAddress)
                    };
                    Acw.ActiveFixture.NewDeviceFixture(deviceFixture);

                    if (fixture.Personality != null && fixture.Personality.Complete)
                    {
                        var personalityXml = fixture.Personality.SaveXml();
                        if (!string.IsNullOrEmpty(personalityXml))
                        {
                            Acw.ActiveFixture.UpdateFixturePersonality(fixtureId.ToString(), personalityXml,
                                string.Empty);
                        }
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
            catch (TimeoutException ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Sends the stored swatch file for this device as PNG data. Nothing is sent when no
        /// session exists or the file is missing.
        /// </summary>
        public void UpdateSwatch(Uri swatchId)
        {
            if (Acw != null && Acw.ActiveFixture != null)
            {
                var path = Fixtures.GetSwatch(DeviceId, swatchId);
                if (!File.Exists(path))
                {
                    return;
                }

                // The stream is closed in the finally block, even when a communication failure is
                // caught or any other exception escapes.
                var file = new FileStream(path, FileMode.Open, FileAccess.Read);
                try
                {
                    var reader = new BinaryReader(file);

                    var swatch = new ActiveFixtureSwatch
                    {
                        Type = GraphicFormats.PngImage,
                        Id = new ActiveFixtureSwatchId
                        {
                            DeviceId = DeviceId.ToString(),
                            SwatchId = swatchId.ToString()
                        },
                        Data = reader.ReadBytes((int)file.Length)
                    };

                    var token = CreateToken("Update Swatch");

                    Acw.ActiveFixture.UpdateSwatch(token, swatch);
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                }
                finally
                {
                    file.Close();
                }
            }
        }

        private void ActiveFixture_RequestSwatches(object sender, RequestSwatchesEventArgs e)
        {
            RequestSwatches(e.DeviceId, e.SwatchIds);
        }

        /// <summary>
        /// Requests for other devices are ignored. A device token that fails to parse is logged,
        /// and no exception reaches the event source.
        /// </summary>
        public void RequestSwatches(String deviceToken, IEnumerable<Uri> swatchIds)
        {
            try
            {
                if (UId.Parse(deviceToken).CompareTo(DeviceId) == 0)
                {
                    RequestLibraryThumbnails(swatchIds);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Creates the fixture on first patch, using the packet's universe and channel without
        /// adjustment. A fixture without a complete personality is given the first mode that
        /// matches its make, name and channel count, then synced, and media libraries are requested
        /// for it.
        /// </summary>
        private void ProcessPatch(FPtcPatch packet)
        {
            var fixtureId = new FixtureId(DeviceId, packet.FixtureIdentifier);
            var fixture = Fixtures.GetFixture(fixtureId);
            if (fixture == null)
            {
                var newDMX = new DmxAssignment((int)packet.Universe, (int)packet.Channel);
                Fixtures.Add(fixtureId, packet.FixtureName, packet.ChannelCount, newDMX.Universe,
                    newDMX.Address);

                fixture = Fixtures.GetFixture(fixtureId);
            }
            if (fixture != null)
            {
                if (fixture.Personality == null || !fixture.Personality.Complete)
                {
                    var root = personalityLibrary.Search.FindFixtureMode(packet.FixtureMake, packet.FixtureName,
                        (int)packet.ChannelCount).FirstOrDefault();
                    if (root == null)
                    {
                        // No matching mode throws out of ProcessPatch, leaving the newly added
                        // fixture without a personality.
                        throw new ApplicationException(string.Format("Unable to find personality for '{0} {1}' with {2} channels.", packet.FixtureMake, packet.FixtureName, packet.ChannelCount));
                    }

                    // The lookup can take time, so disposal is checked again before the fixture is
                    // changed.
                    if (IsDisposed())
                    {
                        return;
                    }

                    Fixtures.SetPersonalityFile(fixtureId,
                        root.Fixture.Path, root.Name, root.Name,
                        personalityLibrary.Mapping);

                    SynchronizeFixture(fixtureId);
                    RequestLibraryInformation();
                }
                // A fixture already placed on the desk (non-zero DeskID) is moved to the new DMX
                // address there as well.
                if (Acw != null && fixture.DeskID != 0 && Acw.Fixtures != null)
                {
                    var token = CreateToken("Repatch Active Fixture");

                    Acw.Fixtures.SetFixtureDmxAddress(token, fixture.DeskID,
                        new DmxAssignment((int)packet.Universe, (int)packet.Channel));
                }
            }
        }

        /// <summary>
        /// Removes the listed fixtures from the local set only; Titan is not updated here.
        /// </summary>
        private void ProcessUnPatch(FPtcUnpatch packet)
        {
            foreach (var i in packet.FixtureIdentifiers)
            {
                ushort index = i;
                var fixtureId = new FixtureId(DeviceId, index);
                Fixtures.Remove(fixtureId);
            }
        }

        private void RequestPatch()
        {
            // Sent through BeginSend directly, without stamping an MSEX version.
            BeginSend(new FPtcSendPatch());
        }

        public override List<string> Tags => new List<string> { "Network", "Media Server" };

        public override string LiveIconLabel => Name;

        public override AcwGraphic UpdateLiveIcon()
        {
            return null;
        }

        #region

        private AutoResetEvent newImage = new AutoResetEvent(false);

        /// <summary>
        /// The comparer makes library ids match by value, which the replace-and-remove logic of the
        /// request queue depends on.
        /// </summary>
        private Dictionary<CitpMsexLibraryId, CitpMsexHeader> libraryInformationQueue =
            new Dictionary<CitpMsexLibraryId, CitpMsexHeader>(new CitpMsexLibraryIdComparer());

        private int layerCount;
        /// <summary>
        /// Swatch ids waiting for a thumbnail reply; guarded by locking on itself, as the timer and
        /// worker both use it.
        /// </summary>
        private HashSet<Uri> thumbnailQueue = new HashSet<Uri>();

        // MSEX Version Negotiation
        private Version serverVersion = global::Citp.Packets.Msex.CitpMsexVersions.Msex10Version;

        /// <summary>
        /// Versions this broker can speak; ProcessServerInformation intersects these with the
        /// server's list.
        /// </summary>
        private List<Version> supportedVersions = new List<Version>
        {
            global::Citp.Packets.Msex.CitpMsexVersions.Msex10Version, global::Citp.Packets.Msex.CitpMsexVersions.Msex11Version,
            global::Citp.Packets.Msex.CitpMsexVersions.Msex12Version
        };

        private AcwClientId panelId = new AcwClientId("Media Server");
        /// <summary>
        /// Time of the last thumbnail batch. MinValue lets the first batch be sent without waiting.
        /// </summary>
        private DateTime lastThumbnailRequest = DateTime.MinValue;
        // List of fixtures
        private ActiveFixtures fixtures = new ActiveFixtures();

        #endregion
    }
}
