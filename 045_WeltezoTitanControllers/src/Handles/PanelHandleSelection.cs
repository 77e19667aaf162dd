/*
 * Lets a handle selection be toggled by group name and item indexes instead of handle objects. The
 * stored handle controller turns each index into a handle before the base toggle runs.
 */
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.Handles
{
    public class PanelHandleSelection<THandle> : TitanHandleSelection<THandle, int> where THandle : Handle,ITitanItemHandle
    {
        private HandleController handleController;
        protected HandleController Handles
        {
            get
            {
                return this.handleController;
            }
            set
            {
                this.handleController = value;
            }
        }

        public PanelHandleSelection(HandleController controller)
        {
            this.Handles = controller;
        }

        internal PanelHandleSelection(HandleController controller, PanelHandleSelection<THandle> source)
            : base(source)
        {
            this.Handles = controller;
        }

        public virtual void Toggle(string group, IEnumerable<int> indexes)
        {
            // Uses the page the controller currently holds for the group, then delegates to the
            // page-specific overload.
            this.Toggle(group, this.Handles[group].Page, indexes);
        }

        public virtual void Toggle(string group, int page, IEnumerable<int> indexes)
        {
            // Drops indexes whose lookup gives null or a handle of another type, so the base
            // toggle only receives THandle instances.
            this.Toggle(indexes.Select(i => this.Handles.GetHandle(group, page, i) as THandle).Where(p => p != null));
        }
    }
}
