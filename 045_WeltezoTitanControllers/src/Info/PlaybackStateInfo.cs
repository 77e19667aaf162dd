using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Playback state information.
    /// </summary>
    public abstract class PlaybackStateInfo : BasePlaybackStateInfo, IDisposable, IContextStreamStateInfo
    {
        /// <summary>
        /// The list of cues.
        /// </summary>
        private List<PlaybackCueInformation> cues;
        /// <summary>
        /// Map of the cues by id.
        /// </summary>
        private Dictionary<int, PlaybackCueInformation> cueIdMap;
        /// <summary>
        /// Map of the cues by number.
        /// </summary>
        private Dictionary<float, PlaybackCueInformation> cueNumberMap;
        /// <summary>
        /// The lock for reading/writing to the cue.
        /// </summary>
        protected object cuesInfoLock = new object();

        /// <summary>
        /// The main playback information.
        /// </summary>
        private PlaybackInformation playbackInfo;
        
        /// <summary>
        /// A general dictionary of cue information.
        /// </summary>
        private readonly NotifyDictionary<int, PlaybackCueStateInfo> cuesInfo;

        /// <summary>
        /// Contains the live information.
        /// </summary>
        private LivePlaybackInformation[] livePlaybackInfos = new LivePlaybackInformation[3];

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackStateInfo"/> class.
        /// </summary>
        public PlaybackStateInfo()
        {
            // The dictionary calls back on add and remove, so cue handlers are hooked and the
            // cached views below are dropped whenever the cue set changes.
            cuesInfo = new NotifyDictionary<int, PlaybackCueStateInfo>(CuesInfoItemAdded, CuesInfoItemRemoved);
        }

        /// <summary>
        /// Gets or sets the playback information.
        /// </summary>
        /// <value>The playback information.</value>
        public PlaybackInformation PlaybackInfo
        {
            get => playbackInfo; set => playbackInfo = value;
        }

        /// <summary>
        /// Event raised when the playback information has been updated.
        /// </summary>
        public event EventHandler PlaybackInformationUpdated;

        /// <summary>
        /// Raises the PlaybackInformationUpdated event.
        /// </summary>
        public void OnPlaybackInformationUpdated()
        {
            // Listeners of this event run before OnSelfUpdated, so they see the new playback
            // information before any base-level update handling.
            if (PlaybackInformationUpdated != null) PlaybackInformationUpdated(this, EventArgs.Empty);

            OnSelfUpdated();
        }

        /// <summary>
        /// Gets the dictionary of information about the cues.
        /// </summary>
        public NotifyDictionary<int, PlaybackCueStateInfo> CuesInfo
        {
            get
            {
                // The field is readonly and never replaced, so this lock only orders the read
                // against writers that hold cuesInfoLock.
                lock( cuesInfoLock )
                {
                    return cuesInfo;
                }
            }
        }

        /// <summary>
        /// Gets the cues.
        /// </summary>
        public List<PlaybackCueInformation> Cues
        {
            get
            {
                lock( cuesInfoLock )
                {
                    // The sorted list is built lazily and cached; every add, remove or child
                    // update sets it back to null so the next read rebuilds it.
                    if( ( cues == null ) && ( CuesInfo != null ) )
                    {
                        cues = new List<PlaybackCueInformation>( CuesInfo.Count );
                        foreach( KeyValuePair<int, PlaybackCueStateInfo> pair in CuesInfo )
                        {
                            // Null entries in the dictionary are skipped, so the list can be
                            // shorter than CuesInfo.Count.
                            if( pair.Value != null )
                            {
                                cues.Add( pair.Value.Cue );
                            }
                        }

                        // List.Sort is not stable, so cues with equal CueNumber may come out in
                        // any order.
                        cues.Sort( ( a, b ) =>
                        {
                            if( a != null && b != null )
                            {
                                return a.CueNumber.CompareTo( b.CueNumber );
                            }

                            return 0;
                        } );
                    }
                }

                // The list is returned outside the lock and is the cached instance itself, not a
                // copy.
                return cues;
            }
        }
        
        /// <summary>
        /// Event raised when the collection of cues associated with this playback
        /// has been updated from Titan.
        /// </summary>
        public event EventHandler CueCollectionUpdated;

        /// <summary>
        /// Raises the CollectionUpdated event.
        /// </summary>
        internal void OnCueCollectionUpdated()
        {
            if( CueCollectionUpdated != null ) CueCollectionUpdated( this, EventArgs.Empty );
        }

        /// <summary>
        /// Responds to a child updating.
        /// </summary>
        /// <param name="sender">The child.</param>
        /// <param name="e">Empty event args.</param>
        private void OnChildUpdated( object sender, EventArgs e )
        {
            // The caches are dropped before the base handler runs, so anything it triggers that
            // reads Cues or the maps gets rebuilt data.
            lock( cuesInfoLock )
            {
                cues = null;
                cueIdMap = null;
                cueNumberMap = null;
            }

            // Call the base method
            base.OnChildUpdated( sender, e );
        }

        /// <summary>
        /// Wire up new items as they are added.
        /// </summary>
        /// <param name="items">Items registered with the dictionary.</param>
        private void CuesInfoItemAdded( IDictionary<int, PlaybackCueStateInfo> items )
        {
            foreach( KeyValuePair<int, PlaybackCueStateInfo> item in items )
            {
                if( item.Value != null )
                {
                    // Hooking each cue's Updated lets a change inside one cue invalidate the
                    // sorted list and both maps.
                    item.Value.Updated += OnChildUpdated;
                }
            }

            lock( cuesInfoLock )
            {
                cues = null;
                cueIdMap = null;
                cueNumberMap = null;
            }
        }

        /// <summary>
        /// Remove the event handlers from removed items.
        /// </summary>
        /// <param name="items">The removed items.</param>
        private void CuesInfoItemRemoved( IDictionary<int, PlaybackCueStateInfo> items )
        {
            foreach( KeyValuePair<int, PlaybackCueStateInfo> item in items )
            {
                if( item.Value != null )
                {
                    // Unhooking stops a removed cue from invalidating this playback's caches and
                    // from holding a reference to it through the event.
                    item.Value.Updated -= OnChildUpdated;
                }
            }

            lock( cuesInfoLock )
            {
                cues = null;
                cueIdMap = null;
                cueNumberMap = null;
            }
        }

        #region Cue Map of Ids

        /// <summary>
        /// Gets a map of cue ids to cues. Build if currently NULL.
        /// </summary>
        public Dictionary<int, PlaybackCueInformation> CueIdMap
        {
            get
            {
                // Built on first read after an invalidation; the null check sits outside the lock
                // and the build takes it.
                if( cueIdMap == null )
                {
                    BuildCueIdMap();
                }

                return cueIdMap;
            }
            private set => cueIdMap = value;
        }

        /// <summary>
        /// Build a map of cue ids to cues.
        /// </summary>
        private void BuildCueIdMap()
        {
            lock( cuesInfoLock )
            {
                if( CuesInfo != null )
                {
                    // A new map is filled and then swapped in, so readers never see a half-built
                    // map.
                    Dictionary<int, PlaybackCueInformation> newMap = new Dictionary<int, PlaybackCueInformation>();
                    foreach( KeyValuePair<int, PlaybackCueStateInfo> pair in CuesInfo )
                    {
                        if( pair.Value != null )
                        {
                            // The indexer overwrites, so a repeated key keeps the last cue seen.
                            newMap[pair.Key] = pair.Value.Cue;
                        }
                    }

                    cueIdMap = newMap;
                }
            }
        }

        #endregion

        #region Cue Map of Numbers

        /// <summary>
        /// Gets a map of cue numbers to cues. Build if currently NULL.
        /// </summary>
        public Dictionary<float, PlaybackCueInformation> CueNumberMap
        {
            get
            {
                if( cueNumberMap == null )
                {
                    BuildCueNumberMap();
                }

                return cueNumberMap;
            }
            private set => cueNumberMap = value;
        }

        /// <summary>
        /// Build a map of cue numbers to cues.
        /// </summary>
        private void BuildCueNumberMap()
        {
            lock( cuesInfoLock )
            {
                if( CuesInfo != null )
                {
                    // Cue numbers are float keys, so lookups must match the stored number exactly,
                    // for example 1.5f finds a cue numbered 1.5 but 1.50001f does not.
                    Dictionary<float, PlaybackCueInformation> newMap = new Dictionary<float, PlaybackCueInformation>();
                    foreach( KeyValuePair<int, PlaybackCueStateInfo> pair in CuesInfo )
                    {
                        // Two cues with the same number leave only the last one enumerated in the
                        // map.
                        if( pair.Value != null )
                        {
                            newMap[pair.Value.Cue.CueNumber] = pair.Value.Cue;
                        }
                    }

                    cueNumberMap = newMap;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the cue for an exact number, or the closest number if not found and findNearest is true.
        /// </summary>
        /// <param name="cueNumber">Cue number to find.</param>
        /// <param name="findNearest">Find a nearby number if exact not found.</param>
        /// <returns>The cue, NULL if nothing suitable.</returns>
        public PlaybackCueInformation GetCueByNumber( float cueNumber, bool findNearest = false )
        {
            PlaybackCueInformation cue;

            // The nearest search runs only when the exact number is missing, findNearest is set
            // and at least one cue exists; otherwise the result of TryGetValue is returned, which
            // is null on a miss.
            if( ( !CueNumberMap.TryGetValue( cueNumber, out cue ) ) && ( findNearest ) && ( CueNumberMap.Count > 0 ) )
            {
                // Keeps whichever key is closer; on a tie the pair enumerated later wins. With
                // cues 1, 2 and 4, asking for 3.4 gives 4 (distance 0.6 against 1.4).
                cue = CueNumberMap.Aggregate((x, y) => Math.Abs(x.Key - cueNumber) < Math.Abs(y.Key - cueNumber) ? x : y).Value;
            }

            return cue;
        }

        /// <summary>
        /// Gets all the cues that fit into a range.
        /// </summary>
        /// <param name="minCueNumber">Minimum accepted cue number.</param>
        /// <param name="maxCueNumber">Maximum accepted cue number.</param>
        /// <returns>All cues fittting condition.</returns>
        public IEnumerable<PlaybackCueInformation> GetCuesByNumber( float minCueNumber, float maxCueNumber )
        {
            List<PlaybackCueInformation> cueList = Cues;
            if( cueList == null )
            {
                return Enumerable.Empty<PlaybackCueInformation>();
            }

            // Both ends of the range are inclusive, so a range of 2 to 2 returns cues numbered
            // exactly 2.
            return cueList.Where( cue => cue.CueNumber >= minCueNumber && cue.CueNumber <= maxCueNumber );
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public override int Icon
        {
            get
            {
                // Falls back to the base icon until playback information has arrived.
                if( PlaybackInfo != null )
                {
                    return PlaybackInfo.IconId;
                }

                // Default Icons from this class
                return base.Icon;
            }
        }

        /// <summary>
        /// Gets or sets all live playback information.
        /// </summary>
        public LivePlaybackInformation[] LivePlaybackInfos
        {
            get => livePlaybackInfos; set => livePlaybackInfos = value;
        }

        /// <summary>
        /// Gets the live playback information for the current context stream.
        /// </summary>
        public LivePlaybackInformation LivePlaybackInfo => livePlaybackInfos[(int)ContextStream];

        /// <summary>
        /// Gets the live playback information for a defined stream.
        /// </summary>
        /// <param name="stream">Stream to obtain info for.</param>
        /// <returns>Live playback information for given stream.</returns>
        public LivePlaybackInformation GetLivePlaybackInfo( AcwOutputStream stream )
        {
            return livePlaybackInfos[(int)stream];
        }

        /// <summary>
        /// The context in which this state information is set to work with.
        /// </summary>
        public AcwOutputStream ContextStream { get; private set; }

        /// <summary>
        /// Sets the context stream.
        /// </summary>
        /// <param name="programmerStream">The context stream.</param>
        public void SetContextStream( AcwOutputStream programmerStream )
        {
            // A blind playback always works against Live whatever the programmer stream is.
            // Blind is read only here, so PlaybackInfo must be set before this call and a later
            // change of Blind needs another call.
            if( ( PlaybackInfo != null ) && ( PlaybackInfo.Blind ) )
            {
                ContextStream = AcwOutputStream.Live;
            }
            else
            {
                ContextStream = programmerStream;
            }
        }

        /// <summary>
        /// OnLivePlaybackInfoUpdated event.
        /// </summary>
        public event EventHandler<EventArgs<bool>> LivePlaybackInfoUpdated;

        /// <summary>
        /// Raises the OnLivePlaybackInfoUpdated event.
        /// </summary>
        /// <param name="args">Event Arguments.</param>
        public void OnLivePlaybackInfoUpdated( EventArgs<bool> args )
        {
            // Subscribers get the bool argument first; OnUpdated then raises the general Updated
            // event from StateInfo.
            if( LivePlaybackInfoUpdated != null ) LivePlaybackInfoUpdated( this, args );
            
            OnUpdated();
        }

        /// <summary>
        /// Playback Changed Event
        /// </summary>
        public event EventHandler<PlaybackFaderLevelChangedEventArgs> PlaybackLevelChanged;

        /// <summary>
        /// Playback Fader Level Changed Event
        /// </summary>
        /// <param name="Stream"></param>
        /// <param name="changeType"></param>
        /// <param name="Level"></param>
        public void RaisePlaybackFaderLevelChangedEvent( AcwOutputStream Stream, HandleFaderMode changeType, float Level, AcwClientId clientIdOfOrigin )
        {
            // The event args are only built when someone is subscribed, so an unsupported
            // changeType throws only in that case.
            if( PlaybackLevelChanged != null ) PlaybackLevelChanged( this, new PlaybackFaderLevelChangedEventArgs( Stream, changeType, Level ) { ClientId = clientIdOfOrigin } );
        }

        /// <summary>
        /// Dispose of this object
        /// </summary>
        public void Dispose()
        {
            // Only the cue dictionary is cleared here; live playback infos and event subscribers
            // are left as they are.
            cuesInfo.Clear();
        }

        #region Playback Options

        /// <summary>
        /// Each option below reads PlaybackInfo and falls back to a fixed default while it is null,
        /// so none of them throws before the playback information arrives.
        /// </summary>
        [HandleOptionLink( Localisation.HandleOptions.Playbacks.Blind )]
        public bool Blind
        {
            get { return PlaybackInfo?.Blind ?? false; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.Priority )]
        public AcwDefaultPlaybackPriorities Priority
        {
            // The stored priority is cast by its numeric value, and 0 is used when there is no
            // playback information.
            get { return (AcwDefaultPlaybackPriorities)(PlaybackInfo?.Priority ?? 0); }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.RunOnStartup )]
        public bool RunOnStartup
        {
            get { return PlaybackInfo?.StartupPlayback ?? false; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.Speed )]
        public float PlaybackSpeed
        {
            // Defaults to 60 BPM with no playback information.
            get { return PlaybackInfo?.Bpm ?? 60; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.FlashFadeInTime )]
        public AcwTimeSpan FlashFadeInTime
        {
            get { return PlaybackInfo?.FlashInTime ?? AcwTimeSpan.AsIn; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.FlashFadeOutTime )]
        public AcwTimeSpan FlashFadeOutTime
        {
            get { return PlaybackInfo?.FlashOutTime ?? AcwTimeSpan.AsIn; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.XFadeHTP )]
        public bool XFadeHTP
        {
            get { return PlaybackInfo?.XFadeHTP ?? false; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.ShapeBehaviour )]
        public AcwShapeLTPType ShapeBehaviour
        {
            get { return PlaybackInfo?.ShapeLTP ?? AcwShapeLTPType.Off; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.SpeedSource )]
        public AcwSpeedSource SpeedSource
        {
            // Cast from AcwMaster to AcwSpeedSource by underlying value, so the two enums must
            // keep matching numbers.
            get { return (AcwSpeedSource)(PlaybackInfo?.SpeedSource ?? AcwMaster.None); }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.SizeSource )]
        public AcwSizeSource SizeSource
        {
            // Same numeric cast as SpeedSource, with AcwMaster's default value when there is no
            // playback information.
            get { return (AcwSizeSource)(PlaybackInfo?.SizeSource ?? default(AcwMaster)); }
        }

        public bool ReleaseMaskLocal
        {
            get
            {
                return PlaybackInfo?.ReleaseModeLocal ?? false;
            }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.ReleaseTime )]
        public AcwTimeSpan ReleaseTime
        {
            get { return PlaybackInfo?.ReleaseTime ?? AcwTimeSpan.Global; }
        }

        [HandleOptionLink( Localisation.HandleOptions.Playbacks.EffectSpeedMultiplier )]
        public float EffectSpeedMultiplier
        {
            // A multiplier of 1 leaves the effect speed unchanged.
            get { return PlaybackInfo?.PlaybackEffectSpeedMultiplier ?? 1; }
        }

        [HandleOptionLink( Localisation.HandleOptions.PlaybackShapes.SizeOnFader )]
        public AcwShapeSizePlaybackOption EffectSizeOnFader
        {
            get { return PlaybackInfo?.ShapeSizeWithLevel ?? AcwShapeSizePlaybackOption.NoneFader; }
        }

        [HandleOptionLink( Localisation.HandleOptions.PlaybackShapes.SpeedOnFader )]
        public bool EffectSpeedOnFader
        {
            get { return PlaybackInfo?.ShapeSpeedWithLevel ?? false; }
        }

        #endregion
    }

    /// <summary>
    /// Fader Level Changed Event Arguments
    /// </summary>
    public class PlaybackFaderLevelChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="changeType"></param>
        /// <param name="level"></param>
        public PlaybackFaderLevelChangedEventArgs( AcwOutputStream stream, HandleFaderMode changeType, float level )
        {
            this.Stream = stream;
            this.Level = level;

            // Only Level and ManualCrossfade changes are accepted; any other mode throws
            // ArgumentOutOfRangeException after Stream and Level have been assigned, and the
            // object is never returned.
            if( changeType == HandleFaderMode.Level || changeType == HandleFaderMode.ManualCrossfade )
            {
                this.ChangeType = changeType;
            }
            else
            {
                throw new ArgumentOutOfRangeException( "changeType", string.Format( "Cannot process changes of type {0} yet", changeType ) );
            }
        }

        /// <summary>
        /// Type of change
        /// </summary>
        public HandleFaderMode ChangeType { get; set; }

        /// <summary>
        /// Output Stream Affected
        /// </summary>
        public AcwOutputStream Stream { get; set; }

        /// <summary>
        /// Level Changed To
        /// </summary>
        public float Level { get; set; }

        /// <summary>
        /// The client ID of the origin of the change
        /// </summary>
        public AcwClientId ClientId { get; set; }
    }

}
