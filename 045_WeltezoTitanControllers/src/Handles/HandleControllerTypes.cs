/*
 * Shared event-argument, paging and handle-map types for the handle controller, plus an extension
 * that picks which halo colour to draw. Handle events carry the handle in a settable property, and
 * release events add whether the release ended a move. GetDisplayHalo accepts a colour only when
 * its alpha is exactly 1.0, so a partly transparent colour counts as unset. The Titan handle maps
 * only fix the id key to int for handles that are Titan items.
 */
using System;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Acw;

using Weltezo.Titan.Controllers.Session;


namespace Weltezo.Titan.Controllers.Handles
{
/// <summary>
/// Carries the handle an event concerns; the property is settable, so a handler can replace it
/// before later handlers see it.
/// </summary>
public class HandleEventArgs : EventArgs
	{
		private Handle handle;
		
        public HandleEventArgs(Handle handle)
        {
            this.Handle = handle;
        }

		public Handle Handle
		{
			get
            {
				return this.handle;
			}
			set
            {
				this.handle = value;
			}
		}
	}
    /// <summary>
    /// HandleReleasedEventArgs extends HandleEventArgs to include information about whether the release ended a move
    /// </summary>
    /// <remarks>
    /// <see cref="HandleEventArgs">HandleEventArgs</see> 
    /// </remarks>
    public class HandleReleasedEventArgs : HandleEventArgs
    {

        private bool isMove;

        public HandleReleasedEventArgs(Handle handle, bool move):base(handle)
        {
            IsMove = move;
        }

        public bool IsMove
        {
			get
            {
				return this.isMove;
			}
			set
            {
				this.isMove = value;
			}
        }
    }
    
    /// <summary>
    /// HandleWorldCopiedEventArgs Defines data for screen type for handle events between the source and destination worlds
    /// </summary>
    public class HandleWorldCopiedEventArgs : EventArgs
    {
        public string SourceId { get; set; }

        public string DestinationId { get; set; }
    }

    public class HandleGroupPageInfo
    {
        public HandleGroupPageInfo() { }

        /// <summary>
        /// Page index has no range check and defaults to 0.
        /// </summary>
        int pageIndex;

        public int PageIndex
        {
            get { return this.pageIndex; }
            set { this.pageIndex = value; }
        }

        string pageLegend;

        public string PageLegend
        {
            get { return this.pageLegend; }
            // A null legend is stored as an empty string, so readers never get null back from
            // PageLegend.
            set { if (value == null) { this.pageLegend = string.Empty; } else { this.pageLegend = value; } }
        }
    }

    /// <summary>
    /// Generic event arguments wrapping one settable value of any type.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        private T data;

        public EventArgs(T data)
        {
            this.data = data;
        }

        public T Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
    }
}

namespace Weltezo.Titan.Controllers.Handles
{
    public static class HandleHaloExtensionMethods
    {
        /// <summary>
        /// Gets the halo colour to draw on Titan.
        /// </summary>
        /// <param name="customHalo">Custom halo colour (set by user).</param>
        /// <param name="systemHalo">System halo colour.</param>
        public static AcwColour GetDisplayHalo(this HandleHaloView haloView, AcwColour customHalo, AcwColour systemHalo)
        {
            // A colour counts as usable only when its alpha is exactly 1.0, and any other alpha
            // falls through to AcwColour.Empty.
            switch (haloView)
            {
            case HandleHaloView.Auto:
                {
                    // Auto prefers the user's custom colour over the system colour. For example, a
                    // custom alpha of 0.5 and a system alpha of 1.0 return the system colour, and
                    // if neither alpha is 1.0 the result is Empty.
                    if (customHalo.A == 1.0f)
                    {
                        return customHalo;
                    }
                    else if (systemHalo.A == 1.0f)
                    {
                        return systemHalo;
                    }
                    return AcwColour.Empty;
                }
            case HandleHaloView.Custom:
                {
                    return (customHalo.A == 1.0f) ? customHalo : AcwColour.Empty;
                }
            case HandleHaloView.System:
                {
                    return (systemHalo.A == 1.0f) ? systemHalo : AcwColour.Empty;
                }
            // None and any unlisted view value both draw no halo.
            case HandleHaloView.None:
            default:
                {
                    return AcwColour.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Handle map keyed by an int Titan id, for handle types that are also Titan items; all
    /// behaviour comes from the base map.
    /// </summary>
    public class TitanToHandleMap<T> : IdToHandleMap<int, T> where T : Handle, ITitanItemHandle
    {
        public TitanToHandleMap(HandleController controller)
            : base(controller)
        {
        }
    }

    /// <summary>
    /// Multi-map form of the Titan id map, with an int key; all behaviour comes from the base
    /// multi-map.
    /// </summary>
    public class TitanToHandleMultiMap<T>:IdToHandleMultiMap<int,T> where T:Handle,ITitanItemHandle
    {
        public TitanToHandleMultiMap(HandleController controller):base(controller)
        {
        }
    }
}
