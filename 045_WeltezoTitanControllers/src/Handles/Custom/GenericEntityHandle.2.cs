/*
 * Base for handles that point at one Titan entity by integer id, with a typed Info view.
 */
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public abstract class GenericEntityHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
    {
        protected GenericEntityHandle()
        {
        }

        /// <summary>
        /// The single-id form places the handle in the "Unassigned" group. The four-argument form
        /// passes group, page and index to Handle.
        /// </summary>
        public GenericEntityHandle(int titanId)
        {
            TitanId = titanId;
            Group = "Unassigned";
        }

        public GenericEntityHandle(int titanId, string group, int page, int index)
            : base(group, page, index)
        {
            TitanId = titanId;
        }

        public int TitanId { get; set; }

        public new GenericEntityStateInfo Info
        {
            get
            {
                return base.Info as GenericEntityStateInfo;
            }
        }
    }
}
