using System;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Handle for a box stage object. It adds only its names and type id. Through the base
    /// BuildHandlePath, its path ends in ".CaptureBoxObjectHandle", while its stage object type id
    /// is "PhysicalBox".
    /// </summary>
    public class CaptureBoxObjectHandle : CaptureStageObjectHandle
    {
        /// <summary>
        /// Names of the handle
        /// </summary>
        private const string handleName = "CaptureBoxObjectHandle";

        /// <summary>
        /// The xml node name
        /// </summary>
        public const string XmlNodeName = "CaptureBoxObjectHandle";

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected CaptureBoxObjectHandle()
            : base()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="handle"></param>
        public CaptureBoxObjectHandle(CaptureBoxObjectHandle handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Constructs a handle from a titan handle
        /// </summary>
        /// <param name="handle"></param>
        public CaptureBoxObjectHandle(AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        /// <summary>
        /// Constructs a handle that addresses a stage object on a layer
        /// </summary>
        /// <param name="stageObjectId"></param>
        /// <param name="layerId"></param>
        public CaptureBoxObjectHandle(int stageObjectId, int layerId)
            : base(stageObjectId, layerId)
        {
        }

        #region Handle Interface

        /// <summary>
        /// Provides the handle type
        /// </summary>
        /// <returns>Handle type</returns>
        public override String HandleName { get { return CaptureBoxObjectHandle.handleName; } }

        /// <summary>
        /// Provides the xln node name
        /// </summary>
        /// <returns>xml node name</returns>
        public override string VirtualXmlNodeName { get { return CaptureBoxObjectHandle.XmlNodeName; } }

        #endregion // Handle Interface

        /// <summary>
        /// Reads CaptureBox.ItemTypeId rather than repeating the string, so the handle and the box
        /// class always report the same type. Changing that constant changes what this handle
        /// matches.
        /// </summary>
        public override string StageObjectTypeId
        {
            get { return CaptureBox.ItemTypeId; }
        }
    }
}
