/*
 * Runs the trigger's Action when the adaptor's raw level reaches a threshold, or, when Inverted,
 * falls to it. Both settings are kept as child elements inside the trigger's XML through the save
 * and load hooks that Trigger calls.
 */
namespace Weltezo.Menus.Triggers
{
    using System;
    using System.Xml;using System.Xml.XPath;

    public class ActionTrigger : Trigger
    {
        public static readonly string XmlNodeName = "actionTrigger";

        public int Threshold
        {
            get;
            set;
        }

        public bool Inverted
        {
            get;
            set;
        }

        /// <summary>
        /// With Threshold 64, RawLevel 80 runs Action only when not Inverted, 30 runs it only when
        /// Inverted, and 64 runs it in both cases; no other case runs anything.
        /// </summary>
        public override void Fire(Stimulus stimulus)
        {
            TriggerEventArgs triggerData = GetTriggerData(stimulus);
            if ((triggerData.RawLevel >= Threshold) && !Inverted)
            {
                Action.Run(GetParameters(triggerData));
            }
            else if ((triggerData.RawLevel <= Threshold) && Inverted)
            {
                Action.Run(GetParameters(triggerData));
            }
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        protected override void SaveExtensionData(XmlWriter writer)
        {
            base.SaveExtensionData(writer);

            // Written after the base data as threshold and inverted elements, whose value
            // attributes hold the number and the bool's text.
            writer.WriteStartElement("threshold");
            writer.WriteAttributeString("value", Threshold.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("inverted");
            writer.WriteAttributeString("value", Inverted.ToString());
            writer.WriteEndElement();
        }

        protected override void LoadExtensionData(XPathNavigator node)
        {
            base.LoadExtensionData(node);

            // A missing or unparsable value leaves the current Threshold or Inverted unchanged
            // instead of resetting it.
            XPathNavigator attributeNode = node.SelectSingleNode("threshold/@value");
            if ((attributeNode != null) && int.TryParse(attributeNode.Value, out var threshold))
            {
                Threshold = threshold;
            }

            bool inverted;
            attributeNode = node.SelectSingleNode("inverted/@value");
            if ((attributeNode != null) && bool.TryParse(attributeNode.Value, out inverted))
            {
                Inverted = inverted;
            }
        }
    }
}
