/*
 * Parses a screenLayout element as a top-page layout area. It requires an id attribute and falls
 * back to the enclosing window's id for its screen group.
 */
using System.Xml;

using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayout : ScreenLayoutArea
	{
		public const string XmlNodeName = "screenLayout";

		protected ScreenLayout() : base()
		{
		}

		public ScreenLayout(MenuManager menuSystem, XmlNode node, MenuLanguage language)
			: base(menuSystem, node, language, ScreenLayoutPage.TopPage)
		{
		}

		protected override ScreenLayoutSection New()
		{
			return new ScreenLayout();
		}

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			// This check runs before base parsing, and the error message carries the node's outer
			// XML.
			if(node.SelectSingleNode("@id") == null)
			{
				throw new EllaLinException("Error parsing XML, screenLayout definition has no id! - " + node.OuterXml);
			}

			base.LoadXml(node, language);
		}

		protected override void LoadScreenGroup(XmlNode node)
		{
			base.LoadScreenGroup(node);

			// A layout declared inside a window element without its own group takes that window's
			// id as its group.
			if(string.IsNullOrEmpty(ScreenGroup))
			{
				XmlNode hasScreenGroup = node.SelectSingleNode("ancestor::window/@id");

				if(hasScreenGroup != null)
				{
					ScreenGroup = hasScreenGroup.Value;
				}
			}
		}

		public override string VirtualXmlNodeName
		{
			get
			{
				return XmlNodeName;
			}
		}
	}
}
