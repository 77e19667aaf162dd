/*
 * Represents one page of a screen layout, linked to an owning page collection, a content section
 * and an optional containing page. Each instance's backing Guid starts as a new random value. A
 * page is visible only if it is its collection's current page and every containing page above it
 * is also visible. A page with no collection always counts as visible. Disposing a page disposes
 * its content first and then the base page.
 */
using System;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Layout
{
    public class ScreenLayoutPage : ActionMenuItemPage
    {
        /// <summary>
        /// Shared page created when the type is first used. It has no containing page and no
        /// collection, so it always reports itself visible.
        /// </summary>
        private static ScreenLayoutPage topPage = new ScreenLayoutPage(null);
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
            get { return topPage; }
        }

        public bool Visible
        {
            // For example, a page that is current in its collection is still not visible if its
            // containing page is not the current page of that page's own collection.
            get { return this.Collection == null || (this.Collection.CurrentPage == this && (this.ContainingPage == null || this.ContainingPage.Visible)); }
        }

        public ScreenLayoutPage ContainingPage
        {
            get { return containingPage; }
            set { containingPage = value; }
        }

        public override void Dispose()
        {
            // Content stays null until a section is assigned, so a page without content skips this
            // step.
            if (Content != null)
            {
                Content.Dispose();
            }
            base.Dispose();
        }
    }
}
