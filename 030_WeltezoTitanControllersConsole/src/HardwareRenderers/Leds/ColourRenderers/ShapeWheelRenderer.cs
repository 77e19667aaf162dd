/*
 * Lights three LEDs of a group to show which shape parameter is selected. The choice is read from
 * the SelectedParameter entry of the renderer's properties each time they change.
 */
using System;
using System.Linq;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds.ColourRenderers
{
    public class ShapeWheelRenderer : ColouredLedGroupRendererBase
    {
        public ShapeWheelRenderer(HardwareGroup.InputSocket outputSocket, HardwareRendererDescription renderer)
            : base(outputSocket, renderer)
        {
        }

        public override void UpdateStateInfo()
        {
            // Every LED is set to the Static flash state first, so the colours set below show
            // steadily.
            foreach (LedOutputConnection l in ledOutputs)
            {
                // Set all to static
                l.SetState(LedState.FlashStates.Static);
            }

            // Speed gives items 0 and 1 red 255, green 0, blue 0, and item 2 red 255, green 165,
            // blue 0; Phase swaps the two. Any other value sets every channel to 255. First throws
            // if no connection has the given item index, so the group needs items 0 to 2.
            if(CurrentlySelectedParameter == ShapeEditor.ShapeParameters.Speed)
            {
                ledOutputs.First(l => l.HardwareItemIndex == 0).SetStaticLevel(new PanelLedColour(255, 255, 0, 0));
                ledOutputs.First(l => l.HardwareItemIndex == 1).SetStaticLevel(new PanelLedColour(255, 255, 0, 0));
                ledOutputs.First(l => l.HardwareItemIndex == 2).SetStaticLevel(new PanelLedColour(255, 255, 165, 0));
            }
            else if ( CurrentlySelectedParameter == ShapeEditor.ShapeParameters.Phase )
            {
                ledOutputs.First(l => l.HardwareItemIndex == 0).SetStaticLevel(new PanelLedColour(255, 255, 165, 0));
                ledOutputs.First(l => l.HardwareItemIndex == 1).SetStaticLevel(new PanelLedColour(255, 255, 165, 0));
                ledOutputs.First(l => l.HardwareItemIndex == 2).SetStaticLevel(new PanelLedColour(255, 255, 0, 0));
            }
            else
            {
                foreach (LedOutputConnection l in ledOutputs)
                {
                    // Set all to white
                    l.SetStaticLevel(new PanelLedColour(255, 255, 255, 255));
                }
            }
        }

        private ActionParameter selectedShapeParameter;

        protected override void OnPropertiesChanged()
        {
            // The property bag needs a SelectedParameter entry whose Value converts to
            // ShapeEditor.ShapeParameters, because UpdateStateInfo reads it at once.
            Properties.TryGetValue("SelectedParameter", out selectedShapeParameter);

            UpdateStateInfo();
        }

        private ShapeEditor.ShapeParameters CurrentlySelectedParameter
        {
            get { return (ShapeEditor.ShapeParameters)selectedShapeParameter.Value; }
        }
    }
}
