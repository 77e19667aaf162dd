using System;

namespace Weltezo.Personality
{
    /// <summary>
    /// A range of a function's effect, such as a gobo spin speed or a zoom angle, written as
    /// "min~max". Empty means the function has no such effect.
    /// </summary>
    [Serializable]
    public struct Range
    {
        public static readonly Range Empty = new Range();

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Min { get; set; }

        public float Max { get; set; }

        /// <summary>
        /// Empty or missing text gives Empty; text that is not "min~max" throws FormatException.
        /// </summary>
        public static Range Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Empty;
            }

            string[] parts = value.Split('~');
            if (parts.Length != 2)
            {
                throw new FormatException(string.Format("'{0}' is not a range of the form min~max.", value));
            }

            return new Range(float.Parse(parts[0]), float.Parse(parts[1]));
        }

        public static bool operator ==(Range a, Range b)
        {
            return a.Min == b.Min && a.Max == b.Max;
        }

        public static bool operator !=(Range a, Range b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Range && this == (Range)obj;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public override string ToString()
        {
            return this == Empty ? "(none)" : Min + "~" + Max;
        }
    }
}
