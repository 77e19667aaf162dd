/*
 * Declares one-way notifications, each keyed by a node id string, reporting that an active DFE
 * node was lost, was requested by a named device, hit a sync clock error or ran out of disk space.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Titan.Dmx
{
    public interface IDfeStateNotification
    {
        [OperationContract(IsOneWay = true)]
        void OnActiveDfeNodeLost(string nodeId);

        [OperationContract(IsOneWay = true)]
        void OnActiveDfeNodeRequested(string deviceName, string nodeId);

        [OperationContract(IsOneWay = true)]
        void OnActiveDfeNodeSyncClockError(string nodeId);

        [OperationContract(IsOneWay = true)]
        void OnActiveDfeNodeDiskFull(string nodeId);
    }
}
