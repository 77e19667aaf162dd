/*
 * Adapts received DMX levels into trigger stimuli. A DmxChangeEvent describes one level on a
 * panel, port and address. DmxStimulusAdaptor builds trigger keys of the form "DMX: panel:port
 * address", passes the raw level to triggers, and arms or disarms a key by asking the shared
 * decoder to open or close DMX receive for it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Menus.Triggers;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class DmxChangeEvent : Stimulus
    {
        public override IEnumerable<string> Keys => DmxStimulusAdaptor.GetKeys(this);

        public DmxAssignment Address { get; set; }

        public int RawLevel { get; set; }

        public int PanelId { get; set; }

        public int PortIndex { get; set; }

        public override string ClassName => "Dmx";

        public override string Group => PanelItem.NoGroupValue;

        public override int Index => Address.AbsoluteAddress();
    }

    public class DmxStimulusAdaptor : ITriggerStimulusAdaptor
    {
        /// <summary>
        /// A static decoder shared by every adaptor instance; while it is null, Arm and Disarm do
        /// nothing.
        /// </summary>
        public static PanelItemDecoder dmxController;

        public string TypeId
        {
            get
            {
                return TypeIdString;
            }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {

            // The direct cast throws InvalidCastException for any other stimulus type; only
            // RawLevel is passed on.
            DmxChangeEvent dmxEvent = (DmxChangeEvent)stimulus;
            return new TriggerEventArgs
            {
                RawLevel = dmxEvent.RawLevel
            };
        }

        /// <summary>
        /// Only the key reaches the decoder; the action argument is not used here.
        /// </summary>
        public void Arm(string key, ITriggerAction action)
        {
            if(dmxController != null)
            {
                dmxController.OpenDmxPortForRx(key);
            }
        }

        public void Disarm(string key)
        {
            if (dmxController != null)
            {
                dmxController.CloseDmxPortForRx(key);
            }
        }

        public void Save(XmlWriter writer)
        {
        }

        public void Load(XPathNavigator node)
        {
        }

        public static IEnumerable<string> GetKeys(DmxChangeEvent changeEvent)
        {
            // The key uses Address.Address plus one: panel 0, port 1, address 0 gives "DMX: 0:1
            // 1".
            yield return GetKey(changeEvent.PanelId, changeEvent.PortIndex, changeEvent.Address.Address + 1);
        }

        public const string TypeIdString = "DmxStimulusAdaptor";

        public const string DMXEventName = "DMX: ";

        public static string GetKey(int panelIndex, int portIndex, int address)
        {
            return $"{DMXEventName}{panelIndex}:{portIndex} {address}";
        }

        /// <summary>
        /// Splitting on spaces and colons turns "DMX: 0:1 1" into DMX, 0, 1, 1, and the empty piece
        /// after "DMX:" is dropped. This returns (0, 1), the panel and the port; the address is not
        /// returned. Fewer than four parts gives null, and a non-numeric part makes int.Parse
        /// throw.
        /// </summary>
        public static Tuple<int, int> ReadKey(string key)
        {
            var keyParts = key.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (keyParts.Length < 4)
            {
                return null;
            }

            return new Tuple<int, int>(int.Parse(keyParts[1]), int.Parse(keyParts[2]));
        }
    }
}
