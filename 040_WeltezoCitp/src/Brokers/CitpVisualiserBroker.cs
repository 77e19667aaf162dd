/*
 * Bridges a CITP visualiser connection and the Acw console session in both directions. Console
 * fixture, physical-position and editor notifications become CaEx patch, modify, remove and status
 * packets. Packets from the visualiser are dispatched by ProcessPacket to handlers that patch,
 * exchange, move and delete console fixtures, record palettes or cues, feed DMX levels into the
 * panel programmer and fetch live-view images for icons. Synchronize runs on connect, show load,
 * new show, end of show and disconnect: it advertises capabilities, copies the visualiser's patch
 * list into the ActiveFixture store, then enters or leaves the show. DMX line outputs are
 * published as external universe sources, and a self-rearming one-shot timer resends only what
 * changed every 30 seconds. State shared between handlers lives in fields: the programmer id
 * cache, patch list, last universe map, per-group handle cursor and pending image playback id,
 * with lock(this) guarding the session-facing paths.
 */
using Weltezo.Acw;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.Citp.ActiveFixture;
using Weltezo.Citp.DmxFilter;
using Weltezo.Citp.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Personality;
using Citp.Packets;
using Citp.Packets.CaEx;
using Citp.Packets.PInf;
using Citp.Packets.SDmx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using static Weltezo.Citp.Brokers.CitpVisualiserBroker;
using Fixture = Weltezo.Acw.Titan.FixtureInformation;

namespace Weltezo.Citp.Brokers
{
    public class CitpVisualiserBroker : CitpBroker
    {
        /// <summary>
        /// The visualiser's show state as tracked by this broker; ProcessEnterShow sets EnteredShow
        /// once the session has its fixture and notification services, and ProcessLeaveShow sets
        /// NoShow.
        /// </summary>
        protected enum ShowStates
        {
            NoShow,
            EnteringShow,
            EnteredShow,
            LeavingShow,
            Blocking
        }

        /// <summary>
        /// Takes the SDmx channel levels the visualiser sends and applies them for this panel's
        /// programmer; Synchronize clears its cache as the last step of every synchronisation,
        /// whatever the reason.
        /// </summary>
        TitanDmxFilter dmxFilter;

        /// <summary>
        /// Searched by the fixture-type GUID from a visualiser fixture's links to choose console
        /// personalities when the patch list is built, when fixtures are patched or exchanged, and
        /// when ActiveFixture personality links are written.
        /// </summary>
        PersonalityManager personalityLibrary;

        CueRecordingOption[] cueRecordingOptions;
        /// <summary>
        /// Built once on first use and reused for every capabilities message. The choice strings
        /// are what GetRecordCueOptions later matches by substring: "Colour Palette" contains both
        /// "Palette" and "Colour", so choosing it records a palette in the Colours group, and
        /// "Channel" in the Mode option maps to the Dimmer record mode.
        /// </summary>
        private CueRecordingOption[] CueRecordingOptions
        {
            get
            {
                if (cueRecordingOptions == null)
                {
                    cueRecordingOptions = new CueRecordingOption[2];
                    cueRecordingOptions[0].Name = "Type";
                    cueRecordingOptions[0].Help = "Please select Palette and Window group or Cue.";
                    cueRecordingOptions[0].Choices = new List<string> { "Position Palette", "Gobo Palette", "Colour Palette", "Cue" };
                    cueRecordingOptions[1].Name = "Mode";
                    cueRecordingOptions[1].Help = "Record mode";
                    cueRecordingOptions[1].Choices = new List<string> { "Fixture", "Stage", "Channel" };
                }

                return cueRecordingOptions;
            }
        }

        Dictionary<string, AcwHandleLocation> currentHandleLocationByGroup = null;
        /// <summary>
        /// Per-group cursor for the next handle slot to try when a recorded palette, cue or patched
        /// fixture is given a handle. The keys are exactly the group names GetRecordCueOptions
        /// produces plus "Fixtures" used by PatchFixtures, each starting at index 0. The claim
        /// loops write back the index they reach, so later claims skip slots already found
        /// occupied.
        /// </summary>
        private Dictionary<string, AcwHandleLocation> CurrentHandleLocationByGroup
        {
            get
            {
                if (currentHandleLocationByGroup == null)
                {
                    currentHandleLocationByGroup = new Dictionary<string, AcwHandleLocation>();
                    currentHandleLocationByGroup["Positions"] = new AcwHandleLocation("Positions", 0, 0);
                    currentHandleLocationByGroup["Gobos"] = new AcwHandleLocation("Gobos", 0, 0);
                    currentHandleLocationByGroup["Colours"] = new AcwHandleLocation("Colours", 0, 0);
                    currentHandleLocationByGroup["PlaybackWindow"] = new AcwHandleLocation("PlaybackWindow", 0, 0);
                    currentHandleLocationByGroup["Fixtures"] = new AcwHandleLocation("Fixtures", 0, 0);
                }
                return currentHandleLocationByGroup;
            }
        }

        SelectionManager selection;
        /// <summary>
        /// One-shot timer that drives RefreshUniverseExternalSource; created by the first
        /// SendUniverseExternalSource and set to null in Dispose, which stops the refresh callback
        /// from re-arming it.
        /// </summary>
        System.Threading.Timer universeSourcesRefreshTimer = null;

        /// <summary>
        /// Patch lists exchanged with the visualiser are written to this source; BuildPatchList
        /// only builds its trace lines when listeners are attached.
        /// </summary>
        TraceSource citpPatchTrace = new TraceSource("Weltezo.Citp.Patch");
        /// <summary>
        /// Identity of this broker on the console: it tags changes the broker makes, lets the
        /// notification handlers skip their own echoes, and selects the panel programmer used for
        /// recording, clearing and DMX input.
        /// </summary>
        AcwClientId panelId = new AcwClientId("Capture Visualiser");
        /// <summary>
        /// Cached programmer pair, filled lazily by the ProgrammerId getter and reset to Empty by
        /// Synchronize when the panel programmer it names no longer exists on the console.
        /// </summary>
        AcwProgrammerIdPair programmerId = AcwProgrammerIdPair.Empty;

        /// <summary>
        /// Universe sources last published, keyed by console DMX line number;
        /// RefreshUniverseExternalSource diffs a fresh build against it so only new, changed or
        /// removed lines are sent. It stays null until the first SendUniverseExternalSource, so a
        /// refresh does nothing before then.
        /// </summary>
        Dictionary<int, System.Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName>> lastUniverseSources;

        /// <summary>
        /// Running position used by BuildPatchList to number visualiser fixtures from 1 in sorted
        /// order; it is reset at the start of each build.
        /// </summary>
        ushort fixtureIndex = 1;

        Dictionary<Guid, Weltezo.Citp.ActiveFixture.FixtureId> fixtureIdCache = new Dictionary<Guid, Weltezo.Citp.ActiveFixture.FixtureId>();

        /// <summary>
        /// Assigning through the Selection property rather than the field subscribes to
        /// CitpUpdateRequired, so selection changes reach the visualiser from construction onward.
        /// </summary>
        public CitpVisualiserBroker(TcpClient tcp, TitanSessionManager acw, IconManager icons, TitanDmxFilter dmxFilter, PersonalityManager personalities, SelectionManager selection)
            : base(tcp, acw, icons)
        {
            this.dmxFilter = dmxFilter;
            this.personalityLibrary = personalities;
            Selection = selection;
        }

        /// <summary>
        /// Runs under lock(this), the same lock RefreshUniverseExternalSource takes, so an
        /// in-flight refresh completes first; with the timer field null afterwards, a later
        /// callback's finally block finds nothing to re-arm and the refresh chain ends.
        /// </summary>
        public override void Dispose()
        {
            lock (this)
            {
                // Detaches the selection handler and stops the refresh timer before the base class
                // tears the session down.
                Selection = null;
                universeSourcesRefreshTimer?.Dispose();
                universeSourcesRefreshTimer = null;
                base.Dispose();
            }
        }

        /// <summary>
        /// Raised by the selection manager; the send is passed to worker.Invoke rather than done
        /// inline, and SendSelection reads the selection when it runs.
        /// </summary>
        void selection_CurrentSelectionChanged(object sender, EventArgs e)
        {
            worker.Invoke((Action)SendSelection);
        }

