/*
 * Client-side proxy for the boot service over a local named pipe, following the same pattern as
 * the audio proxy. Erase, program and panel-index calls go to ConnectedChannel and are skipped
 * silently when it is null. Because IBoot's operations are request-reply, each forwarded call
 * waits for the service to answer. Progress and completion callbacks arrive through IBootEvents
 * and are re-raised as events with the same names.
 */
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Boot;
using Weltezo.Acw.UsbExpert.Contracts;


namespace Weltezo.Acw.UsbExpert.Boot
{
    /// <summary>
    /// Callbacks may arrive on pool threads and overlap, so progress handlers must marshal to a UI
    /// thread themselves.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]

    public class Boot : AcwSubscriberBase<IBootPublisher>, IBoot, IBootEvents
    {
        public Boot()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Boot"))
        {

        }

        public void EraseSoftware(int deviceId)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.EraseSoftware(deviceId);
            }
        }

        public void ProgramSoftware(ProgramInformation software)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.ProgramSoftware(software);
            }
        }

        public void AssignPanelIndex(int deviceId, int index)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.AssignPanelIndex(deviceId, index);
            }
        }


        public event PanelItemEventHandler<ProgramSoftwareProgress> ProgramSoftwareProgress;
        void IBootEvents.ProgramSoftwareProgress(ProgramSoftwareProgress progress)
        {
            if (ProgramSoftwareProgress != null)
            {
                ProgramSoftwareProgress(progress);
            }
        }


        public event PanelItemEventHandler<ProgramSoftwareProgress> ProgramSoftwareComplete;
        void IBootEvents.ProgramSoftwareComplete(ProgramSoftwareProgress progress)
        {
            if (ProgramSoftwareComplete != null)
            {
                ProgramSoftwareComplete(progress);
            }
        }
    }
}
