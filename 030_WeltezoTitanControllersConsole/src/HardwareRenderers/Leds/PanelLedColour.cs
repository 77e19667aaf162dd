/*
 * Holds a panel LED colour as four bytes, where Alpha doubles as brightness through the 0 to 1
 * Level property.
 */
using System;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds
{
    public class PanelLedColour
    {
        /// <summary>
        /// The parameter order is alpha first, then red, green and blue.
        /// </summary>
        public PanelLedColour(byte alpha, byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public PanelLedColour(AcwColour acwColour)
        {
            // Float channels are scaled by 255 and truncated: 0.5 becomes 127 and 1.0 becomes 255.
            Red = (byte)(acwColour.R * 255f);
            Green = (byte)(acwColour.G * 255f);
            Blue = (byte)(acwColour.B * 255f);
            Alpha = (byte)(acwColour.A * 255f);
        }

        /// <summary>
        /// <see cref="Level"/>
        /// </summary>
        public float Level
        {
            // Alpha 51 reads as 0.2, and Alpha 255 reads as 1.0.
            get { return Alpha / 255f; }
            set
            {
                // Values outside 0 to 1 throw. Accepted values are truncated, so 0.999 stores 254.
                if (value < 0f || value > 1f)
                {
                    throw new ArgumentOutOfRangeException("Level value must be between 0 and 1.");
                }
                else
                {
                    Alpha = (byte)(value * 255f);
                }
                
            }
        }

        /// <summary>
        /// <see cref="Red"/>
        /// </summary>
        public byte Red { get; set; }
        /// <summary>
        /// <see cref="Green"/>
        /// </summary>
        public byte Green { get; set; }
        /// <summary>
        /// <see cref="Blue"/>
        /// </summary>
        public byte Blue { get; set; }
        /// <summary>
        /// <see cref="Alpha"/>
        /// </summary>
        public byte Alpha { get; set; }
    }
}
