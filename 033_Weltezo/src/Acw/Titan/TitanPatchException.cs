using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// An exception thrown instantiate a fixture
    /// </summary>
    [DataContract]
    public class TitanPatchException : TitanException
    {
        /// <summary>
        /// The manufacturer of the fixture if known
        /// </summary>
        [DataMember]
        public string FixtureManufacturer;
        /// <summary>
        /// The name of the fixture if known
        /// </summary>
        [DataMember]
        public string FixtureName;
        /// <summary>
        /// The fixture mode if known
        /// </summary>
        [DataMember]
        public string FixtureMode;
        /// <summary>
        /// The DMX address where the exception was thrown if known
        /// </summary>
        [DataMember]
        public DmxAssignment DmxAddress;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="message">an exception message</param>
        public TitanPatchException(string message) : base(message) { }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="message">an exception message</param>
        /// <param name="fixtureManufacturer"><see cref="FixtureManufacturer"/></param>
        /// <param name="fixtureName"><see cref="FixtureName"/></param>
        /// <param name="fixtureMode"><see cref="FixtureMode"/></param>
        /// <param name="dmxAddress"><see cref="DmxAddress"/></param>
        public TitanPatchException(string message, string fixtureManufacturer, string fixtureName, string fixtureMode, DmxAssignment dmxAddress) : base(message)
        {
            FixtureManufacturer = fixtureManufacturer;
            FixtureName = fixtureName;
            FixtureMode = fixtureMode;
            DmxAddress = dmxAddress;
        }
    }

    /// <summary>
    /// A DMX assignment
    /// </summary>
    [DataContract]
    public class DmxAssignment : IExtensibleDataObject, IComparable<DmxAssignment>
    {
        /// <summary>
        /// DMX Universe 0
        /// </summary>
        public const int ZeroUniverse = 0;
        /// <summary>
        /// DMX Address 0
        /// </summary>
        public const int ZeroAddress = 0;
        /// <summary>
        /// The universe used for a parked assignment
        /// </summary>
        /// <remarks>Using 0 supports fixtures, that don't have their masterintensity at the first address (0)</remarks>
        public const int ParkedUniverse = 0;
        /// <summary>
        /// The address used for a parked assignment
        /// </summary>
        public const int ParkedAddress = -1;

        private int address;
        private int universe;

        public class ParkedLastComparer : IComparer<DmxAssignment>
        {
            public int Compare(DmxAssignment x, DmxAssignment y)
            {
                // Parked assignments get int.MaxValue so they sort after every address. Outputs
                // other than Dmx and FindFixture get -1 from AbsoluteAddress and sort first unless
                // they are parked. Null arguments throw.
                int lKey = x.IsParked() ? int.MaxValue : x.AbsoluteAddress();
                int rKey = y.IsParked() ? int.MaxValue : y.AbsoluteAddress();
                return  lKey.CompareTo(rKey);
            }
        }

        private ControlOutputSink output;

        /// <summary>
        /// Initialize from universe and address
        /// </summary>
        /// <param name="universe"><see cref="Universe"/></param>
        /// <param name="address"><see cref="Address"/></param>
        public DmxAssignment(int universe, int address)
        {
            Universe = universe;
            Address = address;
        }

        /// <summary>
        /// Initialize from universe and address and output sink
        /// </summary>
        /// <param name="universe"><see cref="Universe"/></param>
        /// <param name="address"><see cref="Address"/></param>
        /// <param name="output"><see cref="Output"/></param>
        public DmxAssignment(int universe, int address, ControlOutputSink output)
            : this(universe, address)
        {
            Output = output;
        }

        /// <summary>
        /// Initialize from an absolute address
        /// </summary>
        /// <param name="absoluteAddress">An absolute address</param>
        public DmxAssignment(int absoluteAddress)
        {
            if (absoluteAddress == ParkedAbsoluteAddress())
            {
                Universe = ParkedUniverse;
                Address = ParkedAddress;
            }
            else
            {
                // Example: 1030 gives universe 2, address 6. C# division truncates toward zero, so
                // a negative value other than -1 gives a negative address; -5 gives universe 0,
                // address -5.
                Universe = absoluteAddress / 512;
                Address = absoluteAddress % 512;
            }
        }

        /// <summary>
        /// Initialize from an absolute address and output sink
        /// </summary>
        /// <param name="absoluteAddress">An absolute address</param>
        /// <param name="output"><see cref="Output"/></param>
        public DmxAssignment(int absoluteAddress, ControlOutputSink output)
            : this(absoluteAddress)
        {
            Output = output;
        }

        /// <summary>
        /// Leaves universe 0 and address 0, which is Zero, not Parked.
        /// </summary>
        public DmxAssignment()
        {
        }

        #region Operators

        /// <summary>
        /// Equality comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether the two assignments are equal</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator ==(DmxAssignment a, DmxAssignment b)
        {
            // Casting to object keeps this operator from calling itself. Two nulls are equal; one
            // null is not. Output takes part in equality, unlike in > and <.
            if ((object) a == null || (object) b == null)
            {
                return ReferenceEquals(a, b);
            }

            return a.Universe == b.Universe && a.Address == b.Address && a.Output == b.Output;
        }

        /// <summary>
        /// Inquality comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether the two assignments are not equal</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator !=(DmxAssignment a, DmxAssignment b)
        {
            if ((object) a == null || (object) b == null)
            {
                return !ReferenceEquals(a, b);
            }

            return a.Universe != b.Universe || a.Address != b.Address || a.Output != b.Output;
        }

        /// <summary>
        /// Greater than comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether one assignment is greater than another assignment</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator >(DmxAssignment a, DmxAssignment b)
        {
            // A null operand makes both > and < false. >= and <= are then true only when both
            // operands are null.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            // Only universe and then address are compared, and Output is ignored. == does include
            // Output, so >= and <= combine both rules. Example: universe 1, address 0 is greater
            // than universe 0, address 511.
            return a.Universe == b.Universe ? a.Address > b.Address : a.Universe > b.Universe;
        }

        /// <summary>
        /// Less than comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether one assignment is less than another assignment</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator <(DmxAssignment a, DmxAssignment b)
        {
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Universe == b.Universe ? a.Address < b.Address : a.Universe < b.Universe;
        }

        /// <summary>
        /// Greater than or equal to comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether one assignment is greater than or equal to another assignment</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator >=(DmxAssignment a, DmxAssignment b)
        {
            return a == b || a > b;
        }

        /// <summary>
        /// Less than or equal to comparison
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>Whether one assignment is less than or equal to another assignment</returns>
        /// <remarks>Handles null checks</remarks>
        public static bool operator <=(DmxAssignment a, DmxAssignment b)
        {
            return a == b || a < b;
        }

        /// <summary>
        /// Addition
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>The sum of the two assignments</returns>
        /// <remarks>Universe and Address information is collapsed</remarks>
        public static DmxAssignment operator +(DmxAssignment a, DmxAssignment b)
        {
            // Example: universe 1, address 10 (522) plus universe 0, address 20 (20) gives 542,
            // which is universe 1, address 30. Only the left operand's output is kept.
            return new DmxAssignment(a.AbsoluteAddress() + b.AbsoluteAddress(), a.Output);
        }

        /// <summary>
        /// Addition
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>The sum of the two assignments</returns>
        /// <remarks>Universe and Address information is collapsed</remarks>
        public static DmxAssignment operator +(DmxAssignment a, int b)
        {
            // A parked assignment is returned as the same instance, not a copy, and the offset
            // never moves it. Every other result is a new instance.
            if (a.IsParked())
            {
                return a;
            }
            else
            {
                return new DmxAssignment(a.AbsoluteAddress() + b) { Output = a.Output };
            }
        }

        /// <summary>
        /// Increment
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <returns>The incremented assignment</returns>
        public static DmxAssignment operator ++(DmxAssignment a)
        {
            // There is no parked check here. A parked assignment (absolute -1) increments to
            // universe 0, address 0.
            return new DmxAssignment(a.AbsoluteAddress() + 1) { Output = a.Output };
        }

        /// <summary>
        /// Subtraction
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>The difference of the two assignments</returns>
        /// <remarks>Universe and Address information is collapsed</remarks>
        public static DmxAssignment operator -(DmxAssignment a, DmxAssignment b)
        {
            return new DmxAssignment(a.AbsoluteAddress() - b.AbsoluteAddress()) { Output = a.Output };
        }

        /// <summary>
        /// Subtraction
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <param name="b">Another assignment</param>
        /// <returns>The difference of the two assignments</returns>
        /// <remarks>Universe and Address information is collapsed</remarks>
        public static DmxAssignment operator -(DmxAssignment a, int b)
        {
            return new DmxAssignment(a.AbsoluteAddress() - b) { Output = a.Output };
        }


        /// <summary>
        /// Decrement
        /// </summary>
        /// <param name="a">An assignment</param>
        /// <returns>The decremented assignment</returns>
        public static DmxAssignment operator --(DmxAssignment a)
        {
            // Decrementing universe 0, address 0 gives absolute -1, which the constructor turns
            // into the parked assignment; the output is kept.
            return new DmxAssignment(a.AbsoluteAddress() - 1) { Output = a.Output };
        }

        #endregion // Operators

        #region Overrides

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is DmxAssignment)
            {
                return this == (DmxAssignment) obj;
            }
            // For null or any other type this falls back to reference equality, so the result is
            // false.
            return base.Equals(obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same fields as ==, so equal assignments hash equally. Example: output value
            // 1, universe 2, address 6 gives 16777216 + 1030 = 16778246.
            return ((int) Output << 24) + Universe * 512 + Address;
        }

        #endregion // Overrides

        /// <summary>
        /// Get/set the address part of the assignment
        /// </summary>
        [DataMember]
        public int Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Get/set the universe part of the assignment
        /// </summary>
        [DataMember]
        public int Universe
        {
            get { return universe; }
            set { universe = value; }
        }

        [DataMember]
        public ControlOutputSink Output
        {
            get { return output; }
            set { output = value; }
        }

        /// <summary>
        /// The absolute address, i.e. Universe * 512 + Address
        /// </summary>
        public int AbsoluteAddress()
        {
            // Every output other than Dmx and FindFixture yields -1 here. Arithmetic on those
            // assignments therefore starts from -1, and ToString prints "Parked" whatever Universe
            // and Address hold.
            if (Output == ControlOutputSink.Dmx || Output == ControlOutputSink.FindFixture)
            {
                return AbsoluteAddressAllTypes();
            }
            else
            {
                return ParkedAbsoluteAddress();
            }
        }

        /// <summary>
        /// The absoulte address mapped to all types
        /// </summary>
        public int AbsoluteAddressAllTypes()
        {
            return Universe * 512 + Address;
        }

        /// <summary>
        /// A zero assignment
        /// </summary>
        public static DmxAssignment Zero
        { 
            get 
            { 
                // Zero and Parked build a new instance on each call, so changing one leaves later
                // ones unaffected.
                return new DmxAssignment(ZeroUniverse, ZeroAddress); 
            } 
        }

        /// <summary>
        /// A parked assignment
        /// </summary>
        public static DmxAssignment Parked
        { 
            get 
            { 
                return new DmxAssignment(ParkedUniverse, ParkedAddress); 
            }
        }

        /// <summary>
        /// The DMX format of a parked address
        /// </summary>
        /// <returns><see cref="ParkedAbsoluteAddress"/></returns>
        public static int ParkedAbsoluteAddress()
        {
            // 0 * 512 + -1 = -1.
            return ParkedUniverse * 512 + ParkedAddress;
        }


        /// <summary>
        /// Create an assignment from a universe and the first address
        /// </summary>
        /// <param name="universe">A universe</param>
        /// <returns>An DMX assignment that points to the first universe</returns>
        public static DmxAssignment FromUniverse(int universe)
        {
            return new DmxAssignment(universe, 0);
        }

        /// <summary>
        /// Tests if an assignment is parked
        /// </summary>
        public bool IsParked()
        {
            // Only universe and address are checked; Output is ignored.
            return Universe == ParkedUniverse && Address == ParkedAddress;
        }


        /// <summary>
        /// Each call builds a new key from the current universe and output.
        /// </summary>
        public DmxLineKey LineKey { get { return new DmxLineKey(this); } }


        public ExtensionDataObject ExtensionData { get; set; }
        public override string ToString()
        {
            // Display is one-based: universe 2, address 6 prints "3.7". SaveString keeps the
            // zero-based values.
            if(AbsoluteAddress() < 0)
            {
                return "Parked";
            }

            return String.Format("{0}.{1}", Universe + 1, Address + 1);
        }

        public int CompareTo(DmxAssignment other)
        {
            if (other == null)
            {
                return 1;
            }
            // Different outputs are ordered by their output value. Assignments on the same
            // output are ordered, by AbsoluteAddressAllTypes, so non-DMX outputs are still ordered
            // by position. A null other sorts first.
            if (Output != other.Output) return Output.CompareTo(other.Output);
            return AbsoluteAddressAllTypes().CompareTo(other.AbsoluteAddressAllTypes());
        }

        public string SaveString()
        {
            // Example: universe 2, address 6 on Dmx saves as "Dmx.2.6". A parked assignment saves
            // as "<output>.0.-1", and TryParse reads it back because '-' is not a separator.
            return string.Format("{0}.{1}.{2}", Output, Universe, Address);
        }

        public static bool TryParse(string stringValue, out DmxAssignment result)
        {
            ControlOutputSink sink;
            int u, a;

            // A null string throws here. Empty or whitespace-only input counts as parked and
            // succeeds.
            var value = stringValue.Trim();
            if(value == string.Empty)
            {
                result = Parked;
                return true;
            }

            var parts = new List<string>();
            foreach(var p in value.Split('.')) parts.Add(p);
           
            
                // Exactly three dot-separated parts are required, and any other count fails.
                // Enum.TryParse is case-sensitive and also accepts numeric text. Every failure
                // returns Parked with false.
                if(parts.Count == 3) // type.u.a
                {
                    if(!Enum.TryParse(parts[0], out sink))
                    {
                        result = Parked;
                        return false;
                    }

                    if(!int.TryParse(parts[1], out u))
                    {
                        result = Parked;
                        return false;
                    }

                    if(!int.TryParse(parts[2], out a))
                    {
                        result = Parked;
                        return false;
                    }

                    result = new DmxAssignment(u, a, sink);
                    return true;
                }
             

            result = Parked;
            return false;

        }

        public static string DmxAssignmentXmlNodeName = "DmxAssignment";

        public void SaveXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(DmxAssignmentXmlNodeName);
            writer.WriteAttributeString("Output", Output.ToString());
            writer.WriteAttributeString("Universe", Universe.ToString());
            writer.WriteAttributeString("Address", Address.ToString());
            writer.WriteEndElement();
        }

        public bool LoadXml(System.Xml.XPath.XPathNavigator navigator)
        {
            bool success = true;
            // The navigator must sit on the DmxAssignment element, since attributes are selected
            // relative to it. A missing Output leaves Dmx, but a failed Enum.TryParse resets the
            // value to the enum default. Each property is assigned even when its attribute fails;
            // the result only reports whether all three were read.
            var sinkText = ControlOutputSink.Dmx;
            var sinkNode = navigator.SelectSingleNode("@Output");
            if (sinkNode != null)
            {
                if(!Enum.TryParse(sinkNode.Value, out sinkText))
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            Output = sinkText;

            int u = 0;
            var uNode = navigator.SelectSingleNode("@Universe");
            if(uNode != null)
            {
                if(!int.TryParse(uNode.Value, out u))
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            Universe = u;

            int a = 0;
            var aNode = navigator.SelectSingleNode("@Address");
            if(aNode != null)
            {
                if(!int.TryParse(aNode.Value, out a))
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            Address = a;

            return success;
        }
    }

    public class DmxAssignmentUniverseComparer : IEqualityComparer<DmxAssignment>
    {
        public bool Equals(DmxAssignment x, DmxAssignment y)
        {
            // Address is ignored: assignments match by output, universe and parked state. Null
            // arguments throw.
            return x.Output == y.Output && x.Universe == y.Universe && x.IsParked() == y.IsParked();
        }
        public int GetHashCode(DmxAssignment obj)
        {
            // Hashes the same fields that Equals compares: output in the low bits, bit 2048
            // marking parked, and universe from bit 12 up. Example: universe 3, output value 1,
            // not parked gives 12289.
            return (int)obj.Output | (obj.IsParked() ? 2048 : 0) | obj.Universe << 12;
        }
    }

    /// <summary>
    /// A key for a combination of output sink (DMX, sACN, ArtNet, ...) and universe
    /// </summary>
    [Serializable]
    public struct DmxLineKey
    {

        /// <summary>
        /// Combined 64-Bit packed key
        /// </summary>
        private Int64 value;

        /// <summary>
        /// A parked key
        /// </summary>
        public static readonly DmxLineKey Parked = new DmxLineKey(-1);

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="assignment"><see cref="Universe"/>, <see cref="Output"/></param>
        public DmxLineKey(DmxAssignment assignment)
            : this(assignment.Universe, assignment.Output)
        {
            // A parked DMX assignment has universe 0. Without this override it would share the key
            // of DMX universe 0. Parked assignments on other outputs still key as universe 0 of
            // that output.
            if (assignment.Output == ControlOutputSink.Dmx && assignment.IsParked())
            {
                value = -1;
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="universe"><see cref="Universe"/></param>
        /// <param name="output"><see cref="Output"/></param>
        public DmxLineKey(int universe, ControlOutputSink output)
        {
            // Going through uint keeps a negative universe in the low word without filling the
            // output word. Example: universe 3 with an output whose numeric value is 2 packs to
            // 0x0000000200000003.
            ulong u = (uint)universe;
            ulong s = (ulong)output;
            value = (Int64)(u | (s << 32)); // s u
        }

        /// <summary>
        /// Initialize from a packed key
        /// </summary>
        /// <param name="key">A packed key created from target universe and output type</param>
        private DmxLineKey(Int64 key)
        {
            this.value = key;
        }

        public override int GetHashCode()
        {
           // The cast keeps only the low 32 bits. The shift by 8 brings the lowest byte of Output
           // (bits 32-39) into bits 24-31; higher output bits do not reach the hash.
           return (int)(value ^ (value >> 8));
        }


        /// <summary>
        /// Operator for checking if the output target and universe are equal
        /// </summary>
        /// <param name="a">Operand A</param>
        /// <param name="b">Operand B</param>
        /// <returns><see langword="true"/> if output target and universe are equal, <see langword="false"/> otherwise</returns>
        public static bool operator ==(DmxLineKey a, DmxLineKey b)
        {
            if ((object)a == null || (object)b == null)
            {
                return ReferenceEquals(a, b);
            }

            return a.Universe == b.Universe && a.Output == b.Output;
        }

        /// <summary>
        /// Operator for checking if the output target and universe are NOT equal
        /// </summary>
        /// <param name="a">Operand A</param>
        /// <param name="b">Operand B</param>
        /// <returns><see langword="true"/> if output target and universe are NOT equal, <see langword="false"/> otherwise</returns>
        public static bool operator !=(DmxLineKey a, DmxLineKey b)
        {
            if ((object)a == null || (object)b == null)
            {
                return !ReferenceEquals(a, b);
            }

            return a.Universe != b.Universe || a.Output != b.Output;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is DmxLineKey)
            {
                // Comparing the packed value agrees with ==, because Universe and Output together
                // cover all 64 bits.
                return this.value == ((DmxLineKey)obj).value;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Implicit cast to 64 bit
        /// </summary>
        public static implicit operator Int64(DmxLineKey key)
        {
            return key.value;
        }


        /// <summary>
        /// Implicit cast to key
        /// </summary>
        public static implicit operator DmxLineKey(Int64 value)
        {
            // Any 64-bit value converts without checks, including -1, which is Parked.
            return new DmxLineKey(value);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            if(value == -1)
            {
                return "Parked";
            }
            // TryParse reads this format back; Parked is written as the literal "Parked".
            return string.Format("Universe={0};Output={1}", Universe, Output);
        }

        public static bool TryParse(string value, out DmxLineKey key)
        {
            if(value == "Parked")
            {
                key = Parked;
                return true;
            }
            
            // On failure the key stays at the default: universe 0 and the output with numeric
            // value 0.
            key = new DmxLineKey();

            var assignments = value.Split(';');
            // Parts without exactly one '=' are skipped. A repeated name, such as two Universe
            // entries, makes ToDictionary throw ArgumentException. A null value throws at Split.
            var pairs = assignments.Select(part => part.Split('=')).Where(part => part.Length == 2).ToDictionary(sp => sp[0], sp => sp[1]);

            int universe;
            if(!pairs.ContainsKey("Universe") || !int.TryParse(pairs["Universe"], out universe))
            {
                return false;
            }

            ControlOutputSink output;
            if(!pairs.ContainsKey("Output") || !Enum.TryParse(pairs["Output"], out output))
            {
                return false;
            }

            key = new DmxLineKey(universe, output);
            return true;
        }

        /// <summary>
        /// The control output sink
        /// </summary>
        public ControlOutputSink Output { get { return (ControlOutputSink)(value >> 32); } }

        /// <summary>
        /// The universe
        /// </summary>
        public int Universe { get { return (int)(value & 0xFFFFFFFF); } }

        public DmxAssignment ToDmxAssignment()
        {
            if(this.value == -1)
            {
                return DmxAssignment.Parked;
            }


            // The key holds no address, so the result points at address 0 of the universe. A
            // parked key returns Parked without the original output.
            return new DmxAssignment(Universe, DmxAssignment.ZeroAddress, Output);
        }
    }
}
