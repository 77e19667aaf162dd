/*
 * Keeps per-track state records for timeline tracks, keyed by track id, and refreshes them from
 * the timeline service reached through the injected TimelineController. A refresh runs through
 * UpdateInfoItemMarshalled, which fetches the track information and hands it to UpdateTrack.
 * UpdateTrack copies the lock and mute flags and rebuilds the record's list of trigger-group
 * handles through the TriggerGroups controller. Records with TimelineId 0 are skipped on refresh,
 * and a track the service reports as not found is dropped.
 */
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("TimelineTracks")]
    public class TimelineTrackController : InfoController<int>, ITitanController
    {
        private TimelineController Timelines { get; set; }
        private TimelineTriggerGroupController TriggerGroups { get; set; }

        public TimelineTrackController(TimelineController timelineController, TimelineTriggerGroupController triggerGroupController) : base(true)
        {
            Timelines = timelineController;
            TriggerGroups = triggerGroupController;
        }

        public override string XmlNodeName => "timelineTrackController";

        /// <summary>
        /// Exposes this controller under the property name "TimelineTracks.Controller" and also
        /// registers it as a provider.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("TimelineTracks.Controller", this);
            Provider.RegisterProvider(this);
        }

        protected override StateInfo CreateInfoItem()
        {
            return new TimelineTrackStateInfo();
        }

        /// <summary>
        /// Returns the existing record for trackId if there is one; otherwise it builds a new
        /// record that is unlocked, unmuted and in Full view, and registers it. An existing record
        /// keeps its own TimelineId even when timelineId differs.
        /// </summary>
        public TimelineTrackStateInfo GetOrCreateTrackInfoItem(int timelineId, int trackId)
        {
            TimelineTrackStateInfo TrackInfoItem;
            if (InfoItemExists(trackId))
            {
                TrackInfoItem = (TimelineTrackStateInfo)GetInfoItem(trackId);

            }
            else
            {
                TrackInfoItem = new TimelineTrackStateInfo()
                {
                    TimelineId = timelineId,
                    TitanId = trackId,
                    Locked = false,
                    Muted = false,
                    ViewMode = TimelineTrackViewMode.Full
                };
                AddInfoItem(trackId, TrackInfoItem);
            }
            return TrackInfoItem;
        }

        public void UpdateTrackAsync(int trackId)
        {
            UpdateInfoItemAsync(trackId);
        }

        /// <summary>
        /// Trigger groups are updated with the event flag set to false, so at most this track
        /// raises OnUpdated, and only when fireUpdateEvent is true.
        /// </summary>
        public void UpdateTrack(int timelineId, int trackId, TimelineTrackStateInfo trackStateInfo, TimelineTrackInfo trackInfo, bool fireUpdateEvent)
        {
            trackStateInfo.TimelineId = timelineId;
            trackStateInfo.TitanId = trackId;
            trackStateInfo.Locked = trackInfo.Locked;
            // Muted is the inverse of Enabled, so a disabled track shows as muted.
            trackStateInfo.Muted = !trackInfo.Enabled;

            // Clearing first makes the handle list mirror exactly the groups and loose triggers in
            // trackInfo, dropping entries that are no longer present.
            trackStateInfo.TriggerGroups.Clear();

            foreach (TimelineTriggerGroupInfo triggerGroupInfo in trackInfo.TriggerGroups)
            {
                TimelineTriggerGroupStateInfo triggerGroupState = TriggerGroups.GetOrCreateTriggerGroupInfoItem(timelineId, trackId, triggerGroupInfo.Id);
                TriggerGroups.UpdateTriggerGroup(timelineId, triggerGroupInfo.Id, triggerGroupState, trackInfo, false);
                trackStateInfo.TriggerGroups.Add(TriggerGroups.GetTimelineTriggerGroupHandle(triggerGroupState.TitanId));
            }
            // A trigger with no group and no source trigger gets a group record of its own, keyed
            // by the trigger's id. For example, a trigger with Id 7, TriggerGroupId 0 and
            // SourceTriggerId 0 yields group record 7.
            foreach (TimelineTriggerInfo triggerInfo in trackInfo.Triggers.Where(t => t.TriggerGroupId == 0 && t.SourceTriggerId == 0))
            {
                TimelineTriggerGroupStateInfo triggerGroupState = TriggerGroups.GetOrCreateTriggerGroupInfoItem(timelineId, trackId, triggerInfo.Id);
                TriggerGroups.UpdateTriggerGroup(timelineId, triggerInfo.Id, triggerGroupState, trackInfo, false);
                trackStateInfo.TriggerGroups.Add(TriggerGroups.GetTimelineTriggerGroupHandle(triggerGroupState.TitanId));
            }
            if (fireUpdateEvent)
            {
                trackStateInfo.OnUpdated();
            }
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            TimelineTrackStateInfo TimelineTrackInfoItem = (TimelineTrackStateInfo)info;

            if (TimelineTrackInfoItem.TimelineId == 0)
            {
                // No linked timeline so nothing to do
                return;
            }

            try
            {
                TimelineTrackInfo trackInfo = TitanTimelines.GetTimelineTrackInformation(TimelineTrackInfoItem.TimelineId, id);

                UpdateTrack(TimelineTrackInfoItem.TimelineId, id, TimelineTrackInfoItem, trackInfo, true);
            }
            catch (FaultException<TitanNotFoundException>)
            {
                // No track
                InfoItemDeleted(id);
            }
        }

        /// <summary>
        /// The setter discards its value. The getter forwards the timeline controller's session, or
        /// returns null when there is no timeline controller.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                if (Timelines != null)
                {
                    return Timelines.Session;
                }
                return null;
            }

            set { }
        }

        private Acw.Titan.ITimeline TitanTimelines
        {
            get
            {
                if (Timelines != null)
                {
                    return Timelines.TitanTimeline;
                }
                return null;
            }
        }

        /// <summary>
        /// Reports each trigger-group handle held by the track as deleted before removing the
        /// track, so the group records are removed along with it.
        /// </summary>
        public void TimelineTrackInfoDeleted(int id)
        {
            foreach (TimelineTriggerGroupHandle triggerGroupHandle in (GetInfoItem(id) as TimelineTrackStateInfo).TriggerGroups)
            {
                TriggerGroups.TimelineTriggerGroupInfoDeleted(triggerGroupHandle.TitanId);
            }

            InfoItemDeleted(id);
        }
    }
}
