/*
 * Request/response client for tracking data: every public method forwards its arguments unchanged
 * to the Channel of the session client base and returns the reply. It has no callbacks and keeps
 * no state beyond the binding and endpoint set by the constructor.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw.Titan.TrackingData;
    
    
    /// <summary>
    /// The debugger steps over these members; the callback behaviour allows concurrent calls and
    /// does not marshal them onto a synchronization context.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [CallbackBehaviorAttribute(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TrackingDataClient : Weltezo.Acw.AcwSessionClientBase<Weltezo.Acw.Titan.TrackingData.ITrackingData>, Weltezo.Acw.Titan.TrackingData.ITrackingData, Weltezo.Acw.IAcwServiceKeepAlive {
        
        public TrackingDataClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Assigns neither ChannelBinding nor Endpoint, leaving configuration to the caller or the
        /// base class.
        /// </summary>
        public TrackingDataClient() {
        }
        
        public virtual Weltezo.Acw.Titan.TrackingData.TrackingData GetTrackingData(int cueListId) {
            return this.Channel.GetTrackingData(cueListId);
        }

        public virtual Weltezo.Acw.Titan.TrackingData.TrackingData GetTrackingDataForItemsInView(Weltezo.Acw.Titan.TrackingData.TrackingDataItemsInView itemsInView) {
            return this.Channel.GetTrackingDataForItemsInView(itemsInView);
        }

        /// <summary>
        /// calculatedMode is passed through untouched; how it affects the returned AcwTrackingType
        /// is decided on the channel's side, not here.
        /// </summary>
        public virtual AcwTrackingType GetTrackingModeForItem(int cueListId, int rowIndex, int columnIndex, bool calculatedMode) {
            return this.Channel.GetTrackingModeForItem(cueListId, rowIndex, columnIndex, calculatedMode);
        }

        public virtual bool DoesItemExist(int cueListId, int rowIndex, int columnIndex) {
            return this.Channel.DoesItemExist(cueListId, rowIndex, columnIndex);
        }
        
        /// <summary>
        /// Keep-alive probe: Channel is cast to IAcwServiceKeepAlive, so a channel object lacking
        /// that interface throws InvalidCastException here.
        /// </summary>
        public virtual bool Ping() {
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}
