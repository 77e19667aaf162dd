/*
 * Handle for a pixel map effect identified by its Titan id. A new handle starts in the
 * "Unassigned" group, its path is the base path with "PixelMapEffect" appended, and Info is the
 * base info cast to the pixel map effect state type.
 */
using System;
using Weltezo.Acw.Controllers;
using Weltezo.General.Handles;
using Weltezo.Titan.Controllers.Singletons;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// Pixel Effect handle
    /// </summary>
    public class PixelMapEffectHandle : Handle, ITitanItemHandle, ITitanItemHandle<Int32>
    {
        public const string XmlNodeName = "PixelMapEffectHandle";
        /// <summary>
        /// Uses an as cast, so it returns null when the base info holds a different type.
        /// </summary>
        public new PixelMapEffectStateInfo Info { get { return base.Info as PixelMapEffectStateInfo; } }

        const string handleName = "PixelMapEffect";

        protected PixelMapEffectHandle() { }

        public PixelMapEffectHandle(Int32 effectId) {
            this.TitanId = effectId;
            // Every handle built from an id starts in this group.
            this.Group = "Unassigned";
        }

        #region Implementation of ITitanItemHandle
        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }
        #endregion

        #region Virtual Node Information
        /// <summary>
        /// Gets the name of the XML node storing this hanlde within a handle list.
        /// </summary>
        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }
        #endregion


        #region ITitanItemHandle<int> Members

        /// <summary>
        /// Set by the id constructor; only this class and subclasses can change it.
        /// </summary>
        public int TitanId { get; protected set; }

        #endregion
    }
}
