using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Attribute groups to record, clear or time, one bit each (the IPCGBES banks, FX and Time, then
    /// channel controls and shapes); All, (AcwRecordMask)511, is every bank with Time.
    /// </summary>
    [System.Flags]
    public enum AcwRecordMask
    {
        None = 0,
        Intensity = 1,
        Position = 2,
        Colour = 4,
        Gobo = 8,
        Beam = 16,
        Effect = 32,
        Special = 64,
        FX = 128,
        Time = 256,
        AllAttributes = Intensity | Position | Colour | Gobo | Beam | Effect | Special | FX,
        All = AllAttributes | Time,
        ChannelControl = 512,
        Shape = 1024,
        AttributeImage = 2048,
        AttributeVideo = 4096,
        AttributeShapers = 8192,
        Ipcgbes = Intensity | Position | Colour | Gobo | Beam | Effect | Special
    }

    /// <summary>
    /// The single groups of <see cref="AcwRecordMask"/> and their short text.
    /// </summary>
    public static class AcwRecordMaskExtensions
    {
        /// <summary>
        /// Each single group, in bank order.
        /// </summary>
        public static readonly AcwRecordMask[] AllMaskEntries =
        {
            AcwRecordMask.Intensity, AcwRecordMask.Position, AcwRecordMask.Colour, AcwRecordMask.Gobo,
            AcwRecordMask.Beam, AcwRecordMask.Effect, AcwRecordMask.Special, AcwRecordMask.FX, AcwRecordMask.Time
        };

        /// <summary>
        /// The initials of the groups set in the mask, in bank order: Intensity|Colour gives "IC".
        /// </summary>
        public static string ToString(AcwRecordMask mask)
        {
            return string.Concat(AllMaskEntries.Where(m => (mask & m) == m).Select(m => Letters[m]));
        }

        /// <summary>
        /// One place per group in bank order: the initial where the group is set, the blank where
        /// it is not. Intensity|Colour with "-" gives "I-C------".
        /// </summary>
        public static string ToStringWithBlanks(this AcwRecordMask mask, string blank)
        {
            return string.Concat(AllMaskEntries.Select(m => (mask & m) == m ? Letters[m] : blank));
        }

        static readonly Dictionary<AcwRecordMask, string> Letters = new Dictionary<AcwRecordMask, string>
        {
            { AcwRecordMask.Intensity, "I" }, { AcwRecordMask.Position, "P" }, { AcwRecordMask.Colour, "C" },
            { AcwRecordMask.Gobo, "G" }, { AcwRecordMask.Beam, "B" }, { AcwRecordMask.Effect, "E" },
            { AcwRecordMask.Special, "S" }, { AcwRecordMask.FX, "F" }, { AcwRecordMask.Time, "T" }
        };
    }
}
