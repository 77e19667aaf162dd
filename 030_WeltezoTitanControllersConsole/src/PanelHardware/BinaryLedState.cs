/*
 * Drives a two-state LED. Intensity and flash states are reduced to integer levels: off is 0 and
 * on is 1, with 2 for any partial intensity. Time-based flashing and a short pulse that ends back
 * at the static level are also handled.
 */
using System;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    public class BinaryLedState : LedState
    {
        protected const int LedFullLevel = 1;
        /// <summary>
        /// Evaluates to 2. StaticLevel returns it for any intensity strictly between 0 and 1, for
        /// example 0.5.
        /// </summary>
        private const int HalfLevel = LedFullLevel + LedFullLevel;
        private const int OnLevel = 1;
        private const int OffLevel = 0;
        /// <summary>
        /// Set when State becomes Decaying. AnimateLevel measures the 200 ms hold from here.
        /// </summary>
        private DateTime animateTimeStamp = new DateTime();

        public BinaryLedState(PanelItem output)
            : base (output)
        {
        }

        public override int StaticLevel
        {
            get
            {
                // On wins over intensity. Without On, only exactly 1 or exactly 0 give the full or
                // off levels.
                if(On)
                {
                    return OnLevel;
                }
                if( Intensity == 1f )
                {
                    return 1;
                }
                if( Intensity == 0 )
                {
                    return OffLevel;
                }
                return HalfLevel;
            }
        }

        public override int AnimateLevel
        {
            get
            {
                switch (State)
                {
                    case FlashStates.Flashing:
                        // On while MillisecondNow is 500 or less, and off above that.
                        animateLevel = LedState.MillisecondNow > 500 ? 0 : OnLevel;
                        break;

                    case FlashStates.ShortOffFlashing:
                        // As for Flashing, but the threshold is 850, so the off part is shorter.
                        animateLevel = LedState.MillisecondNow > 850 ? 0 : OnLevel;
                        break;

                    case FlashStates.Decaying:
                        // animateLevel keeps its previous value until 200 ms have passed since
                        // Decaying was set. It then drops to the static level.
                        TimeSpan timeSinceRested = DateTime.Now.Subtract(animateTimeStamp);
                        if ( timeSinceRested.TotalMilliseconds > 200 )
                        {
                            State = FlashStates.Static;
                            animateLevel = StaticLevel;
                        }
                        break;

                    case FlashStates.PulseOnce:
                        animateLevel = LedFullLevel;
                        // Going through the State setter stamps animateTimeStamp, so a pulse lasts
                        // about 200 ms before going static.
                        State = FlashStates.Decaying;
                        break;

                    default:
                        animateLevel = StaticLevel;
                        break;
                }
                return animateLevel;
            }
        }

        public override FlashStates State
        {
            set
            {
                if( value == FlashStates.Pulsing )
                {
                    // A binary LED stores Pulsing as Flashing, so AnimateLevel never sees Pulsing
                    // here.
                    base.State = FlashStates.Flashing;
                }
                else if ( value == FlashStates.Decaying)
                {
                    base.State = value;
                    animateTimeStamp = DateTime.Now;
                }
                else if ( value == FlashStates.Static)
                {
                    base.State = value;
                    // Only the change to Static notifies, so the settled level gets pushed out.
                    OnChanged();
                }
                else
                {
                    base.State = value;
                }
            }
        }
    }
}
