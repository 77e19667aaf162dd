/*
 * Defines a session-bound WCF service for RDM devices: discovering them, reading their information
 * and personality, and setting identify, reset, label, DMX address, mode, orientation and power.
 * SessionMode.Required means the contract only works over a binding that supports sessions.
 * Operations that address one AcwUId can fault with RdmDeviceNotFoundException as well as
 * TitanException, whereas those taking a list of ids declare only TitanException.
 */
namespace Weltezo.Acw.Titan.RDM
{
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IRdm : IAcwServiceKeepAlive
    {
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StartDiscovery();

        /// <summary>
        /// The getter carries OperationContract, so WCF exposes reading Devices as a service
        /// operation; the property has no setter.
        /// </summary>
        List<RdmDeviceInformation> Devices
        {
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        RdmDeviceInformation GetDevice(AcwUId id);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        void IdentifyDevice(AcwUId id, bool enabled);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        void ResetDevice(AcwUId id);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        void SetDeviceLabel(AcwUId id, string label);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        void SetDmxAddress(AcwUId id, DmxAssignment address);

        /// <summary>
        /// This and the following list-based setters take one value for the whole list of ids in a
        /// single call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetDmxMode(List<AcwUId> id, int modeIndex);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetTiltInvert(List<AcwUId> id, bool state);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetPanInvert(List<AcwUId> id, bool state);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetPanTiltSwap(List<AcwUId> id, bool state);

        /// <summary>
        /// AcwRdmPowerStates.Normal travels as 65535, not as 3.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetPowerState(List<AcwUId> id, AcwRdmPowerStates state);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(RdmDeviceNotFoundException))]
        AcwFixturePersonalityInformation GetPersonality(AcwUId id);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UpdateDeviceInfo(List<AcwUId> id);
    }
}
