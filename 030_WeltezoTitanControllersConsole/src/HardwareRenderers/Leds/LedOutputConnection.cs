/*
 * Lets a socket write LED level, colour and flash state to one hardware item. Each call is
 * forwarded to the LED merger together with the socket's Priority, so each write is stored under
 * that priority.
 */
using System;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds
{
    public class LedOutputConnection : HardwareOutputConnection
    {
        public LedOutputConnection(HardwareOutputConnectionMerger output, HardwareGroup.InputSocket socket)
            : base(output, socket)
        {
        }

        protected LedOutputConnectionMerger LedMerger
        {
            get { return Merger as LedOutputConnectionMerger; }
        }

        /// <summary>
        /// Position of the item in its group; ShapeWheelRenderer uses it to find LEDs 0 to 2.
        /// </summary>
        public int HardwareItemIndex
        {
            get
            {
                return Merger.ItemIndex;
            }
        }
        
        public void SetStaticLevel(float level)
        {
            LedMerger.SetStaticLevel(Socket.Priority, level);
        }

        public void SetStaticLevel(PanelLedColour colour)
        {
            LedMerger.SetStaticLevel(Socket.Priority, colour);
        }

        public void SetState(LedState.FlashStates state)
        {
            LedMerger.SetState(Socket.Priority, state);
        }
    }
}
