/*
 * Declares the single one-way callback that delivers RDM device information updates, with AcwUId
 * and RdmEventData registered as known payload types.
 */
namespace Weltezo.Acw.Titan.RDM
{
    using System.ServiceModel;
    using Weltezo.Acw.Events;

    public interface INotifyRdmEvents : IAcwEventNotify<RdmEvents>
    {
        [ServiceKnownType(typeof(AcwUId))]
        [ServiceKnownType(typeof(RdmEventData))]
        [OperationContract(IsOneWay = true)]
        void OnDeviceInfoUpdated(AcwEventDataCollection<RdmEventData> rdmInfo);
    }
}
