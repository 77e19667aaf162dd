/*
 * Represents a screen layout that points to another layout instead of defining one itself. LoadXml
 * runs the full base load and then sets Definition to false, so the link is treated as a reference
 * even when its XML node has child elements.
 */
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutLink : ScreenLayout
	{
        public new const string XmlNodeName = "screenLayoutLink";

        protected ScreenLayoutLink()
            : base()
        {
        }

		public ScreenLayoutLink(MenuManager menuSystem, XmlNode node, MenuLanguage language)
			: base(menuSystem, node, language)
		{
		}

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutLink();
        }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);
            Definition = false;
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return ScreenLayoutLink.XmlNodeName;
            }
        }        
	}
}
