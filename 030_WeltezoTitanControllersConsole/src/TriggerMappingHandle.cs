using System;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// Expert controller handle to filter an entity. ( Effect, Cues, Chases, Palettes etc ).
    /// to only those in the valid filter Id path
	/// </summary>
    public class TriggerMappingHandle : GenericEntityHandle
    {
        /// <summary>
        /// This one value is both the HandleName and the last segment of the handle path, so
        /// changing it changes both.
        /// </summary>
        private const string handleName = "TriggerMapping";

        /// <summary>
        /// The Xml NodeName for the class type
		/// </summary>
        public const string XmlNodeName = "TriggerMappingHandle";

        /// <summary>
        /// Protected constructor required by Activator in ControllerHandleFactory. 
        /// </summary>
        protected TriggerMappingHandle()
        {
        }

        /// <summary>
        /// Create a Filter Handle specific group, set private ID. 
        /// </summary>
        /// <param name="filterId"></param>
        public TriggerMappingHandle(int filterId)
            : base(filterId)
        {
        }

        /// <summary>
        /// Create a Filter Handle specific group, Set Private ID key. 
        /// </summary>
        /// <param name="filterId"></param>
        /// <param name="group"></param>
        /// <param name="page"></param>
        /// <param name="index"></param>
        public TriggerMappingHandle(int filterId, string group, int page, int index)
            : base(filterId, group, page, index)
        {
        }

        /// <summary>
        /// Copy constructor used by End User Scripting Specification
        /// </summary>
        /// <param name="handle"></param>
        public TriggerMappingHandle(TriggerMappingHandle handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Construct a new handle given an existing handle, used by Escape Key. 
        /// </summary>
        /// <param name="handle">The handle to adopt</param>
        /// <param name="controller">Live Controller instance to connect to</param>
        public TriggerMappingHandle(Weltezo.Acw.Titan.Handles.AcwHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }

        /// <summary>
        /// The connected info instance, this overrides GenericHandle Info and narrows it to TriggerMappingStateInfo type.
        /// </summary>
        public TriggerMappingStateInfo Info
        {
            // The "as" cast gives null when the base Info is missing or of another type, so
            // callers must check for null.
            get { return base.Info as TriggerMappingStateInfo; }
        }

        /// <summary>
        /// The Handle Name of this Controller Handle.
        /// </summary>
        public override string HandleName
        {
            get { return handleName; }
        }

        /// <summary>
        /// Builds the handle path for this handle type. 
        /// </summary>
        /// <returns></returns>
        protected override string BuildHandlePath()
        {
            // Appends this handle's name as the last dot-separated segment of the base path. For
            // example, a base path of "Console.Entity" becomes "Console.Entity.TriggerMapping".
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        /// <summary>
        /// The XmlNodeName for this handle type.
        /// </summary>
        public override string VirtualXmlNodeName
        {
            // This is deliberately not the same as handleName; the XML node name carries the
            // "Handle" suffix.
            get { return XmlNodeName; }
        }

        /// <summary>
        /// Get the filter IdKey from the titan handle. 
        /// </summary>
        public int FilterId
        {
            get
            {
                // There is no separate filter field; this returns the base TitanId.
                return TitanId;
            }
        }

    }

}
