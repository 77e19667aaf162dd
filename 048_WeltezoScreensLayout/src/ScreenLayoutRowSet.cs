/*
 * Holds the rows read from a "rows" node and resolves each one to its best definition for a screen
 * group and index. LoadXml runs inside the base constructor, so LoadChild runs before this
 * constructor's body. It uses the MenuSystem and containing page that the section constructor has
 * already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutRowSet : ScreenLayoutSet
	{
		public const string XmlNodeName = "rows";

		protected ScreenLayoutRowSet()
		{
		}

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutRowSet();
        }
        
        public ScreenLayoutRowSet(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
		}

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		public override string ChildNodeName
		{
			get { return ScreenLayoutRow.XmlNodeName; }
		}

		protected override ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language)
		{
			return new ScreenLayoutRow(MenuSystem, node, language, this.ContainingPage);
		}

		public int RowCount
		{
			get { return Count; }
		}

        public ICollection<ScreenLayoutRow> GetRows(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            List<ScreenLayoutRow> setDefinitions = new List<ScreenLayoutRow>(Areas.Count);
            foreach (ScreenLayoutArea area in Areas)
            {
                // An unresolved reference yields null, and the cast passes that null into the
                // list.
                setDefinitions.Add((ScreenLayoutRow)ScreenLayoutSection.FindBestSectionDefinition(area, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }
            return setDefinitions;
        }
    }
}
