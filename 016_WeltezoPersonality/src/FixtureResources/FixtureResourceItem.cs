using System;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Personality.FixtureResources
{
    /// <summary>
    /// A file held inside a personality (such as a swatch image), found by its id. Bindings count
    /// their references to it, so that only items in use are written.
    /// </summary>
    [Serializable]
    public abstract class FixtureResourceItem : FixtureElement
    {
        private string id = Guid.NewGuid().ToString();
        private byte[] data = new byte[0];
        [NonSerialized]
        private int references;

        /// <summary>
        /// The name of the element the item is written as.
        /// </summary>
        public abstract string XmlNodeName { get; }

        public string Id
        {
            get { return id; }
            set
            {
                if (value != id)
                {
                    id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// The content of the file.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set
            {
                data = value ?? new byte[0];
                RaisePropertyChanged("Data");
            }
        }

        public bool IsReferenced()
        {
            return references > 0;
        }

        /// <summary>
        /// Counts the bindings that are bound to this item.
        /// </summary>
        internal void AddReference(int count)
        {
            references += count;
        }

        /// <summary>
        /// The id is an attribute and the content is the element's base64 text.
        /// </summary>
        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            id = ReadAttributeString(xml, "ID");
            this.data = Convert.FromBase64String(xml.Value.Trim());
        }

        /// <summary>
        /// Writes the content of the element; the subclass writes the element around it.
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            xml.WriteAttributeString("ID", id);
            xml.WriteBase64(data, 0, data.Length);
        }
    }
}
