/*
 * Represents a dotted number of one or two integer parts, such as 12 or 12.3, where the first part
 * is the parent and the second its child; more parts can come in through the sequence constructor
 * or Read. The parts live in a private array, and each constructor computes a hash once and stores
 * it with the data contract. Equality compares parts one by one, ordering goes part by part with a
 * shorter number before its longer extensions, and Empty, the default with no array, counts as
 * zero parts. TryParse and ToString convert to and from dotted text, while Write and Read store
 * the parts as a length-prefixed list of 32-bit integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    [TypeConverter(typeof(AcwUserNumberConverter))]
    public struct AcwUserNumber : IComparable, IComparable<AcwUserNumber>, IEquatable<AcwUserNumber>, IExtensibleDataObject
    {
        #region Static Helpers
        /// <summary>
        /// Accepts Empty and rejects any number whose first part is zero; later parts may be zero.
        /// </summary>
        public static bool IsUserNumberValid(AcwUserNumber userNumber)
        {
            // Should not start with a zero

            if (userNumber.Length > 0 && userNumber[0] == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Never assigned, so it keeps the default value: a null array, Length 0 and hash 0.
        /// </summary>
        static AcwUserNumber empty;
        public static AcwUserNumber Empty
        {
            get
            {
                return empty;
            }
        }
        #endregion

        #region General User Number Data
        [DataMember]
        private readonly int[] userNumbers;

        /// <summary>
        /// Set once by whichever constructor built the instance; GetHashCode returns it and
        /// equality never reads it.
        /// </summary>
        [DataMember]
        private readonly int hashCode;

        ExtensionDataObject extensionData;
        #endregion

        #region Constructors

        /// <summary>
        /// The hash puts the child in the upper 16 bits, e.g. 3.2 gives 3 ^ (2 &lt;&lt; 16) =
        /// 131075.
        /// </summary>
        public AcwUserNumber(int parentUserNumber, int thisUserNumber)
        {
            userNumbers = new int[2] { parentUserNumber, thisUserNumber };
            hashCode = userNumbers[0] ^ (userNumbers[1] << 16);
            extensionData = null;
        }

        public AcwUserNumber(int singleUserNumber)
        {
            userNumbers = new int[1] { singleUserNumber };
            hashCode = singleUserNumber;
            extensionData = null;
        }

        /// <summary>
        /// Takes any number of parts, including none or more than two; only the first two feed the
        /// hash, combined with OR. A null sequence throws.
        /// </summary>
        public AcwUserNumber(IEnumerable<int> userNumberValues)
        {
            userNumbers = userNumberValues.ToArray();
            hashCode = 0;

            for (int i = 0; i < userNumbers.Length && i < 2; ++i)
            {
                hashCode |= userNumbers[i] << (i * 16);
            }

            extensionData = null;
        }

        /// <summary>
        /// Lets a plain int stand in for a single-part number.
        /// </summary>
        public static implicit operator AcwUserNumber(int number)
        {
            return new AcwUserNumber(number);
        }

        /// <summary>
        /// Only a single-part number converts; Empty and any multi-part number throw
        /// InvalidCastException, the latter with the length in Data.
        /// </summary>
        public static explicit operator int(AcwUserNumber userNumber)
        {
            if (userNumber.IsEmpty)
                throw new InvalidCastException("Cannot cast an empty AcwUserNumber to int");

            if (userNumber.Length != 1)
            {
                var except = new InvalidCastException("Explicit cast from AcwUserNumber to int cannot occur when AcwUserNumber contains child components");
                except.Data["Length"] = userNumber.Length;
                throw except;
            }

            return userNumber[0];
        }

        #endregion

        private int[] UserNumber
        {
            get
            {
                return userNumbers;
            }
        }

        /// <summary>
        /// Returns the first user number or throws and InvalidOperationException if UserNumber.Length &lt; 1.
        /// </summary>
        public int Primary
        {
            get
            {
                if (this.Length < 1)
                    throw new InvalidOperationException("User number does not have a primary number.");

                return this.userNumbers[0];

            }
        }

        /// <summary>
        /// Returns the second user number or throws and InvalidOperationException if UserNumber.Length &lt; 2.
        /// </summary>
        public int Secondary
        {
            get
            {
                if (this.Length < 2)
                    throw new InvalidOperationException("User number does not have a secondary number.");

                return this.userNumbers[1];
            }
        }

        /// <summary>
        /// Returns a new copy of the backing array
        /// </summary>
        public int[] ToArray()
        {
            if (userNumbers == null)
                return new int[0];

            return userNumbers.ToArray();
        }

        public int Length
        {
            get
            {
                if (this.userNumbers == null)
                    return 0;
                else
                    return this.userNumbers.Length;
            }
        }

        /// <summary>
        /// Equals treats every zero-length number as equal to Empty, so this is also true for one
        /// built from an empty sequence.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (this == Empty)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Bounds are checked against Length, so every index into Empty throws
        /// ArgumentOutOfRangeException, with index and length in Data.
        /// </summary>
        public int this[int index]
        {
            get
            {
                if (index < 0 || index >= Length)
                {
                    var exception = new ArgumentOutOfRangeException("Index supplied to AcwUserNumber is too high or low");
                    exception.Data["Index"] = index;
                    exception.Data["Length"] = Length;
                    throw exception;
                }

                return this.UserNumber[index];
            }
        }

        /// <summary>
        /// Equal when the lengths match and every part matches in order; two zero-length numbers
        /// are equal.
        /// </summary>
        public bool Equals(AcwUserNumber testNumber)
        {
            if (testNumber.Length != this.Length)
                return false;

            if (this.Length == 0)
                return true;

            int index = 0;
            bool isMatch = true;
            foreach (var item in UserNumber)
            {
                if (item != testNumber[index])
                {
                    isMatch = false;
                    break;
                }

                ++index;
            }

            return isMatch;
        }

        /// <summary>
        /// A boxed int is compared as a single-part number, so 5 equals AcwUserNumber 5; any other
        /// type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || (!(obj is AcwUserNumber) && !(obj is int)))
                return false;

            AcwUserNumber testNumber;
            if (obj is int)
                testNumber = new AcwUserNumber((int)obj);
            else
                testNumber = (AcwUserNumber)obj;

            return this.Equals(testNumber);
        }

        public static bool operator ==(AcwUserNumber a, AcwUserNumber b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            return a.Equals(b);
        }

        public static bool operator !=(AcwUserNumber a, AcwUserNumber b)
        {
            return !(a == b);
        }

        public static bool operator <(AcwUserNumber a, AcwUserNumber b)
        {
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
            return this.hashCode;
        }

        /// <summary>
        /// Joins parts with dots, e.g. "12.3"; Empty gives an empty string, which TryParse reads
        /// back as Empty.
        /// </summary>
        public override string ToString()
        {
            if (userNumbers != null)
                return string.Join(".", userNumbers);
            else
                return string.Empty;
        }

        /// <summary>
        /// Empty or whitespace text gives Empty and true; null s throws from Trim. Parts split on
        /// dots, and with commaCompatibility also on commas, so "12,3" then reads as 12.3. A part
        /// that is not an integer fails the parse, while a negative part is left out of the list.
        /// Only one or two remaining parts succeed, so "1.2.3" fails.
        /// </summary>
        public static bool TryParse(string s, out AcwUserNumber result, bool commaCompatibility = false)
        {
            List<int> numbers = new List<int>();

            var trimmedString = s.Trim();
            if (trimmedString == string.Empty)
            {
                result = Empty;
                return true;
            }

            var subnumbers = commaCompatibility
                ? trimmedString.Split(new[] { ',', '.' })
                : trimmedString.Split(new[] { '.' });

            foreach (var unit in subnumbers)
            {
                int number;
                if (int.TryParse(unit, out number))
                {
                    if (number >= 0)
                        numbers.Add(number);
                }
                else
                {
                    result = Empty;
                    return false;
                }
            }

            if (numbers.Count == 1)
            {
                result = new AcwUserNumber(numbers[0]);
                return true;
            }

            if (numbers.Count == 2)
            {
                result = new AcwUserNumber(numbers[0], numbers[1]);
                return true;
            }

            result = Empty;
            return false;
        }

        /// <summary>
        /// Throws FormatException on failure and does not accept commas as separators.
        /// </summary>
        public static AcwUserNumber Parse(String value)
        {
            AcwUserNumber result;

            if (TryParse(value, out result, false) == false)
                throw new FormatException("Failed to parse value to AcwUserNumber");

            return result;
        }

        #region IComparable Members

        /// <summary>
        /// Null sorts before any number; a non-AcwUserNumber argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            if (!(obj is AcwUserNumber))
            {
                throw new ArgumentException("Attempted to compare an AcwUserNumber with another type of object", "obj");
            }

            AcwUserNumber compare = (AcwUserNumber)obj;
            return this.CompareTo(compare);
        }

        #endregion

        #region IComparable<AcwUserNumber> Members

        /// <summary>
        /// Compares shared parts left to right and stops at the first difference; lengthTest is
        /// positive when compare is longer. Example: 3 against 3.1 has equal shared parts and
        /// lengthTest 1, giving -1, so a parent sorts before its children; 3.2 against 4 gives -1
        /// from the first parts alone.
        /// </summary>
        public int CompareTo(AcwUserNumber compare)
        {
            int lengthTest, member, enumer;

            lengthTest = compare.Length.CompareTo(this.Length);
            member = 0;
            enumer = 0;

            if (this.UserNumber != null)
            {
                foreach (int current in this.UserNumber)
                {
                    if (member != 0 || enumer >= compare.Length)
                    {
                        break;
                    }

                    member = current.CompareTo(compare[enumer]);
                    ++enumer;
                }
            }

            // Since we want to apply the same clamping to both the lengthTest and userNumbers
            // we should apply that here, at the end.

            if (member == 0 && lengthTest == 0)
            {
                return 0;
            }
            else if (member == 0 && lengthTest > 0)
            {
                return -1;
            }
            else if (member == 0 && lengthTest < 0)
            {
                return 1;
            }

            return member;
        }

        #endregion

        /// <summary>
        /// Holds data members this type does not declare, so a data contract round trip keeps them.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionData;
            }
            set
            {
                this.extensionData = value;
            }
        }

        // Serialisation to a BinaryStream
        #region Serialisation

        public void Write(BinaryWriter writer)
        {
            // Writes the part count, then each part as a 32-bit integer; Empty writes only a zero
            // count, which Read turns back into Empty.
            if (userNumbers == null)
            {
                writer.Write(0); // Count of zero
                return;
            }

            writer.Write(userNumbers.Length);
            foreach (var item in userNumbers)
            {
                writer.Write(item);
            }
        }

        /// <summary>
        /// Reads a count and that many 32-bit integers and builds the number through the sequence
        /// constructor, so any count is accepted; a zero count returns Empty.
        /// </summary>
        public static AcwUserNumber Read(BinaryReader reader)
        {
            int length = reader.ReadInt32();

            if (length == 0)
                return Empty;  // Created after length

            int[] readData = new int[length];
            for (int i = 0; i < length; i++)
            {
                readData[i] = reader.ReadInt32();
            }

            return new AcwUserNumber(readData);
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Returns a single-part number one above the first part, dropping any child, e.g. 4.2
        /// gives 5; Empty gives 1.
        /// </summary>
        public AcwUserNumber IncrementToNextParentNumber()
        {
            int parent = 0;
            if (userNumbers != null)
                parent = userNumbers[0];

            return new AcwUserNumber(++parent);
        }
        #endregion
    }
}
