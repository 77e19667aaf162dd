/*
 * Holds a set of column areas read from a "columns" XML node and resolves each column to its best
 * definition for a given screen group and index. The base set's LoadXml selects the "column"
 * children named by ChildNodeName and hands each one to LoadChild, which builds a
 * ScreenLayoutColumn bound to this set's containing page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutColumnSet : ScreenLayoutSet
	{
		public const string XmlNodeName = "columns";

		protected ScreenLayoutColumnSet()
			: base()
		{
		}

		public ScreenLayoutColumnSet(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
		}

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutColumnSet();
        }

		public override string VirtualXmlNodeName
		{
			get { return XmlNodeName; }
		}

		public override string ChildNodeName
		{
			get { return "column"; }
		}

		protected override ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language)
		{
			return new ScreenLayoutColumn(MenuSystem, node, language, ContainingPage);
		}

		public int ColumnCount
		{
			get { return Count; }
		}

        public ICollection<ScreenLayoutColumn> GetColumns(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            List<ScreenLayoutColumn> setDefinitions = new List<ScreenLayoutColumn>(Areas.Count);
            foreach (ScreenLayoutArea area in Areas)
            {
                // FindBestSectionDefinition returns null when a reference can't be resolved, and
                // casting null succeeds, so the returned list can hold null entries at those
                // positions.
                setDefinitions.Add((ScreenLayoutColumn)ScreenLayoutSection.FindBestSectionDefinition(area, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }

            return setDefinitions;
        }
	}
}
