/*
 * Packs an output and a universe into one 64-bit value that names a DMX line: the output goes in
 * the high 32 bits, the universe in the low 32, and -1 is reserved for the parked line. The
 * implicit long conversions expose the packed value directly. ToString and TryParse share the
 * Universe=…;Output=… text form.
 */
using System;
using System.Linq;

namespace Weltezo.Acw
{
    [Serializable]
    public struct DmxLineKey
    {
        public static readonly DmxLineKey Parked = new DmxLineKey(-1);

        long value;

        public DmxLineKey(DmxAssignment assignment)
            : this(assignment.Universe, assignment.Output)
        {
            // Only a parked Dmx assignment becomes the parked key; a parked assignment on another
            // output keeps its packed universe and output.
            if (assignment.Output == ControlOutputSink.Dmx && assignment.IsParked())
            {
                value = -1;
            }
        }

        public DmxLineKey(int universe, ControlOutputSink output)
        {
            // Going through uint keeps a negative universe in the low word without filling the
            // output word when it is combined.
            var u = unchecked((uint)universe);
            var o = unchecked((ulong)output);

            // Universe 3 on an output whose value is 1 packs to 0x0000000100000003.
            value = (long)u | (long)(o << 32);

        }

        DmxLineKey(long key)
        {
            value = key;
        }

        public override int GetHashCode()
        {
            // Shifting by 8 folds the low byte of the output word into the top byte of the hash
            // before the value is cut to 32 bits.
            return unchecked((int)(value ^ (value >> 8)));
        }

        public static bool operator ==(DmxLineKey a, DmxLineKey b)
        {
            // A struct boxed to object is never null, so this branch is not taken and equality
            // compares Universe and Output. Equals compares the raw packed value instead.
            if ((object)a == null || (object)b == null)
            {
                return (object)a == (object)b;
            }

            return a.Universe == b.Universe && a.Output == b.Output;
        }

        public static bool operator !=(DmxLineKey a, DmxLineKey b)
        {
            if ((object)a == null || (object)b == null)
            {
                return (object)a != (object)b;
            }

            return a.Universe != b.Universe || a.Output != b.Output;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DmxLineKey?;
            if (other == null)
                return base.Equals(obj);

            return value == other.Value.value;
        }

        public static implicit operator long(DmxLineKey key)
        {
            return key.value;
        }

        public static implicit operator DmxLineKey(long value)
        {
            return new DmxLineKey(value);
        }

        public override string ToString()
        {
            if (value == -1)
            {
                return "Parked";
            }

            return string.Format("Universe={0};Output={1}", Universe, Output);
        }

        public static bool TryParse(string value, out DmxLineKey key)
        {
            if (value == "Parked")
            {
                key = Parked;
                return true;
            }

            key = new DmxLineKey();

            // Pieces without exactly one '=' are dropped, and a repeated key makes ToDictionary
            // throw rather than return false.
            var parts = value.Split(';').Select(part => part.Split('=')).Where(part => part.Length == 2).ToDictionary(sp => sp[0], sp => sp[1]);
            int universe;
            if (!parts.ContainsKey("Universe") || !int.TryParse(parts["Universe"], out universe))
            {
                return false;
            }

            ControlOutputSink output;
            if (!parts.ContainsKey("Output") || !Enum.TryParse(parts["Output"], out output))
            {
                return false;
            }

            key = new DmxLineKey(universe, output);
            return true;
        }

        public ControlOutputSink Output
        {
            get
            {
                if (IsParked)
                {
                    // The parked value has every bit set, so its high word is reported as Dmx
                    // rather than decoded.
                    return ControlOutputSink.Dmx;
                }

                return (ControlOutputSink)(int)(value >> 32);
            }
        }

        public int Universe
        {
            get
            {
                // The low word is cast back to int, so a universe stored as 0xFFFFFFFE reads as -2
                // again.
                return (int)(value & 0xFFFFFFFF);
            }
        }

        public DmxAssignment ToDmxAssignment()
        {
            if (IsParked)
            {
                return DmxAssignment.Parked;
            }

            return new DmxAssignment(Universe, 0, Output);
        }

        public bool IsParked
        {
            get
            {
                return value == -1;
            }
        }
    }
}
