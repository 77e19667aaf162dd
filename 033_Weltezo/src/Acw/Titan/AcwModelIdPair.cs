/*
 * Identifies a model and a mode by two integers and gives the pair value equality, so it can serve
 * as a dictionary key. The hash is worked out once in the constructors and is also stored as a
 * data member, so a deserialized pair returns the hash it was saved with. ToString writes
 * "model.mode", which TryParse and Parse read back. An empty or blank string parses to the shared
 * Empty pair. The == operator and both Equals overloads compare the two fields.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwModelIdPair : IEquatable<AcwModelIdPair>
    {
        [DataMember]
        protected int modelId;
        [DataMember]
        protected int modelModeId;
        [DataMember]
        protected int hashCode; // for speed

        protected ExtensionDataObject extensionDataField;

        /// <summary>
        /// A shared (0,0) instance; IsEmpty compares fields, so any (0,0) pair counts as empty, not
        /// only this one.
        /// </summary>
        protected static AcwModelIdPair empty = new AcwModelIdPair(0, 0);

        /// <summary>
        /// Leaves all three fields at zero, which matches the hash formula for (0,0).
        /// </summary>
        public AcwModelIdPair()
        {
        }

        public AcwModelIdPair(int modelId, int modelModeId)
        {
            this.modelId = modelId;
            this.modelModeId = modelModeId;
            // Shifting the mode by 8 bits keeps (1,2) and (2,1) apart: 1^512 = 513 and 2^256 =
            // 258. Different pairs can still share a hash, e.g. (256,0) and (0,1) both give 256,
            // so Equals makes the final comparison.
            hashCode = this.modelId ^ (this.modelModeId << 8);
        }

        public AcwModelIdPair(AcwModelIdPair otherPair)
        {
            modelId = otherPair.modelId;
            modelModeId = otherPair.modelModeId;
            hashCode = modelId ^ (modelModeId << 8);
        }

        public static AcwModelIdPair Empty
        {
            get { return empty; }
        }

        public int ModelId
        {
            get { return modelId; }
        }
        public int ModelModeId
        {
            get { return modelModeId; }
        }

        public bool IsEmpty
        {
            get { return (modelModeId == 0 && modelId == 0); }
        }

        public override string ToString()
        {
            return ModelId.ToString() + "." + ModelModeId.ToString();
        }

        public static bool operator ==(AcwModelIdPair a, AcwModelIdPair b)
        {
            // The casts to object stop these null tests from calling this operator again; two
            // nulls are equal, and one null is not.
            if (((object)a == null) || ((object)b == null))
            {
                return object.ReferenceEquals(a, b);
            }
            return a.Equals(b);
        }

        public static bool operator !=(AcwModelIdPair a, AcwModelIdPair b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Try parsing a value into a value where an empty string is valid.
        /// </summary>
        public static bool TryParse(string s, out AcwModelIdPair result)
        {
            // s must not be null, since Trim is called on it directly.
            string trimmedValue = s.Trim();

            // the string is empty
            if (trimmedValue == string.Empty)
            {
                result = AcwModelIdPair.Empty;
                return true;
            }

            List<int> intValues = new List<int>();

            // Each piece goes through Int32.TryParse: "12.3" gives (12,3); "12" or "1.2.3" give
            // the wrong count and fail below; "1..2" fails here on the empty piece. Spaces around
            // a piece are allowed, so "4 . 5" parses as (4,5).
            foreach (string splitString in trimmedValue.Split(new char[] { '.' }))
            {
                int intValue;

                if (Int32.TryParse(splitString, out intValue))
                {
                    intValues.Add(intValue);
                }
                else
                {
                    result = AcwModelIdPair.Empty;
                    return false;
                }
            }

            if (intValues.Count == 2)
            {
                result = new AcwModelIdPair(intValues[0], intValues[1]);
                return true;
            }

            result = AcwModelIdPair.Empty;
            return false;
        }

        /// <summary>
        /// Try parsing a value into a value, will throw an exception if the value is not an AcwFixtureModeIdPair.
        /// </summary>
        public static AcwModelIdPair Parse(string value)
        {
            AcwModelIdPair result;
            if (!TryParse(value, out result))
            {
                throw new FormatException("Failed to parse value to AcwFixtureModeIdPair");
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AcwModelIdPair))
                return false;

            return this.Equals((AcwModelIdPair)obj);
        }

        public bool Equals(AcwModelIdPair other)
        {
            // If parameter is null, return false.
            if ((object)other == null)
            {
                return false;
            }

            return other.ModelId == ModelId && other.ModelModeId == ModelModeId;
        }


        public override int GetHashCode()
        {
            // Returns the stored value without recomputing it, so it depends on hashCode having
            // been set by a constructor or by deserialization.
            return hashCode;
        }


        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
    }
}
