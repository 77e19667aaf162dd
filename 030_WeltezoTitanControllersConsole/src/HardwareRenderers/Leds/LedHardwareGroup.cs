/*
 * Hardware group for LEDs, read from an ledGroup XML node. It supplies two factories the base
 * HardwareGroup calls. One builds an LED merger for an item index, bound to the group's Panel,
 * ItemClass and ItemGroup. The other builds LED input sockets whose connections write through
 * those mergers.
 */
using System;
using Weltezo.Titan.Controllers.Console.LedView;
using System.Xml;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds
{
    public class LedHardwareGroup : HardwareGroup
    {
        public const string NodeName = "ledGroup";

        public LedHardwareGroup()
        {

        }
        
        public LedHardwareGroup(XmlNode node)
            : base(node)
        {
        }

        #region Properties
        public override string XmlNodeName
        {
            get
            {
                return NodeName;
            }
        }
        #endregion

        protected override HardwareOutputConnectionMerger CreateMerger(int index)
        {
            return new LedOutputConnectionMerger(Panel, ItemClass, ItemGroup, index);
        }

        protected override InputSocket CreateSocket(HardwareGroup parent, XmlNode xml)
        {
            return new LedInputSocket(parent, xml);
        }

        #region Socket
        /// <summary>
        /// An input socket that provide LED hardware outputs for a handle.
        /// </summary>
        public class LedInputSocket : HardwareGroup.InputSocket
        {
            public LedInputSocket(HardwareGroup parentGroup)
                : base(parentGroup)
            {
            }

            public LedInputSocket(HardwareGroup parentGroup, XmlNode node)
                : base(parentGroup, node)
            {
            }

            /// <summary>
            /// return an output  that connects to an LED.
            /// </summary>
            public override HardwareOutputConnection GetRenderer(int index)
            {
                // Each call wraps the merger that ParentGroup.GetMerge returns for the index in a
                // new LedOutputConnection tagged with this socket, so writes go through that
                // merger at this socket's Priority.
                return new LedOutputConnection(ParentGroup.GetMerge(index), this);
            }
        }
        #endregion
    }
}
