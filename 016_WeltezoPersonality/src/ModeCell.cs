namespace Weltezo.Personality {
	using System.ComponentModel;
	using System.Xml.XPath;
    using System;
    using System.Drawing;
	using System.Xml;
	using System.Linq;
	using Weltezo.Personality.Converters;
	using System.Collections.Generic;

	/// <summary>
	/// Class to control and store collection information by Mode.  Populated from Attribute Library
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ModeCellPropertyFilter))]
	public class ModeCell : FixtureElement {
		private const string CellName = "Cell";

		private string id = CellName;

		private string name = CellName;

		private Point position;

		private int channelOffset = 1;

		private string modeName = string.Empty;

		private BindingList<AttributeLink> attributeLinks;

		public ModeCell(Mode parent) : base(parent) {
			this.attributeLinks = new BindingList<AttributeLink>();

			// Any add, remove or edit of a link is surfaced as a change to AttributeLinks.
			this.attributeLinks.ListChanged += delegate(object source, ListChangedEventArgs e) {
				RaisePropertyChanged("AttributeLinks");
			};
		}

		/// <summary>
		/// Copies links as new AttributeLink objects owned by this cell rather than sharing the
		/// source's.
		/// </summary>
		public ModeCell(Mode parent, ModeCell source) : this(parent) {
			this.id = source.id;
			this.name = source.name;
			this.channelOffset = source.channelOffset;
			this.modeName = source.modeName;

			this.position = source.position;

			foreach (AttributeLink link in source.AttributeLinks) {
				AttributeLinks.Add(new AttributeLink(this, link));
			}
		}

		/// <summary>
		/// Gets or sets the ID of the cell.
		/// This needs to be unique within the elements of the fixture.
		/// </summary>
		[Browsable(true)]
		[Category("Cell")]
		[Description("Unique identifier for the cell.")]
		public string Id {
			get {
				return this.id;
			}
			set {
				if (value != this.id) {
					this.id = value;
					RaisePropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// Gets or sets the cell legend
		/// </summary>
		[Browsable(true)]
		[Category("Cell")]
		[DisplayName("Legend")]
		[Description("Default legend of the cell when it is patched on the console.")]
		public override string Name {
			get {
				return this.name;
			}
			set {
				if (value != this.name) {
					this.name = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Set the cell number and its name
		/// </summary>
		/// <param name="number">The number to set</param>
		public void SetCellNumber(int number) {
			// For example, 3 gives Id "Cell3" and legend "Cell 3". Raises change events for each
			// value that differs.
			Id = string.Format("{0}{1}", CellName, number);
			Name = string.Format("{0} {1}", CellName, number);
		}

		/// <summary>
		/// Gets or sets the channel offset.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when an attempt is made to set a negative offset.</exception>
		[Browsable(true)]
		[Category("Cell")]
		[DisplayName("Channel Offset")]
		[Description("The DMX channel offset of the cell relative to the DMX address of the fixture. An offset of 1 is the first channel in the fixture.")]
		public int ChannelOffset {
			get {
				return this.channelOffset;
			}
			set {
				if (value != this.channelOffset) {
					// Checked only when the value changes, so offsets read from XML bypass this
					// rule.
					if (value < 1) {
						throw new ArgumentOutOfRangeException("Channel Offset", "Channel offset must be greater to or equal to 1");
					}
					this.channelOffset = value;
					this.RaisePropertyChanged("ChannelOffset");
				}
			}
		}

		/// <summary>
		/// Determine if a mode is valid to be linked as a cell to this cell's parent.  Do not permit recursive links.
		/// </summary>
		/// <param name="mode">
		/// The mode that should be checked to see if it can link to this cell's parent.</param>
		/// <returns><b>False</b> if the mode name given is not valid and would result in a recursive link, <b>True</b> otherwise.</returns>
		private bool IsValidCellMode(string mode) {
			// Without a parent fixture the name cannot be resolved and is accepted. With a
			// fixture, a name it cannot resolve is rejected.
			if (this.Parent != null) {
				Fixture parentFixture = this.Parent.Parent as Fixture;

				if (parentFixture != null) {
					return this.IsValidCellMode(parentFixture.LookupMode(mode));
				}
			}

			return true;
		}

		/// <summary>
		/// Determine if a mode is valid to be linked as a cell to this cell's parent.  Do not permit recursive links.
		/// </summary>
		/// <param name="mode">
		/// The mode that should be checked to see if it can link to this cell's parent.</param>
		/// <returns><b>False</b> if the mode is not valid and would result in a recursive link, <b>True</b> otherwise.</returns>
		private bool IsValidCellMode(Mode mode) {
			// A cell may not link to a missing mode or to its own mode.
			if (mode == null || mode == this.Parent) {
				return false;
			}

			// Recurse to check that any linked cells in the mode, do not point back to the original mode parent of this cell
			return mode.Cells.All(cell => cell.ModeLink == null || this.IsValidCellMode(cell.ModeLink));
		}

		/// <summary>
		/// Gets or sets the mode link of cell
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when an attempt is made to set the modeName to an invalid mode.</exception>
		[Browsable(true)]
		[Category("Cell")]
		[DisplayName("Mode Link")]
		[Description("The mode the cell is based on.")]
		[ReadOnly(true)]
		public string ModeName {
			get {
				return this.modeName;
			}
			set {
				if (value != this.modeName) {
					if (!this.IsValidCellMode(value)) {
						throw new ArgumentException(string.Format("Mode name \"{0}\" is not valid.", value), "ModeName");
					} else {
						this.modeName = value;
						this.RaisePropertyChanged("ModeName");
					}
				}
			}
		}

		/// <summary>
		/// Gets the link of cell to actual mode
		/// </summary>
		[Browsable(false)]
		public Mode ModeLink {
			get {
				// Throws if the cell has no parent.
				Fixture parentFixture = this.Parent.Parent as Fixture;

				if (parentFixture != null) {
					return parentFixture.LookupMode(this.ModeName);
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the position of the cell
		/// </summary>
		[Browsable(true)]
		[Category("Cell")]
		[DisplayName("Position")]
		[Description("The physical position of the cell.")]
		public Point Position {
			get { return this.position; }
			set {
				if (value != this.position) {
					this.position = value;
					RaisePropertyChanged("Position");
				}
			}
		}

		/// <summary>
		/// Gets the attribute links of sub cells
		/// </summary>
		[Browsable(false)]
		public BindingList<AttributeLink> AttributeLinks { get { return this.attributeLinks; } }

		/// <summary>
		/// Gets or sets the attribute links of sub cells
		/// </summary>
		[Browsable(true)]
		[Category("Cell")]
		[DisplayName("Attribute Links")]
		public string AttributeLinksString {
			get {
				return string.Join(", ", AttributeLinks.Select(l => l.SourceId + " -> " + l.TargetId));
			}
			set {
				// Split the incoming string into an array to iterate through
				string[] links = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				int j = 0;

				// Iterate through the links
				foreach (string link in links) {
					while (j >= this.AttributeLinks.Count) {
						this.AttributeLinks.Add(new AttributeLink(this));
					}

					// Further split the link by the "->" identifer
					string[] linkPart = link.Trim().Split(">".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

					if (linkPart.Length > 0) {
						// Not every link will explicitly state "->", so make sure this case is handled
						if (linkPart.Length == 1) {
							// A bare id such as "c" becomes the link c -> c.
							Array.Resize<string>(ref linkPart, 2);
							linkPart[1] = linkPart[0];
						}
						linkPart[0] = linkPart[0].Trim(" -".ToCharArray());
						linkPart[1] = linkPart[1].Trim(" -".ToCharArray());

						// Parsed succesfully store in attribute link format
						this.AttributeLinks[j].SourceId = linkPart[0];
						this.AttributeLinks[j].TargetId = linkPart[1];
						j++;
					}
				}

				// Cleanup unnecessary links
				while (this.AttributeLinks.Count > j) {
					this.AttributeLinks.RemoveAt(j);
				}
			}
		}

		/// <summary>
		/// Gets the comma seperated list of attributes in a mode
		/// </summary>
		[Browsable(true)]
		[Category("Mode")]
		[Description("List of the attributes in the cell, based on the mode the cell is linked to.")]
		public string Attributes {
			get {
				if (this.ModeLink == null) {
					return string.Empty;
				}

				string result = string.Empty;
				Mode modeLink = this.ModeLink;

				// If we are using cell based modes, we need to use the cell master list which provides the implicit channel transmission
				if (modeLink.Cells.Count > 0 || modeLink.CellMaster.Count > 0) {
					foreach (var modeAttr in modeLink.CellMaster) {
						result += (modeAttr.Name + ", ");
					}
				} else {
					foreach (var modeAttr in modeLink.Attributes) {
						result += (modeAttr.Name + ", ");
					}
				}

				// Trim removes the trailing ", " separator. It would also strip leading or
				// trailing commas or spaces from the first and last names.
				return result.Trim(", ".ToCharArray());
			}
		}

		/// <summary>
		/// Gets the number of channels in a mode
		/// </summary>
		[Browsable(true)]
		[Category("Mode")]
		[Description("The number of channels in the cell, based on the mode the cell is linked to.")]
		public int Channels { get { return this.ModeLink != null ? this.ModeLink.Channels : 0; } }

		/// <see cref="FixtureElement.ReadXml(XPathNavigator, ParseData)"/>
		internal override void ReadXml(XPathNavigator xml, ParseData data) {
			this.id = ReadAttributeString(xml, "ID");
			this.name = ReadAttributeString(xml, "Name");
			// A missing attribute read here bypasses the ChannelOffset setter check.
			this.channelOffset = ReadAttributeInteger(xml, "ChannelOffset");
			this.modeName = ReadAttributeString(xml, "ModeLink");
			this.position.X = ReadAttributeInteger(xml, "X");
			this.position.Y = ReadAttributeInteger(xml, "Y");

			foreach (XPathNavigator linkXml in xml.Select("AttributeLink")) {
				AttributeLink link = new AttributeLink(this);
				link.ReadXml(linkXml, data);
				this.AttributeLinks.Add(link);
			}
		}

		/// <see cref="IFixtureElement.WriteXml(XmlWriter)"/>
		public override void WriteXml(XmlWriter xml) {
			xml.WriteStartElement(CellName);
			xml.WriteAttributeString("ID", this.id);
			xml.WriteAttributeString("Name", this.name);
			xml.WriteAttributeString("ChannelOffset", this.ChannelOffset.ToString());
			xml.WriteAttributeString("ModeLink", this.ModeName);
			xml.WriteAttributeString("X", position.X.ToString());
			xml.WriteAttributeString("Y", position.Y.ToString());

			foreach (AttributeLink link in AttributeLinks) {
				link.WriteXml(xml);
			}

			xml.WriteEndElement();
		}

		/// <see cref="IFixtureElement.Remove()"/>
		public override IFixtureElement Remove() {
			Mode mode = this.Parent as Mode;

			if (mode != null) {
				mode.Cells.Remove(this);
			}

			return this;
		}

		[Browsable(false)]
		public HashSet<int> AllChannelOffsets
		{
			get
			{
				HashSet<int> result = new HashSet<int>();
				Mode link = ModeLink;
				if (link != null)
				{
					HashSet<int> linkChannelOffsets = new HashSet<int>();
					link.GetUsedChannelOffsets(linkChannelOffsets, false);
					foreach (int i in linkChannelOffsets)
					{
						// Shifts the linked mode's offsets by this cell's position. For example,
						// offset 1 at cell offset 5 becomes channel 5.
						result.Add(i + ChannelOffset - 1);
					}
				}
				return result;
			}
		}
	}
}
