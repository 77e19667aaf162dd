/*
 * Turns a stimulus into trigger level data, arms or disarms an action under a key, and saves or
 * loads its settings by TypeId.
 */
namespace Weltezo.Menus.Triggers
{
    using System.Xml;
using System.Xml.XPath;
public interface ITriggerStimulusAdaptor
    {
        TriggerEventArgs GetData(Stimulus stimulus);

        void Arm(string key, ITriggerAction action);

        void Disarm(string key);

        string TypeId
        {
            get;
        }

        void Save(XmlWriter writer);

        void Load(XPathNavigator node);
    }
}
