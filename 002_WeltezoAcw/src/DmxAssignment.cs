/*
 * Represents a DMX channel position as a zero-based universe and address plus the output it is
 * routed to, with 512 addresses per universe. Most arithmetic converts to one absolute address
 * (universe * 512 + address), works on that integer and converts back through the absoluteAddress
 * constructor. Universe 0 with address -1 marks a parked assignment. AbsoluteAddress also reports
 * -1 for outputs other than Dmx and FindFixture. Text (SaveString/TryParse), XML (SaveXml/LoadXml)
 * and data-contract forms exist side by side.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace Weltezo.Acw
{
    [DataContract]
    public class DmxAssignment : IExtensibleDataObject, IComparable<DmxAssignment>
    {
			public const int MaxUniverseAddress = 512;
			public const int ZeroUniverse = 0;
			public const int ZeroAddress = 0;

			public const int ParkedUniverse = 0;
			public const int ParkedAddress = -1;

			public DmxAssignment(DmxAssignment source)
				: this (source.Universe, source.Address, source.Output)
			{

			}

			public DmxAssignment(int universe, int address)
			{
				Universe = universe;
				Address = address;
			}

			public DmxAssignment(int universe, int address, ControlOutputSink output)
				: this(universe, address)
			{
				Output = output;
			}

			/// <summary>
			/// Splits an absolute address: 1030 gives universe 2 and address 6. Only -1 maps to
			/// parked; because C# division truncates toward zero, -5 gives universe 0 and address
			/// -5.
			/// </summary>
			public DmxAssignment(int absoluteAddress)
			{
				if (absoluteAddress == -1)
				{
					Universe = ParkedUniverse;
					Address = ParkedAddress;
				}
				else
				{
					Universe = absoluteAddress / MaxUniverseAddress;
					Address = absoluteAddress % MaxUniverseAddress;
				}
			}

			public DmxAssignment(int absoluteAddress, ControlOutputSink output)
				: this(absoluteAddress)
			{
				Output = output;
			}
			public DmxAssignment()
			{
			}

			public static bool operator ==(DmxAssignment a, DmxAssignment b)
			{
				// Casting to object avoids calling this operator again while checking for null.
				// Two nulls are equal; a single null is not.
				if ((object)a == null || (object)b == null)
				{
					return (object)a == (object)b;
				}

				// Output takes part in equality, but the ordering operators below compare only
				// universe and address.
				return a.Universe == b.Universe
					&& a.Address == b.Address
					&& a.Output == b.Output;
			}

			public static bool operator !=(DmxAssignment a, DmxAssignment b)
			{
				if ((object)a == null || (object)b == null)
				{
					return (object)a != (object)b;
				}

				return a.Universe != b.Universe
					|| a.Address != b.Address
					|| a.Output != b.Output;
			}

			public static bool operator >(DmxAssignment a, DmxAssignment b)
			{
				if ((object)a == null || (object)b == null)
				{
					return false;
				}

				if (a.Universe == b.Universe)
				{
					return a.Address > b.Address;
				}

				return a.Universe > b.Universe;
			}

			public static bool operator <(DmxAssignment a, DmxAssignment b)
			{
				if ((object)a == null || (object)b == null)
				{
					return false;
				}

				if (a.Universe == b.Universe)
				{
					return a.Address < b.Address;
				}

				return a.Universe < b.Universe;
			}

			/// <summary>
			/// a == b also needs the same Output. So two assignments at the same place on different
			/// outputs give false here, since they are neither equal nor greater.
			/// </summary>
			public static bool operator >=(DmxAssignment a, DmxAssignment b)
			{
				if (a == b)
				{
					return true;
				}

				return a > b;
			}

			public static bool operator <=(DmxAssignment a, DmxAssignment b)
			{
				if (a == b)
				{
					return true;
				}

				return a < b;
			}

			public static DmxAssignment operator +(DmxAssignment a, DmxAssignment b)
			{
				// Both sides go through AbsoluteAddress, which is -1 for outputs other than Dmx
				// and FindFixture. The sum keeps the left operand's Output.
				return new DmxAssignment(a.AbsoluteAddress() + b.AbsoluteAddress(), a.Output);
			}

			public static DmxAssignment operator +(DmxAssignment a, int b)
			{
				// A parked assignment comes back as the same instance, not a copy.
				if (a.IsParked())
				{
					return a;
				}

				return new DmxAssignment(a.AbsoluteAddress() + b)
				{
					Output = a.Output
				};
			}

			public static DmxAssignment operator ++(DmxAssignment a)
			{
				return new DmxAssignment(a.AbsoluteAddress() + 1)
				{
					Output = a.Output
				};
			}

			public static DmxAssignment operator -(DmxAssignment a, DmxAssignment b)
			{
				return new DmxAssignment(a.AbsoluteAddress() - b.AbsoluteAddress())
				{
					Output = a.Output
				};
			}

			public static DmxAssignment operator -(DmxAssignment a, int b)
			{
				return new DmxAssignment(a.AbsoluteAddress() - b)
				{
					Output = a.Output
				};
			}

			public static DmxAssignment operator --(DmxAssignment a)
			{
				return new DmxAssignment(a.AbsoluteAddress() - 1)
				{
					Output = a.Output
				};
			}

			public override bool Equals(object obj)
			{
				var other = obj as DmxAssignment;
				if (other == null)
				{
					return base.Equals(obj);
				}

				return this == other;
			}

			public override int GetHashCode()
			{
				// Built from the same three fields as ==, so equal assignments hash alike. The
				// output value is shifted into the top byte, with universe * 512 + address added
				// below it.
				return (((int)Output) << 24) + this.Universe * DmxAssignment.MaxUniverseAddress + this.Address;
			}


		int address;
		int universe;
		ControlOutputSink output;

		[DataMemberAttribute]
		public int Address
		{
			get
			{
				return address;
			}
			set
			{
				address = value;
			}
		}

		[DataMemberAttribute]
		public int Universe
		{
			get
			{
				return universe;
			}
			set
			{
				universe = value;
			}
		}

		[DataMemberAttribute]
		public ControlOutputSink Output
		{
			get
			{
				return output;
			}
			set
			{
				output = value;
			}
		}

		public int AbsoluteAddress()
		{
			// Outputs other than Dmx and FindFixture report -1 whatever universe and address are
			// stored; AbsoluteAddressAllTypes gives the raw value for those.
			if (Output != ControlOutputSink.Dmx && Output != ControlOutputSink.FindFixture)
				return ParkedAbsoluteAddress(); // parked

			return AbsoluteAddressAllTypes();
		}

		public DmxAssignment NextSlot(int slotWidth, int maxLines = 0)
		{
			if (IsParked())
				return DmxAssignment.Parked;

			// maxLines counts universes and 0 means no limit. With maxLines 2, any start at or
			// beyond absolute address 1024 is parked.
			int maxDmxValue = maxLines == 0 ? int.MaxValue : (maxLines * MaxUniverseAddress);

			// Steps one slot width forward from the current start, and a negative result is
			// clamped to 0.
			int absoluteAddress = this.AbsoluteAddress() + slotWidth;
			if (absoluteAddress < 0)
			{
				absoluteAddress = 0;
			}

			// A slot that would run past the end of its universe starts at the next universe
			// instead. From 500 with width 10, the new start 510 would need addresses up to 519,
			// so it moves to 512 (universe 1, address 0).
			if (((absoluteAddress % MaxUniverseAddress) + (slotWidth - 1)) >= MaxUniverseAddress)
			{
				int universe = (absoluteAddress / MaxUniverseAddress);

				universe ++;
				absoluteAddress = universe * MaxUniverseAddress;
			}

			if (absoluteAddress >= maxDmxValue)
			{
				return DmxAssignment.Parked;
			}

			// The result is built from the absolute address alone, so its Output is the enum's
			// default value, not this assignment's.
			return new DmxAssignment(absoluteAddress);
		}

		public int AbsoluteAddressAllTypes()
		{
			return Universe * MaxUniverseAddress + Address;
		}
		

		public static DmxAssignment Zero
		{
			get
			{
				return new DmxAssignment(DmxAssignment.ZeroUniverse, DmxAssignment.ZeroAddress);
			}
		}

		public static DmxAssignment Parked
		{
			get
			{
				return new DmxAssignment(ParkedUniverse, ParkedAddress);
			}
		}

		public static int ParkedAbsoluteAddress()
		{
			return -1;
		}

		public static DmxAssignment FromUniverse(int universe)
		{
			return new DmxAssignment(universe, 0);
		}

		public bool IsParked()
		{
			if (Universe == DmxAssignment.ParkedUniverse
			&&  Address == DmxAssignment.ParkedAddress)
			{
				return true;
			}

			return false;
		}

		public DmxLineKey LineKey
		{
			get
			{
				return new DmxLineKey(this);
			}
		}

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}

		public override string ToString()
		{
			if (AbsoluteAddress() < 0)
			{
				return "Parked";
			}
				 
			// Shown one-based, so universe 0, address 6 reads as 1.7. Any assignment whose
			// AbsoluteAddress is negative reads as Parked, including those on other outputs.
			return string.Format("{0}.{1}", Universe + 1, Address + 1);
		}

		/// <summary>
		/// Different outputs are ordered by their output value; assignments on the same output
		/// by position.
		/// </summary>
		public int CompareTo(DmxAssignment other)
		{
			if (other == null)
			{
				return 1;
			}

			if (this.Output != other.Output)
			{
				return this.Output.CompareTo(other.Output);
			}

			return this.AbsoluteAddressAllTypes().CompareTo(other.AbsoluteAddressAllTypes());
		}

		public string SaveString()
		{
			// Zero-based with the output name first, e.g. Dmx.2.6, which is the form TryParse
			// reads back.
			return string.Format("{0}.{1}.{2}", Output, Universe, Address);
		}

		public static bool TryParse(string stringValue, out DmxAssignment result)
		{
			// Blank or whitespace-only text counts as parked and succeeds.
			var trimmed = stringValue.Trim();
			if (trimmed == string.Empty)
			{
				result = Parked;
				return true;
			}

			var items = new List<string>();
			foreach (var item in trimmed.Split('.'))
			{
				items.Add(item);
			}

			// Exactly three dot-separated parts are required, and every failure returns false with
			// Parked in result. Enum.TryParse also accepts the enum's numeric value written as
			// text.
			if (items.Count == 3)
			{
				ControlOutputSink output;
				if (!Enum.TryParse(items[0], out output))
				{
					result = Parked;
					return false;
				}

				int universe;
				if (!int.TryParse(items[1], out universe))
				{
					result = Parked;
					return false;
				}

				int address;
				if (!int.TryParse(items[2], out address))
				{
					result = Parked;
					return false;
				}

				result = new DmxAssignment(universe, address, output);
				return true;
			}

			result = Parked;
			return false;
		}
 

		public void SaveXml(XmlWriter writer)
		{
			writer.WriteStartElement(DmxAssignmentXmlNodeName);
			writer.WriteAttributeString("Output", Output.ToString());
			writer.WriteAttributeString("Universe", Universe.ToString());
			writer.WriteAttributeString("Address", Address.ToString());
			writer.WriteEndElement();	
		}

		public bool LoadXml(XPathNavigator navigator)
		{
			bool result = true;
			// A missing Output attribute leaves Dmx. A failed parse leaves the enum's default
			// value, which Enum.TryParse writes to its out argument.
			ControlOutputSink eValue = ControlOutputSink.Dmx;
			XPathNavigator child = navigator.SelectSingleNode("@Output");
			if (child != null)
			{
				if (Enum.TryParse(child.Value, out eValue) == false)
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}

			Output = eValue;

			// A missing or unparseable Universe or Address ends up as 0, and the properties are
			// assigned even when result is false.
			int iValue = 0;
			child = navigator.SelectSingleNode("@Universe");
			if (child != null)
			{
				if (int.TryParse(child.Value, out iValue) == false)
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}

			Universe = iValue;

			iValue = 0;
			child = navigator.SelectSingleNode("@Address");
			if (child != null)
			{
				if (int.TryParse(child.Value, out iValue) == false)
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}

			Address = iValue;
			
			return result;
		}
		public static string DmxAssignmentXmlNodeName = "DmxAssignment";

		public class ParkedLastComparer : IComparer<DmxAssignment>
		{
			public int Compare(DmxAssignment x, DmxAssignment y)
			{
				// Parked entries map to int.MaxValue so they sort after everything else.
				// Non-parked entries on outputs other than Dmx and FindFixture give -1 and sort
				// first.
				var xAddress = x.IsParked() ? int.MaxValue : x.AbsoluteAddress();
				var yAddress = y.IsParked() ? int.MaxValue : y.AbsoluteAddress();

				return xAddress.CompareTo(yAddress);
			}
		}

		private ExtensionDataObject extensionDataField;


	}
}
