/*
 * Holds a two-part integer value, a major and a minor part, and it serves as the index type of a
 * two-part fixture range. Each part has a flag that tells whether it was ever assigned.
 */
namespace Weltezo.Titan.Controllers.CommandParser
{
    public class MajorMinorValue
    {
        private bool hasMinor = false;
        private bool hasMajor = false;

        private int minorPart = -1;
        private int majorPart = -1;

        public int MinorPart
        {
            get { return this.minorPart; }
            // Assigning a part sets its flag, so an unassigned part keeps its -1 default with the
            // flag false.
            set { this.minorPart = value; this.HasMinor = true; }
        }
        public int MajorPart
        {
            get { return this.majorPart; }
            set { this.majorPart = value; this.HasMajor = true; }
        }

        public bool HasMinor
        {
            get { return this.hasMinor; }
            set { this.hasMinor = value; }
        }

        public bool HasMajor
        {
            get { return this.hasMajor; }
            set { this.hasMajor = value; }
        }
    }
}
