/*
 * A plain screen region section whose only extra setting is an optional margin string. The margin
 * is read in the constructor after the base constructor has loaded the node, so a section made
 * through New() has no margin until one is assigned.
 */
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutRegion : ScreenLayoutArea
	{
		public const string XmlNodeName = "screenRegion";

		#region Member loading

        protected ScreenLayoutRegion()
            : base()
        {
        }

        public ScreenLayoutRegion(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
            XmlNode marginNode = node.SelectSingleNode("@margin");
            if (marginNode != null)
            {
                Margin = marginNode.Value;
            }
		}

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutRegion();
        }

        public string Margin { get; set; }

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}
		#endregion
	}
}
