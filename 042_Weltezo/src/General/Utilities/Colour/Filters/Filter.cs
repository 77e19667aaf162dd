using Weltezo.General.Utilities.Colour.SpaceTransforms;

namespace Weltezo.General.Utilities.Colour.Filters
{
    /// <summary>
    /// Filter is a struct, and its colour caches live inside it. A copy taken from a list caches
    /// only in that copy, and setters on a copy leave the stored filter unchanged.
    /// </summary>
    public struct Filter
    {
        private int index;
        private string indexPrefix;
        private string displayIndex; // other stuff uses it this way and it's constant

        private string name;
        
        private CIE1931_xyY hl;

        private HSI calculatedHSI;
        private RGB calculatedRGB;

        /// <summary>
        /// Create a new filter with a (likely) CIE1931_xyY object with its transmission.
        /// It's vagues to note that xyY has HL transmission values.
        /// </summary>
        public Filter(string indexPrefix, int index, string name, CIE1931_xyY xyY)
        {
            this.index = index;
            this.indexPrefix = indexPrefix;
            this.name = name;

            this.Transmission = xyY;

            this.displayIndex = calculateDisplayIndex(indexPrefix, index);

            // The colour getters recompute only while their cache reports IsEmpty. These fresh
            // values are the starting caches.
            this.calculatedRGB = new RGB();
            this.calculatedHSI = new HSI();
        }

        /// <summary>
        /// The number of this filter in its library.
        /// If its parent library begins with prefix "X" this, and the filter number in the docket, is 45
        /// then <see cref="DisplayIndex"/> will be "X045".
        /// This also happens to correspond to the filter's LFC address.
        /// If you reduce the Index digits to 16 bits, and precede it with the library's 8-bit single uppercase letter
        /// identifier, (so X is 0x58, A is 0x41 and B is 0x42) then you have the 24-bit filter address for LFCs.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set
            {
                // DisplayIndex is recalculated whenever Index or IndexPrefix changes, so the three
                // always agree.
                if (this.index != value)
                {
                    this.index = value;
                    this.displayIndex = calculateDisplayIndex(this.indexPrefix, value);
                }
            }
        }

        /// <summary>
        /// The combination of Prefix and <see cref="Index"/> is the externally visible way of specifying a filter,
        /// like in the library LFC. For the library "X" this would be the string "X", and for index 245
        /// this would be "X245".
        /// </summary>
        public string IndexPrefix
        {
            get { return this.indexPrefix; }
            set
            {
                if (this.indexPrefix != value)
                {
                    this.indexPrefix = value;
                    this.displayIndex = calculateDisplayIndex(value, this.index);
                }
            }
        }

        /// <summary>
        /// The cleanly-formatted index comprising of the prefix with index appended in D3 (3-digit) format.
        /// You cannot set it because half of it is trivially calculated from the other halves of this struct.
        /// </summary>
        public string DisplayIndex
        {
            get { return this.displayIndex; }
        }

        /// <summary>
        /// An accessor and mutator to get the name or set it. Whatever, as you like.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Setting Transmission leaves any ColourRGB and ColourHSI already calculated in place.
        /// </summary>
        public CIE1931_xyY Transmission { get { return this.hl; } set { this.hl = value; } }

        /// <summary>
        /// HasColour is true if a filter's xyY colour space value has been set (probably through the
        /// constructor, or the parsing of a library). Otherwise it is uninitialised. It has nothing to do with
        /// transmission being 0 or anything like that.
        /// </summary>
        public bool HasColour { get { return this.Transmission != CIE1931_xyY.Empty; } }

        /// <summary>
        /// Calculate the filter colour. Should be pretty instantaneous each time you use it.
        /// Uses an old algorithm that's not quite perfect - if it's off at all it'd be too yellow/green.
        /// Anyway it's the mirror of Turbo Colour's UI and for that matter your real world when you see a block
        /// of filter in front of a bright light.
        /// </summary>
        public HSI ColourHSI {
            get {
                if (calculatedHSI.IsEmpty)
                {
                    // HSI is always derived from ColourRGB, so reading it also fills the RGB
                    // cache.
                    ColourRGB.ToHSI(ref this.calculatedHSI);
                }

                return calculatedHSI;
            }
        }

        public RGB ColourRGB {
            get {
                if (calculatedRGB.IsEmpty)
                {
                    // The default conversion is the linear ROMM matrix. A new transform object is
                    // created for each calculation.
                    calculatedRGB = this.CalculateColour(new ROMMRGBLinear());
                }
                return calculatedRGB;
            }
        }

        private RGB CalculateColour(ISpaceTransform transform)
        {
            if (this.Transmission == CIE1931_xyY.Empty)
            {
                return RGB.Empty;
            }

            var nPre = new CIE1931_XYZ(this.Transmission);
            // Normalising is required here because LinearSpaceTransform.To throws on input that is
            // not normalised. The result is clamped afterwards, since the matrix can give values
            // outside range.
            var clamped = nPre.Clamp();
            var normalised = clamped.Normalise();
            RGB rgb = transform.To(normalised);
            
            return RGB.Clamp(rgb);
        }

        /// <summary>
        /// Format the display index from the prefix and the index in D3 format.
        /// </summary>
        private static string calculateDisplayIndex(string prefix, int index)
        {
            // D3 pads to at least three digits: 45 gives "X045" and 1245 gives "X1245". A null
            // prefix gives just "045".
            return prefix + index.ToString("D3");
        }

    }
}
