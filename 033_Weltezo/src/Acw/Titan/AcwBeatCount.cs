using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{

    /// <summary>
    /// Represents the amount of beats to count before the chase repeats.
    /// </summary>
    [DataContract]
    [TypeConverter(typeof(AcwBeatCountConverter))]
    public struct AcwBeatCount
    {
        /// <summary>
        /// Size in bytes of the binary representation of this type.
        /// </summary>
        public const int BinarySize = 8;

        
        #region Properties

        /// <summary>
        /// Gets the number of beats.
        /// </summary>
        public double Count
        {
            get { return this.count; }
        }

        /// <summary>
        /// Gets the current source for the beat count.
        /// </summary>
        public AcwBeatCountSource Source 
        {
            get
            {
                if (IsCustom)
                    return AcwBeatCountSource.Custom;

                // A value that is not custom holds the integer of its source enum value in count,
                // so casting it back recovers the source.
                return (AcwBeatCountSource)(int)count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current beat count is custom.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                // Positive counts mean custom, and zero or below encode a source. For this reason
                // every source other than Custom must map to zero or less, or it would read back
                // as custom.
                return count > 0;
            }
        }

        #endregion
        /// <summary>
        /// The presets are built once. OneToOne is a custom count of 1, not a source.
        /// </summary>
        public static readonly AcwBeatCount ChaseSteps = new AcwBeatCount(AcwBeatCountSource.ChaseSteps);
        public static readonly AcwBeatCount Keyframes = new AcwBeatCount(AcwBeatCountSource.Keyframes);
        public static readonly AcwBeatCount ShapeSpread = new AcwBeatCount(AcwBeatCountSource.ShapeSpread);
        public static readonly AcwBeatCount OneToOne = new AcwBeatCount(1);
        public static readonly AcwBeatCount Beat16 = new AcwBeatCount(16);

        [DataMember]
        readonly double count;

        /// <summary>
        /// Creates a new instance of a <see cref="AcwBeatCount"/>.
        /// The specified count represents a fixed number of beats.
        /// </summary>
        /// <param name="customCount">Number of beats to use as the custom beat count. This parameter should be greater than 0.</param>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="customCount"/> value is invalid.</exception>
        public AcwBeatCount(double customCount)
        {
            if (customCount <= 0)
                throw new ArgumentOutOfRangeException("Custom beat count must be greater than 0");

            this.count = customCount;
        }

        /// <summary>
        /// Read uses this constructor so that a stored source value, which is zero or below, can be
        /// restored without tripping the positive check.
        /// </summary>
        AcwBeatCount(double customCount, bool skipChecks)
        {
            if (!skipChecks && customCount <= 0)
                throw new ArgumentOutOfRangeException("Custom beat count must be greater than 0");

            this.count = customCount;
        }

        /// <summary>
        /// Creates a new instance of a <see cref="AcwBeatCount"/>.
        /// The source for the beat count will be calculated.
        /// </summary>
        /// <param name="source">Where the beat count value will be calculated.</param>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="source"/> value is invalid.</exception>
        public AcwBeatCount(AcwBeatCountSource source)
        {
            if (source == AcwBeatCountSource.Custom)
                throw new ArgumentOutOfRangeException("You can't create a Custom beat count without specifying the value. Use the value constructor");

            this.count = (int)source;
        }

        public override int GetHashCode()
        {
            // Hashing and equality both depend only on count, so values that compare equal also
            // hash the same.
            return count.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is AcwBeatCount)
            {
                return ((AcwBeatCount)obj).Count == Count;
            }

            return base.Equals(obj);
        }

        public static bool operator ==(AcwBeatCount a, AcwBeatCount b)
        {
            if (object.ReferenceEquals(a, b))
                return true;

            if (object.ReferenceEquals(a, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(AcwBeatCount a, AcwBeatCount b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            // Custom counts print with up to two decimals in invariant culture, so 2.5 gives "2.5"
            // and 1.333 gives "1.33". Sources print their enum name, which TryParse can read back.
            if (IsCustom)
                return Count.ToString("0.##", CultureInfo.InvariantCulture);

            return Source.ToString();
        }

        /// <summary>
        /// Parses the specified string and creates a new <see cref="AcwBeatCount"/>.
        /// </summary>
        /// <param name="value">String to parse</param>
        /// <param name="beats">Specifies where the resulting beat count will be stored.</param>
        /// <returns><c>true</c> if the parsing operation succeeded.</returns>
        public static bool TryParse(string value, out AcwBeatCount beats)
        {
            double customCount = 0;
            // The number is tried first, so positive numeric text becomes a custom count rather than a
            // source, and zero or negative numeric text fails.
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out customCount))
            {
                if (customCount <= 0)
                {
                    beats = new AcwBeatCount(1);
                    return false;
                }

                beats = new AcwBeatCount(customCount);
                return true;
            }

            AcwBeatCountSource source;
            if (Enum.TryParse(value, out source))
            {
                beats = new AcwBeatCount(source);
                return true;
            }

            // couldn't parse
            beats = new AcwBeatCount(1);
            // On failure the out value is still a usable one-to-one count.
            return false;
        }

        public void Write(BinaryWriter writer)
        {
            // This writes one 8-byte double, which matches BinarySize. Read expects the same
            // layout starting at offset 0.
            writer.Write(count);
        }

        public static AcwBeatCount Read(byte[] dbValue)
        {
            var count = BitConverter.ToDouble(dbValue, 0);
            return new AcwBeatCount(count, true);
        }

        public float CalculateBeatsPerCycle(int keyFrameCount, float shapeFixturePhase, int chaseSteps)
        {
            if (IsCustom)
                return (float)Count;

            switch (Source)
            {
                case AcwBeatCountSource.Keyframes:
                    return keyFrameCount;
                case AcwBeatCountSource.ShapeSpread:
                    if (shapeFixturePhase == 0.0f)
                        return 1;

                    // A spread phase of 90 gives 360 / 90 = 4 beats per cycle. A phase of 0
                    // returns 1 so that no division by zero occurs.
                    return 360 / shapeFixturePhase;
                case AcwBeatCountSource.ChaseSteps:
                    return chaseSteps;
            }

            // Any source not handled above resolves to a single beat.
            return 1;
        }
    }

    /// <summary>
    /// Converts a <see cref="AcwBeatCount"/> type to another type.
    /// </summary>
    public class AcwBeatCountConverter : TypeConverter
    {
        /// <summary>
        /// Gets whether this converter supports conversion from a type to <see cref="AcwBeatCount"/>.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
        /// <returns><c>true</c> if this converter support conversion from the specified type.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Converts a given value object to a <see cref="AcwBeatCount"/>.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/> that specifies the culture to represent the color.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns>A<see cref="AcwBeatCount"/> representing the converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                AcwBeatCount beatCount;
                // The result is ignored, so text that fails to parse yields the one-to-one
                // fallback instead of an error.
                AcwBeatCount.TryParse((string)value, out beatCount);
                return beatCount;
            }

            throw new NotSupportedException("Couldn't convert value");
        }
    }
}