        /// <summary>
        /// Turns the free-text "Type" and "Mode" option values of a record request into console
        /// recording parameters. Matching is by substring and only the first option with each name
        /// is read; alias is never changed from None. With no "Type" option the defaults stand:
        /// empty handle type and group, playback type None, all attributes and fixture mode.
        /// </summary>
        static void GetRecordCueOptions(
            CaExRecordCue packet,
            out string handleType,
            out AcwPlaybackType recordType,
            out string group,
            out AcwRecordMask mask,
            out AcwRecordMask force,
            out AcwRecordMask alias,
            out AcwRecordMode recordMode)
        {
            handleType = string.Empty;
            recordType = AcwPlaybackType.None;
            group = string.Empty;
            mask = AcwRecordMask.AllAttributes;
            force = AcwRecordMask.None;
            alias = AcwRecordMask.None;
            recordMode = AcwRecordMode.RecordCueModeFixture;

            RecordCueOption[] options;

            options = packet.Options
                .Where(o => o.Name == "Type")
                .ToArray();

            if (options.Length != 0)
            {
                string value = options[0].Value;
                // Palette is tested before Cue, and any value naming neither is treated as a
                // palette too. Worked example: "Gobo Palette" gives paletteHandle and Palette
                // here, then group Gobos with mask Beam|Gobo and no forced attributes below.
                if (value.Contains("Palette"))
                {
                    handleType = "paletteHandle";
                    recordType = AcwPlaybackType.Palette;
                }
                else if (value.Contains("Cue"))
                {
                    handleType = "cueHandle";
                    recordType = AcwPlaybackType.Cue;
                }
                else
                {
                    handleType = "paletteHandle";
                    recordType = AcwPlaybackType.Palette;
                }

                if (value.Contains("Position"))
                {
                    group = "Positions";
                    mask = AcwRecordMask.Position;
                    force = AcwRecordMask.Position;
                }
                else if (value.Contains("Gobo"))
                {
                    group = "Gobos";
                    mask = AcwRecordMask.Beam | AcwRecordMask.Gobo;
                    force = AcwRecordMask.None;
                }
                else if (value.Contains("Colour"))
                {
                    group = "Colours";
                    mask = AcwRecordMask.Colour;
                    force = AcwRecordMask.Colour;
                }
                else
                {
                    // A bare "Cue" lands here with group PlaybackWindow and all attributes, while
                    // a palette that names no position, gobo or colour goes to Positions. Force is
                    // not set in this branch, so it keeps its None default.
                    group = recordType == AcwPlaybackType.Cue ? "PlaybackWindow" : "Positions";
                    mask = AcwRecordMask.AllAttributes;
                }
            }

            options = packet.Options
                .Where(o => o.Name == "Mode")
                .ToArray();

            if (options.Length != 0)
            {
                // Same substring approach for the mode; "Channel" selects the Dimmer record mode,
                // and anything unrecognised falls back to fixture mode, as does a missing Mode
                // option.
                string value = options[0].Value;
                if (value.Contains("Fixture"))
                {
                    recordMode = AcwRecordMode.RecordCueModeFixture;
                }
                else if (value.Contains("Stage"))
                {
                    recordMode = AcwRecordMode.RecordCueModeStage;
                }
                else if (value.Contains("Channel"))
                {
                    recordMode = AcwRecordMode.Dimmer;
                }
                else
                {
                    recordMode = AcwRecordMode.RecordCueModeFixture;
                }
            }
        }

        /// <summary>
        /// Capabilities and the transform space are sent first whatever the reason, so the
        /// visualiser knows what this end supports before any show traffic; the visualiser's patch
        /// list is then copied to the console on every reason except disconnect.
        /// </summary>
        protected override void Synchronize(SynchonizeReasons reason)
        {
            SendDmxCapabilities();
            SendRecordingCapabilities();
            SendClearingCapabilities();
            SendTransformSpace();

            if (reason != SynchonizeReasons.Disconnect)
            {
                SynchronizePatchListWithTitan();
            }

            // Connect, LoadFinished and NewShow enter the show, drop a cached programmer the
            // console no longer has so ProgrammerId fetches a fresh one, publish universe sources
            // and ask the visualiser for its patch. EndShow and Disconnect only leave the show.
            switch (reason)
            {
                case SynchonizeReasons.Connect:
                case SynchonizeReasons.LoadFinished:
                case SynchonizeReasons.NewShow:
                    {
                        SendEnterShow();

                        if (Acw?.CueLibrary != null)
                        {
                            if (!programmerId.IsEmpty && !Acw.Programmer.DoesPanelProgrammerExist(PanelId))
                            {
                                programmerId = AcwProgrammerIdPair.Empty;
                            }
                        }

                        SendUniverseExternalSource();
                        SendRequestRemotePatch();
                    }
                    break;
                case SynchonizeReasons.EndShow:
                case SynchonizeReasons.Disconnect:
                    {
                        SendLeaveShow();
                    }
                    break;
            }

            // Cleared after every path, so nothing the filter cached earlier outlives this
            // synchronisation.
            dmxFilter.ClearCache();
        }

        /// <summary>
        /// Translates a batch of console fixture changes into visualiser packets. Patches and
        /// exchanges are sent per fixture as they are met, while deletions, identify links and
        /// property edits are collected and sent as at most one packet each after the loop.
        /// Fixtures that no longer resolve on the console are skipped.
        /// </summary>
        protected override void OnFixtureChanged(FixtureChangedEventArgs e)
        {
            FixtureInformation theFixture;

            var deletedFixtures = new List<int>();

            var modifiedFixtures = new List<FixtureInformation>();
            var modifiedProperties = CaExFixtureModify.Modification.None;

            CaExFixtureIdentify identifyPacket = new CaExFixtureIdentify();

            // Changes made by this broker carry PanelId, so skipping them keeps edits that came
            // from the visualiser from being echoed back to it.
            foreach (var data in e.FixtureStates.Items)
            {
                // Ignore our own updates.
                if (data.ClientId == PanelId)
                {
                    continue;
                }

                switch (data.ChangeType)
                {
                    case AcwFixtureChangeType.Patched:
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture == null)
                            {
                                continue;
                            }

                            // A newly patched fixture that already appears in the visualiser's
                            // patch list, matched by ActiveFixtureId, exists on both sides, so
                            // only the link from the visualiser's capture instance id to the
                            // console fixture id is sent; otherwise the fixture is offered to the
                            // visualiser as an addition.
                            var patchEntry = patchList.Where(item => item.Id == theFixture.ActiveFixtureId).FirstOrDefault();
                            if (patchEntry != null)
                            {
                                identifyPacket.FixtureLinks.Add(
                                    new CaExFixtureIdentify.CaptureToFixtureLink()
                                    {
                                        CaptureInstanceId = patchEntry.CaptureId,
                                        FixtureId = data.FixtureId
                                    }
                                );
                            }
                            else
                            {
                                SendPatch(FixtureChanges.Added, new List<FixtureInformation> { theFixture });
                            }

                            continue;
                        }

                    // Deleted ids are only collected here and go out together in one remove packet
                    // after the loop.
                    case AcwFixtureChangeType.Deleted:
                        deletedFixtures.Add(data.FixtureId);
                        continue;

                    // An exchanged fixture is sent at once as a Changed fixture list, carrying its
                    // new model and mode.
                    case AcwFixtureChangeType.Exchanged:
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture == null)
                            {
                                continue;
                            }

