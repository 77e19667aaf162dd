/*
 * Holds one named section of client XML, tagged with a client id and a version, and moves it to
 * and from show files. Save writes an acw.section element with name, version and clientId
 * attributes around the raw Data markup, and Load reads those attributes and the element's inner
 * XML back. DataAsXml wraps Data in that same element name so that it can be parsed as a document.
 * UpdateData replaces only Data, and only for a matching section.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Weltezo.Acw.Messages;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Handles show section and client data.
    /// </summary>
    [DataContract]
    public class SectionClientData : IExtensibleDataObject
	{
        /// <summary>
        /// Strings to write when saving to XML
        /// </summary>
        public const string XmlNodeName = "acw.section";
		
		[DataMember]
        public string Name
        {
            get { return name; }
            set { name = value;	}
        }
        private string name = string.Empty;
                
		[DataMember]
		public AcwClientId ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }
        private AcwClientId clientId = AcwClientId.Empty;
        
		[DataMember]
		public string Data
        {
            get { return data; }
            set { data = value;	}
        }
        private string data = string.Empty;
        
		[DataMember]
		public Version Version
        {
            get { return version; }
            set { version = value; }
        }
        private Version version = new Version();

        /// <summary>
        /// Update client data with new data
        /// </summary>
        /// <param name="newData">The new data</param>
        public void UpdateData(SectionClientData newData)
        {
            // Both the name and the client id must match; otherwise the call does nothing, so data
            // meant for another section or client is not copied in.
            if (this.Name == newData.Name && this.ClientId == newData.ClientId)
            {
                this.Data = newData.Data;
            }
        }

        /// <summary>
        /// return data as xml doc
        /// </summary>
        /// <returns>Xml doc with nothing but data in it</returns>
        public XmlDocument DataAsXml()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources such as DTDs.
            doc.XmlResolver = null;

            if (string.IsNullOrEmpty(this.Data))
            {
                // Null or empty Data gives a document with no root element, not an empty wrapper
                // element.
                return doc;
            }

            // The wrapper gives Data a single root, so "<a/><b/>" becomes
            // "<acw.section><a/><b/></acw.section>". Malformed Data makes LoadXml throw.
            doc.LoadXml(string.Format("<{0}>{1}</{0}>", XmlNodeName, this.Data));

            return doc;
        }

        /// <summary>
        /// Save section as a node to an XML document
        /// </summary>
        /// <param name="writer">The XML document</param>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);

            try
            {
                writer.WriteAttributeString("name", this.Name);
                writer.WriteAttributeString("version", this.Version.ToString());
                writer.WriteAttributeString("clientId", this.ClientId.ToString());
                // WriteRaw copies Data unescaped, so Data must already be well-formed markup for
                // the file to load again.
                writer.WriteRaw(this.Data);
                
            }
            finally
            {
                // Placing this in finally closes the element even if a write throws, which keeps
                // the writer's nesting balanced.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Load client section data from a show section node in a show file.
        /// </summary>
        /// <param name="sectionNode">The section node</param>
        public void Load(XPathNavigator sectionNode)
        {
            // A missing or unparsable attribute keeps the property's current value rather than
            // resetting it.
            XPathNavigator xpNode = sectionNode.SelectSingleNode("@name");

            if (xpNode != null)
            {
                this.Name = xpNode.Value;
            }
           
            xpNode = sectionNode.SelectSingleNode("@version");

            Version version;

            if (xpNode != null && Version.TryParse(xpNode.Value, out version))
            {
                this.Version = version;
            }

            xpNode = sectionNode.SelectSingleNode("@clientId");

            AcwClientId clientId;

            if (xpNode != null && AcwClientId.TryParse(xpNode.Value, out clientId))
            {
                this.ClientId = clientId;
            }

            // This is the markup that Save wrote with WriteRaw, so Data survives a save and load.
            this.Data = sectionNode.InnerXml;
        }
		
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData
		{
            get { return extensionDataField; }
            set { extensionDataField = value; }
		}
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

}

    /// <summary>
    /// Carries a show section name and a client id for events about that section.
    /// </summary>
    public class AcwShowSectionEventArgs : EventArgs
    {
        public AcwShowSectionEventArgs(string showSection, AcwClientId clientId)
        {
            this.ShowSection = showSection;
            this.Client = clientId;
        }

        public AcwShowSectionEventArgs()
        {
        }

        public string ShowSection { get; set; }

        public AcwClientId Client { get; set; }
    }
}
