using Weltezo.Acw.Titan;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// AcwIdPairs are for representing 'playback.cue' identification.  Where playback and cue may be used to represent
    /// database Ids
    ///  **WARNING THIS CLASS USES A SLIGHTLY DIFFERENT HASH FUNCTION THAN THE FIXTURE ID PAIR CLASS**
    /// </summary>
    // Device Side Payload
    [DataContract]
    [KnownType(typeof(AcwPaletteIdPair))]
    [KnownType(typeof(AcwProgrammerIdPair))]
    public class AcwPlaybackIdPair : AcwIdPair, IEquatable<AcwPlaybackIdPair>
    {
        /// <summary>
        /// A pair that doesn't identify any Playback.
        /// </summary>
        protected static AcwPlaybackIdPair empty = new AcwPlaybackIdPair(0, 0);

        /// <summary>
        /// Represents an empty pair of ids that don't identify any playback.
        /// </summary>
        public static AcwPlaybackIdPair Empty
        {
            // Every call returns the same shared instance. Compare with == or Equals, which
            // compare ids, rather than by reference.
            get { return empty; }
        }

        /// <summary>
        /// Specifies whether two objects are equal by checking its values.
        /// </summary>
        /// <param name="a">First object</param>
        /// <param name="b">Second object</param>
        /// <returns>true if the objects are equal; otherwise false.</returns>
        public static bool operator ==(AcwPlaybackIdPair a, AcwPlaybackIdPair b)
        {
            // Two nulls are equal and one null is never equal to a pair. Otherwise the ids are
            // compared.
            if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
                return object.ReferenceEquals(a, b);

            return a.Equals(b);
        }

        /// <summary>
        /// Specifies whether two objects are different by checking its values.
        /// </summary>
        /// <param name="a">First object</param>
        /// <param name="b">Second object</param>
        /// <returns>true if the objects are different; otherwise false.</returns>
        public static bool operator !=(AcwPlaybackIdPair a, AcwPlaybackIdPair b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Creates a new  <see cref="AcwPlaybackIdPair"/> without providing any id.
        /// </summary>
        public AcwPlaybackIdPair()
        {
        }

        /// <summary>
        /// Creates a new  <see cref="AcwPlaybackIdPair"/> with the specified playback and cue
        /// </summary>
        public AcwPlaybackIdPair(int playbackId, int cueId)
            : base(playbackId, cueId)
        {
        }

        /// <summary>
        /// Creates a new new  <see cref="AcwPlaybackIdPair"/> using another pair.
        /// </summary>
        public AcwPlaybackIdPair(AcwIdPair otherPair)
        {
            // The parameterless base constructor runs first, and then Copy takes the ids from the
            // other pair.
            this.Copy(otherPair);
        }

        /// <summary>
        /// Parses the specified playback pair string and creates a new  <see cref="AcwPlaybackIdPair"/>
        /// </summary>
        /// <param name="s">String to parse</param>
        /// <param name="result">Specifies where the result will be stored</param>
        /// <returns>true if the operation was successful; otherwise false</returns>
        public static bool TryParse(string s, out AcwPlaybackIdPair result)
        {
            // The parsing rules match AcwPaletteIdPair: blank text gives Empty and succeeds,
            // "12.3" gives playback 12 and cue 3, and a null string throws from Trim.
            string ids = s.Trim();
            if (ids == string.Empty)
            {
                result = Empty;
                return true;
            }

            var numbers = new List<int>();

            foreach (var id in ids.Split('.'))
            {
                int value;
                if (int.TryParse(id, out value))
                {
                    numbers.Add(value);
                }
                else
                {
                    // Every failure path hands back the shared Empty instance.
                    result = Empty;
                    return false;
                }
            }

            if (numbers.Count == 2)
            {
                result = new AcwPlaybackIdPair(numbers[0], numbers[1]);
                return true;
            }

            result = Empty;
            return false;
        }

        /// <summary>
        /// Parses the specified playback pair string into a new  <see cref="AcwPlaybackIdPair"/>
        /// </summary>
        /// <param name="value">String to parse</param>
        /// <returns>A new instance of  <see cref="AcwPlaybackIdPair"/></returns>
        /// <exception cref="FormatException">The specified string is invalid</exception>
        public static AcwPlaybackIdPair Parse(string value)
        {
            AcwPlaybackIdPair result;
            if (!TryParse(value, out result))
                throw new FormatException("Failed to parse value to AcwPlaybackIdPair");

            return result;
        }

        public override bool Equals(object obj)
        {
            // Only an AcwPlaybackIdPair or a subclass of it can compare equal. Another AcwIdPair
            // type with the same ids returns false here.
            if (obj == null || !(obj is AcwPlaybackIdPair))
                return false;

            return Equals((AcwPlaybackIdPair)obj);
        }

        public bool Equals(AcwPlaybackIdPair other)
        {
            if ((object)other == null)
                return false;

            return other.PlaybackId == PlaybackId && other.CueId == CueId;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
