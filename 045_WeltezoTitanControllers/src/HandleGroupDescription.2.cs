/*
 * Describes a handle group read from a "group" XML element: its type, id, display name, stride,
 * page and segment counts, hold, visibility and system flags, and the names of its child groups.
 * The node constructor calls Load, which reads each value from an optional attribute or, for child
 * groups, from child elements. A missing or unparsable attribute leaves the current value in
 * place, so the field initialisers act as the defaults.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Interfaces.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A group of handles (collection with some defined behaviour)
    /// </summary>
	public class HandleGroupDescription : ISaveable
    {
        #region Enumerations

        /// <summary>
        /// The types of groups of handles
        /// </summary>
        public enum GroupTypes
        {
            Pages,

            Rollered,

            Interlaced
        }

        #endregion

        #region Members

        private GroupTypes type;
        /// <summary>
        /// Only displayName is initialised here; id stays null until it is set or loaded from an
        /// "id" attribute.
        /// </summary>
        private string id, displayName = string.Empty;
        private int stride, maxPages;
        /// <summary>
        /// Defaults of one segment and hold enabled apply whenever the XML omits these attributes
        /// or gives values that do not parse.
        /// </summary>
        private int segments = 1;
        private bool holdEnabled = true;

        /// <summary>
        /// Holds child group names; the property setter swaps the whole list, and Load appends to
        /// whichever list is current at the time.
        /// </summary>
        private List<string> childGroups = new List<string>();

        #endregion

        #region Constructors/Destructors

        public HandleGroupDescription()
        {
        }

        /// <summary>
        /// The node must not be null, since Load reads its Name at once; a node not named "group"
        /// leaves every default in place.
        /// </summary>
        public HandleGroupDescription(System.Xml.XmlNode node)
        {
            Load(node);
        }

        #endregion

        #region Properties

        public GroupTypes Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public int Stride
        {
            get { return stride; }
            set { stride = value; }
        }

        public int MaxPages
        {
            get { return maxPages; }
            set { maxPages = value; }
        }

        public int Segments
        {
            get { return segments; }
            set { segments = value; }
        }

        public bool HoldEnabled
        {
            get { return holdEnabled; }
            set { holdEnabled = value; }
        }

        public List<string> ChildGroups
        {
            get { return childGroups; }
            set { childGroups = value; }
        }

        public bool ZeroBasedPages { get; set; }

        public bool Hidden { get; set; }

        public bool AllowInSystem { get; set; }

        #endregion

        #region ISaveable Members

        /// <summary>
        /// Instance form of XmlName, compared with the node name in Load so that only "group"
        /// elements are read.
        /// </summary>
        public string XmlNodeName
        {
            get { return XmlName; }
        }

        public static string XmlName
        {
            get { return "group"; }
        }

        public void Save(System.Xml.XmlWriter writer)
        {
        }

        public void Load(System.Xml.XmlNode node)
        {
            if (node.Name == XmlNodeName)
            {
                // Enum.IsDefined with a string checks member names exactly, so "Rollered" is
                // accepted, but "rollered" or a number such as "1" is ignored and Type keeps its
                // value.
                System.Xml.XmlNode n = node.SelectSingleNode("@type");
                if (n != null && Enum.IsDefined(typeof(GroupTypes), n.Value))
                    Type = (GroupTypes)Enum.Parse(typeof(GroupTypes), n.Value);

                n = node.SelectSingleNode("@id");
                if (n != null)
                    Id = n.Value;
                n = node.SelectSingleNode("@displayName");
                if (n != null)
                    DisplayName = n.Value;

                n = node.SelectSingleNode("@stride");
                int i;
                // TryParse keeps bad numbers out: stride="abc" leaves Stride unchanged rather than
                // throwing.
                if (n != null && int.TryParse(n.Value, out i))
                    Stride = i;

                n = node.SelectSingleNode("@segments");
                if (n != null && int.TryParse(n.Value, out i))
                    Segments = i;

                n = node.SelectSingleNode("@holdEnabled");
                bool b;
                if (n != null && bool.TryParse(n.Value, out b))
                    HoldEnabled = b;

                n = node.SelectSingleNode("@maxPages");
                if (n != null && int.TryParse(n.Value, out i))
                    MaxPages = i;

                n = node.SelectSingleNode("@zeroBasedPages");
                bool result;
                if (n != null && bool.TryParse(n.Value, out result))
                    ZeroBasedPages = result;

                n = node.SelectSingleNode("@hidden");

                bool result2;
                if (n != null && bool.TryParse(n.Value, out result2))
                {
                    Hidden = result2;
                }

                n = node.SelectSingleNode("@allowInSystem");

                bool result3;
                if (n != null && bool.TryParse(n.Value, out result3))
                {
                    AllowInSystem = result3;
                }

                // Parse the child group names
                foreach (System.Xml.XmlNode titanNode in node.SelectNodes("children/group/text()"))
                {
                    // Each text node under children/group is appended without clearing first, so
                    // loading the same node twice lists every child name twice.
                    childGroups.Add(titanNode.Value);
                }
            }
        }

        #endregion
    }
}
