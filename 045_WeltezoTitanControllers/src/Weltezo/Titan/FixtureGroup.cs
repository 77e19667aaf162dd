/*
 * Stores a userId paired with a titanId and persists them as an empty fixtureGroup XML element
 * that carries both ids as attributes. Save and Load use the same element name, so written output
 * reads back through Load.
 */
using System;
using Weltezo.Acw.Titan.Personality;
using Weltezo.General.ExceptionHandling;
using Weltezo.Personality;
using Weltezo.Titan.UserFiles;

namespace Weltezo.Titan
{
    public class FixtureGroup : ISaveable
    {

        private int titanId;
        private int userId;

        public FixtureGroup(int userId, int titanId)
        {
            UserId = userId;
            TitanId = titanId;
        }

        /// <summary>
        /// Builds the group directly from XML, so it throws the same load exception as Load when
        /// given a null or wrongly named node.
        /// </summary>
        public FixtureGroup(System.Xml.XmlNode node)
        {
            Load(node);
        }

        public int TitanId
        {
            get { return titanId; }
            set { titanId = value; }
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        #region ISaveable Members

        public void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("userId", UserId.ToString());
            writer.WriteAttributeString("titanId", TitanId.ToString());
            writer.WriteEndElement();
        }

        public void Load(System.Xml.XmlNode node)
        {
            if (node == null || node.Name != XmlNodeName)
                throw new ObvolinLoadShowException("Attempt to load a fixtureGroup from a node that isn't a fixtureGroup");

            // Both attributes must be present and hold integers: a missing attribute makes
            // SelectSingleNode return null, and Int32.Parse throws on non-numeric text.
            UserId = Int32.Parse(node.SelectSingleNode("@userId").Value);
            TitanId = Int32.Parse(node.SelectSingleNode("@titanId").Value);
        }

        public string XmlNodeName
        {
            get { return XmlName; }
        }

        public static string XmlName
        {
            get { return "fixtureGroup"; }
        }

        #endregion
    }
}
