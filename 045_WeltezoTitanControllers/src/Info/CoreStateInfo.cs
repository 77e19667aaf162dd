/*
 * Holds state-info objects for timeline trigger groups, timers, tracks, unfolded playback steps,
 * users, workspaces and physical information. Most of them are property bags. TrackStateInfo and
 * PhysicalInformationStateInfo subscribe to change events on the object they wrap and raise
 * OnUpdated, and they detach from the old object whenever it is replaced.
 * TimelineTriggerGroupStateInfo works out its group type from the first trigger each time a new
 * trigger list is assigned. It then sets its start and end times from the start and end triggers
 * that type selects.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Titan.Controllers.Handles;
using System.Collections.Generic;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;
using System.Linq;

namespace Weltezo.Titan.Controllers.Info
{
    public partial class TimelineTriggerGroupStateInfo : StateInfo
    {
        /// <summary>
        /// Starts empty; the Triggers setter replaces it with a copy of the assigned sequence.
        /// </summary>
        private List<TimelineTriggerInfo>       triggers    = new List<TimelineTriggerInfo>();
        private Handle                          referencedHandle;

        public int                              TimelineId                  { get; set; }
        public int                              TrackId                     { get; set; }
        public int                              TitanId                     { get; set; }

        /// <summary>
        /// Within this class it is set only by the Triggers setter.
        /// </summary>
        public TimelineTriggerTypes TriggerGroupType { get; protected set; }
       
        public int                              Repetitions                 { get; set; }        
        public TimeSpan                         RepetitionOffset            { get; set; }
        
        public AcwOverride                      Preload                     { get; set; }
        public AcwTimeSpan                      PreloadFade                 { get; set; }
        public AcwTimeSpan                      PreloadDelayOut             { get; set; }

        public IEnumerable<TimelineTriggerInfo> Triggers
        {
            get
            {
                return triggers;
            }

            set
            {
                // A sequence element-wise equal to the current one is ignored, so reassigning the
                // same triggers leaves the type and times unchanged. A null value makes
                // SequenceEqual throw ArgumentNullException.
                if(triggers.SequenceEqual( value ) == false)
                {
                    // ToList copies the sequence, so later changes to the caller's collection do
                    // not reach the group. The list is replaced before validation, so it keeps the
                    // new triggers even if the throws below fire.
                    triggers = value.ToList();

                    if (triggers.Count > 0)
                    {
                        // The first trigger decides the type. For example, a first
                        // KeypadPlaybackStart gives Playback and WaitForGo gives WaitForGo, while
                        // any other command throws.
                        switch (triggers.FirstOrDefault().Action.Command)
                        {
                            case AcwEngineQueueCommands.PlaybackStart:
                            case AcwEngineQueueCommands.KeypadPlaybackStart:
                            case AcwEngineQueueCommands.PlaybackAndForceStart:
                                TriggerGroupType = TimelineTriggerTypes.Playback;
                                break;

                            case AcwEngineQueueCommands.WaitForGo:
                                TriggerGroupType = TimelineTriggerTypes.WaitForGo;
                                break;

                            default:
                                throw new SystemException("Failed to determine timeline trigger group type");
                        }                        
                    }
                    else
                    {
                        // This is reached only when the group previously held triggers. Assigning
                        // an empty sequence to an empty group is equal, so it does nothing.
                        throw new SystemException("Trigger group has no triggers. This is not currently allowed");
                    }

                    // Must run after TriggerGroupType is set, because the start and end lookups
                    // branch on it.
                    UpdateTimes();
                }
            }
        }

        public bool Active { get; set; }

        public bool IsSingularTriggerGroup
        {
            get => TriggerGroupType == TimelineTriggerTypes.WaitForGo;
        }

        public TimelineTriggerInfo SingularTrigger
        {
            get
            {
                // A WaitForGo group with two or more triggers yields null here.
                if(IsSingularTriggerGroup && triggers != null && triggers.Count == 1)
                {
                    return triggers.FirstOrDefault();
                }

                return null;
            }
        }

        public Handle ReferencedHandle
        {
            get
            {
                return referencedHandle;
            }
            set
            {
                // The handle is only stored; no update is raised.
                if (referencedHandle != value)
                {
                    referencedHandle = value;
                }
            }
        }

        public TimeSpan Time { get; set; }

        public TimeSpan EndTime { get; set; }

        public TimeSpan FadeInTime { get; set; }

        public TimeSpan FadeOutTime { get; set; }

        /// <summary>
        /// The group starts at its start trigger (the first trigger when it has none) and ends
        /// fade-out time after its end trigger, where the editor puts it; with no end trigger it
        /// has no length.
        /// </summary>
        private void UpdateTimes()
        {
            // When no start trigger is found, the first trigger is used. This covers a Playback
            // group whose start is a KeypadPlaybackStart, or a WaitForGo group with several
            // triggers. Example: triggers at 2s (PlaybackStart), 5s and 9s (PlaybackStop) with
            // FadeOutTime 1s give Time 2s and EndTime 10s. FadeOutTime is read only here, so a
            // later change to it does not move EndTime until the triggers change.
            var startTrigger = GetStartTrigger() ?? triggers[0];
            var endTrigger = GetEndTrigger();

            Time = startTrigger.Time;
            EndTime = endTrigger != null ? endTrigger.Time + FadeOutTime : Time;
        }

        /// <summary>
        /// Scans forward or backward and returns the (skipCount + 1)-th match in that direction, or
        /// null if there are fewer matches. Example: for commands [Start, Stop, Start, Stop],
        /// searching Stop backward with skipCount 1 skips index 3 and returns index 1. An empty
        /// list returns null without looping.
        /// </summary>
        public TimelineTriggerInfo GetTriggerWithCommand(AcwEngineQueueCommands command, bool firstToLast, int skipCount = 0)
        {
            var i = firstToLast ? 0 : triggers.Count - 1;

            while (firstToLast ? i < triggers.Count : i >= 0)
            {
                var trigger = triggers[i];

                if (trigger.Action.Command == command)
                {
                    if (skipCount > 0)
                    {
                        skipCount--;
                    }
                    else
                    {
                        return trigger;
                    }
                }

                if (firstToLast)
                {
                    i++;
                }
                else
                {
                    i--;
                }
            }

            return null;
        }

        public TimelineTriggerInfo GetStartTrigger()
        {
            switch (TriggerGroupType)
            {
                case TimelineTriggerTypes.Playback:
                    // Only PlaybackStart matches, not the other start commands that also make a
                    // group Playback.
                    return GetTriggerWithCommand(AcwEngineQueueCommands.PlaybackStart, true);
                case TimelineTriggerTypes.WaitForGo:
                    return SingularTrigger;
                default:
                    return null;
            }
        }

        public TimelineTriggerInfo GetEndTrigger()
        {
            switch (TriggerGroupType)
            {
                case TimelineTriggerTypes.Playback:
                    // The last PlaybackStop in the list ends the group.
                    return GetTriggerWithCommand(AcwEngineQueueCommands.PlaybackStop, false);
                case TimelineTriggerTypes.WaitForGo:
                    return SingularTrigger;
                default:
                    return null;
            }
        }
    }

    public class TimerStateInfo : StateInfo
    {
        public TimecodeInformation Info { get; set; }

        public bool UpdateCurrentTime(TimeSpan newTime)
        {
            // With no Info nothing is stored; the result tells the caller whether the time
            // actually changed.
            if (Info == null || Info.CurrentTime == newTime)
            {
                return false;
            }

            Info.CurrentTime = newTime;

            return true;
        }

        public event EventHandler PollUpdated;

        public void OnPollUpdated()
        {
            PollUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TrackStateInfo : StateInfo, IDisposable
    {
        private AcwTrackInformation     trackinfo;
        private HandleGroupPage         page;

        public AcwTrackInformation             TrackInfo
        {
            get
            {
                return trackinfo;
            }
            set
            {
                trackinfo   = value;
            }
        }

        public HandleGroupPage                 Page
        {
            get
            {
                return page;
            }
            set
            {
                // The old page is detached before the swap so its renames no longer raise updates
                // here. Any change raises OnUpdated, including a change to null.
                if (page != value)
                {
                    if (page != null)
                    {
                        page.NameChanged -= OnPageNameUpdated;
                    }

                    page    = value;

                    if(page != null)
                    {
                        page.NameChanged += OnPageNameUpdated;
                    }

                    OnUpdated();
                }
            }
        }

        public virtual void OnPageNameUpdated(object handle, EventArgs eventArgs)
        {
            OnUpdated();
        }

        public void Dispose()
        {
            // Going through the setter detaches NameChanged, and it raises OnUpdated if a page was
            // set.
            Page    = null;
        }
    }

    public class UnfoldedChaseStepStateInfo : UnfoldedPlaybackStepInfo
    {
    }

    public class UnfoldedCueListStepStateInfo : UnfoldedPlaybackStepInfo
    {
    }

    /// <summary>
    /// Base of the chase and cue-list step infos; adds the unfolded pair to the playback state.
    /// </summary>
    public class UnfoldedPlaybackStepInfo : PlaybackStateInfo
    {
        public PlaybackUnfoldedPairInformation      UnfoldInfoPair      { get; set; }
    }

    public class UserStateInfo : StateInfo
    {
        public Weltezo.Acw.Titan.Users.AcwUserInformation  Info        { get; set; }
    }

    public class WorkspaceStateInfo : StateInfo
    {
        public WorkspaceStateInfo()
        {
        }

        public WorkspaceInformation Info { get; set; }

        public IEnumerable<int> WorkspaceFilterScreenNumbers { get; set; }

        /// <summary>
        /// Uses the workspace's own icon when Info is present, otherwise the base icon.
        /// </summary>
        public override int Icon
        {
            get
            {
                if (Info != null)
                {
                    return Info.Icon;
                }
                else
                {
                    return base.Icon;
                }
            }
        }
    }

    public class PhysicalInformationStateInfo : StateInfo
    {
        private Weltezo.Acw.Titan.PhysicalInfo info;

        public PhysicalInfo Info
        {
            get => info;
            set
            {
                // Detaches from the previous info before attaching to the new one, so only the
                // current info raises updates.
                if (value != info)
                {
                    if (info != null)
                    {
                        info.PropertyChanged -= this.info_PropertyChanged;
                    }

                    info = value;

                    if (info != null)
                    {
                        info.PropertyChanged += this.info_PropertyChanged;
                    }
                }
            }
        }

        private void info_PropertyChanged(object sender, Menus.ActionParameterChangedEventArgs e)
        {
            // Only Legend changes raise OnUpdated; other property changes are ignored.
            if (e.PropertyId == "Legend")
            {
                OnUpdated();
            }
        }

        public int PhysicalId
        {
            // Is 0 when no info is set.
            get => info?.Id ?? 0;
        }

        /// <summary>
        /// Returns the visible double and bool properties in the order GetProperties gives them.
        /// Hidden ones and other property types are skipped, and the list is empty when Info is
        /// null.
        /// </summary>
        public IEnumerable<object> GetEditableProperties()
        {
            List<object> properties = new List<object>();

            if (Info != null)
            {
                foreach (ActionParameter prop in info.GetProperties())
                {
                    Weltezo.Menus.MenuProperty<double> doubleProp = prop as Weltezo.Menus.MenuProperty<double>;
                    if (doubleProp != null && doubleProp.Visible != VisibilityMode.Hidden)
                    {
                        properties.Add(doubleProp);
                    }
                    else
                    {
                        Weltezo.Menus.MenuProperty<bool> boolProp = prop as Weltezo.Menus.MenuProperty<bool>;
                        if(boolProp != null && boolProp.Visible != VisibilityMode.Hidden)
                        {
                            properties.Add(boolProp);
                        }
                    }
                }
            }

            return properties;
        }

        public bool TryGetProperty(string attributeId, out ActionParameter property)
        {
            // Requires Info to be set. The result and the property come straight from
            // Info.TryGetProperty.
            if (!Info.TryGetProperty(attributeId, out property))
            {
                return false;
            }

            return true;
        }
    }
}
