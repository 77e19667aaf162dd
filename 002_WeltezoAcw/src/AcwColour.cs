/*
 * Represents a colour as four float channels (alpha, red, green, blue), where 1 means full
 * intensity. It converts between packed 32-bit ARGB integers, "#AARRGGBB" hex strings, a binary
 * stream of four singles and DataContract serialization. Equality and the hash code are built on
 * the same channel values, so colours can be used as dictionary keys.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.IO;

namespace Weltezo.Acw
{
    [DataContract]
    [TypeConverter(typeof(AcwColourTypeConverter))]
    public class AcwColour : IExtensibleDataObject
    {
        [DataMember] private float a;
        [DataMember] private float r;
        [DataMember] private float g;
        [DataMember] private float b;

		/// <summary>
		/// Built from ARGB 0, so every channel is 0 and the colour is fully transparent, unlike the
		/// parameterless constructor, which gives opaque black (A = 1).
		/// </summary>
		public static AcwColour Empty = new AcwColour(0);
        public static AcwColour DefaultHaloColour = new AcwColour(255, 102, 102, 102);
        
        public AcwColour()
        {
            this.a = 1;
            this.r = 0;
            this.g = 0;
            this.b = 0;
        }

        /// <summary>
        /// Each byte is masked out and shifted down, e.g. 0xFF336699 gives A=255, R=0x33, G=0x66,
        /// B=0x99, and each is then scaled to 0..1 by the byte constructor.
        /// </summary>
        public AcwColour(uint argbValue)
            : this((byte)((argbValue & 0xFF000000) >> 24),
            (byte)((argbValue & 0x00FF0000) >> 16),
            (byte)((argbValue & 0x0000FF00) >> 8),
            (byte)((argbValue & 0x000000FF) >> 0))
        {
        }

        public AcwColour(int argbValue)
            : this((byte)((argbValue & 0xFF000000) >> 24),
            (byte)((argbValue & 0x00FF0000) >> 16),
            (byte)((argbValue & 0x0000FF00) >> 8),
            (byte)((argbValue & 0x000000FF) >> 0))
        {
        }

        public AcwColour(byte a, byte r, byte g, byte b)
        {
            this.a = (float)a / 255f;
            this.r = (float)r / 255f;
            this.g = (float)g / 255f;
            this.b = (float)b / 255f;
        }

        /// <summary>
        /// Values are stored as given, with no clamping to 0..1.
        /// </summary>
        public AcwColour(float a, float r, float g, float b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public AcwColour(AcwColour source)
        {
            this.a = source.A;
            this.r = source.R;
            this.g = source.G;
            this.b = source.B;
        }

        public AcwColour Clone()
        {
            // Empty is returned as the same instance, so reference comparisons against Empty still
            // hold on a clone.
            if ((object)this == (object)Empty)
            {
                return Empty;
            }

            return new AcwColour(this);
        }

        public int GetArgbValue()
        {
            // The cast truncates rather than rounds, e.g. a channel of 0.5 gives 127.5 and becomes
            // 127.
            byte aByte = (byte)(((float)this.A) * 255f);
            byte rByte = (byte)(((float)this.R) * 255f);
            byte gByte = (byte)(((float)this.G) * 255f);
            byte bByte = (byte)(((float)this.B) * 255f);
            return (((int)aByte) << 24 | ((int)rByte) << 16 | ((int)gByte) << 8 | ((int)bByte));
        }

        public float A { get { return a; } }
        public float R { get { return r; } }
        public float G { get { return g; } }
        public float B { get { return b; } }

		public void Write(BinaryWriter writer)
		{
			// Channels are written in a, r, g, b order, the order that Read consumes them.
			writer.Write (a);
			writer.Write (r);
            writer.Write(g);
            writer.Write(b);

        }

        public static AcwColour Read(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so the four singles map to a, r, g, b in
            // stream order.
            return(new AcwColour(reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle()));
        }

        /// <summary>
        /// Mutates in place, so every holder of this reference sees the change, including the
        /// shared static instances.
        /// </summary>
        public void SetArgb(float a, float r, float g, float b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        /// <summary>
        /// Returns a string containing the HEX argb value
        /// </summary>
        public override string ToString()
        {
            return "#" + this.GetArgbValue().ToString("X8");
        }

        /// <summary>
        /// Gets the value hash code for the colour - used when the colour is used in a dictionary of some kind
        /// </summary>
        public override int GetHashCode()
        {
            return GetArgbValue();
        }

        /// <summary>
        /// Parses the provided string, and converts it into a new AcwColour object
        /// </summary>
        public static AcwColour Parse(string stringValue)
        {
            int colourValue;
            // Leading and trailing '#' are trimmed and the hex is parsed as a signed int, so
            // "#FF336699" becomes a negative value that still splits into A=255, R=0x33, G=0x66,
            // B=0x99. Input that does not parse yields the shared Empty instance.
            if (int.TryParse(stringValue.Trim('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out colourValue))
            {
                return new AcwColour(colourValue);
            }
            return Empty;
        }

        public static bool operator == (AcwColour a, AcwColour b)
        {
            // The reference check covers two nulls. A non-null a with a null b reaches Equals,
            // which returns false.
            if (((object)a) == ((object)b))
            {
                return true;
            }

            if (((object)a) == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(AcwColour a, AcwColour b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj is AcwColour)
            {
                AcwColour other = (obj as AcwColour);
                // Channels are compared as exact floats, not as rounded bytes.
                return ((other.A == this.A) && (other.R == this.R) && (other.G == this.G) && (other.B == this.B));
            }
            
            return base.Equals(obj);
        }


        #region IExtensibleDataObject Members

        /// <summary>
        /// Holds unrecognised data members during DataContract round-trips.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
