/*
 * Holds a macro's id and name as strings and serialises them in one of two ways. The data contract
 * path keeps unknown members in ExtensionData. The hand-written path stores one XML element with
 * Id and Name attributes: SaveXml writes that element, and LoadXml reads the attributes from a
 * navigator positioned on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Information about a macro
    /// </summary>
    [DataContract]
    public class MacroInformation : IExtensibleDataObject
    {
        private string id;
        private string name;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="id"><see cref="Id"/></param>
        /// <param name="name"><see cref="Name"/></param>
        public MacroInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The parameterless constructor leaves both fields null; LoadXml or the setters fill them.
        /// </summary>
        public MacroInformation()
        {
        }

        /// <summary>
        /// Get/set the ID of the macro
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Get/set the name of the macro
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <inheritdoc />
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// This is the element name SaveXml writes. It is a mutable static field, so changing it
        /// affects every later save.
        /// </summary>
        public static string MacroInformationXmlNodeName = "MacroInformation";

        public void SaveXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(MacroInformationXmlNodeName);
            writer.WriteAttributeString("Id", id);
            writer.WriteAttributeString("Name", name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each attribute is read independently: a missing Id still lets Name load. The result is
        /// false if either attribute is absent, and the missing property keeps its previous value.
        /// </summary>
        public bool LoadXml(System.Xml.XPath.XPathNavigator navigator)
        {
            bool success = true;
            var idNode = navigator.SelectSingleNode("@Id");
            if(idNode != null)
            {
                Id = idNode.Value;
            }
            else
            {
                success = false;
            }

            var nameNode = navigator.SelectSingleNode("@Name");
            if(nameNode != null)
            {
                Name = nameNode.Value;
            }
            else
            {
                success = false;
            }

            return success;
        }
    }
}
