/*
 * Client proxy for the DFE hub: each member forwards its arguments to the channel of the duplex
 * base, and hub callbacks reach the IDfeHubTalkback that the constructor wraps in an
 * InstanceContext. DfeOwnerEventArgs carries an owner id for events.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw.Dfe.Hub
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarders rather than into
    /// them.
    /// </summary>
    [DebuggerStepThrough]
    public class DfeHubClient : AcwDuplexClientBase<IDfeHub>, IDfeHub
    {
        public DfeHubClient( IDfeHubTalkback hubTalkback, string endpointConfigurationName, string address)
            : base(new InstanceContext(hubTalkback), endpointConfigurationName, address) { }

        public DfeSinkInformation Information => Channel.Information;
        public AcwDfeNodePingReply Ping(string deviceId) => Channel.Ping(deviceId);
        public AcwDfeNodeInformation GetStatus() => Channel.GetStatus();
        public void Release(string ownerDeviceId) => Channel.Release(ownerDeviceId);
        public void New(string ownerId) => Channel.New(ownerId);
        /// <summary>
        /// backupTakeover and steal pass through unchanged, so the hub alone decides what they
        /// mean.
        /// </summary>
        public bool TryClaim(string ownerDeviceId,string deviceName, bool backupTakeover, bool steal) =>
            Channel.TryClaim(ownerDeviceId, deviceName, backupTakeover, steal);
        public void MoveLinesFromNodeToLocal(string requesterDeviceName) => Channel.MoveLinesFromNodeToLocal(requesterDeviceName);
        public void SubscribeToNotifications(string ownerDeviceId) => Channel.SubscribeToNotifications(ownerDeviceId);
    }

    public class DfeOwnerEventArgs : EventArgs
    {
        /// <summary>
        /// OwnerId stays null until set, since the only constructor leaves it unassigned.
        /// </summary>
        public string OwnerId {
            get; set;
        }

        public DfeOwnerEventArgs()
        {
        }
    }
}
