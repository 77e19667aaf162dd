using System;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Handle for a remembered camera position, addressed by titan id. The handle name
    /// "CaptureCameraPosition" is not the same as the XML node name "CaptureCameraPositionHandle".
    /// Keep both as they are, since paths and saved XML depend on them.
    /// </summary>
    public class CaptureCameraPositionHandle : GenericEntityHandle
    {
        /// <summary>
        /// Names of the handle
        /// </summary>
        private const string handleName = "CaptureCameraPosition";

        /// <summary>
        /// The xml node name
        /// </summary>
        public const string XmlNodeName = "CaptureCameraPositionHandle";

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected CaptureCameraPositionHandle()
            : base()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="handle"></param>
        public CaptureCameraPositionHandle(CaptureCameraPositionHandle handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Constructs a handle from a titan handle
        /// </summary>
        /// <param name="handle"></param>
        public CaptureCameraPositionHandle(AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        /// <summary>
        /// Constructs a handle that addresses an Id
        /// </summary>
        /// <param name="titanId"></param>
        public CaptureCameraPositionHandle(int titanId)
            : base(titanId)
        {
        }

        /// <summary>
        /// Constructs a handle that addresses a physical object
        /// </summary>
        /// <param name="titanId"></param>
        public CaptureCameraPositionHandle(int titanId, string group, int page, int index)
            : base(titanId, group, page, index)
        {
        }

        /// <summary>
        /// Returns the legend of the attached state info, or an empty string when no info is
        /// attached yet. shortLegend has no effect here.
        /// </summary>
        public override string GetDescription(bool shortLegend)
        {
            string name = string.Empty;

            // Both levels can be null. Info is null when the base info is some other type, and the
            // inner Info may not be filled yet.
            if (Info != null && Info.Info != null)
            {
                name = Info.Info.Legend;
            }

            return name;
        }

        /// <summary>
        /// The as cast yields null, not an exception, when the base info is not a
        /// CaptureCameraPositionStateInfo.
        /// </summary>
        public CaptureCameraPositionStateInfo Info
        {
            get { return base.Info as CaptureCameraPositionStateInfo; }
        }

        #region Handle Interface

        /// <summary>
        /// Provides the handle type
        /// </summary>
        /// <returns>Handle type</returns>
        override public String HandleName { get { return CaptureCameraPositionHandle.handleName; } }

        /// <summary>
        /// Builds the handle path from its variables
        /// </summary>
        /// <returns>Handle path string</returns>
        protected override string BuildHandlePath()
        {
            // Uses the private constant, not the virtual HandleName. For example, a base path "P"
            // gives "P.CaptureCameraPosition", even if a subclass overrides HandleName.
            return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        /// <summary>
        /// Provides the xln node name
        /// </summary>
        /// <returns>xml node name</returns>
        public override string VirtualXmlNodeName { get { return CaptureCameraPositionHandle.XmlNodeName; } }

        #endregion // Handle Interface
    }
}
