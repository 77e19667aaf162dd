/*
 * Adapts GPIO pin changes to triggers: GetData maps the pin state to raw level 1 or 0, GetKeys and
 * GetKey name a pin by its group and index, and GetDefaultRanges gives a 0-to-1 range that is
 * reversed when inverted. Arm, Disarm, Save and Load do nothing for this source.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class GPIOStimulusAdaptor : ITriggerStimulusAdaptor
    {
        public const string TypeIdString = "GPIOStimulusAdaptor";
        public const string GPIOEventName = "GPIO: ";

        #region ITriggerStimulusAdaptor Members

        public string TypeId
        {
            get { return TypeIdString; }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {
            GPIOChangeEvent evt = (GPIOChangeEvent) stimulus;

            TriggerEventArgs arg = new TriggerEventArgs();
            // A high pin gives 1 and a low pin 0, matching the bounds from GetDefaultRanges.
            arg.RawLevel = evt.IOState ? 1 : 0;
            return arg;
        }

        public void Arm(string key, ITriggerAction action)
        {
        }

        public void Disarm(string key)
        {
        }
        #endregion

        /// <summary>
        /// group is not used; inverting swaps the bounds to min 1 and max 0 rather than changing
        /// the values.
        /// </summary>
        public static void GetDefaultRanges(string group, bool invert, out int min, out int max)
        {
            if (invert)
            {
                min = 1;
                max = 0;
            }
            else
            {
                min = 0;
                max = 1;
            }
        }

        #region Serialisation

        public void Save(XmlWriter writer)
        {}

        public void Load(XPathNavigator node)
        {
        }

        #endregion

        public static IEnumerable<string> GetKeys(GPIOChangeEvent changeEvent)
        {
            yield return GetKey(changeEvent.Group, changeEvent.Index);
        }

        public static string GetKey(string group, int index)
        {
            // Group and index are separated by a space, for example group "Port" and index 2 give
            // "GPIO: Port 2".
            return string.Format("{0}{1} {2}", GPIOEventName, group, index);
        }
    }
}
