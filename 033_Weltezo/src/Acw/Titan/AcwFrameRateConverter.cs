/*
 * Maps frame-rate enum values to whole frames-per-second numbers and back, and rescales a frame
 * count from one rate to another by the ratio of those numbers.
 */
using System;

namespace Weltezo.Acw.Titan
{
    public class AcwFrameRateConverter
    {
        //convert frame rate into a number
        public static int GetFrameRateValue(AcwFrameRate framerate)
        {
            // Fps29DF yields 30, the same as Fps30, so conversions count drop-frame rates as 30.
            // Fps100 and any value not listed yield 100.
            switch (framerate)
            {
                case AcwFrameRate.Fps24:
                    return 24;
                case AcwFrameRate.Fps25:
                    return 25;
                case AcwFrameRate.Fps29DF:
                    return 30;
                case AcwFrameRate.Fps30:
                    return 30;
                case AcwFrameRate.Fps44:
                    return 44;
                case AcwFrameRate.Fps60:
                    return 60;
                case AcwFrameRate.Fps1000:
                    return 1000;
                case AcwFrameRate.Fps240:
                    return 240;
                case AcwFrameRate.Fps100:
                default:
                    return 100;
            }
        }

        public static AcwFrameRate GetFrameRateFromFrames(int frames)
        {

            // Not the exact inverse of GetFrameRateValue: 29 gives Fps29DF but 30 gives Fps30, and
            // any unlisted count falls back to Fps100.
            switch (frames)
            {
                case 24:
                    return AcwFrameRate.Fps24;
                case 25:
                    return AcwFrameRate.Fps25;
                case 29:
                    return AcwFrameRate.Fps29DF;
                case 30:
                    return AcwFrameRate.Fps30;
                case 44:
                    return AcwFrameRate.Fps44;
                case 60:
                    return AcwFrameRate.Fps60;
                case 1000:
                    return AcwFrameRate.Fps1000;
                case 240:
                    return AcwFrameRate.Fps240;
                case 100:
                    return AcwFrameRate.Fps100;
                default :
                    return AcwFrameRate.Fps100;
            }
        }


        public static int ConvertFrameRateValue(int frames, AcwFrameRate sourceFrameRate, AcwFrameRate desiredFrameRate)
        {
            //this returns the equivalent value of the number to convert involving its current rate and a new rate
            var sourceFrames = GetFrameRateValue(sourceFrameRate);
            // Computes desired / source × frames in double and rounds with Convert.ToInt32. For
            // example, 50 frames from Fps25 to Fps24 is 24 / 25 × 50 = 48. The divisor is never
            // zero because every rate maps to a positive number.
            return Convert.ToInt32(Convert.ToDouble(GetFrameRateValue(desiredFrameRate)) / Convert.ToDouble(sourceFrames) * Convert.ToDouble(frames));
        }
    }
}
