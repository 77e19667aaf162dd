/*
 * Value type that identifies a palette by a playback id and a cue id, written as "playback.cue"
 * text. The pair (0, 0) is the empty value, and parsing treats blank text as empty. Equality
 * compares both ids, and the operators, both Equals overloads and the hash follow that rule.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public struct AcwPaletteIdPair : IEquatable<AcwPaletteIdPair>
    {
        /// <summary>
        /// Both ids are zero, so IsEmpty is true for it; default(AcwPaletteIdPair) is equal to it
        /// as well.
        /// </summary>
        static readonly AcwPaletteIdPair empty = new AcwPaletteIdPair(0, 0);

        public static AcwPaletteIdPair Empty
        {
            get { return empty; }
        }

        [DataMember]
        private int playbackId;

        [DataMember]
        private int cueId;

        public static bool operator ==(AcwPaletteIdPair a, AcwPaletteIdPair b)
        {
            if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
                return object.ReferenceEquals(a, b);

            return a.CueId == b.CueId && a.PlaybackId == b.PlaybackId;
        }

        public static bool operator !=(AcwPaletteIdPair a, AcwPaletteIdPair b)
        {
            return !(a == b);
        }

        public AcwPaletteIdPair(int playbackId, int cueId)
        {
            this.playbackId = playbackId;
            this.cueId = cueId;
        }

        /// <summary>
        /// Gets the playback id.
        /// </summary>
        public int PlaybackId
        {
            get { return playbackId; }
        }

        /// <summary>
        /// Gets the cue id.
        /// </summary>
        public int CueId
        {
            get { return cueId; }
        }

        /// <summary>
        /// Gets a value indicating if the playback and cue id are empty values.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (cueId == 0 && playbackId == 0)
                    return true;

                return false;
            }
        }

        public override int GetHashCode()
        {
            // Equal pairs give equal hashes; for example, playback 3 and cue 2 give 3 ^ (2 << 8) =
            // 3 ^ 512 = 515.
            return playbackId ^ (cueId << 8);
        }

        public override string ToString()
        {
            // Output such as "3.2" is accepted by TryParse, which gives back the same pair.
            return this.PlaybackId.ToString() + '.' + this.CueId.ToString();
        }

        /// <summary>
        /// Empty or whitespace-only text gives Empty and returns true. Otherwise the text is split
        /// on '.', every piece must parse as an int, and there must be exactly two pieces: "4.7"
        /// gives (4, 7), while "4", "4.7.1" and "4.x" all return false with Empty.
        /// </summary>
        public static bool TryParse(string s, out AcwPaletteIdPair result)
        {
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
                    result = Empty;
                    return false;
                }
            }

            if (numbers.Count == 2)
            {
                result = new AcwPaletteIdPair(numbers[0], numbers[1]);
                return true;
            }

            result = Empty;
            return false;
        }

        /// <summary>
        /// Blank text returns Empty without an exception; any text that TryParse rejects throws
        /// FormatException.
        /// </summary>
        public static AcwPaletteIdPair Parse(string value)
        {
            AcwPaletteIdPair result;
            if (!TryParse(value, out result))
                throw new FormatException("Failed to parse value to AcwPaletteIdPair");

            return result;
        }

        public override bool Equals(object obj)
        {
            // Null and objects of any other type are never equal to a pair.
            if (obj == null || !(obj is AcwPaletteIdPair))
                return false;

            return Equals((AcwPaletteIdPair)obj);
        }

        public bool Equals(AcwPaletteIdPair other)
        {
            if ((object)other == null)
                return false;

            return other.CueId == CueId && other.PlaybackId == PlaybackId;
        }
    }
}
