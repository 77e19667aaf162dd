using System;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    /// <summary>
    /// Renders the state of some kind of item onto an LED
    /// </summary>
    public class LedItemRenderer : IHardwareGroupRenderer
    {
        /// <summary>
        /// The current renderer for updating this output.
        /// </summary>
        private ColouredLedGroupRendererBase currentRenderer;

        /// <summary>
        /// The device output connection that this renderer will update.
        /// </summary>
        private HardwareGroup.InputSocket targetSocket;

        /// <summary>
        /// Creates the LED item renderer.
        /// </summary>
        /// <param name="socket">The output connection this view manages.</param>
        /// <param name="renderer">The description of how the output is rendered.</param>
        public LedItemRenderer(HardwareGroup.InputSocket socket, HardwareRendererDescription renderer)
        {
            // Order matters: CreateView reads both targetSocket and RendererDescription.
            targetSocket = socket;

            RendererDescription = renderer;

            CreateView();
        }

        public void CreateView()
        {
            // Unrecognised type names fall back to StaticColourRenderer rather than failing.
            switch (RendererDescription.Type)
            {
                case "StaticColourRenderer":
                    CurrentRenderer = new StaticColourRenderer(targetSocket, RendererDescription);
                    break;
                case "ShapeWheelRenderer":
                    CurrentRenderer = new Leds.ColourRenderers.ShapeWheelRenderer(targetSocket, RendererDescription);
                    break;
                default:
                    CurrentRenderer = new StaticColourRenderer(targetSocket, RendererDescription);
                    break;
            }
        }

        /// <summary>
        /// Reference to the current renderer so that we can inform it we need to dispose when appropriate.
        /// </summary>
        private ColouredLedGroupRendererBase CurrentRenderer
        {
            get { return currentRenderer;}
            // Replacing the renderer disposes the previous one, so at most one renderer is live
            // for this socket.
            set
            {
                if ( currentRenderer != null )
                {
                    // Dispose of the old view.
                    currentRenderer.Dispose();
                }

                currentRenderer = value;
            }
        }


        public ActionParameterDictionary Properties
        {
            get { return RendererDescription.Properties; }
        }

        /// <summary>
        /// <see cref="RendererDescription"/>
        /// </summary>
        private HardwareRendererDescription rendererDescription;

        /// <summary>
        /// The Renderer Description that defines what colours go where in this Renderer.
        /// </summary>
        public HardwareRendererDescription RendererDescription
        {
            get { 
                return rendererDescription;
            }
            // This renderer owns the description's page: a replaced description has its page
            // unsubscribed and disposed.
            set {
                if ( rendererDescription != null )
                {
                    rendererDescription.RendererPage.PageChanged -= RendererPage_PageChanged;

                    rendererDescription.RendererPage.Dispose();
                }

                rendererDescription = value;
                
                if ( rendererDescription != null )
                {
                    rendererDescription.RendererPage.PageChanged += RendererPage_PageChanged;
                }
            }
        }

        public void Dispose()
        {
            // The description is released first, which removes the page handler, so no page change
            // can build a new renderer after the current one is disposed.
            RendererDescription = null;

            CurrentRenderer = null;
        }

        /// <summary>
        /// A renderer page switch rebuilds the view, and the old renderer is disposed.
        /// </summary>
        private void RendererPage_PageChanged(object sender, PageChangedEventArgs e)
        {
            CreateView();
        }
    }
}
