/*
 * Turns menu scroll actions into ScrollRequest objects for whichever IScrollable currently has
 * focus. The constructor registers the instance with an ActionProvider, and the attributed methods
 * and the ScrollLock property are exposed to the menu system under the given names. When there is
 * no focus, every action does nothing.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Layout.Scrolling
{
	[MenuProvider("Windows.Scrolling")]
	public class ScrollManager
	{
		private IScrollable focus;
		
		/// <summary>
		/// The actionProvider field initializer has already run before this constructor body, so
		/// the provider exists when registration happens.
		/// </summary>
		public ScrollManager()
		{
			actionProvider.RegisterProvider(this);
		}
		
		protected ActionProvider actionProvider = new ActionProvider();
		
		/// <summary>
		/// Backs the ScrollLock property with default false. This class stores the value but never
		/// reads it when scrolling.
		/// </summary>
		[MenuProperty("ScrollLock", false)]
		private readonly MenuProperty<bool> scrollLock = new MenuProperty<bool>(false);
		
		public IScrollable Focus {
			get {
				return focus;
			}
			protected set {
				focus = value;
			}
		}
		
		/// <summary>
		/// Later actions go to this item. Setting it to null turns every scroll action into a
		/// no-op.
		/// </summary>
		public void SetFocus(IScrollable focusItem)
		{
			Focus = focusItem;
		}
		
		[MenuAction("Vertical.Scroll", typeof(IntHandler))]
		public void VerticalScroll(int value)
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.Scroll, value));
		}

		[MenuAction("Vertical.LineUp", typeof(VoidHandler))]
		public void VerticalLineUp()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.LineUp, 0));
		}

		[MenuAction("Vertical.LineDown", typeof(VoidHandler))]
		public void VerticalLineDown()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.LineDown, 0));
		}

		[MenuAction("Vertical.PageUp", typeof(VoidHandler))]
		public void VerticalPageUp()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.PageUp, 0));
		}

		[MenuAction("Vertical.PageDown", typeof(VoidHandler))]
		public void VerticalPageDown()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.PageDown, 0));
		}

		[MenuAction("Horizontal.Scroll", typeof(IntHandler))]
		public void HorizontalScroll(int value)
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.Scroll, value));
		}
		
		[MenuAction("Horizontal.LineUp", typeof(VoidHandler))]
		public void HorizontalLineUp()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.LineUp, 0));
		}

		[MenuAction("Horizontal.LineDown", typeof(VoidHandler))]
		public void HorizontalLineDown()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.LineDown, 0));
		}

		[MenuAction("Horizontal.PageUp", typeof(VoidHandler))]
		public void HorizontalPageUp()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.PageUp, 0));
		}

		[MenuAction("Horizontal.PageDown", typeof(VoidHandler))]
		public void HorizontalPageDown()
		{
			if (Focus != null)
				Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.PageDown, 0));
		}
		
		public bool ScrollLock {
			get {
				return scrollLock.Value;
			}
			set {
				scrollLock.Value = value;
			}
		}
	}
	
	/// <summary>
	/// Describes one scroll step: a direction, a kind of movement and an amount. Count is a float,
	/// and the int values from ScrollManager convert to it implicitly.
	/// </summary>
	public class ScrollRequest : EventArgs
	{
		public ScrollRequest(Directions direction, Behaviour scroll, float count)
		{
			Direction = direction;
			Scroll = scroll;
			Count = count;
		}
		
		public enum Directions
		{
			Vertical,
			Horizontal,
			Zoom
		}
		
		public enum Behaviour
		{
			AbsoluteScroll,
			Scroll,
			LineUp,
    		LineDown,
    		PageUp,
    		PageDown,
    		Start,
    		End
		}
		
	    public Directions Direction {get;set;}
	    public Behaviour Scroll{get;set;}
	    public float Count{get;set;}
	}

}
