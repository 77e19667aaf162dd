/*
 * Wraps one page of layout content inside a paged collection and works out whether that page is
 * currently shown. Visibility follows the chain of containing pages upward, and disposing a page
 * also disposes its content.
 */
using System;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout
{
	public class ScreenLayoutPage : ActionMenuItemPage
	{
		/// <summary>
		/// A shared root page that has no containing page.
		/// </summary>
		static private ScreenLayoutPage topPage = new ScreenLayoutPage(null);

		protected ScreenLayoutPageCollection collection;
		private ScreenLayoutSection content;
		private ScreenLayoutPage containingPage;
        private Guid guid = Guid.NewGuid();

		public ScreenLayoutPage(ScreenLayoutPage containingPage)
		{
			this.ContainingPage = containingPage;
		}

		public ScreenLayoutPageCollection Collection
		{
			get { return collection; }
			set { collection = value; }
		}

		public ScreenLayoutSection Content
		{
			get { return content; }
			set { content = value; }
		}

        public virtual Guid Guid
        {
            get { return guid; }
            private set { guid = value; }
        }

        public static ScreenLayoutPage TopPage
        {
            get
            {
                return topPage;
            }
        }

        public bool Visible
        {
            get
            {
                // A page outside any collection counts as visible. Otherwise it must be its
                // collection's current page, and every containing page above it must also be
                // visible. Example: a nested page that is current inside a containing page that is
                // not current returns false through the recursion.
                return Collection == null || (Collection.CurrentPage == this && (ContainingPage == null || ContainingPage.Visible));
            }
        }

		public ScreenLayoutPage ContainingPage
		{
			get { return containingPage; }
			set { containingPage = value; }
		}

		public override void Dispose()
		{
			if (Content != null)
				Content.Dispose();

			base.Dispose();
		}
	}
}
