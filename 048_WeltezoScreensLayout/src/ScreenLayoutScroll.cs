/*
 * An area that wraps content in a scrollable region, with vertical and horizontal scroll bar
 * visibility read from XML attributes. Both attributes are parsed the same way: a boolean selects
 * Visible or Auto, the exact text "disabled" selects Disabled, and any other value leaves the
 * setting as it was.
 */
using System;
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutScroll : ScreenLayoutArea
    {
        public const String XmlNodeName = "scroll";


        protected ScreenLayoutScroll()
            : base()
        {
        }

        public ScreenLayoutScroll(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
            LoadXml(node, language);
        }

        public ScrollBarVisibility VerticalScroll
        {
            get;
            set;
        }

        public ScrollBarVisibility HorizontalScroll
        {
            get;
            set;
        }

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutScroll();
        }

        public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			base.LoadXml(node, language);

            XmlNode verticalScroll = node.SelectSingleNode("@verticalScroll");
            if(verticalScroll != null)
            {
                bool val;
                // bool.TryParse ignores case and surrounding whitespace, so "True" gives Visible
                // and "false" gives Auto. "Disabled" with a capital letter fails the exact
                // comparison below and changes nothing.
                if (bool.TryParse(verticalScroll.Value, out val))
                {
                    VerticalScroll = val ? ScrollBarVisibility.Visible : ScrollBarVisibility.Auto;
                }
                else if (verticalScroll.Value == "disabled")
                {
                    VerticalScroll = ScrollBarVisibility.Disabled;
                }
            }

            XmlNode horizontalScroll = node.SelectSingleNode("@horizontalScroll");
            if (horizontalScroll != null)
            {
                bool val;
                if (bool.TryParse(horizontalScroll.Value, out val))
                {
                    HorizontalScroll = val ? ScrollBarVisibility.Visible : ScrollBarVisibility.Auto;
                }
                else if (horizontalScroll.Value == "disabled")
                {
                    HorizontalScroll = ScrollBarVisibility.Disabled;
                }
            } 
        }
    }
}
