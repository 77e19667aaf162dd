/*
 * Keeps a local cache of timeline trigger-group state keyed by Titan id, and ties each entry to a
 * TimelineTriggerGroupHandle so the handle system can look up, show and delete trigger groups. New
 * groups come from the Store methods or CopyMoveTriggerGroup. Titan creates the triggers first,
 * then ClaimTimelineTriggerGroupHandles places a handle in a free slot of the "Timeline" group and
 * creates the info item. A refresh goes from UpdateTriggerGroupAsync to UpdateInfoItemMarshalled,
 * which fetches the track from Titan; UpdateTriggerGroup then copies group or lone-trigger values
 * into the info. Handle lookups and claims lock Handles.SyncRoot and go through
 * TitanIdToHandleMap, which the constructor builds once the HandleController is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("TimelineTriggerGroups")]
    public class TimelineTriggerGroupController : InfoController<int, TimelineTriggerGroupStateInfo>, ITitanController, IHandleFunctionProvider
    {
        #region Properties

        private TimelineController Timelines { get; set; }
        private PlaybackController Playbacks { get; set; }
        private HandleController Handles { get; set; }

        /// <summary>
        /// Maps a Titan trigger-group id to the handle claimed for it; the lookup methods in this
        /// class read it while holding Handles.SyncRoot.
        /// </summary>
        private TitanToHandleMap<TimelineTriggerGroupHandle> titanIdToHandleMap;
        public TitanToHandleMap<TimelineTriggerGroupHandle> TitanIdToHandleMap
        {
            get { return titanIdToHandleMap; }
            // Assigning a new map disposes the previous one before storing the new value.
            set { if (titanIdToHandleMap != null) { titanIdToHandleMap.Dispose(); } titanIdToHandleMap = value; }
        }
        #endregion

        public TimelineTriggerGroupController(TimelineController timelineController, PlaybackController playbackController, HandleController handleController)
            :base (true)
        {
            Timelines = timelineController;
            this.Playbacks = playbackController;
            this.Handles = handleController;

            // Routes handle operations for TimelineTriggerGroupHandle, such as Delete and
            // GetAllHandles, to this controller.
            Handles.RegisterHandleActionsController(typeof(TimelineTriggerGroupHandle), this);

            // The map is built from the HandleController, so it has to come after Handles is
            // assigned above.
            titanIdToHandleMap = new TitanToHandleMap<TimelineTriggerGroupHandle>(Handles);

            // Registration runs last, after the controllers and the map are in place, so anything
            // reached through the provider sees a fully set-up controller.
            RegisterInterfaces();
            RefreshProperties();
        }

        #region Implementation of IPersistable

        public override string XmlNodeName => "timelineTriggerGroupController";

        #endregion

        #region Overrides of InfoController<int,TimelineTriggerGroupStateInfo>

        public override void RegisterInterfaces()
        {
            // Publishes the controller under a property name and registers it as a provider on the
            // shared Provider.
            Provider.RegisterProperty("TimelineTriggerGroups.Controller", this);
            Provider.RegisterProvider(this);
        }

        #region Overrides of InfoController<int,TimelineTriggerGroupStateInfo>

        protected override TimelineTriggerGroupStateInfo CreateInfoItem()
        {
            return new TimelineTriggerGroupStateInfo();
        }

        /// <summary>
        /// Returns the cached info for triggerGroupId, or creates, caches and returns a new one.
        /// timelineId and trackId are applied only when creating, so an existing item keeps its
        /// stored timeline and track. A new item has only its identity fields set; its other values
        /// stay at their defaults until UpdateTriggerGroup fills them.
        /// </summary>
        public TimelineTriggerGroupStateInfo GetOrCreateTriggerGroupInfoItem(int timelineId, int trackId, int triggerGroupId)
        {
            TimelineTriggerGroupStateInfo info;
            if (InfoItemExists(triggerGroupId))
            {
                info = GetInfoItem(triggerGroupId);
            }
            else
            {
                info = new TimelineTriggerGroupStateInfo
                {
                    TimelineId = timelineId,
                    TrackId = trackId,
                    TitanId = triggerGroupId
                };

                AddInfoItem(triggerGroupId, info);
            }

            return info;
        }

        /// <summary>
        /// Hands the id to the base class's asynchronous update; the per-item refresh that this
        /// class supplies is UpdateInfoItemMarshalled below.
        /// </summary>
        public void UpdateTriggerGroupAsync(int triggerGroupId)
        {
            UpdateInfoItemAsync(triggerGroupId);
        }

        /// <summary>
        /// Fills the state info from Titan track data. triggerGroupId is first looked up as a
        /// trigger group. If no group matches, it is treated as the id of a lone trigger that
        /// belongs to no group, and fixed defaults are used. The identity fields are written before
        /// the lookup, so they change even when the method returns early.
        /// </summary>
        public void UpdateTriggerGroup(int timelineId, int triggerGroupId, TimelineTriggerGroupStateInfo triggerGroupStateInfo, TimelineTrackInfo trackInfo, bool fireUpdateEvent)
        {
            triggerGroupStateInfo.TimelineId = timelineId;
            triggerGroupStateInfo.TrackId = trackInfo.Id;
            triggerGroupStateInfo.TitanId = triggerGroupId;

            var titanTriggerGroup = trackInfo.TriggerGroups.FirstOrDefault(g => g.Id == triggerGroupId);


            if (titanTriggerGroup != null)
            {
                triggerGroupStateInfo.Preload = titanTriggerGroup.Preload;
                triggerGroupStateInfo.PreloadFade = titanTriggerGroup.PreloadFade;
                triggerGroupStateInfo.PreloadDelayOut = titanTriggerGroup.PreloadDelayOut;
                triggerGroupStateInfo.Repetitions = titanTriggerGroup.Repetitions;
                triggerGroupStateInfo.RepetitionOffset = titanTriggerGroup.RepetitionDelay;
                // Keeps only this group's triggers whose SourceTriggerId is 0. The Where is lazy,
                // so it is evaluated against this trackInfo each time Triggers is enumerated.
                triggerGroupStateInfo.Triggers = trackInfo.Triggers.Where(t => t.TriggerGroupId == triggerGroupId && t.SourceTriggerId == 0);
            }
            else
            {
                var titanTrigger = trackInfo.Triggers.FirstOrDefault(t => t.Id == triggerGroupId);

                // If the id matches neither a group nor an ungrouped trigger, the other values are
                // left as they were and no update event fires.
                if (titanTrigger == null || titanTrigger.TriggerGroupId != 0)
                {
                    return;
                }

                // A lone trigger acts as a group of one: preload disabled, fades at the global
                // setting, no repetitions, and its only trigger is the trigger itself.
                triggerGroupStateInfo.Preload = AcwOverride.Disabled;
                triggerGroupStateInfo.PreloadFade = AcwTimeSpan.Global;
                triggerGroupStateInfo.PreloadDelayOut = AcwTimeSpan.Global;
                triggerGroupStateInfo.Repetitions = 0;
                triggerGroupStateInfo.RepetitionOffset = TimeSpan.Zero;
                triggerGroupStateInfo.Triggers = titanTrigger.ToEnumerable();
            }

            // TriggerGroupType is read after Triggers has been assigned. For playback groups,
            // ReferencedHandle is set to the playback handle for the start trigger's action id.
            if (triggerGroupStateInfo.TriggerGroupType == TimelineTriggerTypes.Playback)
            {
                triggerGroupStateInfo.ReferencedHandle = Playbacks.GetPlaybackHandle(triggerGroupStateInfo.GetStartTrigger().Action.Id, true, true);
            }

            // OnUpdated is raised only when fireUpdateEvent is true; UpdateInfoItemMarshalled
            // always passes true.
            if (fireUpdateEvent)
            {
                triggerGroupStateInfo.OnUpdated();   
            }
        }

        /// <summary>
        /// Refreshes one cached item. Items whose TimelineId or TrackId is 0 are skipped, because
        /// there is no track to fetch for them. For example, an info created with timeline 0 stays
        /// as it is.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, TimelineTriggerGroupStateInfo info)
        {
            if (info.TimelineId == 0 || info.TrackId == 0)
            {
                return;
            }

            try
            {
                // Fetches the whole track; UpdateTriggerGroup picks the group and its triggers out
                // of it.
                var trackInfo = TitanTimelines.GetTimelineTrackInformation(info.TimelineId, info.TrackId);

                UpdateTriggerGroup(info.TimelineId, id, info, trackInfo, true);
            }
            catch (System.ServiceModel.FaultException<TitanNotFoundException>)
            {
                // This trigger group may have been deleted and no longer exist in Titan, so remove this info item from our map:
                InfoItemDeleted(id);
            }
        }

        #endregion

        #endregion

        #region Implementation of ITitanController

        /// <summary>
        /// Session comes from the TimelineController and is null when there is none. The setter is
        /// not supported.
        /// </summary>
        public ITitanSession Session
        {
            get => Timelines?.Session;
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// Titan timeline service reached through the TimelineController; every Titan create, copy
        /// and delete call in this class goes through it.
        /// </summary>
        private ITimeline TitanTimelines => Timelines?.TitanTimeline;

        #endregion

        #region Implementation of IHandleInfoProvider

        /// <summary>
        /// Returns null for any handle that is not a TimelineTriggerGroupHandle; otherwise looks up
        /// the cached info by the handle's TitanId.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            return (handle as TimelineTriggerGroupHandle)?.Let(h => GetInfoItem(h.TitanId));
        }

        /// <summary>
        /// Registers the client against the handle's TitanId; other handle types are ignored, as
        /// they are in DeRegisterInfoClient.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            (handle as TimelineTriggerGroupHandle)?.Do(h => RegisterInfoClient(client, h.TitanId));
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            (handle as TimelineTriggerGroupHandle)?.Do(h => DeRegisterInfoClient(client, h.TitanId));
        }

        #endregion

        #region Implementation of IHandleActionsProvider

        /// <summary>
        /// Trigger-group handles have no description, notes or legend, so the getters for these
        /// return empty strings.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            return string.Empty;
        }

        /// <summary>
        /// Handles of other types, and handles with TitanId 0, are skipped. Each remaining handle
        /// is released first and then deleted in Titan. If a Titan call throws, that handle has
        /// already been released and the handles after it are not processed.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (var handle in handles)
            {
                if (handle is TimelineTriggerGroupHandle TriggerGroupHandle && TriggerGroupHandle.TitanId != 0)
                {
                    Handles.ReleaseHandle(token, handle);
                    var info = GetInfoItem(TriggerGroupHandle.TitanId);
                    // A singular group is removed as a single trigger with the same id; any other
                    // group is removed as a whole trigger group.
                    if (!info.IsSingularTriggerGroup)
                    {
                        TitanTimelines.DeleteTimelineTrackTriggerGroup(token, info.TimelineId, info.TrackId, TriggerGroupHandle.TitanId, Session.ClientId);
                    }
                    else
                    {
                        TitanTimelines.DeleteTimelineTrackTrigger(token, info.TimelineId, info.TrackId, TriggerGroupHandle.TitanId, Session.ClientId);
                    }

                    // Fires once for each handle that is deleted, not once per call.
                    Provider.BeginFireEvent("Timelines.OperationComplete");
                }
            }
        }

        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            throw new NotImplementedException();
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotImplementedException();
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotImplementedException();
        }

        public bool IsAllowedGroup(Handle handle, string group) 
        {
            throw new NotImplementedException();
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            throw new NotImplementedException();
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            throw new NotImplementedException();
        }

        public string GetLegend(Handle handle)
        {
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            throw new NotImplementedException();
        }

        public int GetIconId(Handle handle)
        {
            // Returns 0 when the handle is not a trigger-group handle.
            return (handle as TimelineTriggerGroupHandle)?.Info.Icon ?? 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            throw new NotImplementedException();
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            throw new NotImplementedException();
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            // Trigger groups carry no user numbers: this returns Empty, CanSetUserNumber is false,
            // and GetHandleFromUserNumber returns null.
            return AcwUserNumber.Empty;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            throw new NotImplementedException();
        }

        public bool CanSetUserNumber => false;

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // Keeps handles whose runtime type is handleType or a class derived from it.
            return TitanIdToHandleMap.AllHandles.Where(item => handleType.IsAssignableFrom(item.GetType()));
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        /// <summary>
        /// May create and claim an unassigned handle as a side effect (see
        /// GetTimelineTriggerGroupHandle).
        /// </summary>
        public Handle GetHandleFromId(int id)
        {
            return GetTimelineTriggerGroupHandle(id);
        }

        /// <summary>
        /// A null handleType means all types. Makes sure every cached info has a handle, creating
        /// unassigned handles for those that have none.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (handleType == null || handleType == typeof (TimelineTriggerGroupHandle))
            {
                foreach (var info in infoMap.Values)
                {
                    GetTimelineTriggerGroupHandle(info.TitanId);
                }
            }
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        /// <summary>
        /// Under the handle lock, the existence check and the claim cannot interleave with other
        /// code that holds the lock. If the Titan id already has a handle, that handle is moved
        /// into the reference slot and returned, and the reference handle is discarded. Otherwise
        /// the reference handle is claimed and returned.
        /// </summary>
        private TimelineTriggerGroupHandle ClaimHandle(AcwTransactionToken token, TimelineTriggerGroupHandle referenceHandle)
        {
            lock (Handles.SyncRoot)
            {
                if (TitanIdToHandleMap.TryGetValue(referenceHandle.TitanId, out var foundHandle))
                {
                    Handles.MoveHandle(token, foundHandle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                    return foundHandle;
                }

                Handles.ClaimHandle(token, referenceHandle);

                return referenceHandle;
            }
        }

        /// <summary>
        /// Checks in order: an existing mapped handle; otherwise, if an info item exists for the
        /// id, a new handle in the "Unassigned" group at page 0, index 0, claimed as unassigned;
        /// otherwise null. An id without an info item never gets a handle.
        /// </summary>
        public TimelineTriggerGroupHandle GetTimelineTriggerGroupHandle(int id)
        {
            lock (Handles.SyncRoot)
            {
                if (TitanIdToHandleMap.TryGetValue(id, out var foundHandle))
                {
                    return foundHandle;
                }

                if (infoMap.ContainsKey(id))
                {
                    foundHandle = new TimelineTriggerGroupHandle("Unassigned", 0, 0, id);
                    Handles.ClaimUnassignedHandle(foundHandle);
                    return foundHandle;
                }

                return null;
            }
        }

        /// <summary>
        /// Public route to the same cache removal that UpdateInfoItemMarshalled performs when Titan
        /// no longer knows an id.
        /// </summary>
        public void TimelineTriggerGroupInfoDeleted(int id)
        {
            InfoItemDeleted(id);
        }

        /// <summary>
        /// Creates triggers at targetTime, then claims handles and info items for the returned
        /// group ids. Playback triggers are made from referenceIds and use the default trigger
        /// length. A WaitForGo trigger is created once, with the timeline id as its action id, and
        /// referenceIds is ignored. Any other type creates nothing and claims nothing.
        /// </summary>
        public void StoreTriggerGroup(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> referenceIds,
            TimelineTriggerTypes triggerType, TimeSpan targetTime)
        {
            IEnumerable<int> retval = null;
            switch (triggerType)
            {
                case TimelineTriggerTypes.Playback:
                    retval = TitanTimelines.CreatePlaybackTriggers(token, timelineId, trackId, referenceIds, targetTime, Timelines.DefaultTriggerLength.TimeOrDefault);
                    break;
                case TimelineTriggerTypes.WaitForGo:
                    retval = TitanTimelines
                        .CreateTrigger(token, timelineId, trackId, targetTime,
                            new TimelineActionInfo()
                            {
                                Command = AcwEngineQueueCommands.WaitForGo,
                                Id = timelineId
                            })
                        .ToEnumerable();
                    break;
            }

            // retval stays null only for trigger types that neither case handles.
            if(retval != null)
            {
                ClaimTimelineTriggerGroupHandles(token, timelineId, trackId, retval);
            }
        }

        /// <summary>
        /// Same flow as StoreTriggerGroup, except Titan places the triggers at the timeline's live
        /// time instead of a given time.
        /// </summary>
        public void StoreTriggerGroupAtLiveTime(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> referenceIds,
            TimelineTriggerTypes triggerType)
        {
            IEnumerable<int> retval = null;
            switch (triggerType)
            {
                case TimelineTriggerTypes.Playback:
                    retval = TitanTimelines.CreatePlaybackTriggersAtLiveTime(token, timelineId, trackId, referenceIds, Timelines.DefaultTriggerLength.TimeOrDefault);
                    break;
                case TimelineTriggerTypes.WaitForGo:
                    retval = TitanTimelines
                        .CreateTriggerAtLiveTime(token, timelineId, trackId, new TimelineActionInfo
                        {
                            Command = AcwEngineQueueCommands.WaitForGo,
                            Id = timelineId
                        })
                        .ToEnumerable();
                    break;
            }

            if (retval != null)
            {
                ClaimTimelineTriggerGroupHandles(token, timelineId, trackId, retval);
            }
        }

        /// <summary>
        /// Every new group id gets the next free slot in the "Timeline" handle group;
        /// NextFreeHandle is called again for each id, after the previous claim.
        /// </summary>
        private void ClaimTimelineTriggerGroupHandles(AcwTransactionToken token, int timelineId, int trackId,
            IEnumerable<int> triggerGroupIds)
        {
            var group = Handles.Group("Timeline");

            foreach (var triggerGroupId in triggerGroupIds)
            {
                var targetReference = group.NextFreeHandle();

                ClaimHandle(
                    token,
                    new TimelineTriggerGroupHandle(targetReference.Group, targetReference.Page, targetReference.Index,
                        triggerGroupId));
                // The info item gets only its identity here; its values are filled in by a later
                // update.
                GetOrCreateTriggerGroupInfoItem(timelineId, trackId, triggerGroupId);
            }
        }

        /// <summary>
        /// Changes only items already in the cache; unknown ids are ignored. OnUpdated is raised
        /// directly, without fetching anything from Titan.
        /// </summary>
        public void UpdateTriggerGroupActiveFlag(int triggerGroupId, bool active)
        {
            if (infoMap.TryGetValue(triggerGroupId, out var info))
            {
                info.Active = active;
                info.OnUpdated();
            }
        }

        #endregion

        #region MenuActions

        /// <summary>
        /// Does nothing if the target timeline is 0 or there is no source. Copy and paste work the
        /// same way: a playback group is copied in Titan and the new id is claimed, while a
        /// WaitForGo group is recreated as a new WaitForGo trigger at targetTime. A move changes
        /// the start trigger's Time only when the target timeline and track match the source;
        /// otherwise the trigger is left where it is.
        /// </summary>
        [MenuAction("CopyMoveTriggerGroup", "{0} Timeline Trigger")]
        public void CopyMoveTriggerGroup(HandleController.HandleOperations operation,
            TimelineTriggerGroupHandle sourceTriggerGroup,
            int targetTimelineId,
            int targetTrackId,
            TimeSpan targetTime)
        {
            if (targetTimelineId != 0 && sourceTriggerGroup != null)
            {
                // Capitalises the operation name for the context description, for example "move"
                // becomes "Move".
                ActionScript.AnnotateContextDescription(char.ToUpper(operation.ToString()[0]) + operation.ToString().Substring(1));

                switch (operation)
                {
                    case HandleController.HandleOperations.copy:
                    case HandleController.HandleOperations.paste:
                        switch (sourceTriggerGroup.Info.TriggerGroupType)
                        {
                            case TimelineTriggerTypes.Playback:
                                var token = Session.CreateToken();
                                var newTriggerGroup = TitanTimelines.CopyTriggerGroup(token, targetTimelineId, targetTrackId, sourceTriggerGroup.TitanId, targetTime);
                                ClaimTimelineTriggerGroupHandles(token, targetTimelineId, targetTrackId, newTriggerGroup.ToEnumerable());
                                break;
                            case TimelineTriggerTypes.WaitForGo:
                                // Passing null referenceIds works here because the WaitForGo
                                // branch of StoreTriggerGroup does not read them.
                                StoreTriggerGroup(Session.CreateToken(), targetTimelineId, targetTrackId, null, TimelineTriggerTypes.WaitForGo,
                                                  targetTime);
                                break;
                        }
                        break;
                    case HandleController.HandleOperations.move:
                        if (targetTimelineId == sourceTriggerGroup.Info.TimelineId &&
                            targetTrackId == sourceTriggerGroup.Info.TrackId)
                        {
                            var startTrigger = sourceTriggerGroup.Info.GetStartTrigger();
                            if (startTrigger != null)
                            {
                                Timelines.SetTimelineTrackTriggerPropertyValue(sourceTriggerGroup.Info.TimelineId,
                                                                             sourceTriggerGroup.Info.TrackId,
                                                                             startTrigger.Id, "Time",
                                                                             targetTime);
                            }
                        }

                        break;
                }

                // Fires whenever the target and source checks passed, even when the move branch
                // changed nothing.
                Provider.BeginFireEvent("Timelines.OperationComplete");
            }
        }
        
        [MenuAction("GetTriggerGroupType")]
        public TimelineTriggerTypes GetTriggerGroupType(TimelineTriggerGroupHandle triggerGroupHandle)
        {
            // Returns None when the handle or its info is null.
            return triggerGroupHandle?.Info?.TriggerGroupType ?? TimelineTriggerTypes.None;
        }

        [MenuAction("DeleteTriggerGroup", "Delete Trigger")]
        public void DeleteTriggerGroup(TimelineTriggerGroupHandle triggerGroup)
        {
            // Deletes the single handle through Delete, using a token from the current session.
            Delete(Session.CreateToken(), triggerGroup.ToEnumerable());
        }

        [MenuAction("DeleteReferencedPlayback")]
        public void DeleteReferencedPlayback(TimelineTriggerGroupHandle triggerGroup)
        {
            if (triggerGroup?.Info.TriggerGroupType == TimelineTriggerTypes.Playback) {

                Provider.BeginFireEvent("Timelines.OperationComplete");
            }
        }

        #endregion
    }
}
