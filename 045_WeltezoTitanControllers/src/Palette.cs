namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Globalization;

    using Weltezo.Menus;

    /// <summary>A palette.</summary>
    public class Palette : ISaveable
    {
        /// <summary>The titanId.</summary>
        private int titanId;

        /// <summary>The user number.</summary>
        private float userNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="Palette" /> class.
        /// </summary>
        /// <param name="userNumber">
        /// The user Number.
        /// </param>
        /// <param name="titanId">
        /// The titan Id.
        /// </param>
        public Palette(float userNumber, int titanId)
        {
            this.UserNumber = userNumber;
            this.TitanId = titanId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Palette" /> class from an XmlNode.
        /// </summary>
        /// <param name="node">
        /// the xml node.
        /// </param>
        public Palette(XmlNode node)
        {
            // Load throws for a null node or an element of the wrong name, so a half-built palette
            // cannot come out of this constructor.
            Load(node);
        }

        /// <summary>
        /// Gets or sets the TitanId.
        /// </summary>
        /// <value>The a Titan id.</value>
        public int TitanId
        {
            get
            {
                return titanId;
            }

            set
            {
                titanId = value;
            }
        }

        /// <summary>
        /// Gets or sets the UserNumber.
        /// </summary>
        /// <value>The UserNumber.</value>
        public float UserNumber
        {
            get
            {
                return userNumber;
            }

            set
            {
                userNumber = value;
            }
        }
        /// <summary>
        /// Saves the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);
            // The finally block closes the element even if an attribute write throws, so the
            // writer's element nesting stays balanced.
            try
            {
                // Written with the invariant culture so that 2.5 is saved as "2.5" and not "2,5",
                // matching the invariant parse in Load.
                writer.WriteAttributeString("userId", this.UserNumber.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("titanId", this.TitanId.ToString());
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Load(XmlNode node)
        {
            // Checks against the same name Save writes, so only elements written by Save load
            // here.
            if (node == null || node.Name != XmlNodeName)
            {
                throw new ObvolinLoadShowException("Attempt to load a palette from a node that isn't a palette");
            }

            // First we read the position attributes.
            UserNumber = float.Parse(node.SelectSingleNode("@userId").Value, CultureInfo.InvariantCulture);
            // Both the userId and titanId attributes must be present. A missing one gives a null
            // node, and reading its Value then throws.
            TitanId = Int32.Parse(node.SelectSingleNode("@titanId").Value);
        }

        /// <summary>
        /// Gets the name of the XML node.
        /// </summary>
        /// <value>
        /// The name of the XML node.
        /// </value>
        public string XmlNodeName
        {
            get
            {
                // Save and Load both use this name, so the element written and the element
                // expected always match.
                return XmlName;
            }
        }

        /// <summary>
        /// Gets the name of the XML.
        /// </summary>
        /// <value>
        /// The name of the XML.
        /// </value>
        public static string XmlName
        {
            get
            {
                return "palette";
            }
        }      

    }
}
