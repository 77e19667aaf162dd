/*
 * Defines three EventArgs types, each wrapping one AcwEventDataCollection of a PioneerDJ data type
 * through a settable property. It also defines a client that forwards IPioneerDJ calls to the
 * base-class channel. The client's members pass arguments through unchanged and return the
 * service's results as received, without caching. The tap-binding and BPM-trigger calls carry the
 * caller's transaction token, while the player query and master-player calls take none.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.PioneerDJ.Events;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Holds the status collection in a plain field behind a virtual property. The value is
    /// whatever the setter last assigned, and it is null until then.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PioneerDJStatusData> statusData;
        public virtual AcwEventDataCollection<PioneerDJStatusData> StatusData
        {
            get
            {
                return statusData;
            }
            set
            {
                statusData = value;
            }
        }
    }

    /// <summary>
    /// Has the same shape as StatusChangedEventArgs but carries player data.
    /// </summary>
    public class PlayerDataChangedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PioneerDJPlayerData> playerData;
        public virtual AcwEventDataCollection<PioneerDJPlayerData> PlayerData
        {
            get
            {
                return playerData;
            }
            set
            {
                playerData = value;
            }
        }
    }

    /// <summary>
    /// Has the same shape again, carrying play-head data.
    /// </summary>
    public class PlayHeadChangedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PioneerDJPlayHeadData> playHeadData;
        public virtual AcwEventDataCollection<PioneerDJPlayHeadData> PlayHeadData
        {
            get
            {
                return playHeadData;
            }
            set
            {
                playHeadData = value;
            }
        }
    }

    /// <summary>
    /// Callbacks may run concurrently and are not marshalled to the caller's synchronization
    /// context.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class PioneerDJClient : AcwSessionClientBase<IPioneerDJ>, IPioneerDJ
    {
        /// <summary>
        /// Only stores the binding and endpoint. No channel call is made here.
        /// </summary>
        public PioneerDJClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }

        public PioneerDJClient()
        { }

        #region IPioneerDJ Members

        /// <summary>
        /// Binds the given deck id to the given master under the caller's token.
        /// UnBindDJTapFromMaster takes only the deck id to undo it.
        /// </summary>
        public virtual void BindDJTapToMaster(AcwTransactionToken token, int deckId, AcwMaster master) { base.Channel.BindDJTapToMaster(token, deckId, master); }

        public virtual void UnBindDJTapFromMaster(AcwTransactionToken token, int deckId) { base.Channel.UnBindDJTapFromMaster(token, deckId); }

        /// <summary>
        /// Returns the service's sequence of player data as is. Each call is a fresh round trip.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<PioneerDJPlayerData> GetAllCDJsWithWaveforms() { return base.Channel.GetAllCDJsWithWaveforms(); }
        
        public virtual PioneerDJPlayerData GetCDJWithWaveform(int id) { return base.Channel.GetCDJWithWaveform(id); }
        
        public virtual PioneerDJStatusData GetSystemStatus() { return base.Channel.GetSystemStatus(); }
        
        /// <summary>
        /// Unlike the binding and BPM-trigger calls, this takes no transaction token and relays
        /// only the player id.
        /// </summary>
        public virtual void SetMasterPlayer(int playerId) { base.Channel.SetMasterPlayer(playerId); }

        /// <summary>
        /// The enabled flag and token go to the service unchanged.
        /// </summary>
        public virtual void SetBPMTriggersEnabled(AcwTransactionToken token, bool enabled) { base.Channel.SetBPMTriggersEnabled(token, enabled); }
        
        #endregion // IPioneerDJ Members
    }
}
