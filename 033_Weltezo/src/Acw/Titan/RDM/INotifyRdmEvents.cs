/*
 * Declares the RDM event kind and the one-way callback delivering batches of RdmEventData, with
 * AcwUId registered as a known type.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.RDM
{
    public enum RdmEvents
    {
        DeviceInfoUpdated,
    }

    public interface INotifyRdmEvents : IAcwEventNotify<RdmEvents>
    {
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(RdmEventData)), ServiceKnownType(typeof(AcwUId))]
        void OnDeviceInfoUpdated(AcwEventDataCollection<RdmEventData> rdmInfo);
    }
}
