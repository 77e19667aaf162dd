/*
 * Loads the pages of a paged layout area from XML. It creates one ScreenLayoutPage for each page
 * node and picks the section type from the node's first significant child. Each page is nested
 * under the owning area's containing page, so a page's visibility also depends on that containing
 * page. Build passes the language down to each page's content, and ForcePageChangedEvent lets
 * callers notify listeners again without changing page.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using System.Xml;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutPageCollection : PagedActionMenuItem
	{
		#region Members and Properties

		// The region that owns this page collection
		private ScreenLayoutArea parentArea;
		private MenuManager menuSystem;

		public ScreenLayoutPageCollection(ScreenLayoutArea owner)
		{
			this.OwningArea = owner;
            // The owner must be non-null, because its MenuSystem is read here and shared with
            // every section that the pages create.
            this.MenuSystem = this.OwningArea.MenuSystem;
		}
		#endregion

		#region Reference load

		protected override void LoadPage(string pageName, XmlNode node, MenuLanguage language)
		{
			// Find out what kind of node we have beneath this page.
			if (node.HasChildNodes)
			{
				XmlNode currentNode = node.FirstChild;
				// Comments, captions and caption values are skipped so that the first real child
				// decides the content type. A page whose children are all of those kinds is never
				// registered.
				while (currentNode != null && (currentNode.Name == "#comment" || currentNode.Name == "caption" || currentNode.Name == "captionValues"))
					currentNode = currentNode.NextSibling;

				if (currentNode != null)
				{
					ScreenLayoutPage page = new ScreenLayoutPage(OwningArea.ContainingPage);
					page.Collection = this;
					
                    // Element names are compared exactly, so a node named "Rows" does not match
                    // "rows" and falls through to the exception.
                    if (currentNode.Name == ScreenLayoutRowSet.XmlNodeName)
						page.Content = new ScreenLayoutRowSet(MenuSystem, currentNode, language, page);
					else if (currentNode.Name == ScreenLayoutColumnSet.XmlNodeName)
						page.Content = new ScreenLayoutColumnSet(MenuSystem, currentNode, language, page);
					else if (currentNode.Name == ScreenLayoutRegion.XmlNodeName)
						page.Content = new ScreenLayoutRegion(MenuSystem, currentNode, language, page);
                    else if (currentNode.Name == ScreenLayoutControl.XmlNodeName)
                        page.Content = new ScreenLayoutControl(MenuSystem, currentNode, language, page); 
                    else if (currentNode.Name == "stackRegion")
                        page.Content = new Stack.ScreenLayoutStackRegion(MenuSystem, currentNode, language, page); 
                    else if (currentNode.Name == ScreenLayoutScroll.XmlNodeName)
                        page.Content = new ScreenLayoutScroll(MenuSystem, currentNode, language, page);                         
                    else
                        throw new EllaLinException("Error loading layout XML, child of " + node.Name + " is " + currentNode.Name + " not a row set, column set, region, or scroll");

					// SetPage runs only after the content has been built, so a failure while
					// loading the content leaves the page unregistered.
					SetPage(pageName, page);
				}
			}
		}

		#endregion

        #region Property CurrentLayoutPage

        public ScreenLayoutPage CurrentLayoutPage
        {
            get { return CurrentPage as ScreenLayoutPage;  }
        }

        #endregion

        #region Property OwningArea

        public ScreenLayoutArea OwningArea 
		{
			get { return parentArea; }
			set { parentArea = value; }
		}

		#endregion

        #region Force Page Change

        public void ForcePageChangedEvent()
        {
            PageChangedEventArgs eventArgs = new PageChangedEventArgs();
            // The old and new page are the same object, so listeners get a change notification
            // that lets them refresh without any page switch.
            eventArgs.OldPage = this.CurrentPage;
            eventArgs.NewPage = this.CurrentPage;
            OnPageChanged(eventArgs);
        }

        #endregion

        #region Menu System

        public MenuManager MenuSystem
        {
            get { return menuSystem; }
            set { menuSystem = value; }
        }

        #endregion

        #region Building the layout
        
        internal void Build(MenuLanguage language)
        {
            // Build every paged object
            foreach (ScreenLayoutPage page in AllContents)
            {
                // Every page that LoadPage registers has Content assigned, because an unknown node
                // name throws before SetPage is called.
                page.Content.Build(language);
            }
        }

        #endregion
    }    
}
