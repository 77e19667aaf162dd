using System;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    /// <summary>
    /// A paged item whose pages each hold one renderer description. The current page decides which
    /// renderer type and properties are in use.
    /// </summary>
    public class HardwareRendererDescriptionPageCollection : PagedActionMenuItem
    {
        #region Construction
        /// <summary>
        /// Creates the content from an xml node.
        /// </summary>
        public HardwareRendererDescriptionPageCollection(XmlNode node, MenuLanguage language, ActionProvider provider)
        {
            // Assigned before LoadXml because LoadPage passes Provider to every page it creates.
            Provider = provider;

            LoadXml(node, language);
        }

        /// <summary>
        /// Sets the list of pages using the xml info provided.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);

            // With no page elements, the node itself is loaded as a single default page.
            if (node.SelectNodes("page").Count < 1)
            {
                LoadDefaultPage(node, language);
            }
        }
        #endregion

        /// <summary>
        /// Provides methods to allow the xml to access parameters directly.
        /// </summary>
        private ActionProvider Provider { get; set; }

        #region Current Values
        /// <summary>
        /// Gets the name of the current renderer type we are showing.
        /// </summary>
        public string CurrentRendererType
        {
            get
            {
                // Throws if the current page was stored with no content, which happens for a page
                // element with no children.
                return ((HardwareRendererDescriptionPage)CurrentPage).Type;
            }
        }

        /// <summary>
        /// Gets the current renderer description properties.
        /// </summary>
        public ActionParameterDictionary CurrentRendererProperties
        {
            get
            {
                return ((HardwareRendererDescriptionPage)CurrentPage).Properties;
            }
        }

        public override string Page
        {
            get
            {
                return base.Page;
            }
            set
            {
                try
                {
                    // An unknown page name is logged, and the collection falls back to the page
                    // named "None" instead of passing the exception on.
                    base.Page = value;
                }
                catch (ObvolinMenuException e)
                {
                    General.ExceptionHandling.ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                    base.Page = "None";
                }
            }
        }
        #endregion

        #region Pages

        /// <summary>
        /// Loads the page from the xml information. The node should have the following structure.
        /// This method will load the current page node.
        /// <!-- A SINGLE RENDERER DESCRIPTION PAGE -->
        /// <page id="rendererName">
        ///  <!-- The renderer description for the page -->
        ///  <renderer />
        /// </page>
        /// </summary>
        protected override void LoadPage(string pageName, XmlNode node, MenuLanguage language)
        {
            HardwareRendererDescriptionPage content = null;

            // Only the first child is read and later children are ignored. A comment or whitespace
            // node placed first counts as that child and leads to the exception below.
            if (node.ChildNodes.Count > 0)
            {
                // Find the node that is the current node. There will only ever be one page.
                XmlNode n = node.FirstChild;

                if (n.Name == HardwareRendererDescriptionPage.XmlNodeName)
                {
                    content = new HardwareRendererDescriptionPage(Provider, n, language);
                }
                else
                {
                    throw new ObvolinExpertPanelException("Attempted to load a renderer page where the first node was a: " + n.Name);
                }
            }

            SetPage(pageName, content);
        }
        #endregion
    }
}
