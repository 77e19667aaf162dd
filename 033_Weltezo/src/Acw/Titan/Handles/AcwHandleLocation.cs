using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan.Handles
{
    /// <summary>
    /// Address of a handle cell by group, page and index. Equality and hashing use those three;
    /// extension data is ignored.
    /// </summary>
    [DataContract()]
    [DebuggerDisplay("{group}:{page}:{index}")]
    public struct AcwHandleLocation : IEquatable<AcwHandleLocation>, IExtensibleDataObject
    {
        public const string XmlNodeName = "acwHandleLocation";

        /// <summary>
        /// Cached hash where 0 means not yet computed, so a real hash of 0 is recomputed each call.
        /// The cache is kept only in the struct copy that computed it.
        /// </summary>
        private int hashCode;

        [DataMember()]
        private readonly string group;

        [DataMember()]
        private readonly int page;

        [DataMember()]
        private readonly int index;

        // Allows deserialization of data from later version that might be serialized with extension data

        private ExtensionDataObject extensionData;

        public static bool operator ==(AcwHandleLocation x, AcwHandleLocation y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(AcwHandleLocation x, AcwHandleLocation y)
        {
            return !(x == y);
        }

        public AcwHandleLocation(string group, int page, int index)
        {
            this.group = group;
            this.page = page;
            this.index = index;
            // A struct constructor must assign every field before it returns.
            extensionData = null;
            hashCode = 0;
        }

        /// <summary>
        /// Copies a handle location, including its extension data.
        /// </summary>
        /// <param name="location">the source location</param>
        public AcwHandleLocation(AcwHandleLocation location) : this(location.Group, location.Page, location.Index)
        {
            // Shares the same extension data object rather than copying it.
            this.extensionData = location.ExtensionData;
        }

        public AcwHandleLocation(XPathNavigator node)
        {
            if (node == null) throw new System.ArgumentNullException("node", "Parameter node was null for construction of an AcwHandleLocation.");

            // Missing or non-numeric page and index load as -1; a missing group loads as an empty
            // string.
            int page = -1;
            int index = -1;
            string group = string.Empty;

            var navTest = node.SelectSingleNode("@page");
            if (navTest != null)
            {
                if (int.TryParse(navTest.Value, out int resultInt))
                {
                    page = resultInt;
                }
            }
            navTest = node.SelectSingleNode("@index");
            if (navTest != null)
            {
                if (int.TryParse(navTest.Value, out int resultInt))
                {
                    index = resultInt;
                }
            }
            navTest = node.SelectSingleNode("@group");
            if (navTest != null)
            {
                group = navTest.Value;
            }

            this.page = page;
            this.index = index;
            this.group = group;

            extensionData = null;
            hashCode = 0;

        }

        /// <summary>
        /// Gets all HandleLocations with valid indices that would place group elements over this 
        /// location and the number of units to the right specified by dimensions.
        /// </summary>
        /// <returns>Geometric footprint of element with uppermost left corner at this location</returns>
        public HashSet<AcwHandleLocation> GetFootprint(AcwHandleDimensions dimensions)
        {
            // Only single-row footprints are supported.
            if (dimensions.Height > 1)
            {
                throw new NotImplementedException("Cannot get footprint when Height > 1");
            }

            // A lambda inside a struct cannot capture this, so it is copied to a local first.
            var start = this;
            // One location per column on the same page, e.g. index 5 with width 3 gives 5, 6 and
            // 7. Indices are not checked against page bounds.
            return new HashSet<AcwHandleLocation>(Enumerable.Range(0, dimensions.Width).Select((idx) => start + idx));
        }

        public (int Left, int Top) GetFootprintCoordinateFromIndex(int groupIndex, AcwHandleDimensions dimensions)
        {
            if (dimensions.Height > 1) {
                throw new NotImplementedException("Cannot understand handles with height > 1");
            }

            // Column offset from this start, e.g. start 5 and index 7 give (2, 0). An index left
            // of the start gives a negative column.
            var offset = groupIndex - this.Index;
            return (offset, 0);
        }

        public int GetFootprintOffsetFromIndex(int groupIndex, AcwHandleDimensions dimensions)
        {
            return GetFootprintCoordinateFromIndex(groupIndex, dimensions).Left;
        }

        public string Group => group;

        public int Page => page;

        public int Index => index;

        public void Save(XmlWriter writer)
        {
            // The element name is XmlNodeName, which the AcwHandle loader selects by.
            writer.WriteStartElement(AcwHandleLocation.XmlNodeName);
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

        public override int GetHashCode()
        {
            if (hashCode == 0)
                hashCode = ((page << 22) + (index << 8)) ^ (group?.GetHashCode() ?? 0);

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            // A boxed location compares by value through the same three fields.
            if (obj == null || !(obj is AcwHandleLocation))
                return false;

            var other = (AcwHandleLocation)obj;

            return (this.Index == other.Index && this.Page == other.Page && this.Group == other.Group);
        }

        /// <summary>
        /// Returns a handle location that is offset from the start by indexOffset
        /// </summary>
        /// <param name="start">the starting point</param>
        /// <param name="indexOffset">the number of indices to shift right or left (can be positive or negative)</param>
        /// <returns>HandleLocation with the same group and page but new index.</returns>
        public static AcwHandleLocation operator +(AcwHandleLocation start, int indexOffset)
        {
            // Keeps group and page, e.g. index 4 plus -1 gives index 3. Extension data is not
            // carried over.
            return new AcwHandleLocation(start.Group, start.Page, start.Index + indexOffset);
        }

        public bool Equals(AcwHandleLocation other)
        {
            if (other == null)
                return false;

            return (this.Index == other.Index && this.Page == other.Page && this.Group == other.Group);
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

        public override string ToString()
        {
            return $"{this.Group} {this.Page}:{this.Index}";
        }
    }
}
