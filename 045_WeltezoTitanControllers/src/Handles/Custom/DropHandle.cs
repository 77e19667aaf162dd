/*
 * Defines the Drop handle kind on top of PendingHandle. Its constructors only forward a group,
 * page and index to the base. It supplies a fixed name, description, XML node name and handle
 * path.
 */
using System;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class DropHandle:PendingHandle
    {
        public const string XmlNodeName="dropHandle";

        public DropHandle(String group, int page, int index): base(group, page, index)
        {
        }
        public DropHandle(HandleGroup group, int index): base(group, index)
        {
        }
        /// <summary>
        /// Only the source's group, page and index reach the base constructor, so no other state of
        /// the source handle is passed on.
        /// </summary>
        public DropHandle(Handle source) : base(source.Group, source.Page, source.Index)
        {

        }

        public override string HandleName
        {
            get { return "Drop"; }
        }
        protected override string BuildHandlePath()
        {
             // Assigns HandlePath directly to "Handle.Drop" as a side effect and returns that same
             // string; no base path is prepended.
             HandlePath= "Handle." + HandleName;
            return HandlePath;

        }
        public override string Description
        {
            get
            {
                return "Drop Handle";
            }
        }
        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }
    }
}
