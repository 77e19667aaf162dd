/*
 * Holds the rows of a layout, read from an XML "rows" node. Each child node named "row" becomes a
 * ScreenLayoutRow bound to the same containing page. GetRows returns one row per stored area,
 * choosing for each the definition that best fits a given layout extension, screen group and
 * screen index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutRowSet : ScreenLayoutSet
    {
        public const string XmlNodeName = @"rows";

        protected ScreenLayoutRowSet() : base() { }

        public ScreenLayoutRowSet(Weltezo.Menus.MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }



        /// <summary>
        /// Produces an empty set of this same type through the protected parameterless constructor.
        /// </summary>
        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutRowSet();
        }

        public override string VirtualXmlNodeName
        {
            get { return ScreenLayoutRowSet.XmlNodeName; }
        }

        public override string ChildNodeName
        {
            get { return "row"; }
        }

        protected override ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language)
        {
            return new ScreenLayoutRow(this.MenuSystem, node, language, this.ContainingPage);
        }

        public int RowCount
        {
            get { return this.Count; }
        }

        public ICollection<ScreenLayoutRow> GetRows(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            // Capacity is preset because the result always holds exactly one entry per area.
            var result = new List<ScreenLayoutRow>(this.Areas.Count);
            foreach (var a in this.Areas)
            {
                // The cast expects every chosen definition to be a ScreenLayoutRow. Any other
                // section type throws InvalidCastException.
                result.Add((ScreenLayoutRow)ScreenLayoutSection.FindBestSectionDefinition(a, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }
            return result;
        }
    }
}
