/*
 * Callback contract of three one-way calls, so the service that raises them never waits for the
 * client to handle them.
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
  }
}
