/*
 * A value type that names a handle slot by group, page and index. Equals and both operators
 * compare all three fields, with the group string compared ordinally, and GetHashCode caches its
 * result inside the struct. Instances come from explicit values, from another location (keeping
 * its extension data), or from an XML element whose attributes Save writes back under XmlNodeName.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan.Handles
{
    [DataContract]
    public struct AcwHandleLocation : IEquatable<AcwHandleLocation>, IExtensibleDataObject
    {
        /// <summary>
        /// Cached hash, where 0 means not yet computed, so a location whose hash really is 0
        /// recomputes it on every call. Each copy of the struct carries its own cache.
        /// </summary>
        private int hashCode;

        [DataMember]
        private readonly string group;

        [DataMember]
        private readonly int page;

        [DataMember]
        private readonly int index;

        /// <summary>
        /// Both operators delegate to Equals, so they compare group, page and index and ignore the
        /// extension data and the cached hash.
        /// </summary>
        public static bool operator ==(AcwHandleLocation x, AcwHandleLocation y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(AcwHandleLocation x, AcwHandleLocation y)
        {
            return !(x == y);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandleLocation"/> class.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="page">The page.</param>
        /// <param name="index">The index.</param>
        public AcwHandleLocation(string group, int page, int index )
        {
            this.group = group;
            this.page = page;
            this.index = index;
            this.extensionData = null;
            this.hashCode = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandleLocation"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        public AcwHandleLocation(AcwHandleLocation location)
        {
            this.group = location.Group;
            this.page = location.Page;
            this.index = location.Index;
            // The extension data object is shared with the source location, while the cache
            // restarts at 0.
            this.extensionData = location.ExtensionData;
            this.hashCode = 0;
        }


	    /// <summary>
	    /// Initializes a new instance of the <see cref="AcwHandleLocation"/> class.
	    /// </summary>
	    /// <param name="node">The node.</param>
	    public AcwHandleLocation(XPathNavigator node)
	    {
		    // A missing or unparsable page or index becomes -1, and a missing group becomes an
		    // empty string. Example: an element with only page="2" yields group "", page 2, index
		    // -1.
		    if (node == null)
			    throw new ArgumentNullException("node", "Parameter node was null for construction of an AcwHandleLocation.");

            int parsedPage = -1;
		    int parsedIndex = -1;
		    string parsedGroup = string.Empty;

		    int parsedInt = -1;

		    XPathNavigator selectedNode = node.SelectSingleNode("@page");
		    if (selectedNode != null && int.TryParse(selectedNode.Value, out parsedInt))
			    parsedPage = parsedInt;

		    selectedNode = node.SelectSingleNode("@index");
		    if (selectedNode != null && int.TryParse(selectedNode.Value, out parsedInt))
			    parsedIndex = parsedInt;

		    selectedNode = node.SelectSingleNode("@group");
		    if (selectedNode != null)
			    parsedGroup = selectedNode.Value;

		    group = parsedGroup;
		    page = parsedPage;
		    index = parsedIndex;

		    extensionData = null;
            hashCode = 0;
	    }

	    public string Group
        {
            get { return group; }
        }

        public int Page
        {
            get { return page; }
        }

        public int Index
        {
            get { return index; }
        }


	    /// <summary>
	    /// Element name written by Save and selected by the AcwHandle XML constructor to find the
	    /// location child.
	    /// </summary>
	    public const string XmlNodeName = "acwHandleLocation";
	    /// <summary>
	    /// Writes the attributes that the XPathNavigator constructor reads back; page and index use
	    /// the current culture, as their parsing does.
	    /// </summary>
	    public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            try
            {
                writer.WriteAttributeString("group", Group);
                writer.WriteAttributeString("page", Page.ToString());
                writer.WriteAttributeString("index", Index.ToString());
            }
            finally
            {
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Because + binds tighter than ^, the hash is ((page&lt;&lt;22)+(index&lt;&lt;8)) ^
        /// groupHash.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: page 1 and index 2 give 4194304 + 512 = 4194816 before the XOR with the
            // group's hash; a null group contributes 0.
            if (hashCode == 0)
                // ReSharper disable NonReadonlyFieldInGetHashCode
                hashCode = ( page << 22 )
                    + ( index << 8 )
                    ^ ( group?.GetHashCode() ?? 0 );
            // ReSharper restore NonReadonlyFieldInGetHashCode
            return hashCode;
        }
        /// <summary>
        /// Null and objects of other types are unequal. A boxed location is unboxed and compared
        /// field by field, ignoring its extension data.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AcwHandleLocation))
                return false;

            var other = (AcwHandleLocation)obj;

            return Index == other.Index && Page == other.Page && Group == other.Group;
        }
        /// <summary>
        /// Same field comparison as Equals(object), without boxing.
        /// </summary>
        public bool Equals(AcwHandleLocation other)
        {
            if (other == null)
                return false;
            return ( Index == other.Index && Page == other.Page && Group == other.Group );
        }


        /// <summary>
        /// Keeps unknown data-contract members across round trips. The explicit-value and XML
        /// constructors start it as null.
        /// </summary>
        private System.Runtime.Serialization.ExtensionDataObject extensionData;
        public ExtensionDataObject ExtensionData
        {
            get { return extensionData; }
            set { extensionData = value; }
        }
    }
}
