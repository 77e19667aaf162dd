using System;
using System.Runtime.Serialization;
using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Represents the master in an ACW item
    /// </summary>
    [DataContract]
    public struct AcwMaster : IEquatable<AcwMaster>
    {
        /// <summary>
        /// Empty "None" Master
        /// </summary>
        public static readonly AcwMaster Empty = new AcwMaster(AcwMasterType.None);

        /// <summary>
        /// The shared instances below all use index 0. Numbered masters such as Rate or BPM are
        /// built with the two-argument constructor instead.
        /// </summary>
        public static readonly AcwMaster GrandMaster  = new AcwMaster(AcwMasterType.GrandMaster);

        public static readonly AcwMaster SwopMaster = new AcwMaster(AcwMasterType.SwopMaster);

        public static readonly AcwMaster FlashMaster = new AcwMaster(AcwMasterType.FlashMaster);

        public static readonly AcwMaster PresetMaster = new AcwMaster(AcwMasterType.PresetMaster);

        public static readonly AcwMaster PlaybackMaster = new AcwMaster(AcwMasterType.PlaybackMaster);

        public static readonly AcwMaster RateGrandMaster = new AcwMaster(AcwMasterType.RateGrandMaster);

        public static readonly AcwMaster SizeGrandMaster = new AcwMaster(AcwMasterType.SizeGrandMaster);

        public static readonly AcwMaster ABMaster = new AcwMaster(AcwMasterType.ABMaster);

        public static readonly AcwMaster VideoMaster = new AcwMaster(AcwMasterType.VideoMaster);

        /// <summary>
        /// Local Clock 
        /// </summary>
        public static readonly AcwMaster LocalMaster = new AcwMaster(AcwMasterType.LocalMaster);

        /// <summary>
        /// Equivalent to <see cref="Empty"/>
        /// </summary>
        public static readonly AcwMaster None = new AcwMaster(AcwMasterType.None);

        /// <summary>
        /// The type of master
        /// </summary>
        [DataMember]
        private readonly AcwMasterType type;
        
        /// <summary>
        /// The zero-base index of the master (for multi-masters like RateMaster)
        /// </summary>
        [DataMember]
        private readonly int index;

        /// <summary>
        /// The type of master
        /// </summary>
        public AcwMasterType Type{ get { return type; } }
        
        /// <summary>
        /// The zero-base index of the master (for multi-masters like RateMaster)
        /// </summary>
        public int Index { get { return index; } }

        /// <summary>
        /// Constructor taking the master type and Index
        /// </summary>
        /// <param name="type">Resultant Master Type</param>
        /// <param name="index">index of master</param>
        public AcwMaster(AcwMasterType type, int index)
        {
            // The index is not checked against the type. Any int is stored as given, and it takes
            // part in equality, hashing and text.
            this.type  = type;
            this.index = index;
        }

        /// <summary>
        /// Construcor taking only the Master Type
        /// </summary>
        /// <remarks>
        /// Assumes index 0
        /// </remarks>
        /// <param name="type">Resultant Master Type</param>
        public AcwMaster(AcwMasterType type) : this(type, 0){ }

        #region Standard Overrides

        /// <summary>
        /// Override of Object Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A boxed AcwMaster compares by type and index. Any other object falls to the struct's
            // default Equals, which returns false when the types differ.
            if (obj is AcwMaster)
                return ((IEquatable<AcwMaster>) this).Equals((AcwMaster) obj);

            return base.Equals(obj);
        }

        /// <summary>
        /// Override GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The type fills the low 8 bits and the index sits above them. For example, type value
            // 3 with index 2 gives 3 | 512 = 515. Type values above 255 share bits with the index,
            // so hashes can collide, but Equals still tells such masters apart.
            return ((int)Type) | (index << 8);
        }

        /// <summary>
        /// Equality Check
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(AcwMaster other)
        {
            return other.Type == Type && other.Index == index;
        }

        /// <summary>
        /// Operator ==
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(AcwMaster a, AcwMaster b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null))
                return false;

            // Equality is by type and index only.
            return a.Equals(b);
        }

        /// <summary>
        /// Operator !=
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(AcwMaster a, AcwMaster b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Override ToString, returns a textual relevant value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // None prints only its type name and drops the index. Every other type prints as
            // "Type:Index", which TryParse reads back through its first branch.
            if (Type == AcwMasterType.None)
                return String.Format("{0}", Type, Index);
            return String.Format("{0}:{1}", Type, Index);
        }

        /// <summary>
        /// Overloaded version of ToString that can produce the "long" variety of 
        /// the output oftenseen with masters. Really, this just calls <see cref="GetDescription"/>
        /// and falls back to ToString if longDescription is false
        /// </summary>
        /// <param name="longDescription">Indicates whether the representation should include Master Names</param>
        /// <returns></returns>
        public string ToString(bool longDescription)
        {
            if (longDescription)
                return GetDescription();
            return ToString();
        }

        /// <summary>
        /// Creates a valid representation of the AcwMaster in the long description
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            // Only Rate, BPM and Size masters are numbered. The shown number is one-based, so
            // index 0 prints as "... 1".
            if (Type == AcwMasterType.RateMaster || Type == AcwMasterType.BPMMaster || Type == AcwMasterType.SizeMaster)
                return String.Format("{0} {1}", StringEnum.GetDescription(Type), Index + 1);

            return String.Format("{0}", StringEnum.GetDescription(Type));
        }
        #endregion

        #region Conversion Methods

        /// <summary>
        /// Parses a string representation of an AcwMaster instance
        /// </summary>
        /// <param name="value">source string</param>
        /// <param name="master">resultant instance</param>
        /// <returns>Indictes if the value could be parsed</returns>
        public static bool TryParse(string value, out AcwMaster master)
        {
            // A null value throws here instead of returning false.
            var sections = value.Split(':');
            var index    = 0;
            AcwMasterType type;
            // This is the "Type:Index" form written by ToString(). Enum.TryParse also accepts
            // numeric text, and it does not check that the number is a defined member.
            if(sections.Length == 2 && int.TryParse(sections[1], out index) && Enum.TryParse(sections[0], out type))
            {
                master = new AcwMaster(type, index);
                return true;
            }
            // A bare type name, such as the text printed for None, gets index 0.
            if (Enum.TryParse(value, out type))
            {
                master = new AcwMaster(type);
                return true;
            }
            // These are fixed names for the four Rate and BPM masters, with or without the
            // "Master" suffix. The digit is one-based and the index zero-based, so "Rate3" gives
            // index 2.
            switch(value)
            {
                case "Rate1Master" :
                case "Rate1": master = new AcwMaster(AcwMasterType.RateMaster, 0); return true;
                case "Rate2Master" :
                case "Rate2" :  master = new AcwMaster(AcwMasterType.RateMaster, 1); return true;
                case "Rate3Master" :
                case "Rate3" :  master = new AcwMaster(AcwMasterType.RateMaster, 2); return true;
                case "Rate4Master" :
                case "Rate4" :  master = new AcwMaster(AcwMasterType.RateMaster, 3); return true;
                case "BPM1Master" :
                case "BPM1" :  master = new AcwMaster(AcwMasterType.BPMMaster, 0); return true;
                case "BPM2Master" :
                case "BPM2" :  master = new AcwMaster(AcwMasterType.BPMMaster, 1); return true;
                case "BPM3Master" :
                case "BPM3" :  master = new AcwMaster(AcwMasterType.BPMMaster, 2); return true;
                case "BPM4Master" :
                case "BPM4" :  master = new AcwMaster(AcwMasterType.BPMMaster, 3); return true;
            }
            // On failure the out value is the default struct.
            master = new AcwMaster();
            return false;
        }

        /// <summary>
        /// Parses a string representation of an AcwMaster instance
        /// </summary>
        /// <param name="value">source string</param>
        /// <returns>resultant instance (throws an exception on failure)</returns>
        public static AcwMaster Parse(string value)
        {
            AcwMaster answer;
            if (TryParse(value, out answer))
                return answer;
            // Parse still throws on a null value, from the Split call in TryParse.
            throw new FormatException("Failed to parse string to AcwMaster");
        }
        #endregion

        #region Speed Utilities

        /// <summary>
        /// Quick method to determine if a specific master can be used as a speed source
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public static bool IsMasterSpeedSource(AcwMaster master)
        {
            // None counts as a speed source because it maps to FreeRun. Size masters and all other
            // types do not.
            switch (master.Type)
            {
                case AcwMasterType.None:
                case AcwMasterType.BPMMaster:
                case AcwMasterType.RateMaster:
                case AcwMasterType.LocalMaster:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating if the specific AcwMaster instance can be used as a speed source
        /// </summary>
        public bool IsSpeedSource { get { return IsMasterSpeedSource(this); } }

        #endregion

        #region Conversion Routines
        /// <summary>
        /// Cast from AcwSpeedSource to AcwMaster
        /// </summary>
        /// <remarks>
        /// Freerun is AcwMaster.None
        /// </remarks>
        /// <param name="speedSource"></param>
        /// <returns></returns>
        public static explicit operator AcwMaster(AcwSpeedSource speedSource)
        {
            // The one-based source names map to zero-based indexes, so BPM1 becomes BPMMaster
            // index 0.
            switch (speedSource)
            {
                case AcwSpeedSource.FreeRun : return AcwMaster.None;
                case AcwSpeedSource.LocalClock : return AcwMaster.LocalMaster;
                case AcwSpeedSource.BPM1 : return new AcwMaster(AcwMasterType.BPMMaster, 0);
                case AcwSpeedSource.BPM2 : return new AcwMaster(AcwMasterType.BPMMaster, 1);
                case AcwSpeedSource.BPM3 : return new AcwMaster(AcwMasterType.BPMMaster, 2);
                case AcwSpeedSource.BPM4 : return new AcwMaster(AcwMasterType.BPMMaster, 3);
                case AcwSpeedSource.Rate1 : return new AcwMaster(AcwMasterType.RateMaster, 0);
                case AcwSpeedSource.Rate2 : return new AcwMaster(AcwMasterType.RateMaster, 1);
                case AcwSpeedSource.Rate3 : return new AcwMaster(AcwMasterType.RateMaster, 2);
                case AcwSpeedSource.Rate4 : return new AcwMaster(AcwMasterType.RateMaster, 3);
            }
            // Values outside the listed members, for example an int cast to the enum, end up here.
            throw new InvalidCastException(String.Format("Unknown Speed Source {0} cannot be converted to AcwMaster", speedSource));
        }

        /// <summary>
        /// Cast from AcwMaster to an AcwSpeedSource
        /// </summary>
        /// <remarks>
        /// throws an InvalidCastException if master is not a speed source
        /// </remarks>
        /// <param name="master"></param>
        /// <returns></returns>
        public static explicit operator AcwSpeedSource(AcwMaster master)
        {
            // Only None with index 0 is equal to AcwMaster.None. A None with any other index is
            // not in the switch, so it throws below.
            if (master == AcwMaster.None)
                return AcwSpeedSource.FreeRun;

            switch(master.Type)
            {
                case AcwMasterType.LocalMaster : return AcwSpeedSource.LocalClock;
                case AcwMasterType.BPMMaster :
                    // Only indexes 0 to 3 map to a speed source. Any other index breaks out of the
                    // switch and throws.
                    switch(master.Index)
                    {
                        case 0 : return AcwSpeedSource.BPM1;
                        case 1 : return AcwSpeedSource.BPM2;
                        case 2 : return AcwSpeedSource.BPM3;
                        case 3 : return AcwSpeedSource.BPM4;
                    }
                    break;
                case AcwMasterType.RateMaster :
                    switch (master.Index)
                    {
                        case 0: return AcwSpeedSource.Rate1;
                        case 1: return AcwSpeedSource.Rate2;
                        case 2: return AcwSpeedSource.Rate3;
                        case 3: return AcwSpeedSource.Rate4;
                    }
                    break;
            }
            throw new InvalidCastException(String.Format("Can't cast {0} to an AcwSpeedSource", master));
        }
        #endregion
    }
}
