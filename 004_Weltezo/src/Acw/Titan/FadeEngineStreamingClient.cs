/*
 * Client-side proxy for the fade engine streaming contract: every method forwards its arguments
 * unchanged to the Channel provided by AcwClientBase and returns whatever the channel returns.
 * Stream objects and Tasks come back without being read, buffered or awaited here. The class keeps
 * no state of its own, and opening the channel and handling its faults are left to the base class.
 * Ping also satisfies IAcwServiceKeepAlive, so a keep-alive check probes the same channel that the
 * data calls use.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan
{
    [System.ServiceModel.ServiceBehaviorAttribute(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FadeEngineStreamingClient : AcwClientBase<IFadeEngineStreaming>, IFadeEngineStreaming, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Both values go straight to AcwClientBase, which uses the named endpoint configuration
        /// and the address the channel will connect to.
        /// </summary>
        public FadeEngineStreamingClient(string endpointConfigurationName, string address)
            : base(endpointConfigurationName, address)
        {

        }

        public void Claim(string ownerDeviceId)
        {
            Channel.Claim(ownerDeviceId);
        }

        public void Release(string ownerDeviceId)
        {
            Channel.Release(ownerDeviceId);
        }

        public void New()
        {
            Channel.New();
        }

        /// <summary>
        /// The Task is handed back unawaited, so a fault in the call surfaces when the caller
        /// awaits it, not inside this method.
        /// </summary>
        public System.Threading.Tasks.Task<System.IO.Stream> SaveFixturesXml(DmxLineKey lineKey, int surfaceId)
        {
            return Channel.SaveFixturesXml(lineKey, surfaceId);
        }

        public void SendFile(Weltezo.Acw.Titan.UploadFileRequest file)
        {
            Channel.SendFile(file);
        }

        public System.IO.Stream GetWritebackDataStream(string ownerId, long serverChangeCount)
        {
            return Channel.GetWritebackDataStream(ownerId, serverChangeCount);
        }

        public void AcknowledgeFixtureCueData(long sequenceId, string ownerId)
        {
            Channel.AcknowledgeFixtureCueData(sequenceId, ownerId);
        }

        public System.IO.Stream GetFixtureCueHashes(string ownerDeviceId)
        {
            return Channel.GetFixtureCueHashes(ownerDeviceId);
        }

        public System.Threading.Tasks.Task PublishEffectClocks(System.IO.Stream clockSource)
        {
            return Channel.PublishEffectClocks(clockSource);
        }

        public System.IO.Stream AcquirePixelSamples()
        {
            return Channel.AcquirePixelSamples();
        }

        public System.Threading.Tasks.Task<Weltezo.Acw.Titan.TrackingData.TrackingDataColumns> GetTrackingDataColumns(IEnumerable<int> cueIds, IEnumerable<int> fixtureIds)
        {
            return Channel.GetTrackingDataColumns(cueIds, fixtureIds);
        }

        public virtual bool Ping()
        {
            return Channel.Ping();
        }
    }
}
