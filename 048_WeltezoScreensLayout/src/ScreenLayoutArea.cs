/*
 * Base for layout sections that hold pages. It owns a page collection, exposes the current page's
 * content and Guid, and raises LayoutChanged whenever the collection reports a page change.
 * Parsing loads the pages, builds a default page from the node itself when there are no page
 * children, and then forces a page-changed event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.ComponentModel;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;

namespace Weltezo.Screens.Layout
{
	/// <summary>
	/// Base calls for layouts that contain pages
	/// </summary>
	public abstract class ScreenLayoutArea : ScreenLayoutSection
	{
		ScreenLayoutPageCollection pageCollection;
		EventHandlerList layoutEvents = new EventHandlerList();

		// Events
		protected const string LayoutChangedEventId = "LayoutChanged";

		protected ScreenLayoutArea() : base()
		{
			
		}

		public ScreenLayoutArea(MenuManager menuSystem, XmlNode node, MenuLanguage language, ScreenLayoutPage page)
			: base(menuSystem, node, language, page)
		{

		}

		/// <summary>
		/// Creates and hooks up the page collection before base initialisation runs.
		/// </summary>
		protected override void Initialise()
		{
			pageCollection = new ScreenLayoutPageCollection(this);

			pageCollection.PageChanged += new EventHandler<PageChangedEventArgs>(pageCollection_PageChanged);

			base.Initialise();
		}

		void pageCollection_PageChanged(object sender, PageChangedEventArgs e)
		{
			OnLayoutChanged();
		}

		private EventHandlerList LayoutEvents
		{
			get
			{
				return layoutEvents;
			}

			set
			{
				layoutEvents = value;
			}
		}

		#region Layout Events

		public event EventHandler LayoutChanged
		{
			add { LayoutEvents.AddHandler(LayoutChangedEventId, value); }
			remove { LayoutEvents.RemoveHandler(LayoutChangedEventId, value); }
		}

		protected virtual void OnLayoutChanged()
		{
			// Handlers are kept in an EventHandlerList under LayoutChangedEventId; when none are
			// registered, nothing is raised.
			EventHandler e = LayoutEvents[LayoutChangedEventId] as EventHandler;

			if (e != null)
			{
				e(this, EventArgs.Empty);
			}
		}

		#endregion

		/// <summary>
		/// Null when the collection has no valid current page.
		/// </summary>
		protected ScreenLayoutSection Content
		{
			get 
			{
				if(PageCollection.CurrentPageIsValid)
				{
					return PageCollection.CurrentLayoutPage.Content;
				}

				return null;
			}
        }

		/// <summary>
		/// Returns the content of every page in collection order as a new list. Each page must be a
		/// ScreenLayoutPage for the cast to succeed.
		/// </summary>
		public ICollection<ScreenLayoutSection> GetAllContents()
		{
			List<ScreenLayoutSection> output = new List<ScreenLayoutSection>(PageCollection.Pages.Count);

			foreach (string name in PageCollection.Pages)
			{
				output.Add(((ScreenLayoutPage)PageCollection.GetPage(name)).Content);
			}

			return output;
		}

		public ScreenLayoutSection GetContents(LayoutMenuExtension currentMenuLayoutPlugin, string screenGroup, int screenIndex)
		{
			return FindBestSectionDefinition(Content, currentMenuLayoutPlugin, screenGroup, screenIndex);
		}

		/// <summary>
		/// Uses the current page's Guid when a valid page exists, so the Guid follows page changes;
		/// otherwise the section's own.
		/// </summary>
		public override Guid Guid
		{
			get
			{
				if (PageCollection.CurrentPageIsValid)
				{
					return PageCollection.CurrentLayoutPage.Guid;
				}

				return base.Guid;
			}
		}

		public ScreenLayoutPageCollection PageCollection
		{
			get
			{
				return pageCollection;
			}

			protected set
			{
				pageCollection = value;
			}
		}

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			base.LoadXml(node, language);

			PageCollection.LoadXml(node, language);

			if (node.SelectNodes("page").Count < 1)
			{
				PageCollection.LoadDefaultPage(node, language);
			}

			PageCollection.ForcePageChangedEvent();
		}

		internal override void Build(MenuLanguage language)
		{
			base.Build(language);

			PageCollection.Build(language);	
		}

		public override void Dispose()
		{
			base.Dispose();

			LayoutEvents.Dispose();
			// Unsubscribing with a new delegate works because delegates compare equal by target
			// and method.
			PageCollection.PageChanged -= new EventHandler<PageChangedEventArgs>(pageCollection_PageChanged);
			PageCollection.Dispose();
		}
	}
}
