/*
 * Declares the AB master change flags, the MasterEvents ids, and the typed one-way callbacks that
 * carry master changes to clients. Level, legend, speed, release and property callbacks carry
 * MasterChangedData collections, while AB mode changes carry ABMasterChangedData.
 */
using System;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
    /// <summary>
    /// Entered is 0x00, so it is the value when no bit is set, and HasFlag(Entered) is always true.
    /// As an example, Exited | Committed gives 0x03.
    /// </summary>
    [Flags]
    public enum ABMasterChange
    {
        Entered       = 0x00,
        Exited        = 0x01,
        Committed     = 0x02,
        Discarded     = 0x04,
        Abchange = 0x08,
        Activate = 0x10,
        Storing_VALUE = 0x20,
    };

    /// <summary>
    /// These are implicit values 0 to 5, in the same order as the callbacks below.
    /// </summary>
    public enum MasterEvents
    {
        MasterLevelChanged,
        MasterLegendChanged,
        SpeedMasterPropertyChanged,
        MasterReleased,
        MasterPropertyChanged,
        MasterABModeChange
    }

    public interface INotifyMasterEvents : Weltezo.Acw.Events.IAcwEventNotify<MasterEvents>
    {
        /// <summary>
        /// MasterChangedData, AcwMaster and AcwMasterType are declared so the serializer can handle
        /// those concrete types inside the collection.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(MasterChangedData)), ServiceKnownType(typeof(AcwMaster)), ServiceKnownType(typeof(AcwMasterType))]
        void OnMasterLevelChanged(AcwEventDataCollection<MasterChangedData> masters);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(MasterChangedData)), ServiceKnownType(typeof(AcwMaster)), ServiceKnownType(typeof(AcwMasterType))]
        void OnMasterLegendChanged(AcwEventDataCollection<MasterChangedData> masters);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(MasterChangedData)), ServiceKnownType(typeof(AcwMaster)), ServiceKnownType(typeof(AcwMasterType))]
        void OnSpeedMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(MasterChangedData)), ServiceKnownType(typeof(AcwMaster)), ServiceKnownType(typeof(AcwMasterType))]
        void OnMasterReleased(AcwEventDataCollection<MasterChangedData> masters);

        /// <summary>
        /// This operation lists only AcwEventData as a known type, not the master types the other
        /// callbacks declare.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(Weltezo.Acw.Events.AcwEventData))]
        void OnMasterPropertyChanged(AcwEventDataCollection<MasterChangedData> masters);

        [OperationContract(IsOneWay = true)]
        void OnMasterABModeChange(AcwEventDataCollection<ABMasterChangedData> masters);
    }
}
