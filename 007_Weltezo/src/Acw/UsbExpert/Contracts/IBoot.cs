/*
 * Contracts behind the Boot proxy. IBoot's three calls are request-reply and block until the
 * service answers, while both IBootEvents callbacks are one-way and share the
 * ProgramSoftwareProgress payload.
 */
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Boot;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    [ServiceContract]
    public interface IBoot
    {
        [OperationContract]
        void EraseSoftware(int deviceId);

        [OperationContract]
        void ProgramSoftware(ProgramInformation software);

        [OperationContract]
        void AssignPanelIndex(int deviceId, int index);
    }

    [ServiceContract]
    public interface IBootEvents
    {
        [OperationContract(IsOneWay = true)]
        void ProgramSoftwareProgress(ProgramSoftwareProgress progress);

        [OperationContract(IsOneWay = true)]
        void ProgramSoftwareComplete(ProgramSoftwareProgress progress);
    }
}
