/*
 * Calls pushed to a hub client. Unlike the one-way callbacks elsewhere, each is request-reply, so
 * the caller waits and may get a TitanException fault back.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
  public interface ITitanHubClientNotify
  {
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void Ping();

    [OperationContract]
    [FaultContract(typeof(AcwConnectionState))]
    [FaultContract(typeof(TitanException))]
    void TerminateConnection(AcwConnectionState reason);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void NewMaster(string masterDeviceId, string endpointUrl);
  }
}
