/*
 * Forwards show-file streaming calls through the session channel inherited from
 * AcwSessionClientBase. Each IStreaming member passes its arguments unchanged to this.Channel and
 * hands back whatever the channel returns, so streams, tasks and exceptions come straight from the
 * channel with no local handling.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;
    
    
    /// <summary>
    /// WCF may run callbacks on several threads at once and does not post them to the caller's
    /// synchronization context, so UI code must marshal results itself.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [DebuggerStepThroughAttribute()]
    public class StreamingClient : AcwSessionClientBase<IStreaming>, IStreaming, IAcwServiceKeepAlive
    {
        
        /// <summary>
        /// Sets ChannelBinding and Endpoint on the base class; nothing is checked here, so null
        /// values pass straight through.
        /// </summary>
        public StreamingClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves ChannelBinding and Endpoint as the base class sets them.
        /// </summary>
        public StreamingClient()
        {
        }
        
        public virtual Stream GetShow(string showLocation)
        {
            return this.Channel.GetShow(showLocation);
        }
        
        public virtual Stream GetCurrentShow(AcwClientId clientId)
        {
            return this.Channel.GetCurrentShow(clientId);
        }
        
        /// <summary>
        /// Returns the channel's task without awaiting it, so a failure surfaces only when the
        /// caller awaits the task.
        /// </summary>
        public virtual Task SendShowToLoadAsync(LoadShowFileRequest stream)
        {
            return this.Channel.SendShowToLoadAsync(stream);
        }
        
        public virtual void SendShowToImport(UploadFileRequest stream)
        {
            this.Channel.SendShowToImport(stream);
        }
        
        public virtual Task SendCaptureShowToSaveAsync(UploadCaptureFileRequest stream)
        {
            return this.Channel.SendCaptureShowToSaveAsync(stream);
        }
        
        public virtual Stream GetCurrentCaptureShow()
        {
            return this.Channel.GetCurrentCaptureShow();
        }
        
        public virtual void DeleteCaptureShow(AcwTransactionToken token)
        {
            this.Channel.DeleteCaptureShow(token);
        }
        
        /// <summary>
        /// Keep-alive check; the cast is needed because Ping belongs to IAcwServiceKeepAlive,
        /// not to the IStreaming channel type.
        /// </summary>
        public virtual bool Ping()
        {
            return ((IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}
