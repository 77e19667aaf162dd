/*
 * Column panel section for the column element, whose size is read from the width attribute.
 */
using System.Xml;

using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutColumn: ScreenLayoutPanelSection
	{
		public const string XmlNodeName = "column";

		protected ScreenLayoutColumn() : base()
		{
		}

		public ScreenLayoutColumn(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page) 
            : base(menuSystem, node, language, page)
		{
		}

		/// <summary>
		/// Empty instance of this type for the base class.
		/// </summary>
		protected override ScreenLayoutSection New()
		{
			return new ScreenLayoutColumn();
		}

		public override string VirtualXmlNodeName
		{
			get
			{
				return XmlNodeName;
			}
		}

		protected override string SizeAttributeName
		{
			get
			{
				return "width";
			}
		}

		/// <summary>
		/// Casts the best style object found for the screen to a column, so the base lookup must
		/// return a column.
		/// </summary>
		public ScreenLayoutColumn GetStyle(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
		{
			return (ScreenLayoutColumn)GetBestSyleObject(currentMenuLayoutPlugin, screenGroup, screenIndex);
		}
	}
}
