using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Contains all the data associated with a given client.
    /// </summary>
    /// <remarks>
    /// This information will be persisted with the show file as a section.
    /// </remarks>
    [DataContract]
    public class SectionClientData : IExtensibleDataObject
    {
        #region Private Fields
        private ExtensionDataObject extensionDataField;
        #endregion
        #region Public Fields
        /// <summary>
        /// The Xml node name used by the show file.
        /// </summary>
        public const string XmlNodeName = "acw.section";
        #endregion
        #region Public Properties

        /// <summary>
        /// Name of the client that owns this data.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// AcwClientId of the client that owns this data.
        /// </summary>
        [DataMember]
        public AcwClientId ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// The data associated with the client.
        /// </summary>
        [DataMember]
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// The version of the client data that this object represents.
        /// </summary>
        [DataMember]
        public Version Version
        {
            get { return version; }
            set { version = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Replaces the data associated with this client.
        /// </summary>
        /// <param name="newData">New client data.</param>
        /// <remarks>The data is only replaced if the <see cref="Name"/> and <see cref="ClientId"/> match.</remarks>
        public void UpdateData(SectionClientData newData)
        {
            // ClientId is compared with AcwClientId equality, which looks only at the client name
            // string. Ids that differ only in EntityId therefore match. newData must be non-null.
            // Version is never replaced here.
            if (Name == newData.Name && ClientId == newData.ClientId)
            {
                Data = newData.Data;
            }
        }

        /// <summary>
        /// Returns the data associated with the client as Xml.
        /// </summary>
        /// <returns>Xml version of the client data.  This is an Xml Document object.</returns>
        public XmlDocument DataAsXml()
        {
            XmlDocument xml = new XmlDocument();
            // When Data is null or empty, the result is a document with no root element.
            if (!String.IsNullOrEmpty(Data))
            {
                // Wrapping Data in an acw.section root lets it hold several sibling elements. For
                // example, "<a/><b/>" loads as "<acw.section><a/><b/></acw.section>". LoadXml
                // throws XmlException if Data is not well-formed content.
                xml.LoadXml("<" + XmlNodeName + ">" + Data + "</" + XmlNodeName + ">");
            }
            return xml;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Save the client data to the given xml stream.
        /// </summary>
        /// <param name="writer">The stream to write to</param>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            // The finally block closes the element even if an attribute write throws, so the
            // writer's nesting stays balanced. Version must be non-null, because ToString is
            // called on it.
            try
            {
                writer.WriteAttributeString("name", Name);
                writer.WriteAttributeString("version", Version.ToString());
                writer.WriteAttributeString("clientId", ClientId.ToString());
                // WriteRaw writes Data unescaped, so Data must already be valid XML content. Load
                // reads the same markup back through InnerXml.
                writer.WriteRaw(Data);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads the contents of the clients data from the given Xml stream
        /// </summary>
        /// <param name="sectionNode">The xml node the class represents.</param>
        public void Load(XPathNavigator sectionNode)
        {
            // A missing or unparsable attribute leaves the current value in place. On a new
            // instance that is an empty name, Version 0.0 and AcwClientId.Empty.
            XPathNavigator nameAttributeNode = sectionNode.SelectSingleNode("@name");
            if (nameAttributeNode != null)
            {
                Name = nameAttributeNode.Value;
            }
            nameAttributeNode = sectionNode.SelectSingleNode("@version");
            Version version;
            // Version.TryParse needs at least major.minor: "1" fails and keeps the old Version,
            // while "1.2" succeeds. The default Version saves as "0.0" and parses back.
            if (nameAttributeNode != null && Version.TryParse(nameAttributeNode.Value, out version))
            {
                Version = version;
            }
            nameAttributeNode = sectionNode.SelectSingleNode("@clientId");
            AcwClientId clientId;
            // An empty clientId attribute makes TryParse return false, so ClientId is kept.
            if (nameAttributeNode != null && AcwClientId.TryParse(nameAttributeNode.Value, out clientId))
            {
                ClientId = clientId;
            }
            // InnerXml is the markup of the children only, without the acw.section element itself.
            // This matches what Save wrote with WriteRaw.
            Data = sectionNode.InnerXml;
        }
        #endregion

        #region IExtensibleDataObject Members
        ///<summary>
        ///Gets or sets the structure that contains extra data.
        ///</summary>
        ///
        ///<returns>
        ///The <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> that contains data that is not recognized as belonging to the data contract.
        ///</returns>
        ///
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        /// <summary>
        /// These defaults apply only to instances built with new. DataContractSerializer does not
        /// run field initializers.
        /// </summary>
        private string name = string.Empty;
        private AcwClientId clientId = AcwClientId.Empty;
        private string data = string.Empty;
        private Version version = new Version();
        #endregion
    }
}
