/*
 * Maps the adaptor's raw level linearly onto 0 to 1 between MinRawLevel and MaxRawLevel and
 * reports the previous level beside it, so the action gets both values. The range and the
 * LevelMatch flag are stored as child elements of the trigger's XML.
 */
namespace Weltezo.Menus.Triggers
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;

    public class LevelTrigger :
        Trigger
    {
        public static readonly string XmlNodeName = "levelTrigger";

        public int MinRawLevel
        {
            get;
            set;
        }

        public int MaxRawLevel
        {
            get;
            set;
        }


        /// <summary>
        /// Last raw level seen. GetTriggerData reads it before overwriting it, so the trigger keeps
        /// state between stimuli and starts from 0.
        /// </summary>
        public int OldLevel
        {
            get;
            set;
        }

        public bool LevelMatch
        {
            get;
            set;
        }

        public override TriggerEventArgs GetTriggerData(Stimulus stimulus)
        {
            TriggerEventArgs args = base.GetTriggerData(stimulus);

            // The old level comes from the previous raw level, so this must run before OldLevel is
            // updated; with LevelMatch off it is -1 instead.
            args.OldLevel = LevelMatch ? GetLevel(OldLevel) : -1;
            OldLevel = args.RawLevel;
            args.Level = GetLevel(args.RawLevel);

            return args;
        }

        /// <summary>
        /// The raw level is clamped to the range first: with Min 0 and Max 127, 64 gives about
        /// 0.504 and 200 gives 1.0. A reversed range runs the other way: Min 100, Max 0 and raw 25
        /// give 0.75. Equal bounds always give 0.
        /// </summary>
        private float GetLevel(int rawLevel)
        {
            if (MinRawLevel == MaxRawLevel)
            {
                return 0.0f;
            }
            else if (MinRawLevel > MaxRawLevel)
            {
                rawLevel = Math.Min(Math.Max(rawLevel, MaxRawLevel), MinRawLevel);

                return (float)(MinRawLevel - rawLevel) / (MinRawLevel - MaxRawLevel);
            }

            rawLevel = Math.Min(Math.Max(rawLevel, MinRawLevel), MaxRawLevel);

            return (float)(rawLevel - MinRawLevel) / (MaxRawLevel - MinRawLevel);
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

            writer.WriteStartElement("levelTriggerSettings");
            writer.WriteAttributeString("levelMatch", LevelMatch.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("minRawLevel");
            writer.WriteAttributeString("value", MinRawLevel.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("maxRawLevel");
            writer.WriteAttributeString("value", MaxRawLevel.ToString());
            writer.WriteEndElement();
        }

        protected override void LoadExtensionData(XPathNavigator node)
        {
            base.LoadExtensionData(node);

            // Each setting is replaced only when its attribute is present and parses; otherwise
            // the current value stays.
            XPathNavigator attributeNode = node.SelectSingleNode("minRawLevel/@value");
            if ((attributeNode != null) && int.TryParse(attributeNode.Value, out var min))
            {
                MinRawLevel = min;
            }

            attributeNode = node.SelectSingleNode("maxRawLevel/@value");
            if ((attributeNode != null) && int.TryParse(attributeNode.Value, out var max))
            {
                MaxRawLevel = max;
            }

            bool levelMatch;
            attributeNode = node.SelectSingleNode("levelTriggerSettings/@levelMatch");
            if ((attributeNode != null) && bool.TryParse(attributeNode.Value, out levelMatch))
            {
                LevelMatch = levelMatch;
            }
        }
    }
}
