/*
 * Turns an LED's on state, intensity and flash state into an integer drive level. Static levels
 * scale intensity to 0 to 255. The animated states use shared time-based levels, dimmed by
 * FlashLevel. A decay step closes half the gap to the static level on each read.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// A general class to handle the different values of LED states.
    /// </summary>
    public class LevelLedState : LedState
    {
        public LevelLedState(PanelItem output)
            : base (output)
        {
        }

        public override int StaticLevel
        {
            get
            {
                if (On)
                {
                    return LedFullLevel;
                }
                // Intensity scales to 0 to 255 and truncates; 0.5 gives 127.
                return (int)(255f * Intensity);                
            }
        }

        public override int AnimateLevel
        {
            get
            {
                // Each step of FlashLevel halves the shared level. A shift of 1 turns 200 into
                // 100.
                int discardedBits = (int)FlashLevel;
                switch ( State )
                {
                    case FlashStates.Pulsing:
                        animateLevel = LedState.pulseLevelNow >> discardedBits;
                        break;

                    case FlashStates.Flashing:
                        animateLevel = LedState.flashLevelNow >> discardedBits; ;
                        break;

                    case FlashStates.ShortOffFlashing:
                        animateLevel = LedState.shortOffFlashLevelNow >> discardedBits;
                        break;

                    case FlashStates.Decaying:
                        int decayGap = animateLevel - StaticLevel;
                        // Gaps from -9 to 9 snap straight to the static level.
                        if ((( decayGap > 0 ) && ( decayGap < 10 )) || ((( decayGap <= 0 ) && ( decayGap > -10 ))))
                        {
                            animateLevel = StaticLevel;
                            State = FlashStates.Static;
                        }
                        else
                        {
                            // Each read halves the gap. For example, 255 toward 0 goes 128, 64,
                            // 32, 16, then snaps. A gap of -100 adds 50, so the level still moves
                            // toward the static one.
                            animateLevel = animateLevel - ( decayGap >> 1 );
                        }
                        break;

                    case FlashStates.PulseOnce:
                        animateLevel = LedFullLevel;
                        State = FlashStates.Decaying;
                        break;

                    default:
                        animateLevel = StaticLevel;
                        break;
                }
                return animateLevel;
            }
        }
    }
}
