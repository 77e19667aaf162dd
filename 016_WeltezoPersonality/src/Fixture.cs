/*
 * Models one fixture personality as an observable object graph and moves it to and from XML. The
 * constructor forwards list changes from the owned collections into PropertyChanged, which calls
 * Dirty. Any edit therefore flips IsDirty once and, when UpdateVersionOnDirty is set, bumps
 * PersonalityVersion. Load and the static ParseXml overloads set IsLoading, so reading through
 * ReadXml does not count as an edit, and Load then calls Clean. Saving goes through
 * WriteXmlDocument and WriteXml, which emit the element names ReadXml selects and may fill in
 * ShortName and Company first. Attribute lookups by Id are cached in a dictionary that list-change
 * events invalidate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Personality.Converters;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality
{
    public class Fixture : FixtureElement
    {
        /// <summary>
        /// Raised by the Name and Company setters after a real change, following their
        /// PropertyChanged notification.
        /// </summary>
        public event EventHandler FixtureNameChanged;

        #region Fields

        private string shortName = string.Empty;
        private string company = string.Empty;
        private string tags = string.Empty;
        /// <summary>
        /// -1 means no version has been set; WriteXml then writes History.Count in its place.
        /// </summary>
        private int personalityVersion = -1;
        private FixtureResourceBinding<Swatch> thumbnail;
        private string fileName = string.Empty;
        private BindingList<History> history = new BindingList<History>();
        private readonly Manual manual;
        private readonly RDMDevice rdmDeviceInfo;
        private readonly AtlaBaseDevice atlaBaseDevice;
        private readonly Physical physical;
        private BindingList<Attribute> attributes = new BindingList<Attribute>();
        /// <summary>
        /// Cache of successful LookupAttribute results keyed by Id. attributes_ListChanged clears
        /// it when attributes are removed or reset or have their Id changed. Misses are never
        /// stored, so additions need no invalidation.
        /// </summary>
        private Dictionary<string, Attribute> attributeLookup = new Dictionary<string, Attribute>();
        private BindingList<Mode> modes = new BindingList<Mode>();
        private BindingList<Macro> macros = new BindingList<Macro>();
        private BindingList<PaletteGroup> palettes = new BindingList<PaletteGroup>();
        private FixtureResourceLibrary<Swatch> swatches = new FixtureResourceLibrary<Swatch>();

        #endregion Fields

        #region Constructors

        public Fixture()
            : base(null)
        {
            // Turns a PropertyChanged on this fixture into a Dirty call, except the fixture's own
            // IsDirty notification. Clean raises that notification right after clearing the flag,
            // so if it reached Dirty it would set the flag again at once.
            PropertyChanged += (sender, e) =>
            {
                if ((sender != this) || (e.PropertyName != "IsDirty"))
                {
                    Dirty(e.PropertyName);
                }
            };

            // Sub-objects receive this fixture as their parent and are created once. Their fields
            // are readonly, so ReadXml fills them in place rather than replacing them.
            manual = new Manual(this);
            physical = new Physical(this);
            rdmDeviceInfo = new RDMDevice(this);
            atlaBaseDevice = new AtlaBaseDevice(this);

            // Each collection's ListChanged is forwarded as a property change named after the
            // collection, which reaches Dirty through the handler above.
            history.ListChanged += (sender, e) =>
            {
                RaisePropertyChanged(sender, "History");
            };

            attributes.ListChanged += attributes_ListChanged;

            modes.ListChanged += (sender, e) =>
            {
                this.RaisePropertyChanged(sender, "Modes");
            };

            macros.ListChanged += (sender, e) =>
            {
                this.RaisePropertyChanged(sender, "Macros");
            };

            palettes.ListChanged += (sender, e) =>
            {
                this.RaisePropertyChanged(sender, "Palettes");
            };

            swatches.ListChanged += (sender, e) =>
            {
                this.RaisePropertyChanged(sender, "Swatches");
            };

            // Bumps PersonalityVersion once per clean-to-dirty transition, because Dirty only
            // raises OnDirtyChanged when the fixture was clean. Clean raises this event with null
            // arguments, and the IsDirty check returns before e is read. Example: version 3,
            // clean, UpdateVersionOnDirty set, Tags edited: Dirty("Tags") fires this and the
            // version becomes 4, and later edits leave it at 4 until Clean.
            OnDirtyChanged += (sender, e) =>
            {
                if (!IsDirty || !UpdateVersionOnDirty)
                {
                    return;
                }

                // When the edit that dirtied the fixture was the version itself, it is kept as set
                // rather than incremented on top.
                if (e.PropertyName != "PersonalityVersion")
                {
                    PersonalityVersion++;
                }
            };

            // Assigned through the property so the setter subscribes to the binding's
            // PropertyChanged.
            Thumbnail = new FixtureResourceBinding<Swatch>(Swatches);
        }

        /// <summary>
        /// False by default; when true, the first edit after a clean state increments
        /// PersonalityVersion.
        /// </summary>
        public bool UpdateVersionOnDirty { get; set; }

        /// <summary>
        /// Keeps Id uniqueness and the lookup cache consistent with the attribute list, then
        /// reports the change as "Attributes".
        /// </summary>
        private void attributes_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // BindingList raises ItemAdded after inserting, so the new attribute is
                    // already in the list here and the check excludes it by reference.
                    ValidateUniqueAttributeId(attributes[e.NewIndex]);
                    break;
                case ListChangedType.ItemChanged:
                    // Only an Id change can make cached entries stale, because the cache is keyed
                    // by Id. The null-conditional covers ItemChanged events raised without a
                    // property descriptor.
                    if (e.PropertyDescriptor?.Name == nameof(Attribute.Id))
                    {
                        attributeLookup.Clear();
                    }
                    break;
                case ListChangedType.Reset:
                case ListChangedType.ItemDeleted:
                    attributeLookup.Clear();
                    break;
            }

            RaisePropertyChanged(sender, "Attributes");
        }

        /// <summary>
        /// Throws PersonalityException when another attribute (compared by reference) has the same
        /// Id. This runs for every Add, including those made by ReadXml, so a file with duplicate
        /// Ids fails to load.
        /// </summary>
        private void ValidateUniqueAttributeId(Attribute subject)
        {
            if(attributes.Any(item => subject != item && item.Id == subject.Id))
            {
                throw new PersonalityException($"An attribute with the Id '{subject.Id}' already exists. You must ensure the attribute Id is unique.");
            }
        }

        /// <summary>
        /// Copies only Name, ShortName and Company, writing fields directly so no validation or
        /// change notification runs. Collections and sub-objects come fresh from the default
        /// constructor.
        /// </summary>
        public Fixture(Fixture source)
            : this()
        {
            base.Name = source.Name;
            this.shortName = source.shortName;
            this.company = source.company;
        }

        #endregion Constructors

        #region Properties
        [Category("Fixture")]
        [Description("Name of this fixture")]
        [Browsable(true)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Trims before comparing, so whitespace-only differences are ignored and a value
                // that trims to empty throws; value must not be null. Example: current "Spot", new
                // " Spot " gives no change, while new "  " throws.
                value = value.Trim();
                if (value != this.Name)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        throw new PersonalityException("Fixture name cannot be empty.");
                    }

                    base.Name = value;
                    this.RaisePropertyChanged("Name");

                    if (FixtureNameChanged != null)
                    {
                        FixtureNameChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        [Category("Fixture")]
        [DisplayName("Display Name")]
        [Description("Display name of this fixture. Maximum length of 10 characters.")]
        [Browsable(true)]
        public string ShortName
        {
            get
            {
                return shortName;
            }
            set
            {
                // Unlike Name there is no trim and no equality check, so every accepted assignment
                // raises ShortName.
                if (string.IsNullOrEmpty(value))
                {
                    throw new PersonalityException("The Display Name cannot be empty.");
                }

                // An over-long value is truncated and stored before the exception is thrown, with
                // no change notification. Example: "ABCDEFGHIJK" leaves "ABCDEFGHIJ" in the field
                // and throws.
                if (value.Length > 10)
                {
                    shortName = value.Substring(0, 10);
                    throw new PersonalityException("The Display Name must be a maximum of 10 characters");
                }
                shortName = value;
                this.RaisePropertyChanged("ShortName");
            }
        }

        [Category("Fixture")]
        [DisplayName("Manufacturer")]
        [Description("Name of the company that manufactured the fixture.")]
        [Browsable(true)]
        public string Company
        {
            get
            {
                return company;
            }
            set
            {
                // Same trim, compare and reject-empty rules as Name, and it also raises
                // FixtureNameChanged.
                value = value.Trim();
                if (value != company)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        throw new PersonalityException("Manufacturer name cannot be empty.");
                    }

                    company = value;
                    this.RaisePropertyChanged("Company");

                    if (FixtureNameChanged != null)
                    {
                        FixtureNameChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        [Category("Fixture")]
        [DisplayName("Tags")]
        [Description("Additional search terms used to aid with searching for the fixture. Each tag should be comma seperated e.g. 'wash,server'")]
        [Browsable(true)]
        public string Tags
        {
            get
            {
                return tags;
            }
            set
            {
                // No validation: any string, null included, is accepted.
                if (tags != value)
                {
                    tags = value;
                    this.RaisePropertyChanged("Tags");
                }
            }
        }

        [Category("Fixture")]
        [DisplayName("Personality Version")]
        [Browsable(true)]
        [Description("The version number of this personality. Higher versions are newer.")]
        public int PersonalityVersion
        {
            get
            {
                return personalityVersion;
            }
            set
            {
                // The "PersonalityVersion" notification raised here is the one the constructor's
                // OnDirtyChanged handler excludes from auto-increment.
                if (value != personalityVersion)
                {
                    personalityVersion = value;
                    this.RaisePropertyChanged("PersonalityVersion");
                }
            }
        }

        [Category("Fixture")]
        [DisplayName("Thumbnail")]
        [Description("An image that shows what the fixture looks like.")]
        [Browsable(true)]
        public FixtureResourceBinding<Swatch> Thumbnail
        {
            get
            {
                return thumbnail;
            }
            set
            {
                // Moves the PropertyChanged subscription from the old binding to the new one, so
                // the replaced binding no longer reports as Thumbnail.
                if (thumbnail != value)
                {
                    if (thumbnail != null)
                    {
                        thumbnail.PropertyChanged -= this.swatchImage_PropertyChanged;
                    }

                    thumbnail = value;
                    if (thumbnail != null)
                    {
                        thumbnail.PropertyChanged += this.swatchImage_PropertyChanged;
                    }
                }
            }
        }

        private void swatchImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("Thumbnail");
        }

        [Category("System")]
        [Description("Filename of current D4 file.")]
        [Browsable(false)]
        public string FileName
        {
            get
            {
                return fileName;
            }
            // Plain field with no notification, so setting it (as Load does) never dirties the
            // fixture.
            set
            {
                fileName = value;
            }
        }

        #region ReferencedObjects

        [Category("Components")]
        [Description("Development History of this fixture personality")]
        [Browsable(false)]
        public BindingList<History> History
        {
            get
            {
                return history;
            }
        }

        [Category("Components")]
        [Description("Reference to manual file of the fixture.")]
        [Browsable(false)]
        public Manual Manual
        {
            get
            {
                return manual;
            }
        }
        
        [Category("References")]
        [DisplayName("RDM Device Information")]
        [Description("RDM information for the fixture.")]
        [Browsable(true)]
        public RDMDevice RDMDeviceInfo
        {
            get
            {
                return rdmDeviceInfo;
            }
        }

        [Category("References")]
        [DisplayName("AtlaBase Device Information")]
        [Description("AtlaBase information for the fixture.")]
        [Browsable(true)]
        public AtlaBaseDevice AtlaBaseDevice
        {
            get
            {
                return atlaBaseDevice;
            }
        }

        [Category("Components")]
        [Description("Physical description of the fixture")]
        [Browsable(false)]
        public Physical Physical
        {
            get
            {
                return physical;
            }
        }

        [Category("Components")]
        [Description("Fixture Attributes Collection")]
        [Browsable(false)]
        public BindingList<Attribute> Attributes
        {
            get
            {
                return attributes;
            }
        }

        /// <summary>
        /// Returns the first attribute whose Id matches, or null. Hits are cached and misses are
        /// not, so an attribute added later is still found by the linear scan. id must not be null,
        /// because Dictionary rejects null keys.
        /// </summary>
        public Attribute LookupAttribute(string id)
        {
            Attribute result;
            if (!attributeLookup.TryGetValue(id, out result))
            {
                result = (from item in Attributes where item.Id == id select item).FirstOrDefault();
                if (result != null)
                {
                    attributeLookup[id] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the attribute is missing; otherwise the attribute performs the
        /// function lookup.
        /// </summary>
        public Function LookupAttributeFunction(string atributeId, int functionId)
        {
            var attribute = LookupAttribute(atributeId);
            if (attribute != null)
            {
                return attribute.LookupFunction(functionId);
            }

            return null;
        }

        [Category("Components")]
        [Description("Fixture Modes Collection")]
        [Browsable(false)]
        public BindingList<Mode> Modes
        {
            get
            {
                return modes;
            }
        }

        /// <summary>
        /// Linear, exact, case-sensitive match. The first of several same-named modes wins, and
        /// nothing is cached, unlike attributes.
        /// </summary>
        public Mode LookupMode(string name)
        {
            return (from item in Modes where item.Name == name select item).FirstOrDefault();
        }

        /// <summary>
        /// Finds the mode by exact name as LookupMode does, then delegates the attribute search and
        /// passes includeCellMaster through. Returns null if the mode is missing.
        /// </summary>
        public ModeAttribute LookupModeAttribute(string modeName, string attributeId, bool includeCellMaster)
        {
            Mode mode = (from item in Modes where item.Name == modeName select item).FirstOrDefault();

            if (mode != null)
            {
                return mode.LookupAttribute(attributeId, includeCellMaster);
            }

            return null;
        }

        [Category("Components")]
        [Description("Fixture Macros Collection")]
        [Browsable(false)]
        public BindingList<Macro> Macros
        {
            get
            {
                return macros;
            }
        }

        public Macro LookupMacro(string name)
        {
            return (from item in Macros where item.Name == name select item).FirstOrDefault();
        }

        [Category("Components")]
        [Description("Fixture Palettes Collection")]
        [Browsable(false)]
        public BindingList<PaletteGroup> Palettes
        {
            get
            {
                return palettes;
            }
        }

        public PaletteGroup LookupPaletteGroup(string name)
        {
            return (from item in Palettes where item.Name == name select item).FirstOrDefault();
        }

        [Category("Components")]
        [Description("Fixture Swatch Collection")]
        [Browsable(false)]
        public FixtureResourceLibrary<Swatch> Swatches
        {
            get
            {
                return swatches;
            }
        }
        #endregion ReferencedObjects


        #endregion Properties

        #region Read/Write

        /// <summary>
        /// Records filename first, even if loading then fails. IsLoading keeps ReadXml from
        /// dirtying the fixture. The finally block clears it and calls Clean whether or not reading
        /// succeeded.
        /// </summary>
        public ParseResults Load(string filename)
        {
            FileName = filename;

            try
            {
                IsLoading = true;
                if (File.Exists(filename))
                {
                    XPathDocument document = new XPathDocument(filename);

                    ParseData data = new ParseData { Filename = filename };
                    this.ReadXml(document.CreateNavigator(), data);
                    return data.Errors;
                }

                // Thrown inside the try so the catch below wraps it like any other load failure.
                throw new PersonalityException("File does not exist");
            }
            catch (PersonalityException personalityException)
            {
                // Only PersonalityException and its subclasses are wrapped, adding the file name
                // and whatever Company and Name held when the failure happened. Other exceptions,
                // such as XML parse errors, propagate unwrapped.
                throw new PersonalityException($"Failed to load personality {Company} {Name}.", personalityException) { FileName = filename, CompanyName = Company, FixtureName = Name };
            }
            finally
            {
                IsLoading = false;
                Clean();
            }
        }

        /// <summary>
        /// Reads the root Fixture element into this instance. Scalar attributes go straight into
        /// fields, bypassing setter validation and notifications. Collections are appended to, not
        /// cleared, so reading into a fixture that already has content adds to it. Swatches are
        /// read before Thumbnail because the binding is created against the swatch library.
        /// </summary>
        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            XPathNavigator rootXml = xml.SelectSingleNode("Fixture");
            if (rootXml == null)
            {
                throw new PersonalityLoadException("Unable to find root Fixture element.");
            }

            bool hasVersion = false;

            base.Name = this.ReadAttributeString(rootXml, "Name");
            data.FixtureName = Name;

            shortName = this.ReadAttributeString(rootXml, "ShortName");
            company = this.ReadAttributeString(rootXml, "Company");
            data.CompanyName = Company;

            tags = this.ReadAttributeString(rootXml, "Tags");
            // -1 is the default when Version is absent; in that case the History count is used
            // below.
            var version = this.ReadAttributeInteger(rootXml, "Version", -1);
            if (version != -1)
            {
                hasVersion = true;
                personalityVersion = version;
                data.Version = version;
            }

            // Swatch Library
            foreach(XPathNavigator swatchXml in rootXml.Select("swatchLibrary/Swatch"))
            {
                var swatch = new Swatch();
                swatch.ReadXml(swatchXml, data);
                this.Swatches.Add(swatch);
            }

            // Thumbnail
            XPathNavigator thumbnailXml = rootXml.SelectSingleNode("Thumbnail");
            // The element's text goes to the new binding together with the already-loaded swatch
            // library.
            if (thumbnailXml != null)
            {
                this.Thumbnail = new FixtureResourceBinding<Swatch>(this.Swatches, thumbnailXml.Value);
            }

            // History
            this.History.RaiseListChangedEvents = false;
            // History notifications are off for the bulk add, so one "History" change is not
            // raised per entry; the finally restores them even if an entry fails to parse.
            try
            {
                var history = rootXml.Select("History");
                if(!hasVersion)
                {
                    // Without a Version attribute, the version is the number of History elements.
                    // Example: three History entries and no Version give version 3.
                    data.Version = history.Count;
                    personalityVersion = history.Count;
                }

                // Running 1-based index passed by reference: History.ReadXml may advance it, and
                // it increments once more per entry, the same scheme WriteXml uses.
                int i = 1;
                foreach (XPathNavigator historyXml in rootXml.Select("History"))
                {
                    History history1 = new History(this);
                    history1.ReadXml(historyXml, ref i);
                    i++;
                    this.History.Add(history1);
                }
            }
            finally
            {
                this.History.RaiseListChangedEvents = true;
            }

            // Manual
            XPathNavigator manualXml = rootXml.SelectSingleNode("Manual");
            // The Manual, RDM and AtlaBase sections are optional, and an absent one leaves its
            // sub-object as constructed.
            if (manualXml != null)
            {
                Manual.ReadXml(manualXml, data);
            }

            // RDMData
            XPathNavigator deviceXml = rootXml.SelectSingleNode("RDM");
            if (deviceXml != null)
            {
                RDMDeviceInfo.ReadXml(deviceXml, data);
            }

            XPathNavigator atlaBaseXml = rootXml.SelectSingleNode("AtlaBase");
            if (atlaBaseXml != null)
            {
                AtlaBaseDevice.ReadXml(atlaBaseXml, data);
            }

            // Control Attributes
            foreach (XPathNavigator attributeXml in rootXml.Select("Control/Attribute"))
            {
                // Each Add passes through attributes_ListChanged, so a duplicate Id in the file
                // throws here.
                Attribute attribute = new Attribute(this);
                attribute.ReadXml(attributeXml, data);
                Attributes.Add(attribute);
            }

            // Modes
            foreach (XPathNavigator modeXml in rootXml.Select("Mode"))
            {
                Mode mode = new Mode(this);
                mode.ReadXml(modeXml, data);
                // Modes that report IsDummy are dropped rather than added.
                if (!mode.IsDummy())
                {
                    Modes.Add(mode);
                }
            }

            // Macros
            foreach (XPathNavigator macroXml in rootXml.Select("Macro/Macro"))
            {
                Macro macro = new Macro(this);
                macro.ReadXml(macroXml, data);
                Macros.Add(macro);
            }

            // Palettes
            foreach (XPathNavigator paletteXml in rootXml.Select("Palettes/Group"))
            {
                PaletteGroup palette = new PaletteGroup(this);
                palette.ReadXml(paletteXml, data);
                Palettes.Add(palette);
            }
        }

        
        /// <summary>
        /// Writes to FileName. An existing file is replaced only when overwrite is true and the
        /// file is not read-only; otherwise IOException or UnauthorizedAccessException is thrown
        /// before anything is written. Encoding.UTF8 writes a byte-order mark.
        /// </summary>
        public void Save(bool overwrite, bool defaultMode, bool markAsClean = true)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            if (File.Exists(FileName))
            {
                if (!overwrite)
                {
                    throw new IOException("File already exists can't overwrite");
                }
                
                if ((File.GetAttributes(FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    throw new UnauthorizedAccessException("File is set read only can't overwrite.");
                }
            }

            // The writer owns the file, and WriteXmlDocument closes it.
            XmlWriter xmlTextWriter = XmlWriter.Create(FileName, settings);

            this.WriteXmlDocument(xmlTextWriter, markAsClean);
        }

        /// <summary>
        /// completeFile controls both the XML declaration and the byte-order mark; false gives a
        /// bare fragment with neither, which ToXmlString relies on. Unlike the file overload,
        /// markAsClean defaults to false.
        /// </summary>
        public void Save(Stream stream, bool completeFile, bool markAsClean = false)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = !completeFile;
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(completeFile);
            // CloseOutput stays at its default of false, so closing the writer leaves the caller's
            // stream open and readable.
            var xmlTextWriter = XmlWriter.Create(stream, settings);
            WriteXmlDocument(xmlTextWriter, markAsClean);
        }

        /// <summary>
        /// Ends and closes the document before clearing the dirty flag, so Clean runs only after
        /// WriteXml completed; an exception while writing skips it.
        /// </summary>
        protected void WriteXmlDocument(XmlWriter xmlWriter, bool markAsClean)
        {
            xmlWriter.WriteStartDocument();
            WriteXml(xmlWriter);
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            xmlWriter.Close();

            if (markAsClean)
            {
                Clean();
            }
        }

        /// <summary>
        /// Writes the Fixture element in the layout ReadXml expects. It can change the fixture: an
        /// empty ShortName or Company is filled in through the setters, which raise change
        /// notifications and can mark the fixture dirty.
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            xml.WriteStartElement("Fixture");

            xml.WriteAttributeString("Name", Name);

            if(string.IsNullOrEmpty(shortName))
            {
                // The default ShortName is the Name cut to 10 characters, within the setter's
                // limit. Example: "Moving Head Spot" becomes "Moving Hea". An empty Name makes the
                // setter throw.
                var shortName = this.Name ?? string.Empty;
                if(shortName.Length > 10)
                {
                    shortName = shortName.Substring(0, 10);
                }

                ShortName = shortName;
            }
            xml.WriteAttributeString("ShortName", shortName);

            if (string.IsNullOrEmpty(company))
            {
                // An empty Company is replaced with "Unknown" through the setter, which also
                // raises FixtureNameChanged.
                Company = "Unknown";
            }

            xml.WriteAttributeString("Company", company);

            if (!string.IsNullOrEmpty(Tags))
            {
                xml.WriteAttributeString("Tags", tags);
            }

            // An unset version (-1) is written as History.Count, the same rule ReadXml applies
            // when Version is missing.
            var version = personalityVersion == -1 ? History.Count : personalityVersion;
            xml.WriteAttributeString("Version", version.ToString());

            xml.WriteStartElement("Copyright");
            // The notice carries the year at the time of writing, so otherwise identical saves
            // differ between years.
            xml.WriteAttributeString("Notice", "© Weltezo Ltd. " + DateTime.Now.ToString("yyyy"));
            xml.WriteEndElement();

            // Written only when the binding is non-empty; ReadXml treats a missing element as no
            // thumbnail.
            if (!Thumbnail.IsEmpty())
            {
                xml.WriteElementString("Thumbnail", Thumbnail.ToString());
            }

            // History entries are numbered from 1 with the same by-reference counter ReadXml uses.
            int historyIndex = 1;
            foreach (History history in History)
            {
                history.WriteXml(xml, ref historyIndex);
                historyIndex++;
            }

            Manual.WriteXml(xml);
            RDMDeviceInfo.WriteXml(xml);
            AtlaBaseDevice.WriteXml(xml);
            
            xml.WriteStartElement("Control");

            foreach (Attribute attribute in Attributes)
            {
                attribute.WriteXml(xml);
            }

            xml.WriteEndElement();

            // A fixture without modes still gets one, generated from the attribute list.
            if (Modes.Count == 0)
            {
                WriteDefaultMode(xml);
            }
            else
            {
                foreach (Mode mode in Modes)
                {
                    mode.WriteXml(xml);
                }
            }

            if (Macros.Count > 0)
            {
                xml.WriteStartElement("Macro");

                foreach (Macro macro in Macros)
                {
                    macro.WriteXml(xml);
                }

                xml.WriteEndElement();
            }

            if (Palettes.Count > 0)
            {
                xml.WriteStartElement("Palettes");

                foreach (PaletteGroup palette in Palettes)
                {
                    palette.WriteXml(xml);
                }

                xml.WriteEndElement();
            }

            // Only swatches whose IsReferenced returns true are saved. The swatchLibrary element
            // is still written when none qualify.
            if (Swatches.Count > 0)
            {
                xml.WriteStartElement("swatchLibrary");

                foreach (var swatch in Swatches)
                {
                    if(swatch.IsReferenced())
                    {
                        swatch.WriteXml(xml);
                    }
                }

                xml.WriteEndElement();
            }

            xml.WriteEndElement();
        }

        /// <summary>
        /// Emits a Mode that includes every attribute on consecutive DMX channels from 1; each
        /// attribute takes MaxResolution channels, and values at or below 0 take none. Example:
        /// resolutions 2, 1 and 0 give Channels="3", ChannelOffset "1,2" and "3", and no offset for
        /// the third.
        /// </summary>
        public void WriteDefaultMode(XmlWriter xml)
        {
            xml.WriteStartElement("Mode");
            xml.WriteAttributeString("Name", Name + " ");
            // This is the number of channels actually allocated below.
            xml.WriteAttributeString("Channels", Attributes.Sum(a => Math.Max((int)a.MaxResolution, 0)).ToString());
            Physical.WriteXml(xml);
            xml.WriteStartElement("Include");

            int channelCount = 1;
            foreach (Attribute attribute in Attributes)
            {
                xml.WriteStartElement("Attribute");
                xml.WriteAttributeString("ID", attribute.Id);

                if ((int)attribute.MaxResolution > 0)
                {
                    string channels = channelCount.ToString();
                    channelCount++;

                    // Resolutions beyond 1 append further consecutive channels to the
                    // comma-separated list.
                    for (int j = 2; j <= (int)attribute.MaxResolution; j++)
                    {
                        channels += "," + channelCount.ToString();
                        channelCount++;
                    }

                    if (!string.IsNullOrEmpty(channels))
                    {
                        xml.WriteAttributeString("ChannelOffset", channels);
                    }
                }

                // Every attribute gets a Wheel value from its page, bank and wheel, whether or not
                // it received channels.
                var wheel = ModeAttribute.BuildWheelIndex(attribute.Page, attribute.Bank, attribute.Wheel);
                xml.WriteAttributeString("Wheel", wheel.ToString());

                xml.WriteEndElement();
            }

            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        /// <summary>
        /// Parses the Fixture from an XML String
        /// </summary>
        public static Fixture ParseXml(string value, ParseFlags flags, ParseResults results)
        {
            // Null or empty text returns null without parsing; anything else is parsed as UTF-8
            // bytes.
            Fixture fixture = null;
            if (!string.IsNullOrEmpty(value))
            {
                fixture = ParseXml(new MemoryStream(Encoding.UTF8.GetBytes(value)), flags, results);
            }
            return fixture;
        }

        public static Fixture ParseXml(Stream stream, ParseFlags flags, ParseResults results)
        {
            XPathDocument document = new XPathDocument(stream);
            return ParseXml(document.CreateNavigator(), flags, results);
        }

        /// <summary>
        /// Reads with IsLoading set so the read does not dirty the new fixture. Without a
        /// try/finally, a failing read throws and the partly built fixture is never returned.
        /// Unlike Load, Clean is not called here.
        /// </summary>
        public static Fixture ParseXml(XPathNavigator navigator, ParseFlags flags, ParseResults results)
        {
            Fixture fixture = new Fixture() { IsLoading = true };
            fixture.ReadXml(navigator, new ParseData { Flags = flags, Errors = results });
            fixture.IsLoading = false;
            return fixture;
        }

        /// <summary>
        /// Produces the fragment without declaration or byte-order mark and does not mark the
        /// fixture clean. WriteXml's fill-ins for ShortName and Company still happen.
        /// </summary>
        public string ToXmlString()
        {
            MemoryStream stream = new MemoryStream();
            this.Save(stream, false, false);
            return new UTF8Encoding(false).GetString(stream.ToArray());
        }

        #endregion Read/Write

        #region Dirty

        #region Properties

        /// <summary>
        /// Returns whether any changes have been made to the fixture.
        /// </summary>
        [Browsable(false)]
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
        }

        [Browsable(false)]
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            protected set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised when the IsDirty property changes.
        /// </summary>
        public event PropertyChangedEventHandler OnDirtyChanged;

        /// <summary>
        /// Marks the fixture as being changed.
        /// </summary>
        public void Dirty(string propertyName)
        {
            // Don't send multiple events.
            if (!IsDirty && !IsLoading)
            {
                // isDirty is set before OnDirtyChanged runs, so handlers, the constructor's
                // version bump included, see IsDirty as true.
                isDirty = true;
                if (OnDirtyChanged != null)
                {
                    OnDirtyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                RaisePropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Clears the dirty state.
        /// </summary>
        protected void Clean()
        {
            // Always notifies, even when already clean, and passes null event arguments, so
            // OnDirtyChanged handlers must not read e when IsDirty is false.
            isDirty = false;
            if (OnDirtyChanged != null)
            {
                OnDirtyChanged(this, null);
            }
            RaisePropertyChanged("IsDirty");
        }

        private bool isDirty;

        private bool isLoading;

        #endregion Events

        #endregion Dirty

        public override IFixtureElement Remove()
        {
            return null;
        }
    }
}
