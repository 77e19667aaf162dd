/*
 * Base class for sections that hold an ordered list of child areas, such as rows or columns.
 * LoadXml reads the set's own attributes and then creates one area, through the subclass's
 * LoadChild, for each direct child element whose name matches ChildNodeName. Build runs the set's
 * own step first and then each area in list order. Dispose disposes each area before the set
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout
{
	public abstract class ScreenLayoutSet : ScreenLayoutSection
	{
        /// <summary>
        /// The field is initialised in its declaration, which runs before the base constructor, so
        /// the list already exists when LoadXml adds areas during construction.
        /// </summary>
        private List<ScreenLayoutArea> areas = new List<ScreenLayoutArea>();

		protected ScreenLayoutSet()
			: base()
		{
		}

		public ScreenLayoutSet(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{
		}

		public abstract string ChildNodeName
		{
			get;
		}

		protected abstract ScreenLayoutArea LoadChild(XmlNode node, MenuLanguage language);

		public List<ScreenLayoutArea> Areas
		{
			get { return areas; }
			protected set { areas = value; }
		}

		protected int Count
		{
			get { return Areas.Count; }
		}

		protected void AddArea(ScreenLayoutArea area)
		{
			Areas.Add(area);
		}

		public override bool Definition
		{
			get
			{
				// A set counts as a definition whatever its XML holds, so values stored through
				// the base setter don't affect what this property returns.
				return true;
			}
		}

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			base.LoadXml(node, language);

            // The XPath is relative and has no prefix, so only direct children with exactly that
            // name are loaded, and other children are ignored.
            foreach (XmlNode child in node.SelectNodes(this.ChildNodeName))
			{
				AddArea(LoadChild(child, language));
			}
		}

        internal override void Build(MenuLanguage language)
        {
            base.Build(language);
            
            foreach(ScreenLayoutArea area in Areas)
            {
                area.Build(language);
            }
        }

		public override void Dispose()
		{
			foreach (ScreenLayoutArea area in Areas)
				area.Dispose();

			// Clearing after disposal means later enumeration of Areas no longer reaches the
			// disposed areas.
			areas.Clear();
			
			base.Dispose();
		}

        public ICollection<ScreenLayoutArea> GetAreas(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            List<ScreenLayoutArea> setDefinitions = new List<ScreenLayoutArea>(Areas.Count);
            foreach (ScreenLayoutArea area in Areas)
            {
                // Unresolved references become null entries, so positions stay aligned with Areas.
                setDefinitions.Add((ScreenLayoutArea)ScreenLayoutSection.FindBestSectionDefinition(area, currentMenuLayoutPlugin, screenGroup, screenIndex));
            }
            return setDefinitions;
        }
	}
}
