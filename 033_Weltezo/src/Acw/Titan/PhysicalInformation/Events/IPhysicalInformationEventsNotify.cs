/*
 * Declares the physical information event ids and a callback with one one-way operation per id,
 * each carrying a PhysicalChangedData collection.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PhysicalInformation.Events
{
    /// <summary>
    /// Created is 0, Deleted is 1 and Updated is 2, matching OnPhysicalCreated, OnPhysicalDeleted
    /// and OnPhysicalUpdated in turn.
    /// </summary>
    public enum PhysicalInformationEvents
    {
        Created,
        Deleted,
        Updated
    }

    public interface INotifyPhysicalInformationEvents : Weltezo.Acw.Events.IAcwEventNotify<PhysicalInformationEvents>
    {
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PhysicalChangedData))]
        void OnPhysicalCreated(AcwEventDataCollection<PhysicalChangedData> physicalStates);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PhysicalChangedData))]
        void OnPhysicalDeleted(AcwEventDataCollection<PhysicalChangedData> physicalStates);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PhysicalChangedData))]
        void OnPhysicalUpdated(AcwEventDataCollection<PhysicalChangedData> physicalStates);
    }
}
