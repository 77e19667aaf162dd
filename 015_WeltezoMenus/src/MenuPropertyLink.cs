using System;
using System.Xml;

namespace Weltezo.Menus
{
    /// <summary>
    /// The prefix to denote that a property should use a propertyLink xml block for its value instead.
    /// </summary>
    public class MenuPropertyLink
    {
        /// <summary>
        /// Any id string that contains this word anywhere is parsed as XML, not taken as a plain
        /// id.
        /// </summary>
        public const string XmlName = "propertyLink";

        #region properties

        private string propertyId = string.Empty;

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <value>The property.</value>
        public string PropertyId
        {
            get { return propertyId; }
        }

        private string converterId = string.Empty;

        /// <summary>
        /// Gets the converter id.
        /// </summary>
        /// <value>The converter id.</value>
        public string ConverterId
        {
            get { return converterId; }
        }

        /// <summary>
        /// Gets the converter parameter.
        /// </summary>
        /// <value>The converter parameter.</value>
        public string ConverterParameter
        {
            get { return converterParameter; }
        }

        private string converterParameter = string.Empty;

        #endregion



        /// <summary>
        /// Initializes a new instance of the <see cref="MenuPropertyLink"/> class.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        public MenuPropertyLink(string propertyId)
        {
            // A null id throws here, and an id that merely contains the word but is not valid XML
            // fails in LoadXml.
            if (propertyId.Contains(XmlName))
            {
                // The brace form "{propertyLink id='x'}" is turned into "<propertyLink id='x'/>"
                // so that it can be loaded as an XML element.
                if (propertyId[0] == '{')
                    propertyId = String.Format("<{0}/>", propertyId.Trim("{}".ToCharArray()));

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(propertyId);
                // The id attribute is required, while the converter and its parameter are optional
                // and stay empty when they are absent.
                XmlNode node = doc.SelectSingleNode(XmlName + "/@id");

                if (node == null)
                    throw new ObvolinMenuException(String.Format("The following property definition is invalid '{0}'.", propertyId));

                this.propertyId = node.Value;

                node = doc.SelectSingleNode(XmlName + "/@converter");
                if (node != null)
                    this.converterId = node.Value;

                node = doc.SelectSingleNode(XmlName + "/@converterParameter");
                if (node != null)
                    this.converterParameter = node.Value;
            }
            else
            {
                this.propertyId = propertyId;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuPropertyLink"/> class.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="converterId">The converter id.</param>
        /// <param name="converterParameter">The converter parameter.</param>
        public MenuPropertyLink(string propertyId, string converterId, string converterParameter)
        {
            this.propertyId = propertyId;
            this.converterId = converterId;
            this.converterParameter = converterParameter;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Without a converter only the bare id is returned, so a link that has a parameter but
            // no converter loses that parameter here.
            if (!String.IsNullOrEmpty(this.ConverterId))
            {
                if (!String.IsNullOrEmpty(this.ConverterParameter))
                    return String.Format("{{propertyLink id='{0}' converter='{1}' converterParameter='{2}'}}", PropertyId, ConverterId, ConverterParameter);
                else
                    return String.Format("{{propertyLink id='{0}' converter='{1}'}}", PropertyId, ConverterId);
            }

            return PropertyId;
        }

        /// <summary>
        /// Tries to parse a propertyId string.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="link">The link.</param>
        /// <returns>True if the string holds a property link</returns>
        public static bool TryParse(string propertyId, out MenuPropertyLink link)
        {
            // This uses the same substring test as the constructor, so a malformed link throws
            // instead of returning false.
            if (propertyId.Contains(MenuPropertyLink.XmlName))
            {
                link = new MenuPropertyLink(propertyId);
                return true;
            }

            link = null;
            return false;
        }
    }
}
