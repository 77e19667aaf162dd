/*
 * Holds an optional float minimum and maximum. Each bound has a flag that its setter turns on, and
 * ToString prints only the bounds that have been set.
 */
namespace Weltezo.Titan.Controllers.CommandParser
{
    public class FloatRange
    {
        private bool hasMinor = false;
        private bool hasMajor = false;

        private float min = -1;
        private float max = -1;

        public float Min
        {
            get { return this.min; }
            // Assigning a value also marks it as present. A bound never assigned keeps its -1
            // default, and ToString does not print it.
            set { this.min = value; this.HasMin = true; }
        }
        public float Max
        {
            get { return this.max; }
            set { this.max = value; this.HasMax = true; }
        }

        public bool HasMin
        {
            get { return this.hasMinor; }
            set { this.hasMinor = value; }
        }

        public bool HasMax
        {
            get { return this.hasMajor; }
            set { this.hasMajor = value; }
        }
        public override string ToString()
        {
            // With Min 2 and Max 5 this gives "2 THRO 5". With only Max set to 5 it gives " THRO
            // 5", with a leading space.
            string description = string.Empty;
            if (this.HasMin == true)
            {
                description += this.Min.ToString();
            }
                
            if (this.HasMax == true)
            {
                description += " THRO " + this.Max.ToString();
            }

            return description;
        }
    }
}
