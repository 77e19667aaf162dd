/*
 * Turns a set of attribute values into an approximate display colour. GetColor reads the Red,
 * Green, Blue, Cyan, Magenta and Yellow entries. GetAsByte converts each to 0–255, depending on
 * whether it holds a raw DMX value or a control level.
 */
namespace Weltezo.Personality
{
    using System.Drawing;

    public static class SetCollectionExtensions
    {
        /// <summary>
        /// CMY entries are inverted into the same channel as their RGB counterpart, and later
        /// entries overwrite earlier ones: Red 200 then Cyan 255 leaves red at 0. Channels without
        /// an entry stay 0, and alpha is 255.
        /// </summary>
        public static Color GetColor(this SetCollection set)
        {
            var r = 0;
            var g = 0;
            var b = 0;
                
            foreach(var item in set)
            {
                switch (item.AttributeId)
                {
                    case "Red":
                        r = item.GetAsByte();
                        break;
                    case "Green":
                        g = item.GetAsByte();
                        break;
                    case "Blue":
                        b = item.GetAsByte();
                        break;
                    case "Cyan":
                        r = 255 - item.GetAsByte();
                        break;
                    case "Magenta":
                        g = 255 - item.GetAsByte();
                        break;
                    case "Yellow":
                        b = 255 - item.GetAsByte();
                        break;
                }
            }
            return Color.FromArgb(r, g, b);
        }

        public static byte GetAsByte(this Set set)
        {
            switch (set.Type)
            {
                case "DMX" :
                    // DMX sets are returned as their raw value.
                    return set.DmxValue;

                case "Control" :
                    var function = set.GetLinkedFunction(null);
                    if (function != null)
                    {
                        // Text-only functions and zero-width ranges count as full output, which
                        // also avoids dividing by zero.
                        if ((function.Display.Type == DisplayTextFormat.TextOnly) || (function.RangeStart == function.RangeEnd))
                        {
                            return 255;
                        }
                        // Scales Level across the function's range. Example: range 0–360 with
                        // Level 90 gives 255 × 90 / 360 = 63.75, truncated to 63.
                        return (byte)(255f * (set.Level - function.RangeStart) / (function.RangeEnd - function.RangeStart));
                    }

                    // Without a linked function, Level is read as a percentage: 50 gives 127.5,
                    // truncated to 127.
                    return (byte)(255f * set.Level / 100d); 
            }

            // Any other Type gives 0.
            return 0;
        }
    }
}
