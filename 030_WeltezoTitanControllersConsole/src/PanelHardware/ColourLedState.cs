/*
 * Adds red, green and blue channels to a level LED. The existing level is exposed as alpha. Each
 * real channel change raises ColourChanged and sends a change notice.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// Some buttons have RGB lights that need to be addressable. This is how we get the state of those lights.
    /// </summary>
    public class ColourLedState : LevelLedState
    {
        private byte red = 0;
        private byte green = 0;
        private byte blue = 0;

        /// <summary>
        /// Only set to true here. It stays true until something outside this class sets it back.
        /// </summary>
        public bool ColourChanged { get; set; }

        public ColourLedState( PanelItem output )
            : base( output )
        {
        }

        public byte AlphaLevel
        {
            // Level is cast to byte. In the default unchecked context only its low 8 bits are
            // kept, so 256 would become 0.
            get { return (byte)Level; }
        }

        public byte RedLevel
        {
            get { return red; }
            set {
                // Writing the same value again does nothing, so there is no spurious change
                // notice.
                if( red != value ) {
                    red = value;
                    ColourChanged = true;
                    OnChanged();
                }
            }
        }

        public byte GreenLevel
        {
            get { return green; }
            set
            {
                if( green != value ) {
                    green = value;
                    ColourChanged = true;
                    OnChanged();
                }
            }
        }

        public byte BlueLevel
        {
            get { return blue; }
            set
            {
                if( blue != value ) {
                    blue = value;
                    ColourChanged = true;
                    OnChanged();
                }
            }
        }
    }
}
