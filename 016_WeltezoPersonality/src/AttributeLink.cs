/*
 * Holds a pair of attribute ids for a mode cell. The setters raise a change only when the id
 * really differs, and the FixtureElement base passes that change up the parent chain. ReadXml sets
 * the fields directly without raising any change, and WriteXml writes them back under the same
 * Source and Target names.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality
{
    /// <summary>
    /// Links a cell master attribute (the source) to an attribute of the mode a cell is built on
    /// (the target).
    /// </summary>
    [Serializable]
    public class AttributeLink : FixtureElement
    {
        private string sourceId;
        private string targetId;

        public AttributeLink(ModeCell parent) : base(parent) { }

        /// <summary>
        /// Copies both ids but takes the new parent, so the copy can belong to a different cell
        /// than the source.
        /// </summary>
        public AttributeLink(ModeCell parent, AttributeLink source) : this(parent)
        {
            this.sourceId = source.sourceId;
            this.targetId = source.targetId;
        }

        public string SourceId
        {
            get { return sourceId; }
            set
            {
                if (value != sourceId)
                {
                    sourceId = value;
                    RaisePropertyChanged("SourceId");
                }
            }
        }

        public string TargetId
        {
            get { return targetId; }
            set
            {
                if (value != targetId)
                {
                    targetId = value;
                    RaisePropertyChanged("TargetId");
                }
            }
        }

        /// <summary>
        /// Takes the link out of its cell's list when the parent is a ModeCell, and returns the
        /// link either way.
        /// </summary>
        public override IFixtureElement Remove()
        {
            (Parent as ModeCell)?.AttributeLinks.Remove(this);
            return this;
        }

        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            // A missing attribute leaves an empty id rather than null.
            sourceId = ReadAttributeString(xml, "Source");
            targetId = ReadAttributeString(xml, "Target");
        }

        public override void WriteXml(XmlWriter xml)
        {
            xml.WriteStartElement("AttributeLink");
            xml.WriteAttributeString("Source", sourceId);
            xml.WriteAttributeString("Target", targetId);
            xml.WriteEndElement();
        }
    }
}
