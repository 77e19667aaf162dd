/*
 * Raises fixture, playback, video and timecode events in process. The managers call the Post
 * methods, which wrap one changed item in a keyed collection and invoke the matching event before
 * returning. The class keeps no state of its own, so Reset and Load have nothing to do. A post
 * with no subscriber is skipped by the null-conditional invoke rather than throwing.
 */
using System;
using System.Xml.XPath;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures.Events;

namespace Weltezo.TitanEmulator
{
    /// <summary>
    /// The emulator's event source: the managers post their changes here and it raises them, in
    /// process and on the caller's thread, as the events a session's event clients would raise.
    /// </summary>
    class NotificationManager : IManager, INotifyFixtureEventsEvents, IActiveFixtureVideoSinkEvents, INotifyPlaybackEventsEvents, ITimecodeUpdateEvents
    {
        #region IManager Members

        /// <summary>
        /// Event subscriptions are not cleared, so handlers stay attached across a reset.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// The show holds nothing for it.
        /// </summary>
        public void Load(XPathNavigator node)
        {
        }

        public string XmlNodeName
        {
            get { return "notifications"; }
        }

        #endregion

        /// <summary>
        /// The handlers run before this returns, so a slow handler holds up the manager that posted
        /// the change.
        /// </summary>
        internal void PostControlChanged(FixtureControlData data)
        {
            ControlChanged?.Invoke(this, new ControlChangedEventArgs() { FixtureControls = Collect(data) });
        }

        /// <summary>
        /// This works the same way as PostControlChanged, but for the live playback state and the
        /// LiveStateChanged event.
        /// </summary>
        internal void PostLiveStateChanged(LivePlaybackInformation info)
        {
            LiveStateChanged?.Invoke(this, new LiveStateChangedEventArgs() { LivePlaybackInfo = Collect(info) });
        }

        /// <summary>
        /// The events carry collections keyed by each item's key, as the event clients receive them.
        /// </summary>
        static AcwEventDataCollection<TData> Collect<TData>(TData data) where TData : AcwEventData
        {
            // Each posted collection is new and holds exactly one item, so a handler never sees
            // items left from an earlier post.
            var collection = new AcwEventDataCollection<TData>();
            // The key comes from the item's own BuildKey, so a handler can look the item up by the
            // same key an event client would use.
            collection.Add(data.BuildKey(), data);
            return collection;
        }

        #region INotifyFixtureEventsEvents Members

        /// <summary>
        /// Handlers subscribe to these events just as they would to a session's event clients.
        /// </summary>
        public event EventHandler<MacroStatusChangedEventArgs> MacroStatusChanged;
        public event EventHandler<ControlChangedEventArgs> ControlChanged;
        public event EventHandler<ControlTimesChangedEventArgs> ControlTimesChanged;
        public event EventHandler<ControlFunctionsChangedEventArgs> ControlFunctionsChanged;
        public event EventHandler<EditorStateChangedEventArgs> EditorStateChanged;
        public event EventHandler<FixtureChangedEventArgs> FixtureChanged;
        public event EventHandler<GroupChangedEventArgs> GroupChanged;
        public event EventHandler<SwatchChangedEventArgs> SwatchChanged;

        #endregion

        #region IActiveFixtureVideoSinkEvents Members

        public event EventHandler<NewFrameEventArgs> NewFrame;

        #endregion

        #region INotifyPlaybackEventsEvents Members

        public event EventHandler<LiveStateChangedEventArgs> LiveStateChanged;
        public event EventHandler<PlaybackChangedEventArgs> PlaybackChanged;
        public event EventHandler<PlaybackCueChangedEventArgs> PlaybackCueChanged;
        public event EventHandler<PlaybackCuePropertyChangedEventArgs> PlaybackCuePropertyChanged;
        public event EventHandler<PlaybackCueFixtureChangedEventArgs> PlaybackCueFixtureChanged;
        public event EventHandler<PlaybackCueFixtureOrderChangedEventArgs> PlaybackCueFixtureOrderChanged;
        public event EventHandler<FirePlaybackCueMacrosEventArgs> FirePlaybackCueMacros;
        public event EventHandler<PlaybackPaletteUpdatedEventArgs> PlaybackPaletteUpdated;
        public event EventHandler<MoveInDarkFiredEventArgs> MoveInDarkFired;

        #endregion

        #region ITimecodeUpdateEvents Members

        public event EventHandler<TimerChangedEventArgs> TimerChanged;

        #endregion
    }
}
