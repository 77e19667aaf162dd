/*
 * Lights every LED in its group steadily in one colour taken from the Red, Green, Blue and Alpha
 * properties. All four channels start at 255 until the properties arrive.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class StaticColourRenderer : ColouredLedGroupRendererBase
    {
        private PanelLedColour colour = new PanelLedColour(255, 255, 255, 255);

        public StaticColourRenderer(HardwareGroup.InputSocket outputSocket, HardwareRendererDescription renderer)
            : base(outputSocket, renderer)
        {
        }

        public override void UpdateStateInfo()
        {
            foreach (LedOutputConnection output in this.ledOutputs)
            {
                output.SetStaticLevel(colour);
                output.SetState(LedState.FlashStates.Static);
            }
        }

        protected override void OnPropertiesChanged()
        {
            // All four properties must be present. If any is missing, the colour becomes the
            // fallback, passed in the same argument order with alpha 255 and red, green and blue
            // 0. Each value goes through ToString and byte.Parse, so a value outside 0 to 255
            // throws OverflowException. The new colour is sent to the LEDs at once.
            ActionParameter redParam;
            ActionParameter greenParam;
            ActionParameter blueParam;
            ActionParameter alphaParam = null;

            Properties.TryGetValue("Red", out redParam);
            Properties.TryGetValue("Green", out greenParam);
            Properties.TryGetValue("Blue", out blueParam);
            Properties.TryGetValue("Alpha", out alphaParam);

            if (redParam != null && greenParam != null && blueParam != null && alphaParam != null)
            {
                colour = new PanelLedColour(byte.Parse(alphaParam.Value.ToString()), byte.Parse(redParam.Value.ToString()), byte.Parse(greenParam.Value.ToString()), byte.Parse(blueParam.Value.ToString()));
            }
            else
            {
                colour = new PanelLedColour(255, 0, 0, 0);
            }
            this.UpdateStateInfo();
        }
    }
}
