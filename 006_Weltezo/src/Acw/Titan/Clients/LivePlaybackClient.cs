using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Client for the live playback service.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class LivePlaybackClient : Weltezo.Acw.AcwSessionClientBase<Weltezo.Acw.Titan.ILivePlayback>, Weltezo.Acw.Titan.ILivePlayback, Weltezo.Acw.IAcwServiceKeepAlive
    {
        
        /// <summary>
        /// Both values are stored before any call. The channel is built from them later by the base
        /// class.
        /// </summary>
        public LivePlaybackClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves the binding and endpoint unset, so they must be supplied some other way before
        /// the first call.
        /// </summary>
        public LivePlaybackClient()
        {
        }
        
        /// <summary>
        /// Each read of this property is a separate service call, so read it once and keep the
        /// result when it is used several times.
        /// </summary>
        public virtual System.Collections.Generic.List<int> LivePlaybacks
        {
            get
            {
                // Returns the ids of the playbacks as a list produced by the channel.
                return base.Channel.LivePlaybacks;
            }
        }
        
        /// <summary>
        /// Gets the state of the live playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// Information about the live playback state.
        /// </returns>
        public virtual Weltezo.Acw.Titan.LivePlaybackInformation LiveState(int playbackId, Weltezo.Acw.Titan.AcwOutputStream stream)
        {
            // The state is reported for one output stream. The same playback id can give different
            // states on different streams.
            return base.Channel.LiveState(playbackId, stream);
        }
        
        /// <summary>
        /// Pauses the specified playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void Pause(int playbackId, Weltezo.Acw.Titan.AcwOutputStream stream, AcwClientId clientId)
        {
            // Every command here sends a clientId. By the parameter text, the service uses it to
            // avoid repeating an action, so reuse the same id for one logical client.
            base.Channel.Pause(playbackId, stream, clientId);
        }
        
        /// <summary>
        /// Plays the specified playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="overrideFadeTime">
        /// The override fade time.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void Play(int playbackId, float overrideFadeTime, Weltezo.Acw.Titan.AcwOutputStream stream, AcwClientId clientId)
        {
            // Unlike SnapToCue and SnapNext, Play takes an override fade time. Its unit is not
            // stated here, though GoToCue documents its own as seconds.
            base.Channel.Play(playbackId, overrideFadeTime, stream, clientId);
        }

        /// <summary>
        /// Fire's to the next cue in the playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback ID
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void FireNextCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // Fires from whatever cue is next for this playback and stream, so a SetNextCue sent
            // just before changes which cue runs.
            base.Channel.FireNextCue(playbackId, stream, clientId);
        }

        /// <summary>
        /// Sets the next cue in the live playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="cueId">
        /// The cue id to go next.
        /// </param>
        /// <param name="stream">
        /// the stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void SetNextCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId)
        {
            // Only chooses the next cue. Nothing fires until FireNextCue or a similar command is
            // sent.
            base.Channel.SetNextCue(playbackId, cueId, stream, clientId);
        }
        
        /// <summary>
        /// Goes the to cue in the live playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="cueId">
        /// The cue id to go to.
        /// </param>
        /// <param name="overrideFadeTime">
        /// The override fade time in seconds.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void GoToCue(int playbackId, int cueId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId)
        {
            // The override fade time is in seconds. SnapToCue is the variant that takes no fade
            // time at all.
            base.Channel.GoToCue(playbackId, cueId, overrideFadeTime, stream, clientId);
        }

        /// <summary>
        /// Jump's to the specified cue in the live playback. Bypassing any overriding fade time.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="cueId">
        /// The cue id to jump to.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void SnapToCue(int playbackId, int cueId, Weltezo.Acw.Titan.AcwOutputStream stream, AcwClientId clientId)
        {
            // Takes no fade time, so none can be forced here.
            base.Channel.SnapToCue(playbackId, cueId, stream, clientId);
        }

        /// <summary>
        /// Auto Fire's a recorded cue in the live playback. Con rec during playback.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="cueId">
        /// The cue id to auto fire.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void AutoFireRecordedCue(int playbackId, int cueId, Weltezo.Acw.Titan.AcwOutputStream stream, AcwClientId clientId)
        {
            // Per its summary, this is meant for a cue recorded while playback is running.
            base.Channel.AutoFireRecordedCue(playbackId, cueId, stream, clientId);
        }

        /// <summary>
        /// Snaping to next cue.  Stepping through the sequence without a fade reviewing state
        /// </summary>
        /// <param name="playbackId">
        /// The playback id to snap.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void SnapNext(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // SnapNext and SnapBack step through the sequence without a fade.
            base.Channel.SnapNext(playbackId, stream, clientId);
        }

        /// <summary>
        /// Does the snap back of a playback.  Stepping back through the sequence without a fade reviewing state during live link pending.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id to snap.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void SnapBack(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // The opposite direction to SnapNext, taking the same arguments.
            base.Channel.SnapBack(playbackId, stream, clientId);
        }
        
        /// <summary>
        /// Reviews the live playback cue.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void ReviewLivePlaybackCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            base.Channel.ReviewLivePlaybackCue(playbackId, stream, clientId);
        }
        
        /// <summary>
        /// Goes the back to playback previous cue.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void GoBackToPlaybackPreviousCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // Takes no cue id. Which cue counts as the previous one is decided by the service.
            base.Channel.GoBackToPlaybackPreviousCue(playbackId, stream, clientId);
        }
        
        /// <summary>
        /// Cancels the live link pending transaction.
        /// </summary>
        /// <param name="playbackId">
        /// The playback id.
        /// </param>
        /// <param name="stream">
        /// The stream of the live playback.
        /// </param>
        /// <param name="clientId">
        /// The client id ensuring actions are not repeated.
        /// </param>
        public virtual void CancelLiveLinkPending(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // Undoes the live link pending state that the snap commands work in, for one playback
            // and stream.
            base.Channel.CancelLiveLinkPending(playbackId, stream, clientId);
        }
        
        /// <summary>
        /// This is the Keep Alive method. Used to prevent the server from timing out the connection.
        /// </summary>
        /// <returns>
        /// True if server consider this alive.
        /// </returns>
        public virtual bool Ping()
        {
            // Ping belongs to the IAcwServiceKeepAlive contract, so the channel is cast to that
            // interface first. It has to be called often enough that the server does not time out
            // the connection.
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(base.Channel)).Ping();
        }
    }
}
