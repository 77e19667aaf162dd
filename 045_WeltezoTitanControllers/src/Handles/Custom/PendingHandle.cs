/*
 * Stands in for a handle slot with no item behind it. It keeps only group, page and index, exposes
 * no state info, and returns an empty legend, empty notes and an empty halo colour. It also
 * ignores info client registration and writes nothing when saved.
 */
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PendingHandle : Handle
    {
        public new const string XmlNodeName = "pendingHandle";

        public PendingHandle(string group, int page, int index) : base(group, page, index)
        {
        }

        public PendingHandle(HandleGroup group, int index) : base(@group, index)
        {
        }

        /// <summary>
        /// Copies only the source's group, page and index; the source's item, legend and other data
        /// are not carried over.
        /// </summary>
        public PendingHandle(Handle source) : base(source.Group, source.Page, source.Index)
        {
            
        }

        public PendingHandle(PendingHandle handle) : base(handle)
        {
        }

        public PendingHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }


        public override string HandleName => "Pending";

        /// <summary>
        /// Does not build on the base path: it always sets HandlePath to "Handle.Pending" and
        /// returns that value.
        /// </summary>
        protected override string BuildHandlePath()
        {
            HandlePath = "Handle." + HandleName;

            return HandlePath;
        }

        public override string Description => "Pending Handle";
        public override string GetDescription(bool shortLegend)
        {
            return Description;
        }

        /// <summary>
        /// Assignments are dropped, so the legend reads back empty whatever was set.
        /// </summary>
        public override string Legend
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public override string GetNotesDescription()
        {
            return Notes;
        }


        public override string Notes
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public override AcwColour GetHaloColour(HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        public override StateInfo Info
        {
            get { return null; }
        }

        public override void RegisterInfoClient(object client)
        {
        }

        public override void DeRegisterInfoClient(object client)
        {
        }

        /// <summary>
        /// Writes no XML at all, so a pending handle leaves nothing in the saved output.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }
    }
}
