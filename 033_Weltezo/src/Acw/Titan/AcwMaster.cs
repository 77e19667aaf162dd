/*
 * Identifies a master by a type plus a zero-based index, and converts it to and from strings, a
 * five-byte binary form, and the AcwSpeedSource and AcwSizeSource enums. Equality, hashing and ==
 * all compare type and index, so two values built separately from the same pair are
 * interchangeable. TryParse reads back the "Type:Index" text that ToString writes, and also
 * accepts bare type names and numbered names such as "BPM3". ReadAcwMaster and Write must be used
 * as a pair, since they share a byte-then-Int32 layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan
{
   [DataContract]
   public struct AcwMaster : IEquatable<AcwMaster>
   {
      [DataMember]
      private readonly AcwMasterType type;
      [DataMember]
      private readonly int index;

      public AcwMasterType Type
      {
         get
         {
            return this.type;
         }
      }

      public int Index
      {
         get
         {
            return this.index;
         }
      }

      public AcwMaster(AcwMasterType type, int index)
      {
         this.type  = type;
         this.index = index;
      }

      public AcwMaster(AcwMasterType type) : this(type, 0)
      {
      }

      public override bool Equals(object obj)
      {
         if(obj is AcwMaster)
         {
            return this.Equals((AcwMaster)obj);
         }
         else
         {
            return base.Equals(obj);
         }
      }

      public override int GetHashCode()
      {
         // The index is shifted left eight bits and OR-ed with the type's numeric value. For
         // example, type value 3 with index 2 gives 3 | 512 = 515. Equal masters always get equal
         // hashes, because both parts come from the fields Equals compares.
         return (int)this.Type | this.index << 8;
      }

      /// <summary>
      /// This matches the byte count that Write emits and ReadAcwMaster consumes.
      /// </summary>
      public static int DataCost
      {
         get
         {
            return 5; //1 byte for type, 4 for index
         }
      }

      public bool Equals(AcwMaster other)
      {
         return other.Type == this.Type && other.Index == this.index;
      }

      public static bool operator==(AcwMaster a, AcwMaster b)
      {
         if(System.Object.ReferenceEquals(a, b))
         {
            return true;
         }

         if(((object)a == null))
         {
            return false;
         }

         // Both arguments are value types, so the result comes from Equals(AcwMaster): same type
         // and same index.
         return a.Equals(b);
      }

      public static bool operator!=(AcwMaster a, AcwMaster b)
      {
         return !(a == b);
      }

      public override string ToString()
      {
         // None prints only its type name and drops Index, so None with any index renders as
         // "None". Every other type renders as "Type:Index", which TryParse reads back.
         if(this.Type == AcwMasterType.None)
         {
            return string.Format("{0}", Type, Index);
         }
         else
         {
            return string.Format("{0}:{1}", Type, Index);
         }
      }

      public string ToString(bool longDescription)
      {
         if(longDescription)
         {
            return this.GetDescription();
         }

         return this.ToString();
      }

      public string GetDescription()
      {
         // Only Rate, BPM and Size masters append a number, and they show it one-based: RateMaster
         // index 0 reads as its description followed by " 1". Other types show the description
         // alone and ignore Index.
         switch(this.Type)
         {
            case AcwMasterType.RateMaster:
            case AcwMasterType.BPMMaster:
            case AcwMasterType.SizeMaster:
               return string.Format("{0} {1}", StringEnum.GetDescription(Type), Index + 1);
            default:
               return string.Format("{0}", StringEnum.GetDescription(Type));
         }
      }

      /// <summary>
      /// The three forms are tried in order, and parsing stops at the first match. On failure,
      /// master is default(AcwMaster) and the result is false. A null value throws at Split. Both
      /// Enum.TryParse and the switch are case-sensitive, so "bpm3" fails.
      /// </summary>
      public static bool TryParse(string value, out AcwMaster master)
      {
         string[] split = value.Split(':');
         int index      = 0;
         AcwMasterType type;

         // Form one needs exactly one colon with an integer after it. For example, "BPMMaster:2"
         // gives BPMMaster index 2. The index is taken as written, with no range check, so
         // negative numbers pass.
         if(split.Length == 2 && int.TryParse(split[1], out index) && Enum.TryParse(split[0], out type))
         {
            master = new AcwMaster(type, index);
            return true;
         }

         // Form two is a bare type name and gives index 0. Enum.TryParse also accepts a plain
         // number here as a type value.
         if(Enum.TryParse(value, out type))
         {
            master = new AcwMaster(type);
            return true;
         }

         // Form three uses one-based numbered names, with or without the "Master" suffix, mapped
         // to zero-based indices. "Rate2" and "Rate2Master" both give RateMaster index 1. Only
         // Rate1–4 and BPM1–8 are listed.
         switch(value)
         {
            case "Rate1Master":
            case "Rate1":
            {
               master = new AcwMaster(AcwMasterType.RateMaster, 0);
               return true;
            }
            case "Rate2Master":
            case "Rate2":
            {
               master = new AcwMaster(AcwMasterType.RateMaster, 1);
               return true;
            }
            case "Rate3Master":
            case "Rate3":
            {
               master = new AcwMaster(AcwMasterType.RateMaster, 2);
               return true;
            }
            case "Rate4Master":
            case "Rate4":
            {
               master = new AcwMaster(AcwMasterType.RateMaster, 3);
               return true;
            }
            case "BPM1Master":
            case "BPM1":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 0);
               return true;
            }
            case "BPM2Master":
            case "BPM2":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 1);
               return true;
            }
            case "BPM3Master":
            case "BPM3":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 2);
               return true;
            }
            case "BPM4Master":
            case "BPM4":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 3);
               return true;
            }
            case "BPM5Master":
            case "BPM5":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 4);
               return true;
            }
            case "BPM6Master":
            case "BPM6":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 5);
               return true;
            }
            case "BPM7Master":
            case "BPM7":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 6);
               return true;
            }
            case "BPM8Master":
            case "BPM8":
            {
               master = new AcwMaster(AcwMasterType.BPMMaster, 7);
               return true;
            }
            default:
            {
               // The out parameter must be assigned even on failure, so it gets the default
               // struct.
               master = new AcwMaster();
               return false;
            } 
         }
      }

      public static AcwMaster Parse(string value)
      {
         AcwMaster result;

         if(AcwMaster.TryParse(value, out result))
         {
            return result;
         }
         else
         {
            // Any string that TryParse rejects becomes a FormatException. A null string throws
            // earlier, inside TryParse.
            throw new FormatException("Failed to parse string to AcwMaster");
         }
      }

      public static bool IsMasterSpeedSource(AcwMaster master)
      {
         AcwMasterType type = master.Type;
         // Only the type is checked: None, RateMaster, BPMMaster and LocalMaster qualify whatever
         // the index. So RateMaster index 9 passes here, even though the cast to AcwSpeedSource
         // throws for it. RateGrandMaster is excluded, unlike in IsTypeOfSpeedMaster.
         if(type == AcwMasterType.None || type == AcwMasterType.RateMaster || type == AcwMasterType.BPMMaster || type == AcwMasterType.LocalMaster)
         {
            return true;
         }

         return false;
      }

      public bool IsSpeedSource
      {
         get
         {
            return IsMasterSpeedSource(this);
         }
      }

      /// <summary>
      /// Empty and None are built from the same type and index, so they compare equal.
      /// </summary>
      public static readonly AcwMaster Empty         = new AcwMaster(AcwMasterType.None);
      public static readonly AcwMaster GrandMaster   = new AcwMaster(AcwMasterType.GrandMaster);
      public static readonly AcwMaster SwopMaster    = new AcwMaster(AcwMasterType.SwopMaster);
      public static readonly AcwMaster FlashMaster   = new AcwMaster(AcwMasterType.FlashMaster);
      public static readonly AcwMaster PresetMaster  = new AcwMaster(AcwMasterType.PresetMaster);
      public static readonly AcwMaster PlaybackMaster = new AcwMaster(AcwMasterType.PlaybackMaster);
      public static readonly AcwMaster RateGrandMaster = new AcwMaster(AcwMasterType.RateGrandMaster);
      public static readonly AcwMaster SizeGrandMaster = new AcwMaster(AcwMasterType.SizeGrandMaster);
      public static readonly AcwMaster ABMaster      = new AcwMaster(AcwMasterType.ABMaster);
      public static readonly AcwMaster VideoMaster   = new AcwMaster(AcwMasterType.VideoMaster);
      public static readonly AcwMaster LocalMaster   = new AcwMaster(AcwMasterType.LocalMaster);
      public static readonly AcwMaster None          = new AcwMaster(AcwMasterType.None);

      /// <summary>
      /// Numbered speed sources are one-based and become zero-based indices: BPM1 gives index 0 and
      /// Rate4 gives index 3. FreeRun becomes None. Any unlisted value, including an undefined
      /// number, throws InvalidCastException.
      /// </summary>
      public static explicit operator AcwMaster(AcwSpeedSource speedSource)
      {
         switch(speedSource)
         {
            case AcwSpeedSource.FreeRun:
               return AcwMaster.None;
            case AcwSpeedSource.LocalClock:
               return AcwMaster.LocalMaster;
            case AcwSpeedSource.BPM1:
               return new AcwMaster(AcwMasterType.BPMMaster, 0);
            case AcwSpeedSource.BPM2:
               return new AcwMaster(AcwMasterType.BPMMaster, 1);
            case AcwSpeedSource.BPM3:
               return new AcwMaster(AcwMasterType.BPMMaster, 2);
            case AcwSpeedSource.BPM4:
               return new AcwMaster(AcwMasterType.BPMMaster, 3);
            case AcwSpeedSource.BPM5:
               return new AcwMaster(AcwMasterType.BPMMaster, 4);
            case AcwSpeedSource.BPM6:
               return new AcwMaster(AcwMasterType.BPMMaster, 5);
            case AcwSpeedSource.BPM7:
               return new AcwMaster(AcwMasterType.BPMMaster, 6);
            case AcwSpeedSource.BPM8:
               return new AcwMaster(AcwMasterType.BPMMaster, 7);
            case AcwSpeedSource.Rate1:
               return new AcwMaster(AcwMasterType.RateMaster, 0);
            case AcwSpeedSource.Rate2:
               return new AcwMaster(AcwMasterType.RateMaster, 1);
            case AcwSpeedSource.Rate3:
               return new AcwMaster(AcwMasterType.RateMaster, 2);
            case AcwSpeedSource.Rate4:
               return new AcwMaster(AcwMasterType.RateMaster, 3);
            default:
               throw new InvalidCastException(string.Format("Unknown Speed Source {0} cannot be converted to AcwMaster", speedSource));
         }
      }

      public static explicit operator AcwSpeedSource(AcwMaster master)
      {
         // Only None with index 0 matches here, because == also compares the index. None with any
         // other index reaches the switch, finds no case and throws below.
         if(master == AcwMaster.None)
         {
            return AcwSpeedSource.FreeRun;
         }

         // Indexed types convert back one-based: BPMMaster index 7 gives BPM8, and RateMaster
         // index 3 gives Rate4. An index outside 0–7 or 0–3 breaks out of the inner switch and
         // reaches the throw.
         switch(master.Type)
         {
            case AcwMasterType.LocalMaster:
               return AcwSpeedSource.LocalClock;
            case AcwMasterType.BPMMaster:
               switch(master.Index)
               {
                  case 0:
                     return AcwSpeedSource.BPM1;
                  case 1:
                     return AcwSpeedSource.BPM2;
                  case 2:
                     return AcwSpeedSource.BPM3;
                  case 3:
                     return AcwSpeedSource.BPM4;
                  case 4:
                     return AcwSpeedSource.BPM5;
                  case 5:
                     return AcwSpeedSource.BPM6;
                  case 6:
                     return AcwSpeedSource.BPM7;
                  case 7:
                     return AcwSpeedSource.BPM8;
               }
            break;
            case AcwMasterType.RateMaster:
               switch(master.Index)
               {
                  case 0:
                     return AcwSpeedSource.Rate1;
                  case 1:
                     return AcwSpeedSource.Rate2;
                  case 2:
                     return AcwSpeedSource.Rate3;
                  case 3:
                     return AcwSpeedSource.Rate4;
               }
            break;
         }

         // This is reached by unmatched types such as GrandMaster and by out-of-range indices. The
         // message uses ToString, for example "RateMaster:4".
         throw new InvalidCastException(string.Format("Can't cast {0} to an AcwSpeedSource", master));
      }

      /// <summary>
      /// Size masters map zero-based to one-based, so SizeMaster index 0 becomes Size1; any other
      /// master is the playback's own (Local) size.
      /// </summary>
      public static explicit operator AcwSizeSource(AcwMaster master)
      {
         // An out-of-range SizeMaster index falls back to Local instead of throwing, unlike the
         // speed-source cast.
         if(master.Type == AcwMasterType.SizeMaster && master.Index >= 0 && master.Index < 4)
         {
            return (AcwSizeSource)(master.Index + 1);
         }

         return AcwSizeSource.Local;
      }
   }

   public static class AcwMasterExtensions
   {
      public static AcwMaster ReadAcwMaster(this BinaryReader reader)
      {
         // The byte is cast straight to the enum, so any value from 0 to 255 is accepted as a
         // type. A stream that ends early throws EndOfStreamException.
         var type  = (AcwMasterType)reader.ReadByte();
         int index = reader.ReadInt32();

         return new AcwMaster(type, index);
      }

      public static void Write(this BinaryWriter writer, AcwMaster master)
      {
         // Only the low eight bits of the type's value are written. The index follows as four
         // little-endian bytes, in the order ReadAcwMaster expects.
         writer.Write((byte)master.Type);
         writer.Write(master.Index);
      }
   }
}
