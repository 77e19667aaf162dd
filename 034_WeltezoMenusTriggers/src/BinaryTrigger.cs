namespace Weltezo.Menus.Triggers
{
    using System;
    using System.Xml;using System.Xml.XPath;

    /// <summary>
    /// Runs exactly one of OffAction and Action for each stimulus, so both must be set. As in
    /// ActionTrigger, Threshold counts as reached both ways: with Threshold 64, RawLevel 64 runs
    /// Action whether or not Inverted.
    /// </summary>
    public class BinaryTrigger : ActionTrigger
    {
        public static readonly string XmlNodeName = "binaryTrigger";

        public ITriggerAction OffAction
        {
            get;set;
        }

        public override void Fire(Stimulus stimulus)
        {
            TriggerEventArgs triggerData = GetTriggerData(stimulus);
            bool on = false;
            if (Inverted)
            {
                on = triggerData.RawLevel > Threshold;
            }
            else
            {
                on = triggerData.RawLevel < Threshold;
            }

            if (on)
            {
                OffAction.Run(GetParameters(triggerData));
            }
            else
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

            // OffAction is written only when set, and a missing offAction element loads as null.
            SaveAction(writer, OffAction, "offAction");
        }

        protected override void LoadExtensionData(XPathNavigator node)
        {
            base.LoadExtensionData(node);

            OffAction = LoadAction(node.SelectSingleNode("offAction"));
        }
    }
}
