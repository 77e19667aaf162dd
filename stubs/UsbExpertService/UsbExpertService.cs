// Stand-in for the USB panel service ("UsbExpert"), the driver service that owns the USB panels; it is not in the repo.
// A small WCF service on net.tcp that implements the publisher contracts the 007 clients call (Hub, Panels, Leds,
// Screens), keeps the virtual panels that clients add, and relays what one subscriber sends to the others.
// There is no USB hardware behind it: calls that only act on a physical panel do nothing.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Contracts;

namespace UsbExpertService
{
    /// <summary>
    /// The subscribed clients of one service, by session, and the relay of a call to all of them but the sender.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public abstract class Publisher<TCallback> : IAcwSubscription where TCallback : class
    {
        readonly Dictionary<string, TCallback> subscribers = new Dictionary<string, TCallback>();

        public void Subscribe()
        {
            lock (subscribers)
            {
                subscribers[OperationContext.Current.SessionId] = OperationContext.Current.GetCallbackChannel<TCallback>();
            }
        }

        public void UnSubscribe()
        {
            lock (subscribers)
            {
                subscribers.Remove(OperationContext.Current.SessionId);
            }
        }

        protected void Relay(Action<TCallback> call)
        {
            KeyValuePair<string, TCallback>[] others;
            lock (subscribers)
            {
                others = subscribers.Where(s => s.Key != OperationContext.Current?.SessionId).ToArray();
            }
            foreach (var other in others)
            {
                try
                {
                    call(other.Value);
                }
                catch (Exception)
                {
                    // a client that has gone away is dropped (Mono reports a closed connection in several ways)
                    lock (subscribers)
                    {
                        subscribers.Remove(other.Key);
                    }
                }
            }
        }
    }

    public class HubService : Publisher<IHubEvents>, IHubPublisher
    {
        readonly List<PanelInformation> panels = new List<PanelInformation>();

        public HubStatus Status => HubStatus.Ok;

        public string WindriverStatus => string.Empty;

        public PanelInformation GetPanel(int panelId)
        {
            lock (panels) return panels.FirstOrDefault(p => p.PanelId == panelId);
        }

        public List<PanelInformation> GetPanels()
        {
            lock (panels) return panels.ToList();
        }

        public List<PanelInformation> GetPanelsByRole(PanelRoles role)
        {
            lock (panels) return panels.Where(p => (p.Roles & role) != 0).ToList();
        }

        public void AddVirtualPanel(PanelInformation panel)
        {
            lock (panels)
            {
                panels.RemoveAll(p => p.DeviceId == panel.DeviceId);
                panels.Add(panel);
            }
            Relay(c => c.PanelConnected(panel));
        }

        public void RemoveVirtualPanel(int deviceId)
        {
            PanelInformation[] removed;
            lock (panels)
            {
                removed = panels.Where(p => p.DeviceId == deviceId).ToArray();
                panels.RemoveAll(p => p.DeviceId == deviceId);
            }
            foreach (var panel in removed)
            {
                Relay(c => c.PanelDisconnected(panel));
            }
        }

        public void VirtualPanelInformationChanged(PanelInformation panel)
        {
            lock (panels)
            {
                panels.RemoveAll(p => p.DeviceId == panel.DeviceId);
                panels.Add(panel);
            }
            Relay(c => c.InformationChanged(panel));
        }

        public void SetVirtualPanelStatus(PanelStatus status) => Relay(c => c.PanelStatus(status));

        public void VirtualPanelRefresh(UsbPanelItem panel) => Relay(c => c.PanelRefresh(panel));

        public void RefreshPanel(UsbPanelItem panel) => Relay(c => c.PanelRefresh(panel));

        // physical panels only
        public void ResetPanel(int panelId) { }
        public void SuspendPanel(int panelId) { }
        public void BootMode(int panelId, bool enableBoot) { }
        public void EnterBootMode(int deviceId) { }
        public void ExitBootMode(int deviceId) { }
        public void SendEcho(int panelId, int command, byte[] data) { }
        public byte[] SendRaw(int panelId, byte[] data, int recieveTimeout) => null;
        public void SetSerialNumber(int panelId, int serialNumber) { }
        public void SetIPAddress(int panelId, int itemId, byte[] ipAddress, byte[] subnetMask, byte[] gatewayAddress, bool dhcpEnabled) { }
        public void ControlCommand(int panelId, ControlCommands command, byte data) { }
        public void ConnectRemoteProxy(string remoteHostAddress) { }
        public void DisconnectRemoteProxy() { }
    }

