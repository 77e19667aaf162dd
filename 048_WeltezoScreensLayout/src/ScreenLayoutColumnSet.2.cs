/*
 * Set of columns loaded from a "columns" element. The base set's LoadXml selects the child nodes
 * named by ChildNodeName and passes each to LoadChild, which creates a ScreenLayoutColumn on the
 * set's own containing page. GetColumns resolves each stored column to its best definition for a
 * given screen group and index, keeping the children in their stored order.
 */
namespace Weltezo.Screens.Layout
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Menus.Language;
    using Weltezo.Menus;
    using System.Xml;
    using Wintellect.PowerCollections;

    public class ScreenLayoutColumnSet : ScreenLayoutSet
    {
        #region Consts

        public const string XmlNodeName = "columns";

        #endregion Consts

        #region Constructors

        protected ScreenLayoutColumnSet() { }

        public ScreenLayoutColumnSet(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }

        #endregion

        #region Identification

        protected override ScreenLayoutSection New()
        {
            return new ScreenLayoutColumnSet();
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        #endregion Identification

        #region XmlNodeName

        public override string ChildNodeName
        {
            get
            {
                return ScreenLayoutColumn.XmlNodeName;
            }
        }

        protected override ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language)
        {
            // Children share the set's containing page.
            return new ScreenLayoutColumn(MenuSystem, node, language, ContainingPage);
        }

        /// <summary>
        /// Counts direct children only, not columns nested inside them.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return this.Count;
            }
        }

        #endregion

        /// <summary>
        /// Returns a new list on each call. The cast throws if a child resolves to something other
        /// than a column.
        /// </summary>
        public System.Collections.Generic.ICollection<ScreenLayoutColumn> GetColumns(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            List<ScreenLayoutColumn> items = new List<ScreenLayoutColumn>(Areas.Count);

            foreach (ScreenLayoutArea area in this.Areas)
            {
                items.Add((ScreenLayoutColumn)FindBestSectionDefinition(area, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }

            return items;
        }


    }
}
