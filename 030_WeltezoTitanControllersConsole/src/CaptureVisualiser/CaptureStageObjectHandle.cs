using System;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;

using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    /// <summary>
    /// Base for handles that address one stage object on one layer. Subclasses supply the type id
    /// and the names that end their handle path.
    /// </summary>
    public abstract class CaptureStageObjectHandle : Handle
    {
        /// <summary>
        /// The stage object Type Id
        /// </summary>
        public abstract string StageObjectTypeId { get; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected CaptureStageObjectHandle()
            : base()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="handle"></param>
        public CaptureStageObjectHandle(CaptureStageObjectHandle handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Constructs a handle from a titan handle
        /// </summary>
        /// <param name="handle"></param>
        public CaptureStageObjectHandle(AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        /// <summary>
        /// Constructs a handle that addresses a stage object on a layer
        /// </summary>
        /// <param name="stageObjectId"></param>
        /// <param name="layerId"></param>
        public CaptureStageObjectHandle(int stageObjectId, int layerId)
            : base("Unassigned", 0, 0)
        {
            // These two ids are kept on this class and are not passed to the base constructor.
            StageObjectId = stageObjectId;
            LayerId = layerId;
        }

        #region Handle Interface

        /// <summary>
        /// Builds the handle path from its variables
        /// </summary>
        /// <returns>Handle path string</returns>
        protected override string BuildHandlePath()
        {
            // Uses the virtual HandleName, so each subclass gets its own suffix. For example, a
            // box handle's path ends in ".CaptureBoxObjectHandle".
            return String.Format("{0}.{1}", base.BuildHandlePath(), this.HandleName);
        }

        /// <summary>
        /// Null when the base info is not a PhysicalInformationStateInfo.
        /// </summary>
        public PhysicalInformationStateInfo Info
        {
            get { return base.Info as PhysicalInformationStateInfo; }
        }

        #endregion // Handle Interface

        /// <summary>
        /// Gets the Stage Object Id of this handle object
        /// </summary>
        public int StageObjectId { get; protected set; }

        /// <summary>
        /// Layer of the addressed stage object. Only constructors and subclasses set it.
        /// </summary>
        public int LayerId { get; protected set; }
    }
}
