using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// A handle selection who's titan item handles are PanelItemHandles, and thus have both a titan item id and a panel location (group, page, index)
    /// </summary>
    /// <typeparam name="THandle">The type of fixture handle</typeparam>
    public class PanelHandleSelection<THandle> : TitanHandleSelection<THandle, int>
        where THandle : Handle, ITitanItemHandle
    {
        public PanelHandleSelection(HandleController controller)
        {
            // The controller is used to resolve group, page and index to handles, so it must not
            // be null before Toggle is called.
            this.Handles = controller;
        }

        internal PanelHandleSelection(HandleController controller, PanelHandleSelection<THandle> source) : base (source)
        {
            this.Handles = controller;
        }

        protected HandleController Handles { get; set; }

        public virtual void Toggle(string group, IEnumerable<int> indexes)
        {
            // Uses the page the group currently shows, read at the time of the call.
            this.Toggle(group, this.Handles[group].Page, indexes);
        }

        public virtual void Toggle(string group, int page, IEnumerable<int> indexes)
        {
            //get the desired handles from the handle controller
            var handlesToToggle = indexes.Select(i => this.Handles.GetHandle(group, page, i) as THandle).Where(p => p != null);
            // Indexes with no handle, or whose handle is not a THandle, are dropped instead of
            // failing.
            this.Toggle(handlesToToggle);
        }
    }
}
