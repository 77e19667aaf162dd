/*
 * Wraps a duplex timecode session, where query and command methods pass their arguments unchanged
 * to this.Channel. The service pushes time updates back through the ITimecodeUpdate callback, and
 * this client turns each one into the public TimerChanged event carrying a TimerChangedEventArgs.
 * Read-only properties also go to the channel on every read, with nothing cached locally. Most
 * commands that change configuration take an AcwTransactionToken first, while playback controls
 * such as Play, Stop and Pause take only a timecode id.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// Carries the time delivered by one server callback; a fresh instance is built for each
    /// callback, so a handler may keep it after returning.
    /// </summary>
    public class TimerChangedEventArgs : System.EventArgs
    {
        
        private Weltezo.Acw.Titan.TimecodeTime newTime;
        
        public virtual Weltezo.Acw.Titan.TimecodeTime NewTime
        {
            get
            {
                return this.newTime;
            }
            set
            {
                this.newTime = value;
            }
        }
    }
    
    /// <summary>
    /// Callbacks may arrive on several threads at once and are not posted to a UI synchronization
    /// context, so TimerChanged handlers can run concurrently and away from the UI thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [DebuggerStepThroughAttribute()]
    public class TimecodeClient : AcwSessionDuplexClientBase<ITimecode>, ITimecode, ITimecodeUpdateEvents, ITimecodeUpdate
    {
        
        public TimecodeClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public TimecodeClient()
        {
        }
        
        /// <summary>
        /// Each read of this and the next two properties calls the channel, so two reads in a row
        /// may return different values.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return this.Channel.Enabled;
            }
        }
        
        public virtual bool KillOutOfRangePlaybacks
        {
            get
            {
                return this.Channel.KillOutOfRangePlaybacks;
            }
        }
        
        public virtual MidiTimecodeInformation MidiTimecodeSettings
        {
            get
            {
                return this.Channel.MidiTimecodeSettings;
            }
        }
        
        /// <summary>
        /// Raised from ITimecodeUpdate.TimerChanged on the callback thread; exceptions thrown by
        /// its handlers do not travel back to the service.
        /// </summary>
        public event System.EventHandler<TimerChangedEventArgs> TimerChanged;
        
        public virtual void SetTimecodeEnabled(AcwTransactionToken token, bool enabled)
        {
            this.Channel.SetTimecodeEnabled(token, enabled);
        }
        
        /// <summary>
        /// timecodeId is sent as given, with no range check on this side.
        /// </summary>
        public virtual Weltezo.Acw.Titan.TimecodeTime GetCurrentTime(int timecodeId)
        {
            return this.Channel.GetCurrentTime(timecodeId);
        }
        
        public virtual void SetCurrentTime(int timecodeId, Weltezo.Acw.Titan.TimecodeTime time)
        {
            this.Channel.SetCurrentTime(timecodeId, time);
        }
        
        public virtual Weltezo.Acw.Titan.AcwTimecodeSource GetTimecodeSource(int timecodeId)
        {
            return this.Channel.GetTimecodeSource(timecodeId);
        }
        
        public virtual void SetTimecodeSource(AcwTransactionToken token, int timecodeId, AcwTimecodeSource source)
        {
            this.Channel.SetTimecodeSource(token, timecodeId, source);
        }
        
        public virtual void SetTimecodePort(AcwTransactionToken token, int timecodeId, int port)
        {
            this.Channel.SetTimecodePort(token, timecodeId, port);
        }
        
        public virtual void Play(int timecodeId)
        {
            this.Channel.Play(timecodeId);
        }
        
        public virtual void Stop(int timecodeId)
        {
            this.Channel.Stop(timecodeId);
        }
        
        public virtual void Pause(int timecodeId)
        {
            this.Channel.Pause(timecodeId);
        }
        
        public virtual bool IsPaused(int timecodeId)
        {
            return this.Channel.IsPaused(timecodeId);
        }
        
        public virtual bool TogglePause(int timecodeId)
        {
            return this.Channel.TogglePause(timecodeId);
        }
        
        public virtual void Restart(int timecodeId)
        {
            this.Channel.Restart(timecodeId);
        }
        
        public virtual Weltezo.Acw.Titan.TimecodeTime GetStartTime(int timecodeId)
        {
            return this.Channel.GetStartTime(timecodeId);
        }
        
        public virtual void SetStartTime(AcwTransactionToken token, int timecodeId, Weltezo.Acw.Titan.TimecodeTime startTime, bool delta, bool reset)
        {
            this.Channel.SetStartTime(token, timecodeId, startTime, delta, reset);
        }
        
        public virtual void Skip(int timecodeId, Weltezo.Acw.Titan.TimecodeTime skipTime)
        {
            this.Channel.Skip(timecodeId, skipTime);
        }
        
        public virtual bool IsSourceControlAllowed(AcwTimecodeSource sourceType)
        {
            return this.Channel.IsSourceControlAllowed(sourceType);
        }
        
        public virtual void AssignTimecode(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.TimecodeTime time)
        {
            this.Channel.AssignTimecode(token, playbackId, cueId, time);
        }
        
        /// <summary>
        /// Sends the same playback, token and time values as AssignTimecode but without a cueId.
        /// </summary>
        public virtual void AssignTimecodeToNextCue(AcwTransactionToken token, int playbackId, Weltezo.Acw.Titan.TimecodeTime time)
        {
            this.Channel.AssignTimecodeToNextCue(token, playbackId, time);
        }
        
        public virtual void SetPropertyValue(AcwTransactionToken token, TitanProperty<Weltezo.Acw.Titan.TimecodeProperties> property)
        {
            this.Channel.SetPropertyValue(token, property);
        }
        
        public virtual void EnableMidiTimecodeGlitchDetection(AcwTransactionToken token, AcwTimeSpan tolerance, AcwTimeSpan timeout)
        {
            this.Channel.EnableMidiTimecodeGlitchDetection(token, tolerance, timeout);
        }
        
        public virtual void DisableMidiTimecodeGlitchDetection(AcwTransactionToken token)
        {
            this.Channel.DisableMidiTimecodeGlitchDetection(token);
        }
        
        public virtual bool DoesTimecodeExist(int timecodeId)
        {
            return this.Channel.DoesTimecodeExist(timecodeId);
        }
        
        public virtual Weltezo.Acw.Titan.TimecodeInformation GetTimerInfo(int timecodeId)
        {
            return this.Channel.GetTimerInfo(timecodeId);
        }
        
        /// <summary>
        /// Returns a System.TimeSpan, unlike GetCurrentTime, which returns a TimecodeTime.
        /// </summary>
        public virtual System.TimeSpan GetTimerTime(int timecodeId)
        {
            return this.Channel.GetTimerTime(timecodeId);
        }
        
        /// <summary>
        /// The explicit implementation keeps this callback off the class's public surface, which
        /// lets the public event use the same name, TimerChanged.
        /// </summary>
        void ITimecodeUpdate.TimerChanged(Weltezo.Acw.Titan.TimecodeTime newTime)
        {
            try {
                // With no subscribers, no event args are allocated and the callback returns at
                // once.
                if ((this.TimerChanged != null)) {
                    TimerChangedEventArgs e = new TimerChangedEventArgs();
                    e.NewTime = newTime;
                    // The client itself is passed as sender, so a handler shared by several
                    // clients can tell which connection fired.
                    this.TimerChanged(this, e);
                }
            }
            catch (Exception ex) {
                // Exceptions from handlers are handed to RaiseUnhandledException instead of
                // escaping into the callback dispatcher.
                this.RaiseUnhandledException(ex);
            }
        }
    }
}
