/*
 * Adapts audio band events to the trigger system: GetData turns a band's Level into a raw trigger
 * level, and GetKeys and GetKey name the stimulus by its band number. Arming, disarming, saving
 * and loading do nothing for this source.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class AudioStimulusAdaptor : ITriggerStimulusAdaptor
    {
        public const string TypeIdString = "AudioStimulusAdaptor";
        public const string AudioEventName = "Audio: ";

        #region ITriggerStimulusAdaptor Members

        public string TypeId
        {
            get { return TypeIdString; }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {
            // The stimulus must be an AudioBandEvent; any other type makes this cast throw.
            AudioBandEvent evt = (AudioBandEvent) stimulus;

            TriggerEventArgs arg = new TriggerEventArgs();
            // Scales the float level by 512 and truncates toward zero, so a Level of 0.5 gives
            // RawLevel 256 and 0.999 gives 511.
            arg.RawLevel = (int) (evt.Level * 512);
            return arg;
        }

        public void Arm(string key, ITriggerAction action)
        {
        }

        public void Disarm(string key)
        {
        }

        #endregion

        public void Save(XmlWriter writer)
        {
        }

        public void Load(XPathNavigator node)
        {
        }

        public static IEnumerable<string> GetKeys(AudioBandEvent changeEvent)
        {
            yield return GetKey(changeEvent.PanelId, changeEvent.FrequencyBand);
        }

        public static string GetKey(int panelIndex, int frequencyBand)
        {
            // panelIndex is not used, so band 3 from any panel gives the same key "Audio: 3".
            return string.Format("{0}{1}", AudioEventName, frequencyBand);
        }
    }
}
