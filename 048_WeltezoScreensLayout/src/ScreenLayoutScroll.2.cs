/*
 * Layout area for scrolling. After the base constructor runs, it reads optional verticalScroll and
 * horizontalScroll attributes into two flags. Base loading runs first inside the LoadXml override,
 * and each flag is set only when its attribute is present.
 */
namespace Weltezo.Screens.Layout
{
    using System;
    using System.Xml;
    using Weltezo.Menus;
    using Weltezo.Menus.Language;
    using Weltezo.Menus.Events;
    using Weltezo.Menus.Debugger;

    public class ScreenLayoutScroll : ScreenLayoutArea
    {
        #region Constants

        public const string XmlNodeName = "scroll";

        #endregion

        #region Constructors

        protected ScreenLayoutScroll() { }

        public ScreenLayoutScroll(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
            LoadXml(node, language);
        }

        #endregion

        #region Identification

        /// <summary>
        /// Stays false unless the verticalScroll attribute is present and parses as true.
        /// </summary>
        public bool VerticalScroll
        {
            get;set;
        }

        public bool HorizontalScroll
        {
            get;set;
        }

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutScroll();
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        #endregion Identification

        #region LoadXML

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);

            // The "@" path selects the attribute node, which is null when the attribute is
            // missing.
            XmlNode verticalXmlNode = node.SelectSingleNode("@verticalScroll");

            if (verticalXmlNode != null)
            {
                // Boolean.Parse accepts "true" or "false" in any case, ignoring surrounding
                // whitespace. A value such as "1" throws FormatException.
                this.VerticalScroll = Boolean.Parse(verticalXmlNode.Value);
            }

            XmlNode horizontalXmlNode = node.SelectSingleNode("@horizontalScroll");

            if (horizontalXmlNode != null)
            {
                this.HorizontalScroll = Boolean.Parse(horizontalXmlNode.Value);
            }
        }
        #endregion
    }
}