    public class PanelService : Publisher<IPanelsEvents>, IPanelPublisher
    {
        public void KeyPress(List<KeyValue> values) => Relay(c => c.KeyPress(values));
        public void FaderMoved(List<FaderValue> values) => Relay(c => c.FaderMoved(values));
        public void WheelMoved(List<WheelValue> values) => Relay(c => c.WheelMoved(values));
        public void WheelVelocity(List<WheelVelocityValue> values) => Relay(c => c.WheelVelocity(values));
        public void RollerMoved(List<RollerValue> values) => Relay(c => c.RollerMoved(values));
        public void MovingFader(List<FaderValue> faderLevels) => Relay(c => c.MovingFader(faderLevels));
        // the motor faders of a (virtual) panel follow the levels
        public void MoveFader(List<FaderValue> faderLevels) => Relay(c => c.MovingFader(faderLevels));
        public void CalibrateFader(CalibrationMode mode, List<FaderValue> faderLevels) { }
    }

    public class LedService : Publisher<ILeds>, ILedPublisher
    {
        public void LedLevel(List<LedValue> values) => Relay(c => c.LedLevel(values));
        public void LedOnOff(List<LedValue> values) => Relay(c => c.LedOnOff(values));
        public void LedColour(List<LedColour> values) => Relay(c => c.LedColour(values));
        public void BarGraphLevel(List<BarGraphLevel> values) => Relay(c => c.BarGraphLevel(values));
        public void LedBackgroundColour(List<LedColour> values) => Relay(c => c.LedBackgroundColour(values));
        public void LedLowlightColour(List<LedColour> values) => Relay(c => c.LedLowlightColour(values));
    }

    public class ScreenService : Publisher<IScreens>, IScreenPublisher
    {
        public void DrawScreen(ScreenImage image) => Relay(c => c.DrawScreen(image));
        public void LayerVisibility(PanelItemValue visibility) => Relay(c => c.LayerVisibility(visibility));
        public void Brightness(PanelItemLevel level) => Relay(c => c.Brightness(level));
        public void Contrast(PanelItemLevel level) => Relay(c => c.Contrast(level));
        public void Strobe(ScreenStrobe level) => Relay(c => c.Strobe(level));
        public void LampIntensity(PanelItemLevel level) => Relay(c => c.LampIntensity(level));
        public void LampColour(LedColour level) => Relay(c => c.LampColour(level));
        public void RequestProperties(UsbPanelItem panelId) => Relay(c => c.RequestProperties(panelId));
        public void NewProperties(List<ScreenProperties> properties) => Relay(c => c.NewProperties(properties));
        public void TouchOperation(List<TouchValue> touchOperations) => Relay(c => c.TouchOperation(touchOperations));
    }

    public static class UsbExpertHost
    {
        /// <summary>
        /// Opens Hub, Panels, Leds, Screens and Dmx under baseAddress (net.tcp://host:port/path), each on its own port
        /// from the given one up (Mono's net.tcp does not share a port between services).
        /// </summary>
        public static List<ServiceHost> Start(string baseAddress)
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferPoolSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            var hub = new HubService();
            var services = new (object, Type, string)[]
            {
                (hub, typeof(IHubPublisher), "Hub"),
                (new PanelService(), typeof(IPanelPublisher), "Panels"),
                (new LedService(), typeof(ILedPublisher), "Leds"),
                (new ScreenService(), typeof(IScreenPublisher), "Screens"),
                (new DmxService(hub), typeof(IDmxPublisher), "Dmx"),
            };
            var hosts = new List<ServiceHost>();
            var address = new UriBuilder(baseAddress);
            foreach (var (service, contract, name) in services)
            {
                var host = new ServiceHost(service);
                host.AddServiceEndpoint(contract, binding, address.Uri + "/" + name);
                host.Open();
                hosts.Add(host);
                address.Port++;
            }
            return hosts;
        }

        static void Main(string[] args)
        {
            string baseAddress = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["BaseAddress"];
            var hosts = Start(baseAddress);
            // a DMX output panel with this many ports, as a USB DMX dongle would bring
            int dmxPorts;
            if (int.TryParse(ConfigurationManager.AppSettings["DmxPanelPorts"], out dmxPorts) && dmxPorts > 0)
            {
                ((HubService)hosts[0].SingletonInstance).AddVirtualPanel(new PanelInformation
                {
                    PanelId = 1, DeviceId = 1, Index = 1, Name = "DMX", Roles = PanelRoles.Dmx, DmxPortCount = dmxPorts,
                    DmxPorts = Enumerable.Range(1, dmxPorts).Select(port => new Weltezo.Acw.UsbExpert.Dmx.DmxPortInformation { PanelId = 1, ItemId = port }).ToList(),
                });
            }
            Console.WriteLine("UsbExpert stand-in listening on " + baseAddress);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
