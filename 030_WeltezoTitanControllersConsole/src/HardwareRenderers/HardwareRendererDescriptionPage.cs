using System;
using System.Linq;
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Language;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    /// <summary>
    /// Holds information about a render description page.
    /// </summary>
    public class HardwareRendererDescriptionPage : ActionMenuItemPage
    {
        #region Constructor
        /// <summary>
        /// Creates the page content from the xml node.
        /// The subs nodes under the renderer element should have a type parameter and each page should load the values as required.
        /// </summary>
        public HardwareRendererDescriptionPage(ActionProvider provider, XmlNode node, MenuLanguage language)
        {
            // The type attribute is required. A renderer element without it throws, so a page
            // loaded from XML never has a null Type.
            XmlNode n = node.SelectSingleNode("@type");

            if ( n == null )
            {
                throw new ObvolinExpertPanelException("Attempted to define a HardwareRendererPageContent without a type");
            }

            type = n.Value;

            // Set before AddValuesFromXml, which is handed the provider to resolve values while
            // parsing.
            Provider = provider;
            
            Properties.AddValuesFromXml(node.CreateNavigator(), Provider, language);
        }
        #endregion

        public const string XmlNodeName = "renderer";

        /// <summary>
        /// Provides methods to allow the xml to access parameters directly.
        /// </summary>
        private ActionProvider provider;

        public ActionProvider Provider
        {
            get { return provider; }
            protected set { provider = value; }
        }

        private ActionParameterDictionary properties = new ActionParameterDictionary(true);
        /// <summary>
        /// The any custom properties for this page.
        /// </summary>
        public ActionParameterDictionary Properties
        {
            get
            {
                return properties;
            }
        }

        private readonly string type;
        /// <summary>
        /// The type of object to create to render this renderer type.
        /// </summary>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Disposes the property dictionary this page owns, after which Properties returns null.
        /// base.Dispose runs even if that throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                properties.Dispose();
                properties = null;
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
