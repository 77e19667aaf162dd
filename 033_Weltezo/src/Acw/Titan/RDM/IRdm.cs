/*
 * WCF service contract for RDM device control: starting discovery, reading the device list, and
 * per-device identify, reset, label, DMX address, personality and power calls.
 * SessionMode.Required means it needs a binding that supports sessions.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Acw.Titan.RDM
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IRdm : IAcwServiceKeepAlive
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        void StartDiscovery();

        /// <summary>
        /// OperationContract applies to methods, so it sits on the get accessor; the getter is the
        /// remote call that returns the device list.
        /// </summary>
        List<RdmDeviceInformation> Devices { [OperationContract, FaultContract(typeof(TitanException))] get; }

        /// <summary>
        /// Calls on one device declare RdmDeviceNotFoundException as a fault for an unknown id; the
        /// list-taking setters below declare only TitanException.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        RdmDeviceInformation GetDevice(AcwUId id);

        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        void IdentifyDevice(AcwUId id, bool enabled);

        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        void ResetDevice(AcwUId id);

        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        void SetDeviceLabel(AcwUId id, string label);

        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        void SetDmxAddress(AcwUId id, DmxAssignment address);

        /// <summary>
        /// These setters take a list of ids with one shared value, such as a single mode index for
        /// every listed device.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetDmxMode(List<AcwUId> id, int modeIndex);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetTiltInvert(List<AcwUId> id, bool state);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPanInvert(List<AcwUId> id, bool state);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPanTiltSwap(List<AcwUId> id, bool state);

        /// <summary>
        /// AcwRdmPowerStates sends Normal as 65535, so callers pass the enum member rather than a
        /// small index.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPowerState(List<AcwUId> id, AcwRdmPowerStates state);

        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(RdmDeviceNotFoundException))]
        AcwFixturePersonalityInformation GetPersonality(AcwUId id);

        [OperationContract, FaultContract(typeof(TitanException))]
        void UpdateDeviceInfo(List<AcwUId> id);
    }
}
