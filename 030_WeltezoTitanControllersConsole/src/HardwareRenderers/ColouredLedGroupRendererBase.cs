/*
 * Base for renderers that drive a group of LED outputs from the property bag of a renderer
 * description. The constructor asks the input socket for one LED connection per hardware item and
 * then attaches the description's Properties. The Properties setter hooks ChildValueChanged, so
 * both the attachment itself and any later change call the derived OnPropertiesChanged. Derived
 * classes then push colours and flash states through the collected connections in UpdateStateInfo.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    public abstract class ColouredLedGroupRendererBase : IDisposable
    {
        public ColouredLedGroupRendererBase(HardwareGroup.InputSocket outputSocket, HardwareRendererDescription renderer)
        {
            int p = renderer.HardwareItemCount;

            OutputRenderer = outputSocket;

            for (int i = 0; i < p; i++)
            {
                // The cast requires the socket to hand out LedOutputConnection objects, as
                // LedInputSocket does; any other connection type throws InvalidCastException.
                Leds.LedOutputConnection l = (Leds.LedOutputConnection)OutputRenderer.GetRenderer(i);
                ledOutputs.Add(l);
            }

            // This is assigned after the loop because the setter calls OnPropertiesChanged
            // straight away, and derived classes read ledOutputs there. It runs before the derived
            // constructor body.
            Properties = renderer.Properties;
        }

        /// <summary>
        /// The Set of children renderers to manage. These manage individual LEDs to display information to the user.
        /// </summary>
        protected List<Leds.LedOutputConnection> ledOutputs = new List<Leds.LedOutputConnection>(4);
        
        private HardwareGroup.InputSocket output;
        /// <summary>
        /// The Renderer context we are handling.
        /// </summary>
        protected HardwareGroup.InputSocket OutputRenderer
        {
            get { return output; }
            set { output = value; }
        }
        
        private ActionParameterDictionary properties;
        /// <summary>
        /// The parameters for the renderer.
        /// </summary>
        protected ActionParameterDictionary Properties
        {
            get { return properties; }
            private set
            {
                if (properties != value && properties != null)
                {
                    properties.ChildValueChanged -= properties_ChildValueChanged;
                }

                properties = value;

                if (properties != null)
                {
                    properties.ChildValueChanged += properties_ChildValueChanged;
                    OnPropertiesChanged();
                }
            }
        }

        #region Events
        private void properties_ChildValueChanged(object sender, ActionParameterChangedEventArgs e)
        {
            OnPropertiesChanged();
        }

        /// <summary>
        /// Called when the Properties object has been changed.
        /// </summary>
        protected abstract void OnPropertiesChanged();
        #endregion

        public abstract void UpdateStateInfo();

        #region IDisposable Members

        public virtual void Dispose()
        {
            // Setting null unhooks the change handler and does not call OnPropertiesChanged.
            Properties = null;
        }
        #endregion
    }
}
