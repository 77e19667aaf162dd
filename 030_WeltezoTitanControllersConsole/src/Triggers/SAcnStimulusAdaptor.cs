/*
 * Adapts sACN network input to triggers. A key has the form "sACN: universe.address", with the
 * address shown one-based. Arm and Disarm strip the prefix, parse the rest as a number and join or
 * leave that universe through the static networkInputController under a fixed owner name. GetData
 * copies the event's raw level unchanged, and Save and Load do nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.Dmx;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class SAcnStimulusAdaptor : ITriggerStimulusAdaptor
    {
        public const string TypeIdString = "SAcnStimulusAdaptor";
        /// <summary>
        /// Must be assigned before Arm or Disarm is given a key that parses as a number.
        /// </summary>
        public static NetworkInputController networkInputController;
        /// <summary>
        /// Every join and leave from this adaptor is made under this one owner name.
        /// </summary>
        private const string UniverseOwnerName = "Triggers";
        public const string SAcnEventName = "sACN: ";

        #region ITriggerStimulusAdaptor Members

        public string TypeId
        {
            get { return TypeIdString; }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {
            SAcnChangeEvent evt = (SAcnChangeEvent) stimulus;

            TriggerEventArgs arg = new TriggerEventArgs();
            arg.RawLevel = evt.RawLevel;
            return arg;
        }

        public void Arm(string key, ITriggerAction action)
        {
            key = key.Replace(SAcnEventName, string.Empty);

            float universe;
            // Parsing as a float accepts the whole "universe.address" text, and the invariant
            // culture makes the dot a decimal point: "2.10" parses to 2.1 and casts to universe 2.
            // A key that does not parse is ignored.
            if (float.TryParse(key, NumberStyles.Any, CultureInfo.InvariantCulture, out universe))
            {
                networkInputController.JoinSAcnUniverse(UniverseOwnerName, (int) universe);
            }
            
        }

        public void Disarm(string key)
        {
            key = key.Replace(SAcnEventName, string.Empty);

            float universe;
            // Uses the same parsing as Arm, so the universe joined for a key is the one left for
            // it.
            if (float.TryParse(key, NumberStyles.Any, CultureInfo.InvariantCulture, out universe))
            {
                networkInputController.LeaveSAcnUniverse(UniverseOwnerName, (int) universe);
            }
        }
        #endregion

        #region Serialisation

        public void Save(XmlWriter writer)
        {}

        public void Load(XPathNavigator node)
        {}

        #endregion

        public static IEnumerable<string> GetKeys(SAcnChangeEvent changeEvent)
        {

            yield return GetKey(changeEvent.Address.Universe, changeEvent.Address.Address);

        }

        public static string GetKey(int universe, int address)
        {
            // The address is stored zero-based and shown one-based, so universe 1 with address 0
            // gives "sACN: 1.1".
            return string.Format("{0}{1}.{2}", SAcnEventName, universe, address + 1);
        }
    }
}
