using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert.Ups {
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public class Ups : AcwSubscriberBase<IUpsPublisher>, IUps, IUpsEvents{
        /// <summary>
        /// The pipe must match the driver's Ups endpoint.
        /// </summary>
        public Ups() : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Ups")) { }

        /// <summary>
        /// Request the UPS battery information
        /// </summary>
        /// <param name="panelId">the requested UPS battery information</param>
        public UpsBatteryInformation BatteryInformation( UsbPanelItem panelId ) {
            // Null means no connection, not missing data, so callers must check for it.
            if (ConnectedChannel != null) {
                return ConnectedChannel.BatteryInformation(panelId);
            }
            return null;
        }

        /// <summary>
        /// Start or stop a battery status test
        /// The UsbDriver interprets the values in status.
        /// If the Model is 0, then the StatusChanged event stops.
        /// If the Model is 1, then the StatusChanged event starts.
        /// The other fields are ignored.
        /// </summary>
        /// <param name="status">battery status test information</param>
        public void BatteryStatusTest(UpsBatteryInformation status) {
            // Model 1 starts the status events and 0 stops them; the other fields are ignored.
            if (ConnectedChannel != null) {
                ConnectedChannel.BatteryStatusTest(status);
            }
        }

        public event PanelItemEventHandler<UpsBatteryInformation> BatteryStatusChanged;
        /// <summary>
        /// Runs on a WCF thread and may overlap other callbacks.
        /// </summary>
        void IUpsEvents.BatteryStatusChanged(UpsBatteryInformation status) {
            if (BatteryStatusChanged != null) {
                BatteryStatusChanged(status);
            }
        }
    }
}
