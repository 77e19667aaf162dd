using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

namespace Weltezo.Acw.Titan.Handles
{
    /// <summary>
    /// A playback handle slot: a console id, a location, a type that is also used as the XML
    /// element name, and string properties.
    /// </summary>
    [DataContract]
    public class AcwHandle : IExtensibleDataObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandle"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public AcwHandle(AcwHandle source)
        {
            titanId = source.titanId;
            handleLocation = source.handleLocation;
            // The properties dictionary is copied so that edits do not leak back to the source.
            // The location is a struct, so it is copied by value.
            properties = new Dictionary<string, string>(source.properties);
            type = source.type;
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandle"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <param name="properties">The properties.</param>
        public AcwHandle(AcwHandleLocation location, string type, int id, IDictionary<string, string> properties)
        {
            this.titanId = id;
            this.handleLocation = location;
            this.properties = new Dictionary<string, string>(properties);
            this.type = type;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandle"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public AcwHandle(XPathNavigator node)
        {
            if (node == null)
                throw new ArgumentNullException("node", "Parameter node was null for construction of an AcwHandle.");

            // The element name becomes Type, which Save writes back out as the element name.
            type = node.Name;
            int parsedInt = -1;
            XPathNavigator selectedNode = node.SelectSingleNode("@titanId");
            if (selectedNode != null && int.TryParse(selectedNode.Value, out parsedInt))
                titanId = parsedInt;
            
            // A missing acwHandleLocation child would pass null, and the AcwHandleLocation
            // constructor throws on null.
            selectedNode = node.SelectSingleNode("acwHandleLocation");
            var parsedHandleLocation = new AcwHandleLocation(selectedNode);
            handleLocation = parsedHandleLocation;
            

            var temp = node
                .Select("property[@id]")
                .Cast<XPathNavigator>()
                .Select(element => new KeyValuePair<string, string>((element.SelectSingleNode("@id").Value), element.Value ))
                ;

            var tempDictionary = new Dictionary<string, string>(3);
            foreach (var pair in temp)
            {
                // Add throws on duplicate property ids.
                tempDictionary.Add(pair.Key, pair.Value);
            }

            properties = new Dictionary<string, string>(tempDictionary);
        }


        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns></returns>
        public bool SetPropertyValue( string propertyKey, string propertyValue )
        {
            string oldValue;
            var retVal = (!properties.TryGetValue(propertyKey, out oldValue) ||
                oldValue != propertyValue);
            if (retVal)
                properties[propertyKey] = propertyValue;
            return retVal;
        }

        [DataMember]
        private readonly int titanId;
        /// <summary>
        /// Gets the titan id.
        /// </summary>
        /// <value>The titan id.</value>
        public int TitanId { get { return titanId; } }

        [DataMember]
        private readonly AcwHandleLocation handleLocation;
        [DataMember]
        private Dictionary<string, string> properties;

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public Dictionary<string, string> Properties { get { return properties; } }

        /// <summary>
        /// Gets the handle location.
        /// </summary>
        /// <value>The handle location.</value>
        public AcwHandleLocation HandleLocation { get { return handleLocation; } }

        [DataMember]
        private readonly string type;
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Saves the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(Type);
            // The try/finally blocks keep start and end elements balanced even if a write throws.
            try
            {
                writer.WriteAttributeString("titanId", TitanId.ToString());
                HandleLocation.Save(writer);

                foreach (var property in Properties)
                {
                    writer.WriteStartElement("property");
                    try
                    {
                        writer.WriteAttributeString("id", property.Key);
                        writer.WriteValue(property.Value);
                    }
                    finally
                    {
                        writer.WriteEndElement();
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        private System.Runtime.Serialization.ExtensionDataObject extensionData;
        public ExtensionDataObject ExtensionData
        {
            get { return extensionData; }
            set { extensionData = value; }
        }
    }
}
