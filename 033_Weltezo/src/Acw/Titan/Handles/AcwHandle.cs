/*
 * Represents a handle identified by a numeric id, a type string used as its XML element name, a
 * location, a width and height, and a string-to-string property map. It can be built by copying
 * another handle, from explicit values, or from an XML element, and Save writes the same shape
 * that the XML constructor reads back. Every construction path except copying runs
 * ValidateDimensions, and so does data-contract deserialization, so dimensions that are invalid or
 * taller than one row are rejected with an exception. SetPropertyValue changes the property map in
 * place and reports whether anything changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan.Handles
{
    [DataContract]
    public class AcwHandle : IExtensibleDataObject
    {
        [DataMember()]
        private readonly int titanId;

        [DataMember()]
        private readonly AcwHandleLocation handleLocation;

        [DataMember()]
        private Dictionary<string, string> properties;

        private ExtensionDataObject extensionData;

        [DataMember()]
        private readonly string type;

        /// <summary>
        /// Data-contract deserialization does not run field initializers, so this Unity default
        /// applies only to objects built by constructors.
        /// </summary>
        [DataMember()]
        private readonly AcwHandleDimensions dimensions = AcwHandleDimensions.Unity;

        public AcwHandle(AcwHandle source)
        {
            this.titanId = source.titanId;
            this.handleLocation = source.handleLocation;
            // The property map is copied so that the two handles can change their properties
            // independently. ValidateDimensions is not called on this path.
            this.properties = new Dictionary<string, string>(source.properties);
            this.type = source.type;
            this.dimensions = source.Dimensions;
        }

        public AcwHandle(AcwHandleLocation location, string type, int id, IDictionary<string, string> properties) :
            this(location, AcwHandleDimensions.Unity, type, id, properties)
        {

        }

        public AcwHandle(AcwHandleLocation location, AcwHandleDimensions dimensions, string type, int id, IDictionary<string, string> properties)
        {
            this.titanId = id;
            this.handleLocation = location;
            // Copying keeps later changes to the caller's dictionary out of this handle. A null
            // properties argument makes the Dictionary constructor throw ArgumentNullException.
            this.properties = new Dictionary<string, string>(properties);
            this.type = type;
            this.dimensions = dimensions;
            ValidateDimensions();
        }

        /// <summary>
        /// Reads the element name as the type, then the titanId attribute, the child location
        /// element, the width and height attributes, and the property children. A missing or
        /// unparsable titanId leaves TitanId at 0.
        /// </summary>
        public AcwHandle(XPathNavigator node)
        {
            if (node == null) throw new System.ArgumentNullException("node", "Parameter node was null for construction of an AcwHandle.");

            this.type = node.Name;

            int pTitanId = -1;

            var navTest = node.SelectSingleNode("@titanId");
            if (navTest != null && int.TryParse(navTest.Value, out pTitanId))
            {
                titanId = pTitanId;
            }

            navTest = node.SelectSingleNode($"{AcwHandleLocation.XmlNodeName}");
            // When the child element is missing, navTest is null and the AcwHandleLocation
            // constructor throws ArgumentNullException.
            this.handleLocation = new AcwHandleLocation(navTest);

            // A missing attribute gives a null string, which TryParse rejects, so the value falls
            // back to 1. Example: width="3" with no height gives (3, 1), while height="2" makes
            // ValidateDimensions throw NotImplementedException.
            if (!int.TryParse(node.SelectSingleNode("@width")?.Value, out int width))
            {
                width = 1;
            }

            if (!int.TryParse(node.SelectSingleNode("@height")?.Value, out int height))
            {
                height = 1;
            }

            dimensions = (width, height);
            ValidateDimensions();

            // Only property elements that have an id attribute are read; a repeated id makes
            // Dictionary.Add throw ArgumentException.
            var propertyList = node.Select("property[@id]")
                .Cast<XPathNavigator>().Select(element => new KeyValuePair<string,string>(element.SelectSingleNode("@id").Value, element.Value));
            var mapping = new Dictionary<string, string>(3);

            foreach (var property in propertyList)
            {
                mapping.Add(property.Key, property.Value);
            }

            this.properties = new Dictionary<string, string>(mapping);
        }

        /// <summary>
        /// Data-contract deserialization does not run constructors, so the dimensions are checked
        /// here instead.
        /// </summary>
        [OnDeserialized()]
        void OnDeserialized(StreamingContext context)
        {
            ValidateDimensions();
        }

        /// <summary>
        /// Sets a property value on this handle instance.
        /// </summary>
        /// <param name="propertyKey">The property to set</param>
        /// <param name="propertyValue">The value to set the property</param>
        /// <returns>True if the property changed, false otherwise</returns>
        public bool SetPropertyValue(string propertyKey, string propertyValue)
        {
            // True when the key is absent or the stored string differs by ordinal comparison, and
            // the map is written only in that case. Example: setting key "a" from "1" to "1" again
            // returns false and changes nothing.
            bool hasPropertyChanged = !properties.TryGetValue(propertyKey, out string existingValue) || existingValue != propertyValue;

            if (hasPropertyChanged)
            {
                properties[propertyKey] = propertyValue;
            }

            return hasPropertyChanged;
        }

        public int TitanId
        {
            get { return titanId; }
        }

        public Dictionary<string, string> Properties
        {
            get { return properties; }
        }

        public AcwHandleLocation HandleLocation => handleLocation;

        public string Type => type;

        public AcwHandleDimensions Dimensions => dimensions;

        protected void ValidateDimensions()
        {
            // Valid is checked first, so invalid dimensions throw ArgumentOutOfRangeException even
            // when their height is also above 1.
            if (!this.Dimensions.Valid)
                throw new System.ArgumentOutOfRangeException("Dimensions", "All dimension components must be > 0");
            if (Dimensions.Height > 1)
                throw new System.NotImplementedException("Multi-row handles are not yet supported.");
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(Type);
            // The try/finally closes the element even when a nested write throws.
            try
            {
                // These attribute and child names must match what the XML constructor selects. The
                // integers are written in the current culture's format, which is also the culture
                // used to parse them.
                writer.WriteAttributeString("titanId", TitanId.ToString());
                writer.WriteAttributeString("width", Dimensions.Width.ToString());
                writer.WriteAttributeString("height", Dimensions.Height.ToString());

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

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionData;
            }
            set
            {
                extensionData = value;
            }
        }
    }
}
