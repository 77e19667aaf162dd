/*
 * Base class for every node of a screen layout tree. It checks the XML element name, reads the id,
 * screen group, screen index, caption and row and column spans, and decides whether the node
 * defines content or refers elsewhere. The constructor sets the menu system and containing page
 * first and then calls the virtual LoadXml, so subclass overrides run during base construction.
 * FindBestSectionDefinition turns a section that carries a user id into the definition the layout
 * plugin picks for a screen group and index. Build and Dispose are hooks that sets and controls
 * extend.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Providers;
using System.Linq;

namespace Weltezo.Screens.Layout
{
	public abstract class ScreenLayoutSection : ActionEventsBase, IDisposable
	{
        /// <summary>
        /// This id is reported until the XML supplies an id attribute, and HasUserId tells a real
        /// id apart from it.
        /// </summary>
        public const string NullSectionId = "__NoUserIdDefined__";
		/// <summary>
		/// The screen index is kept at this value when the XML has no usable screenIndex attribute.
		/// </summary>
		public const int NullScreenIndex = -1;

        private string id = NullSectionId;
        private bool userId;
        private Guid guid;
        private bool definition;
        private string screenGroup;
        private int screenIndex = NullScreenIndex;
		private ScreenLayoutPage page;
        private MenuCaption caption;
        private string definingMenuId;
		private MenuManager menuSystem;

		protected ScreenLayoutSection()
        {
            Initialise();
        }

		public ScreenLayoutSection(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: this()
		{
			// MenuSystem must be set before LoadXml, which reads its PluginManager to build the
			// caption.
			this.MenuSystem = menuSystem;
            Initialise();
			this.ContainingPage = page;
			LoadXml(node, language);
		}
        #region Initialise
        /// <summary>
        /// Initialised the class
        /// </summary>
        protected virtual void Initialise() { }
        #endregion

        protected abstract ScreenLayoutSection New();

        public override string Id
		{
			get { return id; }
			set { id = value; }
		}

		public bool HasUserId
		{
			get { return userId; }
			private set { userId = value; }
		}

		public virtual Guid Guid
		{
			get { return guid; }
			private set { guid = value; }
		}

        public abstract string VirtualXmlNodeName
        {
            get;
        }

		public virtual bool Definition
		{
			get { return definition; }
			protected set { definition = value; }
		}

        public string ScreenGroup
        {
            get { return screenGroup; }
            protected set { screenGroup = value; }
        }

        public int ScreenIndex
        {
            get { return screenIndex; }
            protected set { screenIndex = value; }
        }

        public ScreenLayoutPage ContainingPage
		{
			get { return page; }
			set { page = value; }
		}

        public bool Visible
        {
            get { return ContainingPage == null || ContainingPage.Visible; }
        }

		public MenuCaption Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
            // Check the node is as expected
            if (node.Name != this.VirtualXmlNodeName)
            {
                throw new EllaLinException("Error parsing screen layout XML: Attempt to load a layout section node with an inconsistent name. Expecting " + this.VirtualXmlNodeName + " from " + node.OuterXml);
            }
			XmlNode idNode = node.SelectSingleNode("@id");
			if (idNode != null)
			{
				Id = idNode.Value;
				// FindBestSectionDefinition resolves a section that has a user id through the
				// plugin. A section without one is used as it is.
				HasUserId = true;
			}

			// Each load assigns a new Guid, so Guid is Guid.Empty until LoadXml runs.
			Guid = Guid.NewGuid();
			// Any child node counts here, so an element that holds only a comment is still treated
			// as a definition. Sets override Definition to true, and links reset it to false after
			// loading.
			Definition = node.ChildNodes.Count > 0;

			LoadScreenGroup(node);

			XmlNode screenIndexAttrib = node.SelectSingleNode("@screenIndex");
			if (screenIndexAttrib != null)
			{
				int index;
                // A non-numeric value such as "two" is ignored, and the index stays at
                // NullScreenIndex.
                if(int.TryParse(screenIndexAttrib.Value, out index))
                {
                    ScreenIndex = index;
                }
			}


			Caption = new MenuCaption(node, language, null, MenuSystem.PluginManager);

			int spanValue;
			XmlNode attribValue = node.SelectSingleNode("@columnSpan");
			// A missing or non-integer span falls back to 1: columnSpan="3" gives 3, and
			// columnSpan="wide" gives 1.
			if (attribValue != null && int.TryParse(attribValue.Value, out spanValue))
				ColumnSpan = spanValue;
			else
				ColumnSpan = 1;

			attribValue = node.SelectSingleNode("@rowSpan");
			if (attribValue != null && int.TryParse(attribValue.Value, out spanValue))
				RowSpan = spanValue;
			else
				RowSpan = 1;

			// The base load runs last, after this section's own attributes have been set.
			base.LoadXml(node, language);
		}

        internal virtual void Build( MenuLanguage language)
        {
        }

		public int ColumnSpan
		{
			get;
			set;
		}

		public int RowSpan
		{
			get;
			set;
		}

		/// <summary>
		/// This is virtual so that subclasses can read the screen group differently. When the
		/// attribute is absent, ScreenGroup stays null.
		/// </summary>
		protected virtual void LoadScreenGroup(XmlNode node)
		{
			XmlNode screenGroupAttrib = node.SelectSingleNode("@screenGroup");
			if (screenGroupAttrib != null)
				ScreenGroup = screenGroupAttrib.Value;
		}

        public string DefiningMenuId
		{
			get { return definingMenuId; }
			set { definingMenuId = value; }
		}

        /// <summary>
        /// This function is designed to check HasUserId of the passing section and run through the chain of
        /// references to find the best match. The best match being the screengroup and screenindex value in except for
        /// the final definition which may have differenet group on index if that is what the Definition was selected for.
        /// </summary>
        public static ScreenLayoutSection FindBestSectionDefinition(ScreenLayoutSection referenceSection, LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
        {
            ScreenLayoutSection layoutDefinition = null;

            if (referenceSection != null)
            {
                // A section without a user id is its own definition and needs no lookup.
                if (!referenceSection.HasUserId)
                { 
                    layoutDefinition = referenceSection;
                }
                else
                { 
                    Stack<ScreenLayoutSection> layoutJourney = new Stack<ScreenLayoutSection>();
                    layoutDefinition = currentMenuLayoutPlugin.FindScreenSectionReferencesAndDefintion(referenceSection, screenGroup, screenIndex, layoutJourney);
                }

                // An unresolved reference is logged as a warning rather than thrown, and null is
                // returned, so callers must handle null. A null referenceSection also returns
                // null, but without logging.
                if (layoutDefinition == null)
                {
                    ExceptionManager.LogException(new EllaLinException("Couldn't reslove reference. Looking for " + referenceSection.Id), TraceEventType.Warning);
                }
            }
            return layoutDefinition;
        }
        #region IDisposable Overrides

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        public MenuManager MenuSystem
        {
            get { return menuSystem; }
            set { menuSystem = value; }
        }
    }
}
