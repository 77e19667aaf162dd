/*
 * Forwards DFE node notifications (node lost, requested, clock-sync error, disk full) to the
 * Channel of AcwClientBase. Each one passes its string arguments through unchanged and returns
 * nothing.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Titan.Clients
{
	[System.Diagnostics.DebuggerStepThrough()]
	public class DfeStateNotificationClient : AcwClientBase<Weltezo.Acw.Titan.Dmx.IDfeStateNotification>, Weltezo.Acw.Titan.Dmx.IDfeStateNotification
	{
		/// <summary>
		/// Unlike the library clients, binding and endpoint go straight to the base constructor
		/// rather than being assigned to properties.
		/// </summary>
		public DfeStateNotificationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : base(binding, endpoint)
		{
		}
		public virtual void OnActiveDfeNodeLost(string nodeId)
		{
			base.Channel.OnActiveDfeNodeLost(nodeId);
		}
		public virtual void OnActiveDfeNodeRequested(string deviceName, string nodeId)
		{
			base.Channel.OnActiveDfeNodeRequested(deviceName, nodeId);
		}
		public virtual void OnActiveDfeNodeSyncClockError(string nodeId)
		{
			base.Channel.OnActiveDfeNodeSyncClockError(nodeId);
		}
		public virtual void OnActiveDfeNodeDiskFull(string nodeId)
		{
			base.Channel.OnActiveDfeNodeDiskFull(nodeId);
		}
	}
}
