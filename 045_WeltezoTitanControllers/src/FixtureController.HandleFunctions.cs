/*
 * Maps the generic handle operations (copy, move, notes, legend, icon, halo, user numbers and info
 * lookup) onto the fixture id carried by each FixtureHandle, and forwards them to TitanFixtures,
 * Patch, TitanSurfaces and handleController. Read-side members go through GetFixtureInfo, which
 * reads the cached FixtureStateInfo held by the InfoController base, and return empty or zero
 * values when no info is cached. The info-item lifecycle overrides add or remove ids in
 * controlsChangedFilter under controlsChangedFilterLock, then schedule a deferred re-subscription
 * for fixture change, edit and delete events. They also start or stop live video swatch streams.
 * UpdateInfoItemMarshalled refetches a fixture, and it removes the cached item when the service
 * reports that the fixture no longer exists.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Session;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        /// <summary>
        /// Non-fixture handles are skipped, and the rest are copied in one CopyFixtures call that
        /// returns a map from source id to new id. For example, fixture handles for 5 and 7 plus a
        /// non-fixture handle give fixtureIds [5, 7]; if the map is {5→20}, only one handle is
        /// created, for fixture 20, at destGroup/destPage using the source's destination index.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            // Only FixtureHandle entries are kept here, so the second loop can cast
            // srcHandle.Handle without checking it again.
            List<HandleAndDestinationIndex> correctedHandles = new List<HandleAndDestinationIndex>();
            List<int> fixtureIds = new List<int>();
            foreach (var srcHandle in srcHandles)
            {
                FixtureHandle fixtureHandle = srcHandle.Handle as FixtureHandle;
                if (fixtureHandle != null)
                {
                    fixtureIds.Add(fixtureHandle.FixtureId);
                    correctedHandles.Add(srcHandle);
                }
            }

            try
            {
                Dictionary<int, int> newFixtures = TitanFixtures.CopyFixtures(token, fixtureIds, copyLegend);

                // New handles are claimed while holding the TitanIdToHandleMap lock, so other code
                // that locks the same map waits until all copied handles are claimed.
                lock (TitanIdToHandleMap)
                {
                    foreach (var srcHandle in correctedHandles)
                    {
                        int newFixtureId;
                        // A source id that is absent from the returned map gets no destination
                        // handle, and no error is raised for it.
                        if (newFixtures.TryGetValue(((FixtureHandle)srcHandle.Handle).FixtureId, out newFixtureId))
                        {
                            var fixtureHandle = new FixtureHandle(destGroup, destPage, srcHandle.DestinationIndex, newFixtureId);

                            handleController.ClaimHandle(token, fixtureHandle);

                            // The source handle's properties are applied only after the new handle
                            // has been claimed through handleController.
                            fixtureHandle.CopyProperties(srcHandle.Handle);
                        }
                    }
                }
            }
            catch (FaultException<TitanException> e)
            {
                // Only FaultException<TitanException> is rewrapped as a menu error report with a
                // fixed message; other exceptions propagate unchanged.
                throw new ObvolinMenuErrorReportException("Unable to copy Fixtures.", e);
            }
        }

        /// <summary>
        /// The handle is moved first, and FixtureMoved is then raised with the same handle object.
        /// srcHandle must be a FixtureHandle for the event argument to be built.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);

            if (FixtureMoved != null)
                FixtureMoved(this, new FixtureHandleEventArgs((FixtureHandle)srcHandle));
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }

        /// <summary>
        /// The allowed group list is read from the provider on every access and is never cached, so
        /// a changed "Global.FixtureHandleGroups" value applies on the next check.
        /// </summary>
        private string AllowedHandleGroups
        {
            get { return Provider.GetPropertyString("Global.FixtureHandleGroups"); }
        }
        /// <summary>
        /// The handle argument is ignored. The group is allowed only if it exactly matches one
        /// entry of the list produced by ActionParameter.SplitStringList.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            var groups = ActionParameter.SplitStringList(AllowedHandleGroups, true);
            return groups.Contains(group);
        }

        /// <summary>
        /// The notes are written to the service by fixture id. This method does not touch the
        /// cached FixtureStateInfo that GetNotes reads.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            TitanFixtures.SetFixtureNotes(token, fixtureHandle.FixtureId, newNotes);
        }
        /// <summary>
        /// An empty string is returned when no info or FixtureInfo is cached, so a fixture with no
        /// notes looks the same as one that is not cached.
        /// </summary>
        public string GetNotes(Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;

            FixtureStateInfo info = GetFixtureInfo(fixtureHandle.FixtureId);
            if (info != null && info.FixtureInfo != null)
                return info.FixtureInfo.Notes;
            else
                return string.Empty;
        }

        /// <summary>
        /// Like SetNotes, this writes through TitanFixtures and leaves the cached info that
        /// GetLegend reads unchanged.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            TitanFixtures.SetFixtureLegend(token, fixtureHandle.FixtureId, newLegend);
        }
        public string GetLegend(Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;

            FixtureStateInfo info = GetFixtureInfo(fixtureHandle.FixtureId);
            if (info != null && info.FixtureInfo != null)
                return info.FixtureInfo.Legend;
            else
                return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            TitanFixtures.SetFixtureIcon(token, fixtureHandle.FixtureId, iconId);
        }
        /// <summary>
        /// 0 is returned when no info is cached, so callers cannot tell a missing fixture from one
        /// whose icon id is 0.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;

            FixtureStateInfo info = GetFixtureInfo(fixtureHandle.FixtureId);
            if (info != null && info.FixtureInfo != null)
                return info.FixtureInfo.IconId;
            else
                return 0;
        }

        /// <summary>
        /// The colour is stored as the fixture's own halo in the service; GetHaloColour combines it
        /// later with a fallback colour.
        /// </summary>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            TitanFixtures.SetFixtureHalo(token, fixtureHandle.FixtureId, newHalo);
        }
        /// <summary>
        /// The fixture's own halo is combined with a fallback colour. If the fixture has a surface
        /// layer key, the fallback is that surface's halo colour; otherwise it is the patch's type
        /// colour, keyed by manufacturer and model joined with a space (manufacturer X and model Y
        /// give "X Y"). GetDisplayHalo chooses between the two according to haloView.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;

            FixtureStateInfo info = GetFixtureInfo(fixtureHandle.FixtureId);
            // FixtureModelModeInfo must also be present; without it Empty is returned, even if a
            // halo was set.
            if (info != null && info.FixtureInfo != null && info.FixtureModelModeInfo != null)
            {
                AcwColour fixtureHalo = AcwColour.Empty;

                if (info.SurfaceLayerKey.IsEmpty)
                {
                    // fixture has no surface, so we use the fixtures default halo colour
                    if (Patch != null)
                        fixtureHalo = Patch.GetFixtureTypeColour(string.Format("{0} {1}", info.Manufacturer, info.Model));
                }
                else
                {
                    // get layer colour from surface
                    fixtureHalo = TitanSurfaces.GetSurfaceHaloColour(info.SurfaceLayerKey.SurfaceId);
                }

                return HandleHaloExtensionMethods.GetDisplayHalo(haloView, info.FixtureInfo.Halo, fixtureHalo);
            }
            return AcwColour.Empty;
        }

        /// <summary>
        /// These options are used only by the single-argument GetInfo overload.
        /// </summary>
        public GetInfoOptions InfoOptions { get; set; }

        public StateInfo GetInfo(Handle handle)
        {
            return GetInfo(handle, InfoOptions);
        }

        public StateInfo GetInfo(Handle handle, GetInfoOptions options)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            return GetInfoItem(fixtureHandle.FixtureId, options);
        }
        /// <summary>
        /// Clients are registered against the fixture id, so handles that carry the same fixture id
        /// share one registration key in the base controller.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            RegisterInfoClient(client, fixtureHandle.FixtureId);
        }
        public void DeRegisterInfoClient(object client, Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            DeRegisterInfoClient(client, fixtureHandle.FixtureId);
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            return GetUserNumberFromFixtureId(fixtureHandle.FixtureId);
        }

        /// <summary>
        /// The 0 fallback converts to AcwUserNumber, so a fixture with no cached info reports user
        /// number 0.
        /// </summary>
        public AcwUserNumber GetUserNumberFromFixtureId(int fixtureId)
        {
            FixtureStateInfo info = GetFixtureInfo(fixtureId);
            if (info != null && info.FixtureInfo != null)
                return info.FixtureInfo.UserNumber;
            else
                return 0;
        }

        /// <summary>
        /// Returns false whenever TitanFixtures is null. The handle's own current number counts as
        /// free, so re-entering a fixture's existing number passes. A non-fixture handle skips that
        /// check and goes straight to the service lookup.
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            if (TitanFixtures != null)
            {
                // need to allow the users own number
                FixtureHandle fixtureHandle = handle as FixtureHandle;
                if (fixtureHandle != null)
                {
                    // The handle's own Info property is used here instead of GetFixtureInfo.
                    FixtureStateInfo info = fixtureHandle.Info;
                    if (info != null && info.FixtureInfo != null && info.FixtureInfo.UserNumber == userNumber)
                        return true;
                }

                // check for existing fixtures of the same number
                return !TitanFixtures.DoesUserNumberExist(userNumber);
            }
            return false;
        }

        /// <summary>
        /// The handle is ignored; the service chooses the next available number counting from
        /// start.
        /// </summary>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return TitanFixtures.GetNextAvailableFixtureNumber(start);
        }

        public bool CanSetUserNumber
        {
            get { return true; }
        }
        /// <summary>
        /// A single number is set through Patch, while SetUserNumbers sends a prepared id-to-number
        /// map through TitanFixtures and does not use its handles argument.
        /// </summary>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            FixtureHandle fixtureHandle = (FixtureHandle)handle;
            Patch.SetFixtureUserNumber(token, fixtureHandle.FixtureId, userNumber);
        }
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            TitanFixtures.SetFixtureUserNumbers(token, idToUserNumber);
        }
        /// <summary>
        /// Each handle's info comes from GetInfo with the current InfoOptions and is cast to
        /// FixtureStateInfo. Handles without info are skipped, and a repeated fixture id keeps the
        /// last number seen. The result has the same shape as the map that SetUserNumbers takes.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            Dictionary<int, AcwUserNumber> idToUserNumber = new Dictionary<int, AcwUserNumber>();

            foreach (var info in from h in handles
                                 let hi = (FixtureStateInfo)GetInfo(h)
                                 where hi != null && hi.FixtureInfo != null
                                 select hi)
            {
                idToUserNumber[info.FixtureInfo.Id] = info.FixtureInfo.UserNumber;
            }
            return idToUserNumber;
        }
        /// <summary>
        /// Every handle in both sequences must be a FixtureHandle, or the cast throws. start is
        /// passed by ref so that the service's updated value is returned to the caller.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            var titanIds = from h in handles
                           select ((FixtureHandle)h).FixtureId;
            var titanIdsToIngore = new HashSet<int>(from h in handlesToIgnore
                                                               select ((FixtureHandle)h).FixtureId);

            return TitanFixtures.GetSequentialUserNumberMapping(titanIds, titanIdsToIngore, ref start, first);
        }

        /// <summary>
        /// handleType is ignored. Null entries are dropped, and so are handles in the "Unassigned"
        /// group unless includeUnassignedHandles is true. The query is evaluated only when
        /// enumerated, so it reflects the map at that time.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return
                from fixtureHandle in TitanIdToHandleMap.AllHandles
                where fixtureHandle != null && (fixtureHandle.Group != "Unassigned" || includeUnassignedHandles)
                select fixtureHandle;
        }
        /// <summary>
        /// Returns null when the patch has no fixture with that user number.
        /// </summary>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            var fixture = Patch.GetFixtureByUserNumber(userNumber);
            if (fixture != null)
            {
                return GetFixtureHandle(fixture.Id);
            }
            return null;
        }
        public Handle GetHandleFromId(int id)
        {
            return GetFixtureHandle(id);
        }

        /// <summary>
        /// For each handle with cached info, the cell ids whose user numbers fall inside
        /// fixtureRange are collected and sorted by user number. Each fixture's list is appended in
        /// turn, so the order of the handles is kept. Handles without info contribute nothing.
        /// </summary>
        public IEnumerable<int> GetFixtureSubfixtures(IEnumerable<FixtureHandle> fixtureHandles, FixtureRange<int> fixtureRange, bool retainNoCellMasters)
        {
            List<int> fixtureIds = new List<int>();
            foreach (FixtureHandle fixtureHandle in fixtureHandles)
            {
                FixtureStateInfo stateInfo = GetFixtureInfo(fixtureHandle.FixtureId);
                if (stateInfo != null && stateInfo.FixtureInfo != null)
                {
                    List<int> cellIds = new List<int>();
                    foreach (var pair in (from cellId in stateInfo.FixtureInfo.Cells.Keys
                                          let cellUserNumber = GetUserNumberFromFixtureId(cellId)
                                          select new { Id = cellId, UserNumber = cellUserNumber }).Where(c => FixtureRange<int>.ContainsUserNumber(fixtureRange, c.UserNumber)).OrderBy(c => c.UserNumber))
                    {
                        cellIds.Add(pair.Id);
                    }

                    // Padding happens only when the fixture has no cells at all. A fixture whose
                    // cells all fall outside the range contributes nothing.
                    if (stateInfo.FixtureInfo.Cells.Count == 0)
                    {
                        if (retainNoCellMasters)
                            cellIds.Add(fixtureHandle.FixtureId);      // pad master with no cells with itself (keeps consistancy for info+edit)
                    }

                    // The reversal is applied per fixture after sorting, so kept cells A, B, C (in
                    // user number order) come out as C, B, A when StartIndex is greater than
                    // EndIndex.
                    if (fixtureRange.StartIndex > fixtureRange.EndIndex)
                        cellIds.Reverse();

                    fixtureIds.AddRange(cellIds);
                }
            }
            return fixtureIds;
        }

        /// <summary>
        /// A cell is kept only if its user number has at least two parts and its second part is in
        /// cellUserNumbers. For example, with {2, 4}, cells whose second part is 2 or 4 are kept
        /// and single-part numbers are dropped. This overload never reverses the order.
        /// </summary>
        public IEnumerable<int> GetFixtureSubfixtures(IEnumerable<FixtureHandle> fixtureHandles, HashSet<int> cellUserNumbers, bool retainNoCellMasters)
        {
            List<int> fixtureIds = new List<int>();
            foreach (FixtureHandle fixtureHandle in fixtureHandles)
            {
                FixtureStateInfo stateInfo = GetFixtureInfo(fixtureHandle.FixtureId);
                if (stateInfo != null && stateInfo.FixtureInfo != null)
                {
                    List<int> cellIds = new List<int>();
                    foreach (var pair in (from cellId in stateInfo.FixtureInfo.Cells.Keys
                                          let cellUserNumber = GetUserNumberFromFixtureId(cellId)
                                          select new { Id = cellId, UserNumber = cellUserNumber }).Where(c => c.UserNumber.Length >= 2 && cellUserNumbers.Contains(c.UserNumber[1])).OrderBy(c => c.UserNumber))
                    {
                        cellIds.Add(pair.Id);
                    }

                    if (stateInfo.FixtureInfo.Cells.Count == 0)
                    {
                        if (retainNoCellMasters)
                            cellIds.Add(fixtureHandle.FixtureId);      // pad master with no cells with itself (keeps consistancy for info+edit)
                    }

                    fixtureIds.AddRange(cellIds);
                }
            }
            return fixtureIds;
        }

        /// <summary>
        /// A null or empty list returns an empty list without calling handleController. Ids with no
        /// handle are dropped. The rest are sorted by UserNumber and passed to QuickAssign, and the
        /// same sorted list is returned.
        /// </summary>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            List<Handle> assignedHandles = new List<Handle>();
            if (titanIds == null || !titanIds.Any())
                return assignedHandles;

            foreach (int id in titanIds)
            {
                var fixture = GetFixtureHandle(id);
                if (fixture != null)
                {
                    assignedHandles.Add(fixture);
                }
            }

            if (assignedHandles.Any())
            {
                assignedHandles = assignedHandles.OrderBy(x => x.UserNumber).ToList();
                handleController.QuickAssign(assignedHandles, unassigned);
            }
            return assignedHandles;
        }

        /// <summary>
        /// Fixture handles cannot be turned into another handle type; every call throws
        /// NotSupportedException.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

        protected override bool PollRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Every getter in this file uses these default flags, IgnoreForceAsyncUpdate combined with
        /// GetOnStaleDoesNotTriggerAsyncUpdate.
        /// </summary>
        public FixtureStateInfo GetFixtureInfo(int fixtureId)
        {
            return GetFixtureInfo(fixtureId, GetInfoOptions.IgnoreForceAsyncUpdate | GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
        }

        /// <summary>
        /// The "as" cast gives null when the cached item is not a FixtureStateInfo.
        /// </summary>
        public FixtureStateInfo GetFixtureInfo(int fixtureId, GetInfoOptions options)
        {
            var info = GetInfoItem(fixtureId, options);
            return info as FixtureStateInfo;
        }

        /// <summary>
        /// The cast is lazy and throws during enumeration if any cached item is not a
        /// FixtureStateInfo; items created through CreateInfoItem pass.
        /// </summary>
        public IEnumerable<FixtureStateInfo> GetAllInfo()
        {
            return infoMap.Values.Cast<FixtureStateInfo>();
        }

        /// <summary>
        /// Returns the result of the base lookup, so it can return true with info set to null when
        /// the cached item has a different StateInfo type.
        /// </summary>
        public bool TryGetFixtureInfo(int fixtureId, out FixtureStateInfo info)
        {
            StateInfo rinfo;
            bool dm;

            if (dm = TryGetInfoItem(fixtureId, out rinfo))
                info = rinfo as FixtureStateInfo;
            else
                info = null;

            return dm;
        }

        protected override StateInfo CreateInfoItem()
        {
            return new FixtureStateInfo();
        }


        /// <summary>
        /// Virtual, so derived controllers can change how the re-subscription is scheduled; here it
        /// is deferred by 0.2 seconds on BackgroundSubscribeFixtures.
        /// </summary>
        protected virtual void BeginSubscribeToFilteredFixtureNotifications()
        {
            BackgroundSubscribeFixtures.RunDefered(TimeSpan.FromSeconds(0.2));
        }

        /// <summary>
        /// Acts on the same BackgroundSubscribeFixtures object that
        /// BeginSubscribeToFilteredFixtureNotifications schedules.
        /// </summary>
        public void CompleteSubscription()
        {
            BackgroundSubscribeFixtures.CompleteDefered();
        }

        /// <summary>
        /// The change, edit and delete events are subscribed with the current filter while holding
        /// controlsChangedFilterLock, so the set of ids cannot change between the three calls. Any
        /// exception is swallowed.
        /// </summary>
        void SubscribeToFilteredFixtureNotifications()
        {
            if (FixtureNotifications != null)
            {
                lock (controlsChangedFilterLock)
                {
                    try
                    {
                        FixtureNotifications.Subscribe(FixtureEvents.FixtureChanged, controlsChangedFilter, Session.ClientId.ClientId, false);
                        FixtureNotifications.Subscribe(FixtureEvents.Edited, controlsChangedFilter, Session.ClientId.ClientId, false);
                        FixtureNotifications.Subscribe(FixtureEvents.Deleted, controlsChangedFilter, Session.ClientId.ClientId, false);

                    }
                    catch (Exception)
                    {
                        // ignore because may have just been shut down..
                    }
                }
            }
        }

        /// <summary>
        /// The new id is added to the filter under its lock, and a deferred re-subscription is
        /// scheduled so that notifications cover it. Video swatches start only when the
        /// LiveVideoSwatches app setting exists, whatever its value.
        /// </summary>
        protected override void InfoItemAdded(int id)
        {
            base.InfoItemAdded(id);

            if (FixtureNotifications != null)
            {
                lock (controlsChangedFilterLock)
                {
                    controlsChangedFilter.Subscribe(id);
                }
                BeginSubscribeToFilteredFixtureNotifications();
            }

            if (ConfigurationManager.AppSettings["LiveVideoSwatches"] != null)
            {
                try
                {
                    // start video stream
                    if (ActiveFixtureVideo != null && TitanFixtures != null)
                    {
                        foreach (var source in ActiveFixtureVideo.VideoSources)
                        {
                            // When more than one video source maps to this id, each stream is
                            // started, but ActiveVideoStreams keeps only the last source id.
                            if (id == TitanFixtures.GetActiveFixturePatchedId(source.FixtureId))
                            {
                                // create stream and start it
                                var settings = new VideoStreamSettings();
                                // Each swatch stream is a 64×64 JPEG at one frame per second.
                                settings.Format = Acw.Graphics.GraphicFormats.JpegImage;
                                settings.FramesPerSecond = 1f;
                                settings.Height = 64;
                                settings.Width = 64;
                                // The source id is recorded against the fixture id so that
                                // InfoItemRemoved can find which stream to stop.
                                ActiveVideoStreams[id] = source.SourceId;
                                ActiveFixtureVideo.StartStream(source.SourceId, settings);
                            }
                        }
                    }
                }
                catch (CommunicationException){}
            }
        }

        public Dictionary<int, string> ActiveVideoStreams { get { return activeVideoStreams; } }

        /// <summary>
        /// Cleanup runs only if disposeLock is acquired within 1000 ms. Otherwise both the filter
        /// update and the stream stop are skipped for this id.
        /// </summary>
        protected override void InfoItemRemoved(int id)
        {
            base.InfoItemRemoved(id);

            if (Monitor.TryEnter(disposeLock, 1000))    // environment shutdown can block controller thread here
            {
                try
                {
                    if (FixtureNotifications != null)
                    {
                        lock (controlsChangedFilterLock)
                        {
                            controlsChangedFilter.UnSubscribe(id);
                        }
                        BeginSubscribeToFilteredFixtureNotifications();
                    }
                    string sourceId;
                    // A stream is stopped only when one was recorded for this id in InfoItemAdded.
                    if (ActiveFixtureVideo != null && TitanFixtures != null && ActiveVideoStreams.TryGetValue(id, out sourceId))
                        ActiveFixtureVideo.StopStream(sourceId);
                }
                catch (CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                }
                catch (ObjectDisposedException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning); // service shutting down?
                }
                finally
                {
                    Monitor.Exit(disposeLock);
                }
            }
        }

        /// <summary>
        /// The fixture is refetched and passed to UpdateInfoItem. A not-found fault removes the
        /// cached item and reports it deleted. The other listed faults are only logged at their own
        /// levels, and the item is left as it was.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, Titan.Controllers.Info.StateInfo info)
        {
            try
            {
                if (TitanFixtures != null)
                {
                    FixtureInformation fixtureInfo = TitanFixtures.GetFixture(id);

                    UpdateInfoItem(id, fixtureInfo, true);
                }
            }
            catch (FaultException<TitanFixtureNotFoundException> e)
            {
                // Both the requested id and the id named in the fault detail are attached to the
                // logged exception, because the two can differ.
                e.Data["RequestedId"] = id;
                e.Data["FaultedId"] = e.Detail.FixtureId;
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning); // service shutting down?
                // The removal and the deletion notice happen together under itemMapLock, so no
                // other code holding that lock sees the item removed without being reported
                // deleted.
                lock (itemMapLock)
                {
                    RemoveInfoItem(id);
                    InfoItemDeleted(id);
                }
            }
            catch (FaultException<TitanFixtureNotAvailableException> e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Information); // service shutting down?
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning); // service shutting down?
            }
            catch (ObjectDisposedException e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Information); // service shutting down?
            }
        }

        /// <summary>
        /// Tells the base controller that bulk info updates are supported for fixtures.
        /// </summary>
        protected override bool IsBulkInfoUpdateSupported
        {
            get { return true; }
        }
    }
}
