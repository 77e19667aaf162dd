/*
 * Dotted, multi-part number such as 3 or 3.2, used as an ordered, hashable value that converts to
 * and from text, int and binary form. The components live in one readonly array that stays null in
 * the default value, and the members treat that null as length zero, so Empty and
 * default(AcwUserNumber) behave the same. Equality compares components in order, and CompareTo
 * orders by common prefix and then by length. TryParse, Parse and the type converter build values
 * from text, while Write and Read use a length-prefixed binary layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    [StructLayout(LayoutKind.Sequential)]
    [TypeConverter(typeof(AcwUserNumberConverter))]
    public struct AcwUserNumber : IComparable, IComparable<AcwUserNumber>, IEquatable<AcwUserNumber>, IExtensibleDataObject
    {
        /// <summary>
        /// Components in order, with the parent first; null in the default value and never handed
        /// out directly, since ToArray returns a copy.
        /// </summary>
        [DataMember]
        readonly int[] userNumbers;

        /// <summary>
        /// Precomputed by each constructor from at most the first two components; stays 0 in the
        /// default value.
        /// </summary>
        [DataMember]
        readonly int hashCode;

        /// <summary>
        /// Rejects only a value whose first component is 0; Empty and any number with a non-zero
        /// first part pass.
        /// </summary>
        public static bool IsUserNumberValid(AcwUserNumber userNumber)
        {
            if (userNumber.Length > 0 && userNumber[0] == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default struct with a null component array, so Length is 0 and ToString yields an
        /// empty string.
        /// </summary>
        public static AcwUserNumber Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// Creates an AcwUserNumber with an abstract user number. Abstract user numbers
        /// can not be converted to integers, and the Length property for this structure
        ///  will result in a value of 2.
        /// </summary>
        public AcwUserNumber(int parentUserNumber, int thisUserNumber) : this()
        {
            userNumbers = new int[] { parentUserNumber, thisUserNumber };
            // The second component is shifted into the upper 16 bits; e.g. (3, 2) gives 3 ^ 131072
            // = 131075.
            hashCode = userNumbers[0] ^ (userNumbers[1] << 16);
        }

        /// <summary>
        /// Creates an AcwUserNumber with an abstract user number.
        /// </summary>
        public AcwUserNumber(int singleUserNumber) : this()
        {
            userNumbers = new int[] { singleUserNumber };
            hashCode = singleUserNumber;
        }

        /// <summary>
        /// Creates an AcwUserNumberw with an abstract user number comprised of any number of components.
        /// </summary>
        public AcwUserNumber(IEnumerable<int> userNumberValues)
            : this()
        {
            // Copies the sequence, so later changes to the caller's collection don't reach this
            // value; an empty sequence gives a zero-length array that still equals Empty.
            userNumbers = userNumberValues.ToArray();
            hashCode = 0;

            // Only the first two components feed the hash, ORed into the low and high halves; [3,
            // 2] gives 3 | 131072 = 131075, and [1, 2, 3] and [1, 2, 4] share a hash.
            for (int i = 0; i < userNumbers.Length && i < 2; i++) {
                hashCode |= userNumbers[i] << (i * 16);
            }
        }

        /// <summary>
        /// Creates an AcwUserNumber from an integer value.
        /// </summary>
        public static implicit operator AcwUserNumber(int number)
        {
            // Lets a plain int be passed wherever a user number is expected; 5 becomes the
            // single-part number 5.
            return new AcwUserNumber(number);
        }

        /// <summary>
        /// Converts an AcwUserNumber to an integer, returning the first part of it's abstract
        /// number.
        /// </summary>
        public static explicit operator int(AcwUserNumber userNumber)
        {
            // Empty and multi-part values both throw here; the actual length goes into Data for
            // diagnostics.
            if (userNumber.Length != 1) {
                InvalidCastException ex = new InvalidCastException("Explicit cast from AcwUserNumber to int cannot occur when AcwUserNumber contains child components");
                ex.Data["Length"] = userNumber.Length;
                throw ex;
            }

            return userNumber[0];
        }

        private int[] UserNumber
        {
            get { return userNumbers; }
        }

        public int Primary
        {
            get
            {
                // Throws for Empty rather than returning 0.
                if (Length < 1)
                    throw new InvalidOperationException("User number does not have a primary number.");
                return userNumbers[0];
            }
        }

        public int Secondary
        {
            get
            {
                // Single-part numbers have no secondary component, so only values with two or more
                // parts succeed.
                if (Length < 2)
                    throw new InvalidOperationException("User number does not have a secondary number.");
                return userNumbers[1];
            }
        }

        public int[] ToArray()
        {
            if (userNumbers == null) {
                return new int[0];
            }
            // Returns a copy, so callers can't alter this value's components through the array.
            return userNumbers.ToArray();
        }

        public int Length
        {
            get
            {
                if (userNumbers != null) {
                    return userNumbers.Length;
                }

                return 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Tests equality with Empty, so any zero-length value counts, including one built
                // from an empty sequence.
                if (this == Empty)
                    return true;
                return false;
            }
        }

        public int this[int index]
        {
            get
            {
                // Bounds are checked against Length, so any index on Empty throws; the index and
                // length go into Data.
                if (index < 0 || index >= Length) {
                    System.ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("Index supplied to AcwUserNumber is too high or low");
                    ex.Data["Index"] = index;
                    ex.Data["Length"] = Length;
                    throw ex;
                }

                return UserNumber[index];
            }
        }

        public bool Equals(AcwUserNumber testNumber)
        {
            // Different lengths never match, so 3 and 3.0 are unequal.
            if (testNumber.Length != Length) {
                return false;
            }

            // Covers Empty, whose null array can't be enumerated below.
            if (Length == 0) {
                return true;
            }

            int i = 0;
            bool success = true;

            foreach (var userNumber in UserNumber) {
                if (userNumber != testNumber[i]) {
                    success = false;
                    break;
                }
                i++;
            }

            return success;
        }

        public override bool Equals(object obj)
        {
            // A boxed int is accepted and wrapped as a single-part number, so Equals((object)5) is
            // true for the number 5.
            if (obj == null || (!(obj is AcwUserNumber) && !(obj is int))) {
                return false;
            }

            AcwUserNumber testNumber;

            if (obj is int) {
                testNumber = new AcwUserNumber((int) obj);
            }
            else {
                testNumber = (AcwUserNumber) obj;
            }

            return this.Equals(testNumber);
        }

        public static bool operator ==(AcwUserNumber a, AcwUserNumber b)
        {
            if (System.Object.ReferenceEquals(a, b)) {
                return true;
            }

            // The result comes from the component-wise Equals above.
            return a.Equals(b);
        }

        public static bool operator !=(AcwUserNumber a, AcwUserNumber b)
        {
            return !(a == b);
        }

        public static bool operator <(AcwUserNumber a, AcwUserNumber b)
        {
            // All four ordering operators go through CompareTo, so they share its
            // prefix-then-length rule.
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(AcwUserNumber a, AcwUserNumber b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <=(AcwUserNumber a, AcwUserNumber b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(AcwUserNumber a, AcwUserNumber b)
        {
            return a.CompareTo(b) >= 0;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override string ToString()
        {
            // Joins the components with '.', so (3, 2) prints "3.2" and Empty prints an empty
            // string; TryParse reads this form back for one or two parts.
            string[] parts = new string[Length];

            for (int i = 0; i < Length; i++) {
                parts[i] = userNumbers[i].ToString();
            }

            return String.Join(".", parts);
        }

        /// <summary>
        /// default(AcwUserNumber), returned by Empty.
        /// </summary>
        static AcwUserNumber empty = new AcwUserNumber();

        /// <summary>
        /// Constructs a acwusernumber from a string
        /// </summary>
        /// <param name="s">A string of the form "1.2" (with a '.' separator, not the locale separator).
        /// The string may be a single integer, or any number of integers, separated by '.'.</param>
        /// <param name="result">the resulting number</param>
        /// <param name="commaCompatibility">If true, regards commas as valid separators</param>
        /// <returns>whether parsing succeeded or not</returns>
        public static bool TryParse(string s, out AcwUserNumber result, bool commaCompatibility = false)
        {
            List<int> integers = new List<int>();

            // Surrounding whitespace is ignored, and a blank string parses successfully to Empty.
            string line = s.Trim();

            if (line == String.Empty) {
                result = AcwUserNumber.Empty;
                return true;
            }

            // With commaCompatibility, both ',' and '.' separate parts, so "3,2" and "3.2" give
            // the same result.
            var stringParts = (commaCompatibility) ? line.Split(new char[] { ',', '.' }) : line.Split(new char[] { '.' });
            
            foreach (var part in stringParts) {
                int value;

                // Any part that isn't an int, including the empty part in "1..2", fails the whole
                // parse.
                if (int.TryParse(part, out value))
                {
                    // Negative parts parse but are dropped, so "-1.4" yields the single-part
                    // number 4.
                    if (value >= 0)
                    {
                        integers.Add(value);
                    }
                }
                else {
                    result = AcwUserNumber.Empty;
                    return false;
                }
            }

            // Only one or two remaining parts succeed; "1.2.3" or all-negative input returns false
            // with Empty, even though the constructors accept more parts.
            if (integers.Count == 1) {
                result = new AcwUserNumber(integers[0]);
                return true;
            }
            else if (integers.Count == 2) {
                result = new AcwUserNumber(integers[0], integers[1]);
                return true;
            }

            result = AcwUserNumber.Empty;
            return false;
        }

        /// <summary>
        /// Constructs an AcwUserNumber from a string, given an appropriate format.
        /// </summary>
        public static AcwUserNumber Parse (string value)
        {
            AcwUserNumber newUserNumber;

            // Uses the default dot-only separator rule.
            if (!TryParse(value, out newUserNumber)) {
                throw new FormatException("Failed to parse value to AcwUserNumber");
            }

            return newUserNumber;
        }

        public int CompareTo(object obj)
        {
            // A null object sorts before every user number.
            if (obj == null) {
                return 1;
            }

            // Unlike Equals(object), this rejects a boxed int with ArgumentException.
            if (!(obj is AcwUserNumber)) {
                throw new ArgumentException("Attempted to compare an AcwUserNumber with another type of object", "obj");
            }

            return this.CompareTo((AcwUserNumber) obj);
        }

        public int CompareTo(AcwUserNumber compare)
        {
            // The operands are reversed, so this is positive when the other number has more parts
            // than this one.
            int lengthComparison = compare.Length.CompareTo(Length);

            int numberComparison = 0;
            int i = 0;

            // Compares the shared prefix part by part and stops at the first difference or at the
            // end of the other number; the default value's null array skips the loop.
            if (UserNumber != null) {
                foreach (int myNumberPart in UserNumber) {
                    if (numberComparison != 0 || i >= compare.Length) {
                        break;
                    }

                    numberComparison = myNumberPart.CompareTo(compare[i]);
                    i++;
                }
            }

            // With an equal prefix, the shorter number sorts first: 3 vs 3.2 gives
            // lengthComparison 1 and so -1, while 3.2 vs 3 gives 1. Otherwise the first differing
            // part decides, so 4 sorts after 3.2.
            if (numberComparison == 0 && lengthComparison == 0) {
                return 0;
            }
            else if (numberComparison == 0 && lengthComparison > 0) {
                return -1;
            }
            else if (numberComparison == 0 && lengthComparison < 0) {
                return 1;
            }

            return numberComparison;
        }

        #region IExtensibleDataObject Members
        ExtensionDataObject extensionData;
        /// <summary>
        /// Holds data-contract members this type doesn't declare so they survive a round-trip; as a
        /// struct field, it is carried along with each copy of the value.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionData;
            }
            set
            {
                extensionData = value;
            }
        }
        #endregion
        
        #region Serialization Methods For Binary Copy/Paste
        public void Write(BinaryWriter writer)
        {
            // The layout is a 32-bit count followed by each component; the default value writes
            // only a count of 0, and 3.2 writes 2, 3, 2.
            if (userNumbers == null) {
                writer.Write(0);
            }
            else {
                writer.Write(userNumbers.Length);

                foreach(var number in userNumbers) {
                    writer.Write(number);
                }
            }
        }

        public static AcwUserNumber Read(BinaryReader reader)
        {
            var length = reader.ReadInt32();

            // A zero count maps back to Empty, matching what Write emits for the default value.
            if (length == 0) {
                return Empty;
            }

            var numbers = new int[length];

            for (var i = 0; i < length; i++) {
                numbers[i] = reader.ReadInt32();
            }

            // Goes through the sequence constructor, so three or more parts read back intact,
            // unlike with TryParse.
            return new AcwUserNumber(numbers);
        }
        #endregion

        /// <summary>
        /// Returns the next whole parent number and drops any child part: 3.2 gives 4, and Empty
        /// gives 1.
        /// </summary>
        public AcwUserNumber IncrementToNextParentNumber()
        {
            var newPrimaryNumber = 0;

            if (userNumbers != null) {
                newPrimaryNumber = userNumbers[0];
            }

            return new AcwUserNumber(++newPrimaryNumber);
        }
    }

    /// <summary>
    /// TypeConverter attached to AcwUserNumber through its attribute, converting from strings and
    /// ints.
    /// </summary>
    public class AcwUserNumberConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only string and int sources are reported as convertible; other types aren't passed
            // on to the base converter.
            return sourceType == typeof(string) || sourceType == typeof(int);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string) {
                // Strings go through Parse, so commas aren't separators and bad text raises
                // FormatException.
                return AcwUserNumber.Parse((string)value);
            }
            else if (value is int) {
                return new AcwUserNumber((int)value);
            }

            throw new NotSupportedException("Couldn't convert value");
        }
    }

}
