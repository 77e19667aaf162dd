/*
 * Abstract container of child areas. A subclass names the child element and creates each child.
 * LoadXml appends the children in document order, Build cascades to the children after the set
 * itself, and Dispose disposes the children before the base. A set always counts as a definition.
 * GetAreas resolves each child to its best definition for a screen group and index.
 */
namespace Weltezo.Screens.Layout
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Menus.Language;
    using Weltezo.Menus;
    using System.Xml;
    using Wintellect.PowerCollections;

    public abstract class ScreenLayoutSet : ScreenLayoutSection
    {
        #region Fields

        /// <summary>
        /// The set owns these children: Dispose disposes each one and then empties the list.
        /// </summary>
        private List<ScreenLayoutArea> areas = new List<ScreenLayoutArea>();

        #endregion

        #region Protected Constructors

        protected ScreenLayoutSet()
        {
        }

        public ScreenLayoutSet(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
            : base(menuSystem, node, language, page)
        {
        }

        #endregion

        #region Properties

        public List<ScreenLayoutArea> Areas
        {
            get
            {
                return areas;
            }
            protected set
            {
                this.areas = value;
            }
        }

        /// <summary>
        /// Counts direct children only.
        /// </summary>
        protected int Count
        {
            get
            {
                return this.Areas.Count;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// The node name to look for loading the child nodes 
        /// </summary>
        public abstract string ChildNodeName { get; }

        /// <summary>
        /// Will produce the required child area 
        /// </summary>
        protected abstract ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language);

        protected void AddArea(ScreenLayoutArea area) 
        {
            Areas.Add(area);
        }

        /// <summary>
        /// A set always counts as a definition, so a lookup that skips definitions also skips sets,
        /// and one that skips references keeps them.
        /// </summary>
        public override bool Definition
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region LoadXml

        /// <summary>
        /// The base part is loaded first. The relative child path selects only direct child
        /// elements, and each one is appended in document order.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);

            // Load the child areas
            foreach (XmlNode xmlChild in node.SelectNodes(this.ChildNodeName))
            {
                AddArea(LoadChild(xmlChild,language));
            }
        }

        #endregion

        #region Build Functions

        /// <summary>
        /// The set is built before its children.
        /// </summary>
        internal override void Build(MenuLanguage language)
        {
            base.Build(language);

            foreach (ScreenLayoutArea child in this.Areas)
            {
                child.Build(language);
            }
        }


        #endregion

        #region Dispose

        /// <summary>
        /// Children are disposed, and the list cleared, before the base section is disposed.
        /// </summary>
        public override void Dispose()
        {
            foreach (ScreenLayoutArea area in this.Areas)
            {
                area.Dispose();
            }
            areas.Clear();
            
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Returns a new list with the same count and order as Areas, each entry being the best
        /// definition found for that child.
        /// </summary>
        public System.Collections.Generic.ICollection<ScreenLayoutArea> GetAreas(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            List<ScreenLayoutArea> items = new List<ScreenLayoutArea>(Areas.Count);

            foreach (ScreenLayoutArea area in this.Areas)
            {
                items.Add((ScreenLayoutArea)FindBestSectionDefinition(area, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }

            return items;
        }
    }
}
