/*
 * Holds the user id and Titan id of one fixture group and saves or loads them as the two
 * attributes of a single fixtureGroup XML element.
 */
using System.Xml;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Represents a fixture group.
    /// </summary>
    public class FixtureGroup : ISaveable
    {
        #region Variables
        private int titanId;
        private int userId;

        #endregion

        /// <summary>
        /// Sets both ids directly; the XmlNode constructor fills them from a saved element instead.
        /// </summary>
        public FixtureGroup(int userId, int titanId)
        {
            UserId = userId;

            TitanId = titanId;
        }

        /// <summary>
        /// Throws ObvolinLoadShowException unless the node is a fixtureGroup element.
        /// </summary>
        public FixtureGroup(XmlNode node)
        {
            Load(node);
        }

        #region Properties
        public int TitanId
        {
            get
            {
                return this.titanId;
            }
            set
            {
                this.titanId = value;
            }
        }

        public int UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }
        #endregion

        /// <summary>
        /// Writes one empty element with both ids as attributes; UserId 3 and TitanId 41 give an
        /// element named fixtureGroup with userId 3 and titanId 41, which Load reads back
        /// unchanged.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);

            writer.WriteAttributeString("userId", this.UserId.ToString());
            writer.WriteAttributeString("titanId", this.TitanId.ToString());

            writer.WriteEndElement();
        }

        public void Load(XmlNode node)
        {
            // The name must match exactly, and a null node gets the same exception. A missing
            // attribute makes SelectSingleNode return null, so reading Value throws, and a
            // non-numeric value makes int.Parse throw a FormatException.
            if (node == null || node.Name != XmlNodeName)
            {
                throw new ObvolinLoadShowException("Attempt to load a fixtureGroup from a node that isn't a fixtureGroup");
            }

            UserId = int.Parse(node.SelectSingleNode("@userId").Value);
            TitanId = int.Parse(node.SelectSingleNode("@titanId").Value);
        }

        public string XmlNodeName
        {
            get
            {
                return FixtureGroup.XmlName;
            }
        }

        /// <summary>
        /// Shared with the instance XmlNodeName, so Save and Load use the same element name.
        /// </summary>
        public static string XmlName
        {
            get
            {
                return "fixtureGroup";
            }
        }
    }
}
