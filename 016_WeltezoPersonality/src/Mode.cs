/*
 * Models one DMX mode of a fixture. A mode has an ordered list of included attributes with channel
 * offsets, and can also have cell-master attributes and sub-fixture cells. Channel counts, ranges
 * and free offsets are all derived on demand from the offsets those lists hold. When a mode has
 * cells, the cell master and cells are used in place of the plain attribute list. ReadXml resolves
 * attribute IDs through the parent fixture, so the fixture's attributes must be loaded first.
 * Reading or writing a mode also reads or writes the parent fixture's shared Physical data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Personality.Converters;

namespace Weltezo.Personality
{
	[Serializable]
	[TypeConverter(typeof(ModeConverter))]
	public class Mode : FixtureElement
	{
		#region - Private Members -
		private string pearlRef;
		private string diamondRef;
		private string wysiwygRef;
		private bool hidden;
		/// <summary>
		/// Created once per mode in the constructor and never replaced; ReadXml fills them in
		/// place.
		/// </summary>
		private readonly RDMMode rdmModeInfo;
        private readonly AtlaBaseMode atlaBaseMode;
        #endregion

        #region - Collections -
        private BindingList<ModeAttribute> attributes = new BindingList<ModeAttribute>();
        /// <summary>
        /// Attributes of a cell mode that belong to the whole fixture instead of a single cell.
        /// </summary>
        private BindingList<ModeAttribute> cellMaster = new BindingList<ModeAttribute>();
        private BindingList<ModeCell> cells = new BindingList<ModeCell>();
        #endregion

        #region - Class Functions -

        public Mode(Fixture parent)
			: base(parent)
		{
			rdmModeInfo = new RDMMode(this);
            atlaBaseMode = new AtlaBaseMode(this);
        }

		/// <summary>
		/// Name goes through its validating setter, so an empty source name throws here.
		/// Attributes, cells and cell master entries are copied with this mode as their parent.
		/// </summary>
		public Mode(Fixture parent, Mode source)
			: this(parent)
		{
			Name = source.Name;
			this.pearlRef = source.pearlRef;
			this.diamondRef = source.diamondRef;
			this.wysiwygRef = source.wysiwygRef;
			this.hidden = source.hidden;

			foreach (var ma in source.Attributes)
			{
				Attributes.Add(new ModeAttribute(this, ma.RootAttribute, ma));
			}
			foreach(var mode in source.Cells)
				Cells.Add(new ModeCell(this,mode));
			foreach (var mode in source.CellMaster)
				CellMaster.Add(new ModeAttribute(this,mode.RootAttribute,mode));
		}
		#endregion

		#region - Properties -

        [Category("Mode")]
        [DisplayName("Name")]
        [Description("How this mode will be displayed in your console's patch menu.")]
        [Browsable(true)]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                // An empty name throws before anything is stored.
                if (string.IsNullOrEmpty(value))
                {
                    throw new PersonalityException("Mode name cannot be empty.");
                }
                if (base.Name != value)
                {
                    base.Name = value;
                    RaisePropertyChanged("Name");

                    //	Warn if the length is greater than Lux can handle. Titan does not enforce this by itself, but who knows what
                    //	a third party console might do.
                    if (base.Name.Length > 40)
                    {
                        // By this point the long name is already stored and the change has been
                        // raised. The exception only warns the caller; it does not roll back.
                        throw new PersonalityException("The entered mode name exceeds 40 characters and so may not display correctly on the console.");
                    }
                }
            }
        }

        [Category("Mode")]
        [Description("The number of DMX channels used by this mode.")]
        public int Channels
        {
            // Counts distinct positive offsets, so attributes sharing a channel count it once.
            // Example: offsets {1,2} and {3} give 3.
            get
            {
                HashSet<int> usedOffsets = new HashSet<int>();
                return GetUsedChannelOffsets(usedOffsets, true);
            }
        }

        public void GetChannelRange(out int min, out int max)
        {
            HashSet<int> usedOffsets = new HashSet<int>();
            GetUsedChannelOffsets(usedOffsets, true);
            // A mode with no offsets reports 0 for both ends.
            if (usedOffsets.Count > 0)
            {
                min = usedOffsets.Min();
                max = usedOffsets.Max();
            }
            else
                min = max = 0;
        }

		[Category("References")]
		[DisplayName("Classic Pearl Reference")]
		[Description("Links the mode to equivalent R20 personality. This should match the device name within the R20 personality and is a maximum of 11 characters long with no spaces. This reference is also used by Visualiser.")]
		public string PearlRef
		{
			get { return pearlRef; }
			set
			{
				if (pearlRef != value)
				{
					// Both checks throw before assignment, so a rejected reference leaves the old
					// value in place.
					if (value.Length > 11)
					{
					    throw new PersonalityException("The entered classic Pearl reference exceeds 11 characters.");
					}
					else if (value.Contains(" "))
					{

					    throw new PersonalityException("The entered classic Pearl reference contains spaces, this is not allowed.");
					}

				 	pearlRef = value;
					RaisePropertyChanged("PearlRef");
				}
			}
		}

		[Category("References")]
		[DisplayName("Diamond 2/3 Reference")]
		[Description("Links the mode to equivalent D2 personality. This should match the device name within the D2 personality and is a maximum of 11 characters long.")]
		public string DiamondRef
		{
			get { return diamondRef; }
			set
			{
				if (diamondRef != value)
				{
					if (value.Length > 11)
					{
						throw new PersonalityException("The entered Diamond 2/3 reference exceeds 11 characters.");
					}
					diamondRef = value;
					RaisePropertyChanged("DiamondRef");
				}
			}
		}

        [Category("Mode")]
        [Description("Whether the mode should be hidden from the patch menu. This will only work for Titan version 5 and above and is intended to be used for cell modes which do not make sense when patched separately.")]
        [DefaultValue(false)]
        [Browsable(true)]
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                if (this.hidden != value)
                {
                    this.hidden = value;
                    this.RaisePropertyChanged("Hidden");
                }
            }
        }

		[Category("References")]
		[Browsable(false)]
		public string WysiwygRef
		{
			get { return wysiwygRef; }
			set
			{
				if (wysiwygRef != value)
				{
					wysiwygRef = value;
					RaisePropertyChanged("WysiwygRef");
				}
			}
		}

		[Browsable(false)]
		public BindingList<ModeAttribute> Attributes
		{
			get { return attributes; }
		}

		public ModeAttribute LookupAttribute(string attributeId, bool includeCellMaster = true)
		{
			// In a cell mode only the cell master is searched; the plain Attributes list is
			// skipped. Both searches stop at the first ID match and return null if none matches.
			if (includeCellMaster && HasCells() )
				return LookupCellMasterAttribute(attributeId);

			foreach (var item in Attributes)
				if (attributeId == item.Id)
					return item;
			return null;
		}

        public ModeAttribute LookupAttributeByAddress(ICollection<int> addresses, bool includeCellMaster)
        {
            // Returns the first attribute that uses any of the given channel offsets, following
            // the same cell-master rule as LookupAttribute.
            if (includeCellMaster && HasCells() )
                return CellMaster.FirstOrDefault(item => item.AllChannelOffsets.Any(addresses.Contains));
            else
                return Attributes.FirstOrDefault(item => item.AllChannelOffsets.Any(addresses.Contains));
        }

        [Browsable(false)]
        [Category("Cells")]
        [DisplayName("Cell Master")]
        [ReadOnly(true)]
        public BindingList<ModeAttribute> CellMaster
        {
            get { return cellMaster; }
        }

		public ModeAttribute LookupCellMasterAttribute(string id)
		{
			return cellMaster.FirstOrDefault(item => item.Id == id);
		}

        [Browsable(false)]
        [Category("Cells")]
        [DisplayName("Sub Fixture Cells")]
        public BindingList<ModeCell> Cells
        {
            get { return cells; }
        }

		public ModeCell LookupCell(string id)
		{
			return cells.FirstOrDefault(item => item.Id == id);
		}

        public bool HasCells()
        {
            // A mode counts as a cell mode if it has either cells or master attributes.
            return Cells.Count > 0 || CellMaster.Count > 0;
        }

        public bool AddCell(string mode, bool createAttributeLinks = false, bool createMasterAttributes = false)
        {
            ModeCell result = new ModeCell(this);
            try
            {
                // An unknown or invalid mode name surfaces as ArgumentException, and the cell is
                // not added.
                result.ModeName = mode;
            }
            catch (ArgumentException)
            {
                return false;
            }

            // For the first cell, GetFirstFreeChannelOffset(true) returns 1 even if Attributes
            // already use offset 1.
            result.ChannelOffset = GetFirstFreeChannelOffset(true);

            // Align cells horizontally by default
            if (Cells.Count > 0)
            {
                // Takes the position with the largest Y, where the earlier cell wins ties, and
                // places the new cell one step further in Y at the same X.
                Point p = Cells.Select(c => c.Position).Aggregate((p1, p2) => p2.Y > p1.Y ? p2 : p1);
                p.Offset(0, 1);
                result.Position = p;
            }

            // Numbering is 1-based and is fixed by the count before this cell is added.
            result.SetCellNumber(Cells.Count + 1);

            if (createAttributeLinks)
            {
                Mode cellMode = result.ModeLink;
                // Links against the linked mode's cell master if it is itself a cell mode,
                // otherwise against its plain attributes.
                foreach (var source in cellMode.HasCells() ? cellMode.CellMaster : cellMode.Attributes)
                {
                    ModeAttribute m = CellMaster.LookupId(source.Id);
                    if (createMasterAttributes && m == null)
                    {
                        // A created master attribute has no resolution and no offset, so it takes
                        // no DMX channel of its own.
                        m = new ModeAttribute(this, source.RootAttribute);
                        m.Resolution = ResolutionValues.None;
                        m.ChannelOffset = string.Empty;
                        CellMaster.Add(m);
                    }
                    // Only master attributes without their own channels get a link to the cell's
                    // matching attribute.
                    if (m != null && string.IsNullOrEmpty(m.ChannelOffset))
                    {
                        result.AttributeLinks.Add(new AttributeLink(result) { SourceId = m.Id, TargetId = source.Id });
                    }
                }
            }
            Cells.Add(result);
            return true;
        }

        [Browsable(true)]
        [Category("References")]
        [DisplayName("RDM Mapping")]
        [Description("List of compatible RDM versions for this mode.")]
        public RDMMode RDMModeInfo
        {
            get{ return rdmModeInfo; }
        }

        [Browsable(true)]
        [Category("References")]
        [DisplayName("AtlaBase Mode ID")]
        [Description("Unique identifier that matches this mode with the corresponding mode in the AtlaBase fixture.")]
        public AtlaBaseMode AtlaBaseMode
        {
            get { return atlaBaseMode; }
        }

        #endregion

        #region - XML Methods -
        internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			// Assigns base.Name directly, bypassing the empty and length checks, so any stored
			// name loads.
			base.Name = ReadAttributeString(xml, "Name");
            // If the Hidden attribute is missing or not parseable, TryParse sets hidden to false.
            Boolean.TryParse(ReadAttributeString(xml, "Hidden"), out this.hidden);
            pearlRef = ReadXmlString(xml, "Import/@PearlRef");
			diamondRef = ReadXmlString(xml, "Import/@DiamondRef");
			wysiwygRef = ReadXmlString(xml, "Import/@WysiwygRef");

			Fixture fixture = Parent as Fixture;
			if (fixture != null)
			{
				// Every mode reads into the same fixture-level Physical object.
				fixture.Physical.ReadXml(xml.SelectSingleNode("Physical"), data);
			}
            XPathNavigator rdm = xml.SelectSingleNode("RDM");
            if (rdm != null)
            {
                RDMModeInfo.ReadXml(rdm, data);
            }
            XPathNavigator atlabase = xml.SelectSingleNode("AtlaBase");
            if (atlabase != null)
            {
                AtlaBaseMode.ReadXml(atlabase, data);
            }

			foreach (XPathNavigator node in xml.Select("Include/Attribute"))
			{
				// The attribute must already exist on the fixture; an unknown ID aborts loading
				// with PersonalityException.
				Attribute att = fixture.LookupAttribute((ReadAttributeString(node, "ID")));
				if (att == null)
				{
					throw new PersonalityException(string.Format("Failed to find attribute '{0}' referenced by mode '{1}'",ReadAttributeString(node, "ID"), Name));
				}
				var modeattr = new ModeAttribute(this, att);
				modeattr.ReadXml(node, data);
				Attributes.Add(modeattr);
			}

			foreach (XPathNavigator node in xml.Select("Cells/Master/Attribute"))
			{
				Attribute att = fixture.LookupAttribute(ReadAttributeString(node, "ID"));
				if (att == null)
				{
					throw new PersonalityException(string.Format("Failed to find attribute '{0}' referenced by mode '{1}'",ReadAttributeString(node, "ID"), Name));
				}
				var modeattr = new ModeAttribute(this, att);
				modeattr.ReadXml(node, data);
				CellMaster.Add(modeattr);
			}
            // Cells are read after the master attributes, and in document order, which keeps their
            // order and numbering.
            foreach (XPathNavigator cellNavigator in xml.Select("Cells/Cell"))
			{
                var cell = new ModeCell(this);
                cell.ReadXml(cellNavigator, data);
                Cells.Add(cell);
            }
		}

		public override void WriteXml(XmlWriter xml)
		{
			xml.WriteStartElement("Mode");
			xml.WriteAttributeString("Name", Name);
			// Channels is derived from the offsets, not stored, so the written value always
			// reflects the current offsets.
			xml.WriteAttributeString("Channels", Channels.ToString());
            if (hidden)
            {
                xml.WriteAttributeString("Hidden", hidden.ToString());
            }
            xml.WriteStartElement("Import");
				xml.WriteAttributeString("PearlRef", PearlRef);
				xml.WriteAttributeString("DiamondRef", DiamondRef);
				xml.WriteAttributeString("WysiwygRef", WysiwygRef);
			xml.WriteEndElement();
            ((Fixture)this.Parent).Physical.WriteXml(xml);
            this.RDMModeInfo.WriteXml(xml);
            this.AtlaBaseMode.WriteXml(xml);

            xml.WriteStartElement("Include");
            foreach (var attr in Attributes)
            {
                attr.WriteXml(xml);
            }
            xml.WriteEndElement();

			// The Cells block is written only for cell modes, and Master only when it has entries.
			if (CellMaster.Count > 0 || Cells.Count > 0)
			{
				xml.WriteStartElement("Cells");
				if (CellMaster.Count > 0)
				{
					xml.WriteStartElement("Master");
					foreach (var attr in CellMaster)
					{
						attr.WriteXml(xml);
					}
					xml.WriteEndElement();
				}
				foreach (var cell in Cells)
				{
			 	   cell.WriteXml(xml);
				}
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
		}

		public static Mode FromXml(Fixture parent, XPathNavigator xml)
		{
			Mode mode = new Mode(parent);
			mode.ReadXml(xml, null);
			return mode;
		}

		/// <summary>
		/// Assigns consecutive offsets in list order, one per channel of the resolution. Example: a
		/// first attribute whose resolution converts to 2 gets "1,2", and the next starts at 3.
		/// Attributes with resolution None keep their existing offset and take no channel.
		/// </summary>
		public void AutoOffset()
		{
			int nextOffset = 1;
			foreach (var ma in Attributes)
			{
				if (ma.Resolution != ResolutionValues.None)
				{
					ma.ChannelOffset = nextOffset.ToString();
					nextOffset++;
					for (int i = 1; i < (int)ma.Resolution; i++)
					{
						ma.ChannelOffset += "," + nextOffset;
						nextOffset++;
					}
				}
			}
		}


        /// <summary>
        /// Returns the number of DMX channels that are used by this mode
        /// </summary>
		public int GetUsedChannelOffsets(HashSet<int> usedOffsets, bool includeCells)
		{
            // With cells, only the cell master and cells are counted, and Attributes are ignored.
            if (includeCells && HasCells())
            {
                foreach (var source in CellMaster)
                {
                    usedOffsets.UnionWith(source.AllChannelOffsets);
                }
                foreach (var cell in Cells)
                {
                    usedOffsets.UnionWith(cell.AllChannelOffsets);
                }
            }
            else
            {
                foreach (var source in Attributes)
                {
                    usedOffsets.UnionWith(source.AllChannelOffsets);
                }
            }
            // Results accumulate into the caller's set, and the count covers everything in it,
            // including entries already there, so the caller can pool several calls. Offsets of
            // zero or below are kept in the set but not counted.
            return usedOffsets.Count(o => o > 0);
		}

        /// <summary>
        /// Returns the lowest dmx offset that can be used in this mode
        /// </summary>
        public int GetFirstFreeChannelOffset(bool includeCells)
        {
            // A plain mode asked to include cells starts its first cell at offset 1.
            if (includeCells && !HasCells()) return 1;

            HashSet<int> usedOffsets = new HashSet<int>();
            GetUsedChannelOffsets(usedOffsets, includeCells);

            int nextOffset = 1;
            // Finds the lowest gap. Example: used {1,2,4} gives 3, and {} gives 1.
            while (usedOffsets.Contains(nextOffset))
            {
                nextOffset++;
            }

            return nextOffset;
        }

		public bool IsDummy()
		{
			// Titan checks for legacy dummy modes from Pearl personalities
			return (this.Name == "Dummy Mode" || this.Name == this.Name + " ");
		}

		#endregion

		#region - IFixtureElement Methods -
		public override IFixtureElement Remove()
		{
			Fixture fixture = Parent as Fixture;
			if (fixture != null)
			{
				fixture.Modes.Remove(this);
			}

			return this;
		}

        /// <summary>
        /// Lets list controls and converters show the mode by name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
