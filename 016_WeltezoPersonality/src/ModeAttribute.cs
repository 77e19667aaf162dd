namespace Weltezo.Personality {
	using System;
	using System.Xml;
	using System.ComponentModel;
	using System.Xml.XPath;
	using System.Linq;
	using System.Collections.Generic;

	using Weltezo.Menus;
	using Weltezo.Personality.Converters;

	/// <summary>
	/// Class to control and store the Attributes within a Mode.  Maintains connection to Attribute Library
	/// </summary>
	[Serializable]
	public class ModeAttribute : WheelElement {
		/// <summary>
		/// Reference to the Attribute Library object
		/// </summary>
		private Attribute attribute;

		private string channelOffset = string.Empty;

		private ResolutionValues resolution = ResolutionValues._8_Bit;

		private Attribute virtualControl;

		private bool allowCustomWheel;

		/// <summary>
		/// Requires a non-null attribute, since it is dereferenced at once. The mode attribute
		/// starts at the library attribute's maximum resolution and subscribes to its changes for
		/// the life of the library attribute.
		/// </summary>
		public ModeAttribute(FixtureElement parent, Attribute attribute)
			: base(parent) {
			this.attribute = attribute;
			this.resolution = attribute.MaxResolution;

			// Attribute Library is populated, we can link to it
			this.attribute.PropertyChanged += new PropertyChangedEventHandler(RootAttribute_PropertyChanged);
		}

		/// <summary>
		/// Copies offsets, resolution and virtual control from the source, but not the custom wheel
		/// flag or the mode's own wheel, bank and page.
		/// </summary>
		public ModeAttribute(FixtureElement parent, Attribute attribute, ModeAttribute source) : this(parent, attribute) {
			this.channelOffset = source.channelOffset;
			this.resolution = source.resolution;
			this.virtualControl = source.virtualControl;
		}

		/// <summary>
		/// Gets the reference to the Attribute in the Attribute Library this Mode Attribute links to.
		/// </summary>
		[Category("Attribute")]
		[Browsable(false)]
		public Attribute RootAttribute { get { return this.attribute; } }

		/// <summary>
		/// Re-raises only the shared identity and wheel properties, so editors bound to this mode
		/// attribute refresh when the library attribute changes.
		/// </summary>
		private void RootAttribute_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case "Group":
				case "Name":
				case "Id":
				case "Wheel":
				case "Bank":
				case "Page":
					RaisePropertyChanged(e.PropertyName);
					break;
			}
		}

		[Category("Special")]
		[DisplayName("Virtual Attribute")]
		[Description("If a virtual attribute is specified, the output of this attribute will be mastered by the virtual attribute. " +
					 "This is commonly used for LED fixtures which do not provide a Dimmer, a Dimmer attribute is added to the " +
					 "personality but not assigned a DMX offset, then each of Red, Green and Blue has virtual attribute set to Dimmer.")]
		[DefaultValue(typeof(Attribute), "(none)")]
		[TypeConverter(typeof(AttributeCollectionConverter))]
		public Attribute VirtualControl {
			get {
				return virtualControl;
			}
			set {
				virtualControl = value;
				RaisePropertyChanged("VirtualControl");
			}
		}


		[Category("Attribute Properties")]
		[DisplayName("Channel Offset")]
		[Description("Sets the channel offset from the DMX address of the fixture, an offset of 1 being the first channel of the fixture. " +
					 "Multiple channels are separated by a comma. e.g. '4,5,6'. " +
					 "Pending dimmers should have a channel offset of 0. Virtual attributes should have no channel offset.")]
		[MergableProperty(false)]
		public string ChannelOffset {
			get {
				return channelOffset;
			}
			set {
				if (value != channelOffset) {
					// More comma-separated offsets than the current resolution allows, or any
					// offset while resolution is None, grows Resolution to the offset count. For
					// example, "4,5" at 8 bit becomes 16 bit. Fewer offsets never shrink it.
					if (((int)resolution != 0) && (value.Split(',').Length > (int)resolution) ||
						((resolution == ResolutionValues.None) && !string.IsNullOrEmpty(value))) {
						Resolution = (ResolutionValues)value.Split(',').Length;
						channelOffset = value;
					} else {
						channelOffset = value;
					}

					RaisePropertyChanged("ChannelOffset");
				}
			}
		}

		/// <summary>
		/// Entries that are not integers are skipped and duplicates collapse, so "4,x,4,5" gives
		/// {4,5}. Null input throws.
		/// </summary>
		public static ICollection<int> ParseChannelOffsets(string channelOffsets)
		{
			HashSet<int> result = new HashSet<int>();
			foreach (string s in channelOffsets.Split(','))
			{
				if (int.TryParse(s, out int tempInt))
					result.Add(tempInt);
			}
			return result;
		}

		/// <summary>
		/// Throws when no offset parses, for example with an empty channel offset on a virtual
		/// attribute.
		/// </summary>
		[Browsable(false)]
		public int FirstChannelOffset => ParseChannelOffsets(channelOffset).Min();

		[Browsable(false)]
		public ICollection<int> AllChannelOffsets => ParseChannelOffsets(channelOffset);

		[Category("Attribute Properties")]
		[Description("Sets the selected attribute in this specific mode to None, 8 bit (1 DMX channel) or 16 bit (2 DMX channels).")]
		[DefaultValue(ResolutionValues._8_Bit)]
		public ResolutionValues Resolution {
			get {
				return resolution;
			}
			set {
				// Raising a mode's resolution above the library maximum raises the shared maximum,
				// which later new mode attributes start from.
				if (attribute != null && value > attribute.MaxResolution) {
					attribute.MaxResolution = value;
				}
				resolution = value;
				RaisePropertyChanged("Resolution");
			}
		}

		[Category("Attribute Properties")]
		[DisplayName("Attribute ID")]
		[Description("The internal identifier for the attribute. It is recommended that you leave this as default.")]
		[MergableProperty(false)]
		[ReadOnly(true)]
		public string Id {
			get {
				return this.attribute.Id;
			}
			set {
				attribute.Id = value;
			}
		}

		[Category("Attribute Properties")]
		[DisplayName("Wheel Name")]
		[Description("The text displayed on your console's wheels. This should be set under the Attributes item.")]
		[MergableProperty(false)]
		[ReadOnly(true)]
		[Browsable(true)]
		public override string Name {
			get {
				return this.attribute.Name;
			}
			set {
				this.attribute.Name = value;
			}		}


		[Category("Diamond 4 Wheel Mapping")]
		[DisplayName("Allow Custom Wheel")]
		[Description("Allow this mode to specify a custom wheel assignment for the attribute different to the default.")]
		[DefaultValue(false)]
		public bool AllowCustomWheel {
			get {
				return allowCustomWheel;
			}

			// Turning the flag on seeds the mode's own values from the library before the flag is
			// set. While the flag is still false, these setters also write the same values back to
			// the library.
			set {
				if (value) {
					this.Wheel = this.attribute.Wheel;
					this.Bank = this.attribute.Bank;
					this.Page = this.attribute.Page;
				}
				allowCustomWheel = value;
			}
		}


		[Category("Diamond 4 Wheel Mapping")]
		[DisplayName("D4 Wheel")]
		[Description("Determines the Diamond 4 that the attribute appears on, can also be configured via the Wheel Mapping tab.")]
		[TypeConverter(typeof(WheelConverter))]
		public override string Wheel {
			get {
				if (allowCustomWheel) {
					return base.Wheel;
				}
				return this.attribute.Wheel;
			}
			// With the custom flag off, writing the wheel also changes the shared library
			// attribute and so every mode that does not use a custom wheel.
			set {
				// Determine the wheel value for the attribute
				// Dimmer, Pan, Tilt are special cases
				if (this.attribute.Group == "Dimmer" || this.attribute.Group == "Pan" || this.attribute.Group == "Tilt")
					value = this.attribute.Group;

				// Only modify the attribute Wheel value if this mode
				// does not have a custom wheel assignment
				if (!allowCustomWheel)
					this.attribute.Wheel = value;

				// Set the value for the mode
				base.Wheel = value;
			}
		}


		[Category("Diamond 4 Wheel Mapping")]
		[DisplayName("Attribute Bank")]
		[Description("Determines the Attribute Bank, can also be configured via the Wheel Mapping tab.")]
		[TypeConverter(typeof(BankConverter))]
		public override string Bank {
			get {
				if (allowCustomWheel) {
					return base.Bank;
				}
				return this.attribute.Bank;
			}
			set {
				// Only modify the attribute Bank value if this mode
				// does not have a custom wheel assignment
				if (!allowCustomWheel)
					this.attribute.Bank = value;

				// Set the value for the mode
				base.Bank = value;
			}
		}


		[Category("Diamond 4 Wheel Mapping")]
		[DisplayName("Wheel Page")]
		[Description("Determines the wheel page, can also be configured via the Wheel Mapping tab.")]
		[TypeConverter(typeof(PageConverter))]
		public override int Page {
			get {
				if (allowCustomWheel) {
					return base.Page;
				}
				return this.attribute.Page;
			}
			set {
				// Only modify the attribute Page value if this mode
				// does not have a custom wheel assignment
				if (!allowCustomWheel)
					this.attribute.Page = value;

				// Set the value for the mode
				base.Page= value;
			}
		}

		/// <see cref="FixtureElement.ReadXml(System.Xml.XPath.XPathNavigator, ParseData)"/>
		internal override void ReadXml(XPathNavigator xml, ParseData data) {
			channelOffset = ReadAttributeString(xml, "ChannelOffset");
			// Resolution is derived from the offset count, not stored: "4,5" gives 16 bit, and an
			// empty offset gives None.
			resolution = (ResolutionValues)(string.IsNullOrEmpty(channelOffset) ? 0 : channelOffset.Split(',').Length);

			// Read in the attribute wheel position.
			string wheel = ReadAttributeString(xml, "Wheel");

			if (string.IsNullOrEmpty(wheel)) {
				throw new PersonalityException(String.Format(" No Wheel value on Mode '{0}' Attribute '{1}.\n" +
					". Mode Attributes must have a Wheel value. Wheel value will be set to Unassigned.",
																		(Parent as Mode)?.Name, Name));
			}

			// Convert the wheel index to the new page, bank and wheel number representation
			int index = int.Parse(wheel.Split(',')[0]);

			index--; // Make index 0 based for calcs
			// Old indices are 1-based, 30 per page. For example, index 35 becomes 34, page 2,
			// remainder 4, which is Wheel 2 in bank BankName(0).
			int page = (index / 30) + 1;
			index = index % 30;

			var wheelStr = string.Empty;
			var bankStr = string.Empty;

			// Remainders 0 to 2 are the fixed Dimmer, Pan and Tilt positions. The rest run in
			// groups of three wheels per bank.
			switch (index) {
				case 0: // Dimmer / Early Source
					wheelStr = "Dimmer";
					bankStr = "Dimmer";
					break;

				case 1: // Pan
					wheelStr = "Pan";
					bankStr = "Pan";
					break;

				case 2: // Tilt
					wheelStr = "Tilt";
					bankStr = "Tilt";
					break;

				default: // Other Attributes
					switch (index % 3) {
						case 0:
							wheelStr = "Wheel 1";
							break;

						case 1:
							wheelStr = "Wheel 2";
							break;

						case 2:
							wheelStr = "Wheel 3";
							break;
					}
					break;
			}

			// Determine the bank string, only if the wheel is not Dimmer/Pan/Tilt, since we've already handled those
			if ((index / 3) > 0)
				bankStr = BankConverter.BankName((index / 3) - 1);

			// Update the attribute wheel settings if they are not already set, this is for compatability for when the mode attribute was defined
			// first meaning that new de-duplicated Attributes will not have a CustomWheel entry in the XML. This is just a 'best guess' retro-fit
			// and should be correct in most cases.
			if (string.IsNullOrEmpty(this.RootAttribute.Wheel)) {
				this.RootAttribute.Wheel = wheelStr;
				this.RootAttribute.Bank = bankStr;
				this.RootAttribute.Page = page;
			}

			// Check if mode has custom wheel setting, set this if so, otherwise leave as false
			if ((this.RootAttribute.Wheel != wheelStr) ||
			    (this.RootAttribute.Bank != bankStr) ||
			    (this.RootAttribute.Page != page)) {
				// The flag must be set before the setters so they write only the mode's values and
				// leave the library untouched.
				this.allowCustomWheel = true;
				this.Wheel = wheelStr;
				this.Bank = bankStr;
				this.Page = page;
			}

			// Normalise an empty bank name string
			if (string.IsNullOrEmpty(bankStr)) {
				bankStr = String.Empty;
			}

			// See if we've got a virtual control that we need to link to
			string controlId = ReadAttributeString(xml, "VirtualControl");

			// If a virtual control is defined in the XML
			if (!string.IsNullOrEmpty(controlId) && Parent != null) {
				// The virtual control is resolved through the fixture, two levels up. If it cannot
				// be found, virtualControl keeps its previous value.
				Fixture fixture = Parent.Parent as Fixture;

				if (fixture != null) {
					virtualControl = fixture.LookupAttribute(controlId);
				}
			}
		}

		/// <see cref="IFixtureElement.WriteXml(System.Xml.XmlWriter)"/>
		public override void WriteXml(XmlWriter xml) {
			xml.WriteStartElement("Attribute");
			xml.WriteAttributeString("ID", this.Id.ToString());

			if (!string.IsNullOrEmpty(channelOffset)) {
				xml.WriteAttributeString("ChannelOffset", this.channelOffset);
			}

			// Build a wheel index to store in the XML for the attribute wheel assignment. Need to maintain compatability with older workbench versions so encode it back to the old wheel index value.
			xml.WriteAttributeString("Wheel", BuildWheelIndex(this.Page, this.Bank, this.Wheel).ToString());

			// Only write virtual control if the control actually exists in the mode
			if (this.VirtualControl != null && this.LookupVirtualControl(this.virtualControl.Id) != null) {
				xml.WriteAttributeString("VirtualControl", this.virtualControl.Id);
			}

			xml.WriteEndElement();
		}

		private Attribute LookupVirtualControl(string controlId) {
			if (!string.IsNullOrEmpty(controlId) && Parent != null) {
				Fixture fixture = Parent.Parent as Fixture;

				if (fixture != null) {
					return fixture.LookupAttribute(controlId);
				}
			}

			return null;
		}

		/// <summary>
		/// Inverse of the ReadXml decoding. For example, page 2, Wheel 2 in the first named bank
		/// gives BankMultiple + 1 + 30.
		/// </summary>
		public static int BuildWheelIndex(int Page, string Bank, string Wheel) {
			// Build a wheel index to store in the XML for the attribute wheel assignment. Need to maintain compatability with older workbench versions so encode it back to the old wheel index value.

			int wheelIndex = 0;

			switch (Wheel) {
				case "Dimmer":
					wheelIndex = 1;
					break;

				case "Pan":
					wheelIndex = 2;
					break;

				case "Tilt":
					wheelIndex = 3;
					break;

				default:
					wheelIndex = BankConverter.BankMultiple(Bank) + (WheelConverter.ConvertToIndex(Wheel) - 1) + ((Page - 1) * 30);
					break;
     			}

			// Override Early Sources name to use Dimmer if needed
			switch (Bank) {
				case "Dimmer":
					wheelIndex = 1;
					break;

				case "Pan":
					wheelIndex = 2;
					break;

				case "Tilt":
					wheelIndex = 3;
					break;
			}
			return wheelIndex;
		}

		/// <see cref="IFixtureElement.Remove()"/>
		public override IFixtureElement Remove() {
			Mode mode = this.Parent as Mode;

			if (mode != null) {
				mode.Attributes.Remove(this);
				// Also removed from the mode's cell master list, so it does not linger in the cell
				// channel listing.
				mode.CellMaster.Remove(this);
			}

			return this;
		}
	}
}