                            SendPatch(FixtureChanges.Changed, new List<FixtureInformation> { theFixture });
                            continue;
                        }
                }

                // Change types not handled by the switch above reach here; only property changes
                // go on to the property switch, anything else is dropped.
                if (data.ChangeType != AcwFixtureChangeType.Property)
                {
                    continue;
                }

                // Each recognised property adds its flag to one shared mask, and the whole batch
                // is later sent with that combined mask. Example: a legend change on one fixture
                // and a DMX address change on another in the same batch send both fixtures flagged
                // Patch|Unit.
                switch (data.PropertyId)
                {
                    case "DmxAddress":
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture == null)
                            {
                                continue;
                            }

                            modifiedProperties |= CaExFixtureModify.Modification.Patch;
                            modifiedFixtures.Add(theFixture);
                            continue;
                        }

                    case "Legend":
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture == null)
                            {
                                continue;
                            }

                            modifiedProperties |= CaExFixtureModify.Modification.Unit;
                            modifiedFixtures.Add(theFixture);
                            continue;
                        }

                    case "Notes":
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture == null)
                            {
                                continue;
                            }

                            modifiedProperties |= CaExFixtureModify.Modification.Note;
                            modifiedFixtures.Add(theFixture);
                            continue;
                        }

                    case "UserNumber":
                        {
                            theFixture = Acw.Fixtures.GetFixture(data.FixtureId);
                            if (theFixture != null)
                            {
                                modifiedProperties |= CaExFixtureModify.Modification.Channel;
                                modifiedFixtures.Add(theFixture);
                            }
                        }
                        continue;
                }
            }

            // Sent in this order: identify links, then removals, then modifications.
            if (identifyPacket.FixtureLinks.Any())
            {
                BeginSend(identifyPacket);
            }

            if (deletedFixtures.Count != 0)
            {
                SendUnPatch(deletedFixtures);
            }

            if (modifiedFixtures.Count > 0)
            {
                SendPatchModified(modifiedProperties, modifiedFixtures);
            }
        }

        /// <summary>
        /// Reports which fixtures can be cleared on the visualiser: each fixture in the batch is
        /// marked clearable exactly when it is in the programmer. Nothing is sent for an empty
        /// batch.
        /// </summary>
        protected override void OnEditorStateChanged(EditorStateChangedEventArgs e)
        {
            var C = new CaExFixtureConsoleStatus();

            foreach (var data in e.FixtureStates.Items)
            {
                var item = new CaExFixtureConsoleStatus.FixtureStatus();

                item.FixtureId = (uint)data.FixtureId;
                item.Clearable = data.InProgrammer;

                C.Fixtures.Add(item);
            }

            if (C.Fixtures.Count > 0)
            {
                BeginSend(C);
            }
        }

        /// <summary>
        /// Both physical notifications share ProcessPhysicalChanges; exceptions are logged at Error
        /// level here so they do not escape the notification callback.
        /// </summary>
        protected override void OnPhysicalUpdated(PhysicalUpdatedEventArgs e)
        {
            try
            {
                ProcessPhysicalChanges(e.PhysicalStates);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

        }

        protected override void OnPhysicalCreated(PhysicalCreatedEventArgs e)
        {
            try
            {
                ProcessPhysicalChanges(e.PhysicalStates);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Turns physical-information changes from other clients into one modify packet flagged
        /// Position. Only fixture physical records count; position and orientation property ids are
        /// treated alike, and other property ids are ignored. Runs under lock(this) and does
        /// nothing when the session or its physical store is missing.
        /// </summary>
        protected void ProcessPhysicalChanges(System.Collections.Generic.IEnumerable<PhysicalChangedData> updates)
        {
            lock (this)
            {
                if (Acw != null && Acw.PhysicalInformation != null)
                {
                    var modifiedFixtures = new List<FixtureInformation>();
                    var modifiedProperties = CaExFixtureModify.Modification.None;

                    foreach (var data in updates)
                    {
                        // Ignore our own updates.
                        if (data.ClientId == PanelId)
                        {
                            continue;
                        }

                        PhysicalFixtureInformation physicalFixture = Acw.PhysicalInformation.GetPhysicalInformation(data.Id) as PhysicalFixtureInformation;
                        if (physicalFixture != null)
                        {
                            // The physical record points at its console fixture through
                            // LinkedTitanId; that fixture is what the modify packet describes.
                            FixtureInformation theFixture = Acw.Fixtures.GetFixture(physicalFixture.LinkedTitanId);
                            switch (data.PropertyId)
                            {
                                case "PositionX":
                                case "PositionY":
                                case "PositionZ":
                                    modifiedProperties |= CaExFixtureModify.Modification.Position;
                                    modifiedFixtures.Add(theFixture);
                                    break;

                                case "OrientationX":
                                case "OrientationY":
                                case "OrientationZ":
                                    modifiedProperties |= CaExFixtureModify.Modification.Position;
                                    modifiedFixtures.Add(theFixture);
                                    break;
                            }
                        }
                    }
                    if (modifiedFixtures.Count > 0)
                    {
                        SendPatchModified(modifiedProperties, modifiedFixtures);
                    }
                }
            }
        }


        /// <summary>
        /// Moves the CitpUpdateRequired subscription from the old manager to the new one; assigning
        /// the same instance again does nothing, so the handler is never attached twice to one
        /// manager. Setting null, as Dispose does, only detaches.
        /// </summary>
        public SelectionManager Selection
        {
            get { return selection; }
            set
            {
                if (selection != value)
                {
                    if (selection != null)
                    {
                        selection.CitpUpdateRequired -= selection_CurrentSelectionChanged;
                    }

                    selection = value;

                    if (selection != null)
                    {
                        selection.CitpUpdateRequired += selection_CurrentSelectionChanged;
                    }
                }
            }
        }

        public override AcwClientId PanelId
        {
            get { return panelId; }
        }

        /// <summary>
        /// Dispatches each incoming visualiser packet by its runtime type to the matching handler.
        /// The checks are independent ifs, so a packet whose type matched several checks would run
        /// several handlers. Replies go out through BeginSend inside the handlers, which is why
        /// this always returns null.
        /// </summary>
        public override CitpPacket ProcessPacket(CitpPacket packet)
        {
            if (packet is CaExNack n)
            {
                // Negative acknowledgements are traced with their reason and not otherwise acted
                // on here.
                Trace.WriteLine($"CANack Reason: {n.Reason.ToString()}");
            }

            // We don't care about the PINF packets that CITP sends as the header type may encode as a different type
            if (packet is CitpPInfHeader)
            {
                return null;
            }

            if (packet is CaExFixtureSelection)
            {
                ProcessFixtureSelection(packet as CaExFixtureSelection);
            }

            if (packet is CaExRecordCue)
            {
                ProcessRecordCue(packet as CaExRecordCue);
            }

            if (packet is CaExClearRecorder)
            {
                ProcessClear(packet as CaExClearRecorder);
            }

            if (packet is CaExLiveViewStatus)
            {
                ProcessLiveViewStatus(packet as CaExLiveViewStatus);
            }

            if (packet is CaExLiveViewImage)
            {
                ProcessLiveViewImage(packet as CaExLiveViewImage);
            }

            if (packet is CaExEnterShow)
            {
                ProcessEnterShow(packet as CaExEnterShow);
            }

            if (packet is CaExLeaveShow)
            {
                ProcessLeaveShow(packet as CaExLeaveShow);
            }

            if (packet is CaExFixtureListRequest)
            {
                ProcessFixtureListRequest(packet as CaExFixtureListRequest);
            }

            if (packet is CaExFixtureList)
            {
                ProcessFixtureList(packet as CaExFixtureList);
            }

            if (packet is CaExFixtureRemove)
            {
                ProcessFixtureRemove(packet as CaExFixtureRemove);
            }

            if (packet is CaExFixtureModify)
            {
                ProcessFixtureModify(packet as CaExFixtureModify);
            }

            if (packet is SDmxCapabilities)
            {
                ProcessDmxCapabilities(packet as SDmxCapabilities);
            }
            if (packet is SDmxChannelBlock)
            {
                ProcessChannelBlock(packet as SDmxChannelBlock);
            }

            if (packet is SDmxChannelList)
            {
                ProcessChannelList(packet as SDmxChannelList);
            }

            return null;
        }

        /// <summary>
        /// Lazily resolves the panel's live programmer the first time it is needed while a cue
        /// library is present, then keeps returning the cache. Without a cue library, or if the
        /// lookup yields Empty, the cached value comes back unchanged, so callers must handle
        /// Empty, as ProcessClear and the DMX handlers do.
        /// </summary>
        public AcwProgrammerIdPair ProgrammerId
        {
            get
            {
                if (Acw?.CueLibrary != null)
                {
                    if (programmerId.IsEmpty)
                    {
                        var panelProgrammers = Acw.Programmer.GetPanelProgrammerPlaybacks(PanelId);

                        programmerId = panelProgrammers.LiveProgrammer;
                    }
                }
                return programmerId;
            }
        }

        /// <summary>
        /// Advertises recording as available with the Type and Mode options, so the visualiser
        /// offers exactly the choices GetRecordCueOptions understands.
        /// </summary>
        private void SendRecordingCapabilities()
        {
            CaExSetCueRecordingCapabilities c = new CaExSetCueRecordingCapabilities();

            c.Availability = true;
            c.Options.AddRange(CueRecordingOptions);

            BeginSend(c);
        }

        /// <summary>
        /// Tells the visualiser that clearing of everything is supported; the resulting
        /// CaExClearRecorder request is handled by ProcessClear.
        /// </summary>
        private void SendClearingCapabilities()
        {
            CaExSetRecorderClearingCapabilities c = new CaExSetRecorderClearingCapabilities();

            c.Availability = RecorderClearingAvailability.Everything;

            BeginSend(c);
        }

        /// <summary>
        /// Publishes every console DMX line as an external universe source plus a name, records
        /// that map as the baseline for later diffs, and arms the timer for one run 30 seconds
        /// later. Calling it again replaces the baseline and restarts the 30-second wait.
        /// </summary>
        void SendUniverseExternalSource()
        {
            var newSources = BuildUniverseInformation();

            foreach (var source in newSources)
            {
                BeginSend(source.Value.Item1);
                BeginSend(source.Value.Item2);
            }

            lastUniverseSources = newSources;

            if (universeSourcesRefreshTimer == null)
            {
                universeSourcesRefreshTimer = new System.Threading.Timer(RefreshUniverseExternalSource);
            }

            // A zero period makes System.Threading.Timer fire only once;
            // RefreshUniverseExternalSource re-arms it after finishing, so runs never overlap.
            universeSourcesRefreshTimer.Change(
                TimeSpan.FromSeconds(30),
                TimeSpan.Zero);
        }

        /// <summary>
        /// Timer callback that republishes only what changed since the last publish. A line is
        /// resent when it is new or its connection string or name differs; a line that disappeared
        /// is cleared by sending an empty source and an empty name. If anything was sent, the
        /// visualiser is asked for its patch again.
        /// </summary>
        private void RefreshUniverseExternalSource(object state)
        {
            lock (this)
            {
                try
                {
                    if (lastUniverseSources != null)
                    {
                        bool hasChange = false;
                        var tempSources = BuildUniverseInformation();

                        // Starts with every previously published line and removes each line still
                        // present, so whatever remains was removed from the console.
                        HashSet<int> removedOutputs = new HashSet<int>(lastUniverseSources.Keys);

                        foreach (var source in tempSources)
                        {
                            removedOutputs.Remove(source.Key);

                            bool addSource = false;
                            Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName> sourceValue;
                            if (lastUniverseSources.TryGetValue(source.Key, out sourceValue))
                            {
                                if (source.Value.Item1.ConnectionString != sourceValue.Item1.ConnectionString ||
                                    source.Value.Item2.UniverseName != sourceValue.Item2.UniverseName)
                                {
                                    addSource = true;
                                }
                            }
                            else
                            {
                                addSource = true;
                            }

                            if(addSource)
                            {
                                BeginSend(source.Value.Item1);
                                BeginSend(source.Value.Item2);

                                hasChange = true;
                            }
                        }

                        foreach (int id in removedOutputs)
                        {
                            BeginSend(new SDmxSetExternalUniverseSource()
                            {
                                UniverseIndex = (byte)id
                            });

                            BeginSend(new SDmxUniverseName
                            {
                                UniverseIndex = (byte)id,
                                UniverseName = string.Empty
                            });

                            hasChange = true;
                        }

                        // The fresh build becomes the baseline even when nothing changed.
                        lastUniverseSources = tempSources;

                        if(hasChange)
                        {
                            SendRequestRemotePatch();
                        }
                    }
                }
                catch (CommunicationException)
                {
                    // Broker will exit so no need to be notified of this.
                }
                finally
                {
                    // Re-armed in finally, so a failing refresh still runs again in 30 seconds;
                    // after Dispose the field is null and the chain stops.
                    universeSourcesRefreshTimer?.Change(
                        TimeSpan.FromSeconds(30),
                        TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Maps each console DMX line number to the pair of packets describing it. Output ports of
        /// all DFE nodes are gathered first, keyed by their DMX line; only ArtNet and sACN outputs
        /// yield a connection string. Returns an empty map when the session or its DMX service is
        /// missing. Monitor locks are re-entrant, so taking lock(this) while the refresh callback
        /// already holds it does not block.
        /// </summary>
        Dictionary<int, Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName>> BuildUniverseInformation()
        {
            Dictionary<int, Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName>> info = new Dictionary<int, Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName>>();

            lock (this)
            {
                if (Acw != null && Acw.Dmx != null)
                {
                    var availableOutputs = new Dictionary<int, Tuple<DmxNodeInformation, string>>();

                    foreach (var node in Acw.Dmx.DfeNodes)
                    {
                        var dmxNodes = Acw.Dmx.GetDmxNodes(node.Id, filter: AcwDmxNodeFilter.Outputs);
                        if (dmxNodes != null)
                        {
                            foreach (var port in dmxNodes)
                            {
                                string connectionString = string.Empty;

                                switch (port.Type)
                                {
                                    case DmxNodeTypes.ArtNet:
                                        {
                                            var nodeUniverse = port.Properties.FirstOrDefault(item => item.PropertyId == DmxNodeProperties.Universe);
                                            // ArtNet universe values are split into quotient and
                                            // remainder by 16. Example: universe value 35 gives
                                            // "ArtNet/2/3/1".
                                            connectionString = $"ArtNet/{(int)nodeUniverse.Value / 16}/{(int)nodeUniverse.Value % 16}/1";
                                        }
                                        break;

                                    case DmxNodeTypes.SacnOutput:
                                        {
                                            var nodeUniverse = port.Properties.FirstOrDefault(item => item.PropertyId == DmxNodeProperties.Universe);
                                            connectionString = $"BSRE1.31/{(int)nodeUniverse.Value}/1";
                                        }
                                        break;
                                }

                                if (!string.IsNullOrEmpty(connectionString))
                                {
                                    if (port.Type == DmxNodeTypes.SacnOutput ||
                                        !availableOutputs.ContainsKey(port.DmxLine))
                                    {
                                        availableOutputs[port.DmxLine] = new Tuple<DmxNodeInformation, string>(port, connectionString);
                                    }
                                }
                            }
                        }
                    }

                    // Every console line gets an entry even without an output, which is what lets
                    // RefreshUniverseExternalSource tell a removed line from an unrouted one; the
                    // universe index is the line number narrowed to a byte.
                    foreach (var line in Acw.Dmx.Lines)
                    {
                        SDmxSetExternalUniverseSource source = new SDmxSetExternalUniverseSource()
                        {
                            UniverseIndex = (byte)line.Number
                        };

                        SDmxUniverseName universeName = new SDmxUniverseName()
                        {
                            UniverseIndex = (byte)line.Number
                        };

                        Tuple<DmxNodeInformation, string> portInfo;
                        if (availableOutputs.TryGetValue(line.Number, out portInfo))
                        {
                            source.ConnectionString = portInfo.Item2;
                            universeName.UniverseName = "Weltezo Titan " + portInfo.Item1.Name;
                        }
                        else
                        {
                            universeName.UniverseName = $"Weltezo Titan Line {(line.Number + 1).ToString()} (No Output!)";
                        }
                        info.Add(line.Number, new Tuple<SDmxSetExternalUniverseSource, SDmxUniverseName>(source, universeName));
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Sends the current console selection as a full replacement list; ids of zero or below are
        /// dropped before the conversion to unsigned ids.
        /// </summary>
        void SendSelection()
        {
            var elements = new List<uint>();

            foreach (var item in selection.ConsoleSelection)
            {
                if (item > 0)
                {
                    elements.Add((uint)item);
                }
            }

            CaExFixtureSelection c = new CaExFixtureSelection()
            {
                FixtureIds = elements
            };

            BeginSend(c);
        }

        /// <summary>
        /// Mirrors a visualiser selection into the selection manager, converting each unsigned id
        /// to int.
        /// </summary>
        void ProcessFixtureSelection(CaExFixtureSelection packet)
        {
            var ids = new List<int>();

            foreach (var item in packet.FixtureIds)
            {
                ids.Add((int)item);
            }

            selection.UpdateCitpSelection(ids);
        }

        /// <summary>
        /// Handles a record request from the visualiser: reads the options, records a palette or
        /// cue from this panel's programmer under one transaction token, gives it a handle in the
        /// group's grid, then asks for a live-view image that ProcessLiveViewImage sets as the new
        /// playback's icon. Nothing happens when the session is missing.
        /// </summary>
        private void ProcessRecordCue(CaExRecordCue packet)
        {
            if (Acw != null)
            {
                string handleType;
                AcwPlaybackType recordType;
                string group;
                AcwRecordMask mask;
                AcwRecordMask force;
                AcwRecordMask alias;
                AcwRecordMode recordMode;

                GetRecordCueOptions(
                    packet,
                    out handleType,
                    out recordType,
                    out group,
                    out mask,
                    out force,
                    out alias,
                    out recordMode);

                AcwTransactionToken token = null;

                int playbackId = 0;

                // Palettes go through GuessRecordPaletteMode with the same masks, so the palette
                // mode follows the attributes chosen by the Type option; cues use the record mode
                // from the Mode option instead.
                if (recordType == AcwPlaybackType.Palette)
                {
                    // Determine the type of palette that is to be recorded for this group of attributes
                    var paletteMode = Acw.Programmer.GuessRecordPaletteMode(
                            mask,
                        force,
                        alias,
                        ProgrammerId);


                    token = CreateScriptToken("Record Palette");
                    playbackId = Acw.Palettes.CreatePalette(token, paletteMode, ProgrammerId, mask, force, alias, false, false);
                }
                else
                {
                    token = CreateScriptToken("Record Cue");
                    playbackId = Acw.CueLibrary.StorePlayback(token, ProgrammerId, recordType, recordMode, mask, force, alias, false, PanelId);
                }

                // Tries slots upward from the group's saved index until a claim succeeds, saving
                // each advance. Example: with slots 0 to 2 of Colours taken, claims at 0, 1 and 2
                // fail, 3 succeeds, and 3 stays saved for the next recording. At index 500 the
                // loop ends without claiming any slot.
                while (CurrentHandleLocationByGroup[group].Index < 500)
                {
                    var handle = new AcwHandle(
                        CurrentHandleLocationByGroup[group],
                        new AcwHandleDimensions(1, 1),
                        handleType,
                        playbackId,
                        new Dictionary<string, string>());

                    if (Acw.Handles.TryClaimHandle(token, handle, Acw.ShowSectionName, PanelId))
                    {
                        break;
                    }

                    CurrentHandleLocationByGroup[group] = new AcwHandleLocation(
                        group, 0, CurrentHandleLocationByGroup[group].Index + 1);
                }

                // Requested after the handle claim; only one playback id is pending at a time, so
                // a second recording before the image arrives takes over the pending slot.
                RequestStageImage(playbackId);
            }
        }

        /// <summary>
        /// Clears this panel's programmer on the console when one is known; reading ProgrammerId
        /// may resolve it first. With Empty nothing is cleared.
        /// </summary>
        void ProcessClear(CaExClearRecorder packet)
        {
            if (ProgrammerId != AcwProgrammerIdPair.Empty)
            {
                var clearOptions = new ClearOptions()
                {
                    ProgrammerIds = ProgrammerId
                };

                Acw.Programmer.ClearProgrammer(clearOptions, PanelId);
            }
        }

        ShowStates remoteShowState;

        protected ShowStates RemoteShowState
        {
            get { return remoteShowState; }
            set
            {
                if (remoteShowState != value)
                {
                    remoteShowState = value;
                }
            }
        }

        public string RemoteShowName { get; set; }

        /// <summary>
        /// Sends the enter-show message with a fixed name string.
        /// </summary>
        protected void SendEnterShow()
        {
            var C = new CaExEnterShow();

            C.Name = "Show Test";

            BeginSend(C);
        }

        protected void SendLeaveShow()
        {
            var C = new CaExLeaveShow();
            BeginSend(C);
        }

        /// <summary>
        /// When the visualiser enters a show and the session has its fixture, notification and
        /// physical services, the state is marked entered, universe sources are published again and
        /// the visualiser's patch is requested, all under lock(this).
        /// </summary>
        void ProcessEnterShow(CaExEnterShow packet)
        {
            lock (this)
            {
                if (Acw != null && Acw.Fixtures != null && Acw.FixtureNotifications != null && Acw.PhysicalNotifications != null)
                {
                    RemoteShowState = ShowStates.EnteredShow;

                    SendUniverseExternalSource();
                    SendRequestRemotePatch();
                }
            }
        }

        /// <summary>
        /// Marks the visualiser as out of a show when the fixture services are present, then calls
        /// ClearRemotePatch.
        /// </summary>
        void ProcessLeaveShow(CaExLeaveShow packet)
        {
            if (Acw != null && Acw.Fixtures != null && Acw.FixtureNotifications != null)
            {
                RemoteShowState = ShowStates.NoShow;
                ClearRemotePatch();
            }
        }

        /// <summary>
        /// Answers a visualiser request for the console patch with every console fixture; SendPatch
        /// narrows them to top-level DMX fixtures and sends nothing if none remain.
        /// </summary>
        void ProcessFixtureListRequest(CaExFixtureListRequest packet)
        {
            if (Acw != null && Acw.Fixtures != null && Acw.FixtureNotifications != null)
            {
                SendPatch(FixtureChanges.All, Acw.Fixtures.Fixtures);
            }
        }

        /// <summary>
        /// The visualiser's own patch as last received in a full list. BuildPatchList locks the
        /// list object being replaced, and SynchronizePatchListWithTitan locks the current one
        /// while copying it to the console.
        /// </summary>
        List<Weltezo.Acw.Titan.ActiveFixtureInformation> patchList = new List<ActiveFixtureInformation>();

        /// <summary>
        /// Routes a fixture list by its type: a full list replaces patchList and schedules its copy
        /// to the console, additions are patched on the console, and changes become fixture
        /// exchanges. Any other type is ignored, as is every list when the fixture services are
        /// missing.
        /// </summary>
        void ProcessFixtureList(CaExFixtureList packet)
        {
            if (Acw != null && Acw.Fixtures != null && Acw.FixtureNotifications != null)
            {
                switch (packet.Type)
                {
                    default:
                        return;

                    case FixtureChanges.All:
                        {
                            // patchList is replaced before the copy is scheduled, so the copy
                            // works from the new list.
                            patchList = BuildPatchList(packet.Fixtures);
                            worker.Invoke((Action)SynchronizePatchListWithTitan);
                        }
                        return;

                    case FixtureChanges.Added:
                        {
                            PatchFixtures(packet.Fixtures);
                        }
                        return;

                    case FixtureChanges.Changed:
                        {
                            ExchangeFixtures(packet.Fixtures);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Unpatched visualiser fixtures become Parked; patched ones keep their universe and
        /// address as sent.
        /// </summary>
        DmxAssignment BuildDmxAssignment(CaExFixtureList.FixtureInformation fixture)
        {
            if (!fixture.IsPatched)
            {
                return DmxAssignment.Parked;
            }

            return new DmxAssignment(fixture.DMXUniverse, fixture.DMXAddress);
        }

        /// <summary>
        /// Converts the visualiser's full fixture list into ActiveFixture records in ascending
        /// channel order, ties broken by DMX address because LINQ OrderBy is stable. Fixtures
        /// without both a type link and a mode link are left out but still consume an index, so
        /// every fixture keeps the number of its sorted position. Trace lines are written only when
        /// listeners exist.
        /// </summary>
        List<ActiveFixtureInformation> BuildPatchList(IEnumerable<CaExFixtureList.FixtureInformation> fixtures)
        {
            lock (patchList)
            {
                var newList = new List<ActiveFixtureInformation>();

                fixtureIndex = 1;
                foreach (var fixture in fixtures.OrderBy(item => item.DMXAddress).OrderBy(item => item.Channel))
                {
                    DmxAssignment dmxAssignment = BuildDmxAssignment(fixture);
                    var fixtureType = fixture.Links.Where(item => item.Type == FixtureLinkType.FixtureIdentifier).FirstOrDefault(); // Fixture type
                    var fixtureMode = fixture.Links.Where(item => item.Type == FixtureLinkType.ModeIdentifier).FirstOrDefault(); // Fixture mode
                    var fixtureLink = fixture.Links.Where(item => item.Type == FixtureLinkType.UniqueIdentifier).FirstOrDefault(); // Unique ID

                    if (fixtureType != null && fixtureMode != null)
                    {
                        // The id combines DeviceId with the zero-padded index, plus the unique-id
                        // GUID when one was sent. Example: the seventh fixture with a unique id
                        // gets DeviceId, "0007" and the GUID joined by colons; without one,
                        // FixtureId builds it from DeviceId and 7.
                        var tFixture = new ActiveFixtureInformation
                        {
                            Id = fixtureLink != null ?
                                $"{DeviceId.ToString()}:{fixtureIndex.ToString("0000")}:{fixtureLink.ValueAsGuid().ToString()}" :
                                new Weltezo.Citp.ActiveFixture.FixtureId(DeviceId, fixtureIndex).ToString(),
                            DeskId = (int)fixture.FixtureId,
                            UserNumber = new AcwUserNumber((int)fixture.Channel),
                            Legend = fixture.Unit,
                            Name = fixture.FixtureName,
                            Manufacturer = fixture.ManufacturerName,
                            ModeName = fixture.ModeName,
                            DmxAddress = dmxAssignment,
                            DmxChannelCount = (int)fixture.ChannelCount,
                            HasPersonality = true,
                            Location = new PhysicalFixtureInformation
                            {
                                PositionX = fixture.Position.X,
                                PositionY = fixture.Position.Y,
                                PositionZ = fixture.Position.Z,
                                OrientationX = fixture.Angle.X.RadiansToDegrees(),
                                OrientationY = fixture.Angle.Y.RadiansToDegrees(),
                                OrientationZ = fixture.Angle.Z.RadiansToDegrees()
                            }
                        };

                        // A dimmer falls back to the fixed generic key only when the library has
                        // no personality for its type GUID; every other fixture keeps the type and
                        // mode GUIDs it was sent with.
                        if (fixture.IsDimmer && !personalityLibrary.Search.FindFixture(fixtureType.ValueAsGuid()).Any())
                        {
                            // Generic dimmer and we don't have the personality installed -> use a full Atla Base generic so moving U or V down will light the channel.Keep it as a dimmer fixture.
                            tFixture.AtlaBaseId = new AtlaBaseKey
                            {
                                TypeId = new Guid("{44E255CD-69E0-4737-9F14-0CB5623F92CF}"),
                                ModeId = new Guid("{F756254F-65BB-42CA-A594-04D1C611DC34}")
                            };
                        }
                        else
                        {
                            tFixture.AtlaBaseId = new AtlaBaseKey
                            {
                                TypeId = fixtureType.ValueAsGuid(),
                                ModeId = fixtureMode.ValueAsGuid()
                            };
                        }

                        // CaptureId is set only when a unique-id link exists; OnFixtureChanged
                        // uses it to link this visualiser fixture to a newly patched console
                        // fixture.
                        if (fixtureLink != null)
                        {
                            tFixture.CaptureId = fixtureLink.ValueAsGuid();
                        }
                        newList.Add(tFixture);
                    }
                    fixtureIndex++;
                }

                if (citpPatchTrace.Listeners.Count > 0)
                {
                    citpPatchTrace.TraceInformation("Start: Patch List from Titan");
                    foreach (var item in newList)
                    {
                        citpPatchTrace.TraceInformation($"{item.Name},TitanId={item.DeskId},CaptureId={item.CaptureId},Address={item.DmxAddress.ToString()}");
                    }
                    citpPatchTrace.TraceInformation("Start: Patch List from Titan");
                }

                return newList;
            }
        }

        /// <summary>
        /// Finds the personality mode for a visualiser fixture: the first library fixture matching
        /// the type GUID, then its mode matching the mode GUID, or failing that the first mode with
        /// the same channel count. Returns false with a null mode when either link is missing, no
        /// fixture matches or no mode fits.
        /// </summary>
        private bool TryFindPersonality(CaExFixtureList.FixtureInformation fixture, out Personality.Library.PersonalityLibraryIndex.Mode modeMatch)
        {
            var fixtureLink = fixture.Links.Where(item => item.Type == FixtureLinkType.FixtureIdentifier).FirstOrDefault(); // Fixture Type
            var modeLink = fixture.Links.Where(item => item.Type == FixtureLinkType.ModeIdentifier).FirstOrDefault(); // Fixture Mode

            if (fixtureLink != null && modeLink != null)
            {
                var match = personalityLibrary.Search.FindFixture(fixtureLink.ValueAsGuid()).FirstOrDefault();
                if (match != null)
                {
                    modeMatch = match.Modes.Where(item => item.AtlaBaseModeId == modeLink.ValueAsGuid()).FirstOrDefault();
                    if (modeMatch == null)
                    {
                        modeMatch = match.Modes.Where(item => item.ChannelCount == fixture.ChannelCount).FirstOrDefault();
                    }
                    return modeMatch != null;
                }
            }

            modeMatch = null;
            return false;
        }


        /// <summary>
        /// Patches visualiser additions on the console. A fixture with id 0, or an id the console
        /// does not know, is new; any other is already on the console and only its position and
        /// orientation are stored. New fixtures found in the library get a patch, a physical
        /// record, a fixture handle and an identify link; new fixtures with no matching personality
        /// or mode are skipped.
        /// </summary>
        void PatchFixtures(IEnumerable<CaExFixtureList.FixtureInformation> fixtures)
        {
            var identifyPacket = new CaExFixtureIdentify();

            var newFixtures = fixtures.Where(item => item.FixtureId == 0 || Acw.Fixtures.DoesFixtureExist((int)item.FixtureId) == FixtureExists.False);
            var updateFixtures = fixtures.Except(newFixtures).ToList();

            foreach (var fixture in newFixtures)
            {
                { // Find the appropriate mode of the personality that matches the Atla Base link information. Fallback to the channel count mode if one is not found.
                    var fixtureLink = fixture.Links.Where(item => item.Type == FixtureLinkType.FixtureIdentifier).FirstOrDefault(); // Fixture Type
                    var modeLink = fixture.Links.Where(item => item.Type == FixtureLinkType.ModeIdentifier).FirstOrDefault(); // Fixture Mode
                    var uniqueIdLink = fixture.Links.Where(item => item.Type == FixtureLinkType.UniqueIdentifier).FirstOrDefault(); // Fixture Id

                    if (fixtureLink != null && modeLink != null)
                    {
                        var person = personalityLibrary.Search.FindFixture(fixtureLink.ValueAsGuid()).FirstOrDefault();
                        if (person != null)
                        {
                            var modeMatch = person.Modes.Where(item => item.AtlaBaseModeId == modeLink.ValueAsGuid()).FirstOrDefault();
                            if (modeMatch == null)
                            {
                                modeMatch = person.Modes.Where(item => item.ChannelCount == fixture.ChannelCount).FirstOrDefault();
                            }

                            if (modeMatch != null)
                            {
                                DmxAssignment dmxAssignment = DmxAssignment.Parked;
                                DmxAssignment dmxEndAssignment = DmxAssignment.Parked;

                                // For a patched fixture the range from its start to the assignment
                                // one channel count further on is checked first. Example: universe
                                // 1 address 10 with 16 channels checks from address 10 to the
                                // assignment 16 channels later. If any console fixture occupies
                                // that range the fixture goes to ProcessObstructingFixtures and is
                                // not patched here.
                                if (fixture.IsPatched)
                                {
                                    dmxAssignment = new DmxAssignment(fixture.DMXUniverse, fixture.DMXAddress);
                                    dmxEndAssignment = dmxAssignment + (int)fixture.ChannelCount;

                                    var fixturesToBeObscured = Acw.Fixtures.DmxRangeUsage(dmxAssignment, dmxEndAssignment, true);
                                    if (fixturesToBeObscured.Count > 0)
                                    {
                                        ProcessObstructingFixtures(fixturesToBeObscured, fixture);
                                        continue;
                                    }
                                }

                                // Each new fixture gets its own token, used for its patch, its
                                // physical record and its handle claim.
                                AcwTransactionToken acwToken = CreateToken("CITP: Patch Fixture");
                                int fixtureId = Acw.Fixtures.PatchFixture(
                                    acwToken,
                                    modeMatch.Fixture.Manufacturer,
                                    modeMatch.Fixture.Model,
                                    modeMatch.Name,
                                    dmxAssignment,
                                    new AcwUserNumber((int)fixture.Channel));

                                // The console assigns the fixture id, so the link back to the
                                // visualiser's unique id can only be reported after patching; all
                                // links go out in one identify packet at the end.
                                if (uniqueIdLink != null)
                                {
                                    identifyPacket.FixtureLinks.Add(
                                        new CaExFixtureIdentify.CaptureToFixtureLink()
                                        {
                                            CaptureInstanceId = uniqueIdLink.ValueAsGuid(),
                                            FixtureId = fixtureId
                                        }
                                    );
                                }

                                var position = new PhysicalFixtureInformation()
                                {
                                    LinkedTitanId = fixtureId,
                                    PositionX = fixture.Position.X,
                                    PositionY = fixture.Position.Y,
                                    PositionZ = fixture.Position.Z,
                                    OrientationX = fixture.Angle.X.RadiansToDegrees(),
                                    OrientationY = fixture.Angle.Y.RadiansToDegrees(),
                                    OrientationZ = fixture.Angle.Z.RadiansToDegrees()
                                };
                                Acw.PhysicalInformation.StoreInformation(acwToken, position);

                                var fixtureHandleGroup = "Fixtures";

                                // Same claim walk as ProcessRecordCue, in the Fixtures group with
                                // fixtureHandle handles, stopping at index 500.
                                while (CurrentHandleLocationByGroup[fixtureHandleGroup].Index < 500)
                                {
                                    var handle = new AcwHandle(
                                        CurrentHandleLocationByGroup[fixtureHandleGroup],
                                        new AcwHandleDimensions(1, 1),
                                        "fixtureHandle",
                                        fixtureId,
                                        new Dictionary<string, string>());

                                    if (Acw.Handles.TryClaimHandle(acwToken, handle, Acw.ShowSectionName, PanelId))
                                    {
                                        break;
                                    }

                                    CurrentHandleLocationByGroup[fixtureHandleGroup] = new AcwHandleLocation(
                                        fixtureHandleGroup, 0, CurrentHandleLocationByGroup[fixtureHandleGroup].Index + 1);
                                }
                            }
                        }
                    }
                }
            }

            // Existing fixtures share one token; only their physical records are written, with no
            // repatch.
            if (updateFixtures.Any())
            {
                AcwTransactionToken token = CreateToken("CITP: Move Fixture");

                foreach (var fixture in updateFixtures)
                {
                    var position = new PhysicalFixtureInformation()
                    {
                        LinkedTitanId = (int)fixture.FixtureId,
                        PositionX = fixture.Position.X,
                        PositionY = fixture.Position.Y,
                        PositionZ = fixture.Position.Z,
                        OrientationX = fixture.Angle.X.RadiansToDegrees(),
                        OrientationY = fixture.Angle.Y.RadiansToDegrees(),
                        OrientationZ = fixture.Angle.Z.RadiansToDegrees()
                    };
                    Acw.PhysicalInformation.StoreInformation(token, position);
                }
            }

            if (identifyPacket.FixtureLinks.Count > 0)
            {
                BeginSend(identifyPacket);
            }
        }

        /// <summary>
        /// Compares visualiser fixtures that carry a console id with the console: ids the console
        /// does not have are sent back as removals, and fixtures whose console address differs from
        /// the visualiser's get the console's patch re-sent. Ids that do not come out positive
        /// after the cast to int are ignored.
        /// </summary>
        void RepairFixturePatch(IEnumerable<CaExFixtureList.FixtureInformation> fixtures)
        {
            var removeIds = new List<int>();
            var changeFixtures = new List<FixtureInformation>();

            foreach (var fixture in fixtures)
            {
                int fixtureId = (int)fixture.FixtureId;

                if (fixtureId > 0)
                {
                    if (Acw.Fixtures.DoesFixtureExist(fixtureId) != FixtureExists.True)
                    {
                        removeIds.Add(fixtureId);
                    }
                    else
                    {
                        var theFixture = Acw.Fixtures.GetFixture(fixtureId);
                        DmxAssignment dmxAssignment = new DmxAssignment(fixture.DMXUniverse, fixture.DMXAddress);
                        if (theFixture.DmxAddress != dmxAssignment)
                        {
                            changeFixtures.Add(theFixture);
                        }
                    }
                }
            }

            if (removeIds.Count > 0)
            {
                SendUnPatch(removeIds);
            }

            if (changeFixtures.Count > 0)
            {
                SendPatchModified(CaExFixtureModify.Modification.Patch, changeFixtures);
            }
        }

        void ProcessObstructingFixtures(IEnumerable<int> fixtureIds, CaExFixtureList.FixtureInformation citpFixture)
        {
        }

        /// <summary>
        /// Exchanges visualiser changes on the console one mode group at a time, all under one
        /// token. Fixtures are grouped by their mode link; within a group, fixtures with a console
        /// id are mapped to their target DMX assignments, and the group is exchanged to the
        /// personality mode found for its first member.
        /// </summary>
        void ExchangeFixtures(IEnumerable<CaExFixtureList.FixtureInformation> fixtures)
        {
            try // Because FixtureManager exceptions don't get output by the BrokerManager
            {
                if (Acw.Fixtures != null)
                {
                    AcwTransactionToken token = CreateToken("CITP: Exchange Fixture");

                    foreach (var modeGroup in fixtures.GroupBy(item => item.Links.Where(modeLink => modeLink.Type == FixtureLinkType.ModeIdentifier).FirstOrDefault()))
                    {
                        // Convert.ToInt32 throws OverflowException for ids above int.MaxValue; the
                        // catch below logs that like any other failure.
                        var linkedIds = modeGroup.Where(item => item.FixtureId != 0).ToDictionary(item => Convert.ToInt32(item.FixtureId), item => BuildDmxAssignment(item));

                        // A group whose first fixture is a dimmer, or matches no personality, is
                        // left unchanged.
                        if (!modeGroup.First().IsDimmer &&
                            TryFindPersonality(modeGroup.First(), out Personality.Library.PersonalityLibraryIndex.Mode modeMatch))
                        {
                            Acw.Fixtures.ExchangeFixtures(token, linkedIds,
                                modeMatch.Fixture.Manufacturer,
                                modeMatch.Fixture.Model,
                                modeMatch.Name,
                                false);
                        }
                    };
                }
            }
            catch (Exception E)
            {
                ExceptionManager.LogException(E, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Deletes on the console the fixtures the visualiser removed, in one transaction;
        /// failures, including ids too large for int, are logged.
        /// </summary>
        void ProcessFixtureRemove(CaExFixtureRemove packet)
        {
            try // Because FixtureManager exceptions don't get output by the BrokerManager
            {
                if (Acw.Fixtures != null && Acw.FixtureNotifications != null)
                {
                    AcwTransactionToken token = CreateToken("CITP: Delete Fixture");
                    Acw.Fixtures.DeleteFixtures(token, packet.FixtureIds.Select(i => Convert.ToInt32(i)));
                }
            }
            catch (Exception E)
            {
                ExceptionManager.LogException(E, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Applies visualiser edits to console fixtures. Legends, notes and new position records
        /// are written immediately with their own tokens; repatches, user numbers and updates to
        /// existing positions are collected and applied in one call each after the loop. A fixture
        /// id equal to uint.MaxValue is skipped.
        /// </summary>
        void ProcessFixtureModify(CaExFixtureModify packet)
        {
            if (Acw.Fixtures != null && Acw.FixtureNotifications != null)
            {
                var modifiedFixturesPatch = new Dictionary<int, DmxAssignment>();
                var modifiedFixturesUserNumbers = new Dictionary<int, AcwUserNumber>();
                var modifiedFixturesPositions = new List<UpdateStoreInfoProperty>();

                foreach (var fixture in packet.Fixtures)
                {
                    if (fixture.FixtureId == uint.MaxValue)
                    {
                        continue;
                    }

                    var changes = fixture.ChangedFields;

                    // ChangedFields is matched as a whole value, so only a single flag is acted
                    // on; Patch|Unit is listed explicitly to do nothing, and any other combination
                    // also passes through untouched.
                    switch (changes)
                    {
                        case CaExFixtureModify.Modification.Patch | CaExFixtureModify.Modification.Unit:
                            break;

                        case CaExFixtureModify.Modification.Channel:
                            {
                                var acwUserNo = new AcwUserNumber((int)fixture.Channel);
                                // Dictionary.Add throws ArgumentException if one packet repeats a
                                // fixture id for this kind of change.
                                modifiedFixturesUserNumbers.Add((int)fixture.FixtureId, acwUserNo);
                            }
                            break;

                        case CaExFixtureModify.Modification.Unit:
                            {
                                AcwTransactionToken token = CreateToken("CITP: Fixture Legend");

                                Acw.Fixtures.SetFixtureLegend(token, (int)fixture.FixtureId, fixture.Unit);
                            }
                            break;

                        case CaExFixtureModify.Modification.Note:
                            {
                                AcwTransactionToken token = CreateToken("CITP: Fixture Notes");

                                Acw.Fixtures.SetFixtureNotes(token, (int)fixture.FixtureId, fixture.Note);
                            }
                            break;

                        case CaExFixtureModify.Modification.Patch:
                            {
                                // An unpatched fixture is parked; a patched one gets the universe
                                // and address from the packet.
                                var acwDmxAddress = fixture.Patched ? new DmxAssignment(fixture.DMXUniverse, fixture.DMXAddress) : DmxAssignment.Parked;

                                modifiedFixturesPatch.Add((int)fixture.FixtureId, acwDmxAddress);
                            }
                            break;

                        case CaExFixtureModify.Modification.Position:
                            {
                                // Looks for the fixture's physical record by LinkedTitanId. An
                                // existing record gets six property updates with angles through
                                // RadiansToDegrees; otherwise a complete record is created right
                                // away.
                                var fixturePosition = Acw.PhysicalInformation.GetAllPhysicalInformation()
                                    .Where(item => item is PhysicalFixtureInformation)
                                    .Cast<PhysicalFixtureInformation>()
                                    .Where(item => item.LinkedTitanId == fixture.FixtureId)
                                    .FirstOrDefault();

                                if (fixturePosition != null)
                                {
                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "PositionX", (double)fixture.Position.X));
                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "PositionY", (double)fixture.Position.Y));
                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "PositionZ", (double)fixture.Position.Z));

                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "OrientationX", ((double)fixture.Angle.X).RadiansToDegrees()));
                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "OrientationY", ((double)fixture.Angle.Y).RadiansToDegrees()));
                                    modifiedFixturesPositions.Add(new UpdateStoreInfoProperty(fixturePosition.Id, "OrientationZ", ((double)fixture.Angle.Z).RadiansToDegrees()));
                                }
                                else
                                {
                                    AcwTransactionToken token = CreateToken("CITP: Create Position");
                                    var position = new PhysicalFixtureInformation()
                                    {
                                        LinkedTitanId = (int)fixture.FixtureId,
                                        PositionX = fixture.Position.X,
                                        PositionY = fixture.Position.Y,
                                        PositionZ = fixture.Position.Z,
                                        OrientationX = fixture.Angle.X.RadiansToDegrees(),
                                        OrientationY = fixture.Angle.Y.RadiansToDegrees(),
                                        OrientationZ = fixture.Angle.Z.RadiansToDegrees()
                                    };
                                    Acw.PhysicalInformation.StoreInformation(token, position);
                                }
                            }
                            break;
                    }
                }

                // Batched changes are applied in this order: repatch, then user numbers, then
                // positions, each under its own token.
                if (modifiedFixturesPatch.Count > 0)
                {
                    AcwTransactionToken token = CreateToken("CITP: Repatch Fixtures");

                    Acw.Fixtures.RepatchFixtures(token, modifiedFixturesPatch);
                }

                if (modifiedFixturesUserNumbers.Count > 0)
                {
                    AcwTransactionToken token = CreateToken("CITP: User Numbers");

                    Acw.Fixtures.SetFixtureUserNumbers(token, modifiedFixturesUserNumbers);
                }

                if (modifiedFixturesPositions.Count > 0)
                {
                    AcwTransactionToken token = CreateToken("CITP: Position");

                    Acw.PhysicalInformation.UpdatePhysicalInfoProperties(token, modifiedFixturesPositions);
                }
            }
        }

        /// <summary>
        /// Playback waiting for a live-view image to use as its icon; 0 means none.
        /// </summary>
        int pendingImagePlaybackId = 0;

        /// <summary>
        /// Starts the image exchange: the status reply reaches ProcessLiveViewStatus, which
        /// requests the image.
        /// </summary>
        void RequestStageImage(int playbackId)
        {
            pendingImagePlaybackId = playbackId;
            BeginSend(new CaExGetLiveViewStatus());
        }

        /// <summary>
        /// Requests a 160 by 90 JPEG live-view image from the camera position and focus the
        /// visualiser just reported, unless it reports no live view, in which case no image follows
        /// and the pending playback keeps waiting.
        /// </summary>
        void ProcessLiveViewStatus(CaExLiveViewStatus packet)
        {
            if (packet.Availability != LiveViewAvailability.None)
            {
                var C = new CaExGetLiveViewImage();

                C.Format = LiveViewImageFormat.JPEG;
                C.Width = 160;
                C.Height = 90;
                C.CameraPositionX = packet.CameraPositionX;
                C.CameraPositionY = packet.CameraPositionY;
                C.CameraPositionZ = packet.CameraPositionZ;
                C.CameraFocusX = packet.CameraFocusX;
                C.CameraFocusY = packet.CameraFocusY;
                C.CameraFocusZ = packet.CameraFocusZ;

                BeginSend(C);
            }
        }

        AcwGraphic liveViewGraphic;

        /// <summary>
        /// Stores the received image as the current live-view graphic and wakes UpdateLiveIcon. A
        /// JPEG is converted to PNG; any other format leaves the graphic without data. If a
        /// recorded playback is waiting, an icon is created from the graphic and set as that
        /// playback's icon id, and the wait is cleared.
        /// </summary>
        void ProcessLiveViewImage(CaExLiveViewImage packet)
        {
            liveViewGraphic = new AcwGraphic();

            if (packet.Format == LiveViewImageFormat.JPEG)
            {
                liveViewGraphic.Data = JpegToPng(packet.Data);
            }

            liveViewChanged.Set();
            if (pendingImagePlaybackId != 0)
            {
                // Set the icon
                AcwTransactionToken token = CreateToken("Set Legend from Capture image");

                int iconId = Acw.Icons.CreateIconFromGraphic(token, liveViewGraphic);
                Acw.CueLibrary.SetPlaybackPropertyValue(token, pendingImagePlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.IconId, iconId));

                pendingImagePlaybackId = 0;
            }
        }

        /// <summary>
        /// Decodes the JPEG bytes with System.Drawing and re-encodes them as PNG into memory.
        /// </summary>
        byte[] JpegToPng(byte[] data)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var jpg = Bitmap.FromStream(new MemoryStream(data)))
                {
                    jpg.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    return memoryStream.GetBuffer();
                }
            }
        }

        /// <summary>
        /// Advertises DMX output and input, both external universe source variants and channel
        /// change support.
        /// </summary>
        protected void SendDmxCapabilities()
        {
            var C = new SDmxCapabilities();

            C.Capabilities.Add(DmxCapabilities.DmxOutput);
            C.Capabilities.Add(DmxCapabilities.DmxInput);
            C.Capabilities.Add(DmxCapabilities.Deprecated_External_Universe_Source);
            C.Capabilities.Add(DmxCapabilities.External_Universe_Source);
            C.Capabilities.Add(DmxCapabilities.DmxChannel_Changes);

            BeginSend(C);
        }

        /// <summary>
        /// A visualiser that lists the deprecated external universe source capability gets the
        /// universe sources again, which also restarts the 30-second refresh wait.
        /// </summary>
        void ProcessDmxCapabilities(SDmxCapabilities packet)
        {
            if (packet.Capabilities.Contains(DmxCapabilities.Deprecated_External_Universe_Source))
            {
                SendUniverseExternalSource();
            }
        }

        /// <summary>
        /// Feeds a block of consecutive channel levels, starting at the given universe and first
        /// channel, into the DMX filter for this panel's programmer. Throws when no programmer can
        /// be obtained while a cue library exists; without a cue library the block is dropped.
        /// </summary>
        void ProcessChannelBlock(SDmxChannelBlock packet)
        {
            if (Acw?.CueLibrary != null)
            {
                if (ProgrammerId.IsEmpty)
                {
                    throw new InvalidOperationException("Unable to obtain a valid Titan programmer ID");
                }

                dmxFilter.SetDmxBlock(ProgrammerId, PanelId, new DmxAssignment(packet.UniverseIndex, packet.FirstChannel), packet.ChannelLevels);    
            }
        }

        /// <summary>
        /// Same as ProcessChannelBlock for scattered channels; levels are keyed by universe and
        /// channel, so a channel listed twice keeps the later level.
        /// </summary>
        void ProcessChannelList(SDmxChannelList packet)
        {
            if (Acw?.CueLibrary != null)
            {
                if (ProgrammerId.IsEmpty)
                {
                    throw new InvalidOperationException("Unable to obtain a valid Titan programmer ID");
                }

                Dictionary<DmxAssignment, byte> channels = new Dictionary<DmxAssignment, byte>();

                foreach (SDmxChannelList.ChannelLevel level in packet.ChannelLevels)
                {
                    channels[new DmxAssignment(level.UniverseIndex, level.Channel)] = level.Level;
                }

                dmxFilter.SetDmxFromList(ProgrammerId, PanelId, channels);
            }
        }

        /// <summary>
        /// Tells the visualiser that fixture positions and angles are exchanged in world space.
        /// </summary>
        public void SendTransformSpace()
        {
            var c = new CaExSetFixtureTransformationSpace()
            {
                TransformationSpace = TransformSpaces.World
            };

            BeginSend(c);
        }

        /// <summary>
        /// Asks the visualiser for its fixture list; the reply is handled by ProcessFixtureList.
        /// </summary>
        public void SendRequestRemotePatch()
        {
            BeginSend(new CaExFixtureListRequest());
        }

        /// <summary>
        /// Describes console fixtures to the visualiser as a fixture list of the given change type.
        /// Only fixtures with SuperId 0 whose address goes to DMX are included; nothing is sent
        /// when none remain or the session is missing.
        /// </summary>
        public void SendPatch(FixtureChanges change, IEnumerable<FixtureInformation> fixtures)
        {
            var packet = new CaExFixtureList();
            packet.Type = change;

            if (Acw != null)
            {
                var physicalInfos = Acw.PhysicalInformation.GetAllPhysicalInformation()
                                        .Where(item => item is PhysicalFixtureInformation)
                                        .Cast<PhysicalFixtureInformation>();

                foreach (var fixture in fixtures)
                {
                    if (fixture.SuperId == 0 && fixture.DmxAddress.Output == ControlOutputSink.Dmx)
                    {
                        AcwFixtureModelModeInformation modelMode = Acw.Fixtures.GetFixtureModelModeInfo(fixture.FixtureModelModeId.ModelModeId);

                        // Parked fixtures are sent as not patched with universe and address 0.
                        var fixInfo = new CaExFixtureList.FixtureInformation()
                        {
                            FixtureId = (uint)fixture.Id,
                            ManufacturerName = modelMode.Manufacturer,
                            FixtureName = modelMode.Model,
                            ModeName = modelMode.Mode,
                            ChannelCount = (ushort)modelMode.ChannelCount,
                            IsDimmer = modelMode.IsDimmer,
                            IsPatched = !fixture.DmxAddress.IsParked(),
                            DMXUniverse = (byte)(fixture.DmxAddress.IsParked() ? 0 : fixture.DmxAddress.Universe),
                            DMXAddress = (ushort)(fixture.DmxAddress.IsParked() ? 0 : fixture.DmxAddress.Address),
                            Unit = fixture.Legend,
                            Channel = (ushort)fixture.UserNumber.Primary,
                            Note = fixture.Notes
                        };

                        fixInfo.Links.Add(new FixtureLink(FixtureLinkType.FixtureIdentifier, modelMode.AtlaBase.TypeId));
                        fixInfo.Links.Add(new FixtureLink(FixtureLinkType.ModeIdentifier, modelMode.AtlaBase.ModeId));
                        // The unique id is recovered from the ActiveFixtureId only when it splits
                        // into exactly four colon-separated parts and the last parses as a GUID;
                        // otherwise Guid.Empty is sent.
                        Guid uniqueId = Guid.Empty;
                        var parts = fixture.ActiveFixtureId.Split(':');
                        if (parts.Length == 4)
                        {
                            Guid.TryParse(parts[3], out uniqueId);
                        }
                        fixInfo.Links.Add(new FixtureLink(FixtureLinkType.UniqueIdentifier, uniqueId));

                        // Position and angle are included only when a physical record links to the
                        // fixture; angles pass through DegreesToRadians, mirroring the inbound
                        // RadiansToDegrees.
                        var position = physicalInfos.Where(i => i.LinkedTitanId == fixture.Id).FirstOrDefault();
                        if (position != null)
                        {
                            fixInfo.Position = new Coordinate()
                            {
                                X = (float)position.PositionX,
                                Y = (float)position.PositionY,
                                Z = (float)position.PositionZ
                            };

                            fixInfo.Angle = new Coordinate()
                            {
                                X = (float)position.OrientationX.DegreesToRadians(),
                                Y = (float)position.OrientationY.DegreesToRadians(),
                                Z = (float)position.OrientationZ.DegreesToRadians()
                            };
                        }

                        packet.Fixtures.Add(fixInfo);
                    }
                }

                if (packet.Fixtures.Count > 0)
                {
                    BeginSend(packet);
                }
            }
        }

        /// <summary>
        /// Sends the removal even for an empty list; ids are converted to uint.
        /// </summary>
        public void SendUnPatch(List<int> fixtureIds)
        {
            CaExFixtureRemove packet = new CaExFixtureRemove();
            packet.FixtureIds.AddRange(fixtureIds.Select(item => (uint)item).ToList());

            BeginSend(packet);
        }

        /// <summary>
        /// Like SendPatch but as a modify packet: the same change mask goes on every fixture, only
        /// the DMX output check filters, and position data is added when a physical record exists.
        /// </summary>
        public void SendPatchModified(CaExFixtureModify.Modification change, IEnumerable<FixtureInformation> fixtures)
        {
            if (Acw != null)
            {
                var packet = new CaExFixtureModify();

                var physicalInfos = Acw.PhysicalInformation.GetAllPhysicalInformation()
                    .Where(item => item is PhysicalFixtureInformation)
                    .Cast<PhysicalFixtureInformation>();

                foreach (var fixture in fixtures)
                {
                    if (fixture.DmxAddress.Output == ControlOutputSink.Dmx)
                    {
                        var fixChange = new CaExFixtureModify.FixtureChange
                        {
                            FixtureId = (uint)fixture.Id,
                            ChangedFields = change,
                            Patched = !fixture.DmxAddress.IsParked(),
                            DMXUniverse = (byte)(fixture.DmxAddress.IsParked() ? 0 : fixture.DmxAddress.Universe),
                            DMXAddress = (ushort)(fixture.DmxAddress.IsParked() ? 0 : fixture.DmxAddress.Address),
                            Unit = fixture.Legend,
                            Channel = (ushort)fixture.UserNumber.Primary,
                            Note = fixture.Notes
                        };

                        var position = physicalInfos.Where(i => i.LinkedTitanId == fixture.Id).FirstOrDefault();
                        if (position != null)
                        {
                            fixChange.Position = new Coordinate()
                            {
                                X = (float)position.PositionX,
                                Y = (float)position.PositionY,
                                Z = (float)position.PositionZ
                            };

                            fixChange.Angle = new Coordinate()
                            {
                                X = (float)position.OrientationX.DegreesToRadians(),
                                Y = (float)position.OrientationY.DegreesToRadians(),
                                Z = (float)position.OrientationZ.DegreesToRadians()
                            };
                        }

                        packet.Fixtures.Add(fixChange);
                    }
                }

                if (packet.Fixtures.Count > 0)
                {
                    BeginSend(packet);
                }
            }
        }

        public void SendConsoleStatus()
        {

        }

        private void ClearRemotePatch()
        {

        }

        public override List<String> Tags
        {
            get { return new List<String> { "Network", "Visualiser" }; }
        }

        public override string LiveIconLabel
        {
            get { return Name; }
        }

        /// <summary>
        /// Fetches a fresh live-view image synchronously: resets the event, starts the status and
        /// image exchange, and blocks up to 2000 ms for ProcessLiveViewImage to signal. On timeout
        /// the previously stored graphic, or null if none has arrived, is returned. If a recording
        /// is pending, the image that arrives also becomes its icon.
        /// </summary>
        public override AcwGraphic UpdateLiveIcon()
        {
            liveViewChanged.Reset();
            BeginSend(new CaExGetLiveViewStatus());
            liveViewChanged.WaitOne(2000);

            return liveViewGraphic;
        }

        /// <summary>
        /// Auto-reset, so each received image releases at most one waiting UpdateLiveIcon call.
        /// </summary>
        AutoResetEvent liveViewChanged = new AutoResetEvent(false);
        AutoResetEvent newImage = new AutoResetEvent(false);

        /// <summary>
        /// Rebuilds this visualiser's fixture set in the ActiveFixture store from patchList. The
        /// device record is written and its fixtures cleared before the list is re-added, so
        /// fixtures gone from the visualiser do not linger. Needs the session, its ActiveFixture
        /// service and an endpoint; otherwise nothing happens.
        /// </summary>
        void SynchronizePatchListWithTitan()
        {
            // Copies the patch list as seen by the visualiser to Titan.
            try
            {
                lock (this)
                {
                    if (Acw != null && Acw.ActiveFixture != null && Endpoint != null)
                    {
                        lock (patchList)
                        {
                            Acw.ActiveFixture.NewDevice(new ActiveFixtureDeviceInformation()
                            {
                                Id = DeviceId.ToString(),
                                Name = Name,
                                IpAddress = Endpoint.Address.ToString(),
                                DeviceType = ActiveFixtureDeviceType.Visualizer
                            });

                            Acw.ActiveFixture.ClearDeviceFixtures(DeviceId.ToString());

                            citpPatchTrace.TraceInformation("Start: Patch List from Visualiser");
                            foreach (var fixture in patchList)
                            {
                                citpPatchTrace.TraceInformation($"{fixture.Name},TitanId={fixture.DeskId},CaptureId={fixture.CaptureId},Address={fixture.DmxAddress.ToString()}");

                                // Each fixture is added first, then its location if it has one,
                                // then its personality link.
                                Acw.ActiveFixture.NewDeviceFixture(fixture);

                                if (fixture.Location != null)
                                {
                                    Acw.ActiveFixture.UpdateFixtureLocation(fixture.Id, fixture.Location);
                                }

                                // Now the personality Library
                                var pers = personalityLibrary.Search.FindFixtureMode(fixture.AtlaBaseId.TypeId, fixture.AtlaBaseId.ModeId).FirstOrDefault();
                                // With a library mode for the type and mode GUIDs, the personality
                                // file is loaded and the matching mode moved to the front before
                                // linking by the personality's company, name and mode name;
                                // otherwise the names the visualiser reported are used.
                                if (pers != null)
                                {
                                    var personality = new Personality.Fixture();
                                    personality.Load(pers.Fixture.Path);

                                    var mode = personality.Modes.Where(item => item.AtlaBaseMode.ModeID == fixture.AtlaBaseId.ModeId).First();
                                    if (personality.Modes.Count > 1 && mode != personality.Modes.First())
                                    {
                                        personality.Modes.Move(mode, 0);
                                    }

                                    Acw.ActiveFixture.UpdateFixturePersonalityLink(fixture.Id, personality.Company, personality.Name, mode.Name);
                                }
                                else
                                {
                                    Acw.ActiveFixture.UpdateFixturePersonalityLink(fixture.Id, fixture.Manufacturer, fixture.Name, fixture.ModeName);
                                }
                            }
                            citpPatchTrace.TraceInformation("End: Patch List from Visualiser");
                        }
                    }
                }
            }
            catch (ObjectDisposedException ode)
            {
                // We've probably been disconnected and the handle released
                ExceptionManager.LogException(ode, TraceEventType.Information);
            }
            catch (TimeoutException te)
            {
                // The message took too long to get there
                ExceptionManager.LogException(te, TraceEventType.Information);
            }
            catch (CommunicationException ce)
            {
                // The connection is broken
                ExceptionManager.LogException(ce, TraceEventType.Information);
            }
        }
    }
}
