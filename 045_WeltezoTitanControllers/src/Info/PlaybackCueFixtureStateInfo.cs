/*
 * Holds the state of a playback cue and its fixtures. PlaybackCueFixtureStateInfo keeps a
 * fixture's controls in a NotifyDictionary whose add and remove callbacks attach and detach each
 * control's update handlers. It also reduces the tracking of its cue-type controls to a single
 * fixture-level value, which becomes Mixed when they disagree. PlaybackCueStateInfo holds the cue,
 * its live information and a map of fixture handles, and raises CueUpdated with one key per
 * control of each fixture whose handle has info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;


namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Per-fixture state within one cue: selection, removal bookkeeping and a fixture-wide tracking
    /// mode derived from its controls.
    /// </summary>
    public class PlaybackCueFixtureStateInfo : BasePlaybackStateInfo, IFixtureStateInfo
    {
        /// <summary>
        /// Stays NotSet until a control update or an UpdateFixtureTracking call assigns it.
        /// </summary>
        private AcwTrackingType fixtureTracking = AcwTrackingType.NotSet;

        int cueId;
        int fixtureId;
        bool selected = false;

        /// <summary>
        /// Keyed by control id; the values are the per-control states whose events feed the fixture
        /// tracking.
        /// </summary>
        NotifyDictionary<int, PlaybackCueControlStateInfo> controlMap;


        public PlaybackCueFixtureStateInfo()
        {
            // The two methods passed here are the dictionary's add and remove callbacks; they
            // subscribe and unsubscribe the controls' update events.
            controlMap = new NotifyDictionary<int, PlaybackCueControlStateInfo>(
               CueControlInfoItemAdded,
               CueControlInfoItemRemoved
            );
        }

        public NotifyDictionary<int, PlaybackCueControlStateInfo> ControlMap
        {
            get { return controlMap; }
        }

        /// <summary>
        /// Runs OnCueFixtureControlUpdated straight away for each added control, so the fixture
        /// tracking includes the new control without waiting for an event.
        /// </summary>
        private void CueControlInfoItemAdded(IDictionary<int, PlaybackCueControlStateInfo> items)
        {
            foreach (var item in items)
            {
                // Updated is handled twice: it goes to the base OnChildUpdated handler and also to
                // the tracking handler on the next line.
                item.Value.Updated += new EventHandler(OnChildUpdated);
                item.Value.Updated += OnCueFixtureControlUpdated;
                item.Value.SelfUpdated += new EventHandler(OnCueFixtureControlUpdated);

                OnCueFixtureControlUpdated(item.Value, null);
            }
        }

        private void CueControlInfoItemRemoved(IDictionary<int, PlaybackCueControlStateInfo> items)
        {
            foreach (var item in items)
            {
                // Unsubscribing with a fresh delegate works because delegates compare equal when
                // their target and method match.
                item.Value.Updated -= new EventHandler(OnChildUpdated);
                item.Value.Updated -= OnCueFixtureControlUpdated;
                item.Value.SelfUpdated -= new EventHandler(OnCueFixtureControlUpdated);
            }
        }

        /// <summary>
        /// Only controls of type Cue count. Each one's mode starts as LiveOverride when its live
        /// level carries the Override flag, and an explicit Locked, Off or On tracking value
        /// replaces it. Example: modes On, On and Off give On, then Mixed at the third control. An
        /// empty map, or one with no cue-type controls, leaves NotSet.
        /// </summary>
        public void UpdateFixtureTracking()
        {
            var tracking = AcwTrackingType.NotSet;

            foreach (var controlPair in ControlMap.Values)
            {
                if (controlPair.PlaybackCueControlInfo.CueType == AcwPlaybackType.Cue)
                {
                    AcwTrackingType controlTracking = AcwTrackingType.NotSet;

                    // The bitwise test still passes when Source has other flags set alongside
                    // Override.
                    if (controlPair.PlaybackCueControlInfo.LiveLevel != null && (controlPair.PlaybackCueControlInfo.LiveLevel.Source & ControlValueSource.Override) == ControlValueSource.Override)
                    {
                        controlTracking = AcwTrackingType.LiveOverride;
                    }

                    // These checks run after the override test, so an explicit tracking mode takes
                    // precedence over LiveOverride.
                    if (controlPair.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingLocked)
                    {
                        controlTracking = AcwTrackingType.TrackingLocked;
                    }
                    if (controlPair.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingOff)
                    {
                        controlTracking = AcwTrackingType.TrackingOff;
                    }
                    if (controlPair.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingOn)
                    {
                        controlTracking = AcwTrackingType.TrackingOn;
                    }

                    // A control whose own mode is NotSet leaves the running value NotSet, so the
                    // next control sets it instead of producing Mixed.
                    if (tracking == AcwTrackingType.NotSet)
                    {
                        tracking = controlTracking;
                        continue;
                    }
                    else if (tracking != controlTracking)
                    {
                        tracking = AcwTrackingType.Mixed;
                        // Once the value is Mixed no further control can change it, so the loop
                        // stops early.
                        break;
                    }
                }
            }

            // The setter only stores the value and raises no event.
            FixtureTracking = tracking;
        }

        /// <summary>
        /// Recomputes the fixture mode from all controls, then merges this control's mode into it
        /// so the sender is covered even before it is held in the map.
        /// </summary>
        private void OnCueFixtureControlUpdated(object sender, EventArgs e)
        {            
            // A sender of any other type, or one without control info, changes nothing.
            PlaybackCueControlStateInfo controlInfo = sender as PlaybackCueControlStateInfo;
            if (controlInfo != null && controlInfo.PlaybackCueControlInfo != null)
            {
                if (controlInfo.PlaybackCueControlInfo.CueType == AcwPlaybackType.Cue)
                {
                    var newTracking = AcwTrackingType.NotSet;

                    if (controlInfo.PlaybackCueControlInfo.LiveLevel != null && (controlInfo.PlaybackCueControlInfo.LiveLevel.Source & ControlValueSource.Override) == ControlValueSource.Override)
                    {
                        newTracking = AcwTrackingType.LiveOverride;
                    }                
                    if (controlInfo.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingLocked)
                    {
                        newTracking = AcwTrackingType.TrackingLocked;
                    }
                    if (controlInfo.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingOff)
                    {
                        newTracking = AcwTrackingType.TrackingOff;
                    }
                    if (controlInfo.PlaybackCueControlInfo.Tracking == AcwTrackingType.TrackingOn)
                    {
                        newTracking = AcwTrackingType.TrackingOn;
                    }

                    // The map is recomputed first, and the sender's own mode is then merged in.
                    // Example: the map yields TrackingOn and the sender is TrackingOff, so the
                    // result is Mixed.
                    UpdateFixtureTracking();

                    if (FixtureTracking == AcwTrackingType.NotSet)
                    {
                        FixtureTracking = newTracking;
                    }
                    else if (FixtureTracking != newTracking)
                    {
                        FixtureTracking = AcwTrackingType.Mixed;
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Cue Id.
        /// </summary>
        public int CueId
        {
            get { return cueId; }
            set { cueId = value; }
        }   
        
        /// <summary>
        /// Gets/Sets the Fixture Id..
        /// </summary>
        public int FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; }
        }

        /// <summary>
        /// Gets/Sets if the Fixture Information is Selected.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            // OnSelfUpdated fires only on a real change, so assigning the current value raises
            // nothing.
            set 
            {
                if (selected != value)
                {
                    selected = value;
                    OnSelfUpdated();
                }
            }
        }

        public IEnumerable<int> ControlIds
        {
            get { return controlMap.Keys; }
        }

        /// <summary>
        /// No existence check is made here; ControlIds lists the ids that are present.
        /// </summary>
        public IControlStateInfo GetControl(int controlId)
        {
            return controlMap[controlId];
        }

        public IEnumerable<IControlStateInfo> Controls
        {
            // Cast is lazy and converts each value as the sequence is enumerated.
            get { return controlMap.Values.Cast<IControlStateInfo>(); }
        }

        public Weltezo.Acw.AcwFixtureLocation Order { get; set; }

        /// <summary>
        /// Gets/Sets the tracking type for the fixture overall
        /// </summary>
        public AcwTrackingType FixtureTracking
        {
            get { return fixtureTracking; }
            set { fixtureTracking = value; }
        }

        /// <summary>
        /// Control ids marked for removal. The set can be replaced through the property as well as
        /// filled by SetPendingRemove.
        /// </summary>
        private HashSet<int> pendingRemove = new HashSet<int>();
        public HashSet<int> PendingRemove
        {
            get
            {
                return this.pendingRemove;
            }
            set
            {
                this.pendingRemove = value;
            }
        }

        /// <summary>
        /// Adds every current control id. Ids already in the set stay, and a HashSet ignores
        /// duplicates.
        /// </summary>
        public void SetPendingRemove()
        {
            foreach(var id in ControlIds)
            {
                PendingRemove.Add(id);
            }
        }
    }

    /// <summary>
    /// State of one cue: its information, live information, cached control ids and the handles of
    /// the fixtures it contains.
    /// </summary>
    public class PlaybackCueStateInfo : BasePlaybackStateInfo
    {
        public PlaybackCueStateInfo()
        {
            // Initialize the Collection 
            Fixtures = new Dictionary<int,PlaybackCueFixtureHandle>();
        }

        /// <summary>
        /// Id reads from this; with no cue set, Id is -1.
        /// </summary>
        public PlaybackCueInformation Cue { get; set; }

        /// <summary>
        /// The cue's control ids, cached by the playback cue controller; null until queried.
        /// </summary>
        public HashSet<int> ControlIds { get; set; }
        
        /// <summary>
        /// Raised when the Live Info has updated
        /// </summary>
        public event EventHandler LiveInfoUpdated;
        /// <summary>
        /// Raised directly with EventArgs.Empty; nothing happens if there are no subscribers.
        /// </summary>
        public void OnLiveInfoUpdated()
        {
            if (LiveInfoUpdated != null)
            {
                LiveInfoUpdated( this, EventArgs.Empty );
            }
        }

        LivePlayBackCueInformation liveCueInformation;
        public LivePlayBackCueInformation LiveCueInformation
        {
            get
            {
                return liveCueInformation;
            }
            set
            {
                // The event fires on every assignment, including when the same value or null is
                // set.
                liveCueInformation = value;
                OnLiveInfoUpdated();
            }
        }

        /// <summary>
        /// The -1 fallback also flows into the keys built by RaiseCueUpdated when no cue is set.
        /// </summary>
        public int Id
        {
            get
            {                
                if (Cue != null)
                {
                    return Cue.Id;
                }
                return -1;
            }
        }

        /// <summary>
        /// Gets/Sets the Fixtures.
        /// </summary>
        public Dictionary<int,PlaybackCueFixtureHandle> Fixtures { get; private set; }        
                
        /// <summary>
        /// Retrieves the Fixture info for the Cue
        /// </summary>
        /// <param name="fixtureId"></param>
        /// <returns></returns>
        public PlaybackCueFixtureStateInfo GetFixtureInfo(int fixtureId)
        {
            PlaybackCueFixtureHandle value = null;
            // Returns null both when the fixture id is absent and when its handle has no Info.
            if (Fixtures.TryGetValue(fixtureId, out value))
            {
                return value.Info;
            }
            return null;
        }

        /// <summary>
        /// Event Arguments for Cue updated
        /// </summary>
        public class CueUpdatedEventArgs : EventArgs
        {
            public CueUpdatedEventArgs(List<PlaybackCueFixtureControlKey> currentControls)
            {
                CurrentControls = currentControls;
            }

            /// <summary>
            /// Gets/Sets the controls in this cue AFTER the updating of the cue 
            /// </summary>
            public List<PlaybackCueFixtureControlKey> CurrentControls { get; set; }
        }

        /// <summary>
        /// Cue Info updated
        /// </summary>
        public event EventHandler<CueUpdatedEventArgs> CueUpdated;

        /// <summary>
        /// Raises the CueUpdated event
        /// </summary>
        internal void RaiseCueUpdated()
        {
            // The key list is built only when someone is subscribed.
            if (CueUpdated != null)
            {
                var list = new List<PlaybackCueFixtureControlKey>();
                
                // Iterate through all fixtures
                foreach (var fixtureHandle in Fixtures.Values)
                {
                    // Handles without Info contribute no keys.
                    if (fixtureHandle.Info == null)
                    {
                        continue;
                    }

                    // Enumeration holds the fixture info's monitor, so it is serialised with any
                    // other code that locks the same instance.
                    lock (fixtureHandle.Info)
                    {
                        // Iterate through all controls
                        foreach (var controlId in fixtureHandle.Info.ControlIds)
                        {
                            // Each key pairs this cue's Id with the fixture and control ids.
                            // Example: cue 3, fixture 12 and control 5 give the key (3, 12, 5).
                            list.Add(new PlaybackCueFixtureControlKey(Id, fixtureHandle.Info.FixtureId, controlId));
                        }
                    }
                }
                
                // The arguments carry the complete control set as it stands after the update, not
                // just the changes.
                CueUpdated(this, new CueUpdatedEventArgs(list));
            }
        }
    }
}
