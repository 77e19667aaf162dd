using System;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// This is the class for sending state information properties about the a Filter to the Client .
    /// The AppData is the root node. It is a wrapped return back through ACW to the
    /// client Controller.  It is not instantiated by the
    /// client and is mapped from the incoming ACW state XML, and will be in the
    /// client assembly.
    /// </summary>
    public class TriggerMappingStateInfo : GenericEntityStateInfo
    {
        /// <summary>
        /// This type adds nothing to its base, and exists so the handle's Info property can cast to
        /// a distinct type.
        /// </summary>
        public TriggerMappingStateInfo()
        {
        }
    }
}
