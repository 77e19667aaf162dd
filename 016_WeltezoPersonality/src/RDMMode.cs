using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Personality.Converters;

namespace Weltezo.Personality
{
    /// <summary>
    /// The RDM software and personality versions of a device that match a mode.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(RDMModeConverter))]
    public class RDMMode : FixtureElement
    {
        private readonly BindingList<RDMModeVersion> versions = new BindingList<RDMModeVersion>();

        public RDMMode(Mode mode) : base(mode)
        {
            versions.ListChanged += (sender, e) => RaisePropertyChanged(sender, "Versions");
        }

        [Category("RDM")]
        [DisplayName("Versions")]
        [Description("The RDM software and personality versions that match this mode.")]
        public BindingList<RDMModeVersion> Versions
        {
            get { return versions; }
        }

        /// <summary>
        /// RDM information belongs to the mode and cannot be removed from it.
        /// </summary>
        public override IFixtureElement Remove()
        {
            return null;
        }

        public override string ToString()
        {
            return string.Join("; ", versions.Select(v => v.ToString()));
        }

        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            foreach (XPathNavigator versionXml in xml.Select("Version"))
            {
                var version = new RDMModeVersion(this);
                version.ReadXml(versionXml, data);
                versions.Add(version);
            }
        }

        /// <summary>
        /// Nothing is written for a mode without versions.
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            if (versions.Count > 0)
            {
                xml.WriteStartElement("RDM");
                foreach (var version in versions)
                {
                    version.WriteXml(xml);
                }
                xml.WriteEndElement();
            }
        }
    }
}
