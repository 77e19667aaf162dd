/*
 * Models one value band of a fixture attribute: its names, display texts, DMX start and end,
 * display range, set commands, update list, wheel index and effect values such as colour, gobo
 * spin and angle, intensity, iris and zoom. Each effect value is visible only when the parent
 * Attribute's Group string matches, and its setter throws otherwise. ReadXml fills the fields from
 * a Function XML element and records problems in ParseData. WriteXml writes them back, first
 * clamping the DMX values to the parent's maximum. Property setters raise change notifications.
 * The 11-character short text is derived from DisplayText through FormatPearlDispStr, which reads
 * the current display format and range, so those two must be in place before the text is set or
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Design;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using Weltezo.Personality.Converters;
using Weltezo.Personality.Builder.Editors;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using Weltezo.Personality.Conditions;
using Weltezo.Personality.FixtureResources;
using Weltezo.Personality.Validation;

namespace Weltezo.Personality
{
    /// <summary>
    /// The Category, DisplayName, Browsable and MergableProperty attributes on the members control
    /// how a PropertyGrid groups and labels each property, and whether it is shown when several
    /// functions are selected at once.
    /// </summary>
    [TypeConverter(typeof(Weltezo.Personality.Converters.FunctionPropertyFilter))]
    [Serializable()]
    public class Function : FixtureElement
    {
        private bool _ColourBrowsable = false;
        private int id;
        private string pbName;
        /// <summary>
        /// Stays null until DisplayText, Name, PBName or ReadXml assigns it.
        /// </summary>
        private string displayText = null;
        /// <summary>
        /// Derived text kept at most 11 characters long. It is regenerated whenever DisplayText is
        /// set and after ReadXml parses the display string.
        /// </summary>
        private string pearlDisplayText = null;
        private DisplayFormat display = new DisplayFormat();
        /// <summary>
        /// True when dmxStart equals dmxEnd. The DMXStart and DMXEnd setters and ReadXml keep it
        /// current; it has no public setter.
        /// </summary>
        private bool dmxSingle = false;
        private float rangeStart;
        /// <summary>
        /// With rangeStart at its default of 0, a new function shows a display range of 0~100.
        /// </summary>
        private float rangeEnd = 100;
        /// <summary>
        /// Raw DMX value. WriteXml clamps it into 0..GetMaxDmxValue() of the parent attribute
        /// before writing.
        /// </summary>
        private int dmxStart;
        private int dmxEnd;
        /// <summary>
        /// Owned collection whose ListChanged event is forwarded as a "Set" property change. Any
        /// code that replaces it must subscribe again.
        /// </summary>
        private SetCollection set;
        /// <summary>
        /// Comma-separated list of attribute IDs. Only ReadXml checks it for duplicates; the Update
        /// setter stores any string.
        /// </summary>
        private string update;
        /// <summary>
        /// -1 means no wheel position; WriteXml omits WheelPosition for that value.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// Color.Empty marks "no colour", which is what IsColour tests against.
        /// </summary>
        private Color colour = Color.Empty;
        /// <summary>
        /// The Swatch property reads from SwatchImage, not from this field.
        /// </summary>
        private string swatch = null;
        /// <summary>
        /// Range.Empty means no value. The effect getters also return Range.Empty when the parent
        /// group does not match.
        /// </summary>
        private Range goboSpin = Range.Empty;
        private Range goboAngle = Range.Empty;
        private Range intensity = Range.Empty;
        private Range iris;
        private Range zoom;
        /// <summary>
        /// Excluded from .NET binary serialization together with the binding below, because the
        /// class is marked Serializable.
        /// </summary>
        [NonSerialized()]
        private FixtureResourceLibrary<Swatch> swatchLibrary;
        [NonSerialized()]
        private FixtureResourceBinding<Swatch> swatchImage;

        /// <summary>
        /// The swatch library is taken from the grandparent, so parent is expected to be an
        /// Attribute whose Parent is a Fixture; any other grandparent type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public Function(FixtureElement parent) : base(parent)
        {
            this.set = new SetCollection(this);
            // Forwards list edits as a "Set" property change, so listeners hear about set changes
            // without subscribing to the collection themselves.
            this.set.ListChanged += delegate(Object source, ListChangedEventArgs e) { this.RaisePropertyChanged(source, "Set"); };
            if (parent != null && parent.Parent != null)
            {
                this.swatchLibrary = ((Fixture)parent.Parent).Swatches;
            }
            // Assigning through the property, not the field, hooks SwatchImage_PropertyChanged.
            // With no grandparent the binding is built with a null library.
            this.SwatchImage = new FixtureResourceBinding<Swatch>(swatchLibrary);
        }

        /// <summary>
        /// Copy constructor that chains to this(parent) so the swatch library comes from the new
        /// parent. It then copies the fields directly, so no change events fire and the DisplayText
        /// length check is not applied. Id is not among the copied fields, so the copy keeps the
        /// default of 0 until it is assigned.
        /// </summary>
        public Function(FixtureElement parent, Function source) : this(parent)
        {
            // Writing base.Name skips the override, so displayText is not reset to the name here.
            base.Name = source.Name;
            this.pbName = source.pbName;
            this.displayText = source.displayText;
            this.pearlDisplayText = source.pearlDisplayText;
            this.display = source.display;
	        this.rangeStart= source.rangeStart;
		    this.rangeEnd= source.rangeEnd;
            this.dmxStart = source.dmxStart;
            this.dmxEnd = source.dmxEnd;
            this.dmxSingle = source.dmxSingle;
            // This replaces the collection created by this(parent), whose handler stays attached
            // to the discarded instance, so the next line subscribes to the new one.
            this.set = new SetCollection(this,source.set);
            this.set.ListChanged += delegate(Object src, ListChangedEventArgs e) { this.RaisePropertyChanged(src, "Set"); };
            this.colour = source.colour;
            this.swatch = source.swatch;
            // Rebuilding the binding against this function's own library with the source's
            // resource id resolves the swatch in the new parent fixture.
            this.SwatchImage = new FixtureResourceBinding<Swatch>(this.swatchLibrary, source.SwatchImage.ResourceId);
            this.goboAngle = source.goboAngle;
            this.goboSpin = source.goboSpin;
            this.zoom = source.zoom;
            this.iris = source.iris;
            this.intensity = source.intensity;
            this.update = source.update;
            this.index = source.index;
        }

        #region Public Properties

        /// <summary>
        /// Function Id - displayed on the titan console wheels.
        /// </summary>
        [Category("Function Properties")]
        [DisplayName("Function ID")]
        [Description("The numerical identifier for this function.")]
        [MergableProperty(false)]
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // The event is raised only on a real change, so assigning the same Id is silent.
                if (this.id != value)
                {
                    this.id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Name of Function  e.g. 'Cyan' or 'Scroll' - displayed on the titan console wheels.
        /// </summary>
        [Category("Function Properties")]
        [Description("Name of function performed (e.g. 'Dimmer') as shown on the Titan console wheels.")]
        [Browsable(true)]
        [MergableProperty(true)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // A new name also overwrites displayText directly. This bypasses the DisplayText
                // setter, so neither the 28-character check nor the short-text regeneration runs.
                if (value != base.Name)
                {
                    base.Name = value;
                    this.RaisePropertyChanged("Name");
                    this.displayText = base.Name;
                }
            }
        }

        /// <summary>
        /// Internal Name of Functions e.g. 'Dimmer'
        /// </summary>
        [Browsable(false)]
        [Category("Functions")]
        [Description("Internal Name of function performed e.g. 'Dimmer'")]
        [MergableProperty(false)]
        public string PBName
        {
            get
            {
                return this.pbName;
            }
            set
            {
                if (value != this.pbName)
                {
                    this.pbName = value;
                    this.RaisePropertyChanged("PBName");
                    // Like Name, this replaces displayText without updating the short text.
                    this.displayText = this.pbName;
                }
            }
        }

        /// <summary>
        /// Display Text - Displayed on the Diamond 4 Display
        /// </summary>
        [Category("Wheel Display Properties")]
        [DisplayName("Diamond 4 Display Text")]
        [Description("Text shown on the Diamond 4 wheel display. This is two lines of 14 characters each with each line centred on the display.")]
        public string DisplayText
        {
            get
            {
                return displayText;
            }
            set
            {
                // The check runs before any state changes, so a rejected value leaves both texts
                // as they were. 28 characters is two lines of 14.
                if (value.Length > 28)
                {
                    throw new PersonalityException("Display Text is limited to 28 characters.");
                }
                if (value != this.displayText)
                {
                    this.displayText = value;
                    // The short text is derived using the display format and range current at this
                    // moment; later changes to those do not regenerate it.
                    this.pearlDisplayText = FormatPearlDispStr(value);
                    this.RaisePropertyChanged("DisplayText");
                }
            }
        }

        /// <summary>
        /// Display Text - Displayed on the Titan Wheel Display
        /// </summary>
        [Category("Wheel Display Properties")]
        [DisplayName("Titan Display Text")]
        [Description("Text shown on the Titan console wheel displays. This is the same as the name field.")]
        public string TitanDispText
        {
            get
            {
                // The getter and setter both forward to Name, so setting this also resets
                // displayText.
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        /// <summary>
        /// Pearl Display Text - Displayed on the Pearl display
        /// </summary>
        [Browsable(false)]
        [Category("Wheel Display Properties")]
        [DisplayName("Pearl Display Text")]
        [Description("Text shown on the Pearl wheel display. This is one line of 11 characters.")]
        public string PearlDispText
        {
            get { return this.pearlDisplayText; }
            set
            {
                // Longer values are cut to 11 characters, so "Colour Wheel 1" is stored as "Colour
                // Whee". The event is raised even when the value is unchanged.
                if (value.Length <= 11)
                {
                    this.pearlDisplayText = value;
                }
                else
                {
                    this.pearlDisplayText = value.Substring(0, 11);
                }
                this.RaisePropertyChanged("PearlDispText");
            }
        }

        /// <summary>
        /// Format used to show this function on the wheel display
        /// </summary>
        [Category("Wheel Display Properties")]
        [DisplayName("Display Type")]
        [Description("Sets the attribute to be either a fixed value or a proportional range.")]
        public DisplayFormat Display
        {
            get
            {
                return display;
            }
            set
            {
                // There is no equality check, so every assignment raises "Display".
                this.display = value;
                this.RaisePropertyChanged("Display");
            }
        }


        /// <summary>
        /// Does this function have a valid Single DMX Value
        /// </summary>
        [Browsable(false)]
        [Category("Functions")]
        [MergableProperty(true)]
        public bool DMXSingle
        {
            get
            {
                // Read-only; the DMXStart and DMXEnd setters and ReadXml keep it in step.
                return this.dmxSingle;
            }
        }

        /// <summary>
        /// Starting value of a scale
        /// </summary>
        [Category("Wheel Display Properties")]
        [DisplayName("Range Start")]
        [Description("The start value for the attribute range. Only applies if the attribute is not a 'Text Only' Display Type.")]
        [MergableProperty(true)]
        public float RangeStart
        {
            get
            {
                return this.rangeStart;
            }
            set
            {
                if (this.rangeStart != value)
                {
                    this.rangeStart = value;
                    this.RaisePropertyChanged("RangeStart");
                }
            }
        }

        /// <summary>
        /// Last value of a scale
        /// </summary>
        [Category("Wheel Display Properties")]
        [DisplayName("Range End")]
        [Description("The end value for the attribute range. Only applies if the attribute is not a 'Text Only' Display Type.")]
        [MergableProperty(true)]
        public float RangeEnd
        {
            get
            {
                return this.rangeEnd;
            }
            set
            {
                if (this.rangeEnd != value)
                {
                    this.rangeEnd = value;
                    this.RaisePropertyChanged("RangeEnd");
                }
            }
        }
        
        /// <summary>
        /// First DMX value for this function (only valid when fine Channel is zero - i.e. for 8 bit parameters)
        /// </summary>
        [Browsable(false)]
        [TypeConverter(typeof(Weltezo.Personality.Converters.ResolutionConverter))]
        [MergableProperty(false)]
        public int DMXStart
        {
            get
            {
                return this.dmxStart;
            }
            set
            {
                // After storing the value, dmxSingle is recomputed against the current end. For
                // example, start 10 with end 10 gives true, and moving start to 0 gives false.
                if (value != this.DMXStart)
                {
                    this.dmxStart = value;
                    this.RaisePropertyChanged("DMXStart");
                    this.dmxSingle = this.DMXEnd == this.DMXStart ? true : false;
                }
            }
        }


        [Category("Function Properties")]
        [DisplayName("DMX Start")]
        [Description("The DMX start value for this function. Can also be set via the DMX Values tab.")]
        [MergableProperty(false)]
        public string DMXStartConverted
        {
            get
            {
                // The parent is passed as an Attribute, or null when it is another type. If
                // formatting throws ArgumentOutOfRangeException, this getter resets DMXStart to 0,
                // which raises DMXStart change events, and then returns "0".
                try
                {
                    return ResolutionConverter.MakeString(this.Parent as Attribute, this.DMXStart);
                }
                catch (ArgumentOutOfRangeException)
                {
                    this.DMXStart = 0;
                    return this.DMXStart.ToString();
                }
            }
            set
            {

                // Parsing receives this function rather than its attribute. The parsed value then
                // goes through the DMXStart setter, so dmxSingle is updated as well.
                this.DMXStart = ResolutionConverter.ParseString(this,value);
            }
        }

        /// <summary>
        /// Last DMX value for this function (only valid when fine Channel is zero - i.e. for 8 bit parameters)
        /// </summary>
        [Browsable(false)]
        [TypeConverter(typeof(Weltezo.Personality.Converters.ResolutionConverter))]
        [MergableProperty(false)]
        public int DMXEnd
        {
            get
            {
                return this.dmxEnd;
            }
            set
            {
                if (value != this.dmxEnd)
                {
                    this.dmxEnd = value;
                    this.RaisePropertyChanged("DMXEnd");
                    // Mirrors DMXStart. Setting end equal to start, for example 64 and 64, makes
                    // the function single-valued.
                    this.dmxSingle = this.DMXEnd == this.DMXStart ? true : false;
                }
            }
        }

        [Category("Function Properties")]
        [DisplayName("DMX End")]
        [Description("The DMX end value for this function. Can also be set via the DMX Values tab.")]
        [MergableProperty(false)]
        public string DMXEndConverted
        {
            get
            {
                try
                {
                    // Same reset-on-range-error behaviour as DMXStartConverted: a failed format
                    // sets DMXEnd to 0 and returns "0".
                    return ResolutionConverter.MakeString(this.Parent as Attribute, this.DMXEnd);
                }
                catch (ArgumentOutOfRangeException)
                {
                    this.DMXEnd = 0;
                    return this.DMXEnd.ToString();
                }
            }
            set
            {

                // Goes through the DMXEnd setter, so change events and dmxSingle follow.
                this.DMXEnd = ResolutionConverter.ParseString(this, value);
            }
        }

        /// <summary>
        ///  Command to set an attribute to a specific function
        /// </summary>
        [Browsable(false)]
        [Category("Functions")]
        [Description("Command to set an attribute to a specific function. Each command is separated by a comma and takes the form [Attribute ID]:[Function ID]:[Value as Percentage]. To set an attribute at a specific DMX value use [Attribute]@[DMX Value].")]
        public SetCollection Set
        {
            get
            {
                // There is no setter; callers edit the returned collection in place.
                return this.set;
            }
        }

        /// <summary>
        /// List of Attributes that is updated by this Function.
        /// </summary>
        [Category("Function Properties")]
        [Browsable(true)]
        [Description("A list of Attributes that will be updated by this Function, e.g. Gobo1, Gobo1Rot.")]
        public string Update
        {
            get
            {
                return update;
            }
            set
            {
                // No validation or duplicate check happens here; ReadXml is the only place that
                // runs ValidateUpdateValues.
                this.update = value;
                this.RaisePropertyChanged("Update");
            }
        }

        /// <summary>
        /// Index of this function.
        /// Functions with the same index will be followed together when changing conditions.
        /// </summary>
        [Category("Function Properties")]
        [DisplayName("Function Index")]
        [Browsable(true)]
        [Description("Function Index e.g. Open = 1, Gobo = 2 function with matching indexes will be followed when changing conditions.")]
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if (value != this.index)
                {
                    // -1 is accepted as "no wheel position" and any value of 0 or more is stored.
                    // A value below -1 throws and leaves the index unchanged.
                    if (value >= -1)
                    {
                        this.index = value;
                        this.RaisePropertyChanged("Index");
                    }
                    else
                    {
                        throw new PersonalityException("Function Indexes are required to be positive integers");
                    }
                }
            }
        }
        #endregion


        #region Effects Properties
        [Category("Effects")]
        [Browsable(false)]
        public Color RGBColour
        {
            get
            {
                return this.colour;
            }
            set
            {
                // Stores the colour with no change event and no group check, unlike the Colour
                // setter.
                this.colour = value;
            }
        }

        [Category("Effects")]
        [Browsable(true)]
        [MergableProperty(true)]  
        public virtual String Colour
        {
            get
            {
                // With no parent the R,G,B text is always returned; Color.Empty gives "0,0,0".
                // With a parent, only the "Colour" group gets text and every other group gets
                // null. WriteXml relies on that null to skip writing the Colour attribute.
                if (this.Parent == null)
                {
                    return string.Concat(this.colour.R, ',', this.colour.G, ',', this.colour.B);
                }
                else
                {
                    if (((Attribute)this.Parent).Group == "Colour")
                    {
                        return string.Concat(this.colour.R, ',', this.colour.G, ',', this.colour.B);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                // A null value is ignored. Otherwise the value must be "R,G,B", for example
                // "255,128,0", and alpha is forced to 255. int.Parse throws on non-numeric parts,
                // fewer than three parts throw IndexOutOfRangeException, and Color.FromArgb throws
                // for components above 255.
                if (value != null)
                {
                    if (((Attribute)this.Parent).Group == "Colour")
                    {
                        this.colour = Color.FromArgb(255, int.Parse(value.Split(',')[0]), int.Parse(value.Split(',')[1]), int.Parse(value.Split(',')[2]));
                        this.RaisePropertyChanged("Colour");
                    }
                    else
                    {
                        throw new PersonalityException("Tried to set a colour for a Function that does not support colour.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether this function has a colour value specified
        /// </summary>
        /// <returns></returns>
        public bool IsColour()
        {
            // Any colour set through Colour or ReadXml has alpha 255 and so counts as set, even
            // black.
            return this.colour != Color.Empty;
        } 

        [Category("Effects")]
        [Browsable(false)]
        public string Swatch
        {
            get
            {
                // The text comes from the binding's ToString, which is also what WriteXml writes
                // as the Swatch element.
                return this.SwatchImage.ToString();
            }
        }

        [Category("Effects")]
        [MergableProperty(true)]
        [Browsable(true)]
        public FixtureResourceBinding<Swatch> SwatchImage
        {
            get
            {
                return this.swatchImage;
            }
            // Comparison is by reference. The handler is moved from the old binding to the new
            // one, so edits inside the current binding surface as a "SwatchImage" change and a
            // replaced binding stops reporting.
            protected set
            {
                if (this.swatchImage != value)
                {
                    if (this.swatchImage != null) this.swatchImage.PropertyChanged -= this.SwatchImage_PropertyChanged;
                    this.swatchImage = value;
                    if (this.swatchImage != null) this.swatchImage.PropertyChanged += this.SwatchImage_PropertyChanged;
                    this.RaisePropertyChanged("SwatchImage");
                }
            }
        }

        /// <summary>
        /// Relays any change inside the binding, whatever property it names, as a change of
        /// SwatchImage.
        /// </summary>
        void SwatchImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("SwatchImage");
        }

        [Category("Effects")]
        [MergableProperty(true)]
        [DefaultValue(typeof(Range), "(none)")]
        public Range GoboSpin
        {
            // The cast assumes the parent is an Attribute. The stored value is kept even when the
            // group does not match; it is only hidden.
            get
            {
                // Check if this fixtureElement is a Gobo, only then is it supposed to have GoboSpin
                if (((Attribute)this.Parent).Group == "Gobo")
                {
                    return this.goboSpin;
                }
                else
                {
                    return Range.Empty;
                }

            }
            set
            {
                // Only a "Gobo" attribute accepts a spin range; other groups throw and the stored
                // value stays as it was.
                if (((Attribute)this.Parent).Group == "Gobo")
                {
                    this.goboSpin = value;
                    this.RaisePropertyChanged("GoboSpin");
                }
                else
                {
                    throw new PersonalityException("Tried to set a GoboSpin for a Function that does not support GoboSpin.");
                }
            }
        }

        [Category("Effects")]
        [MergableProperty(false)]
        [DefaultValue(typeof(Range), "(none)")]
        public Range GoboAngle
        {
            // Like GoboSpin, this is gated on the "Gobo" group. Because WriteXml reads through
            // this getter, a non-gobo function never writes GoboOrientation.
            get
            {
                // Check if this fixtureElement is a Gobo, only then is it supposed to have GoboAngle
                if (((Attribute)this.Parent).Group == "Gobo")
                {
                    return this.goboAngle;
                }
                else
                {
                    return Range.Empty;
                }

            }
            set
            {
                if (((Attribute)this.Parent).Group == "Gobo")
                {
                    this.goboAngle = value;
                    this.RaisePropertyChanged("GoboAngle");
                }
                else
                {
                    throw new PersonalityException("Tried to set a GoboAngle for a Function that does not support GobosAngle.");
                }
            }
        }

        [Category("Effects")]
        [Description("Intensity of Fixture beam where 0% is no light and 100% is full beam.")]
        [DefaultValue(typeof(Range), "(none)")]
        public Range Intensity
        {
            // Visible only under an "Intensity" parent; every other group sees Range.Empty.
            get
            {
                // Check if this fixtureElement is an Intensity, only then is it supposed to have Intensity
                if (((Attribute)this.Parent).Group == "Intensity")
                {
                    return this.intensity;
                }
                else
                {
                    return Range.Empty;
                }

            }
            set
            {
                // The setter uses the same group gate as the getter, so a value that was read can
                // also be written.
                if (((Attribute)this.Parent).Group == "Intensity")
                {
                    this.intensity = value;
                    this.RaisePropertyChanged("Intensity");
                }
                else
                {
                    throw new PersonalityException("Tried to set a Intensity for a Function that does not support Intensities.");
                }
            }
        }

        [Category("Effects")]
        [MergableProperty(true)]
        [DefaultValue(typeof(Range), "(none)")]
        public Range Iris
        {
            // Iris and Zoom share the "Beam" group gate.
            get
            {
                // Check if this fixtureElement is a Beam, only then is it supposed to have Iris
                if (((Attribute)this.Parent).Group == "Beam")
                {
                    return this.iris;
                }
                else
                {
                    return Range.Empty;
                }

            }
            set
            {
                if (((Attribute)this.Parent).Group == "Beam")
                {
                    this.iris = value;
                    this.RaisePropertyChanged("Iris");
                }
                else
                {
                    throw new PersonalityException("Tried to set a Iris for a Function that does not support Iris.");
                }
            }
        }

        [Category("Effects")]
        [MergableProperty(true)]
        [DefaultValue(typeof(Range), "(none)")]
        public Range Zoom
        {
            get
            {
                // Check if this fixtureElement is a Beam, only then is it supposed to have Zoom
                if (((Attribute)this.Parent).Group == "Beam")
                {
                    return this.zoom;
                }
                else
                {
                    return Range.Empty;
                }

            }
            set
            {
                // Other groups throw before anything changes, so the previous zoom value survives
                // a rejected assignment.
                if (((Attribute)this.Parent).Group == "Beam")
                {
                    this.zoom = value;
                    this.RaisePropertyChanged("Zoom");
                }
                else
                {
                    throw new PersonalityException("Tried to set a Zoom for a Function that does not support Zoom.");
                }
            }

        }
        #endregion

        #region Serialization

        /// <summary>
        /// Parse XML personality elements
        /// Called by the FromXML() function when an Attribute element is parsed 
        /// </summary>
        /// <param name="xml"></param>
        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            // Name is written through base.Name so the Name override does not overwrite
            // displayText or raise events during parsing. It must be read before PBName, which
            // falls back to it.
            this.id = this.ReadAttributeInteger(xml, "ID");
            base.Name = this.ReadAttributeString(xml, "Name");

            //Set the PB Name to the Low End Name, if a PB Name has not been included
            this.pbName = this.ReadAttributeString(xml, "PBName");
            // When PBName is missing or empty, the internal name defaults to the display name.
            if (string.IsNullOrEmpty(this.pbName))
            {
                this.pbName = this.Name;
            }

            string DisplayString;
            string DMX;
            string SetDMX;
            string Colr;

            // A FormatException from float.Parse becomes a PersonalityException naming the
            // function. Any PersonalityException thrown in this block ends ReadXml, so DMX, set,
            // colour, swatch, effects, update and index stay unread for this function.
            try
            {
                // Fetch overall Display String
                DisplayString = this.ReadAttributeString(xml, "Display");
                if (!string.IsNullOrEmpty(DisplayString))
                {
                    // The outer quotes are trimmed and the rest is split on the quote character.
                    // For example, "'Frost 0%',0~100" trims only its leading quote to "Frost
                    // 0%',0~100", which splits into "Frost 0%" and ",0~100".
                    string[] DispStr = DisplayString.Trim('\'').Split('\'');
                    if (DispStr != null)
                    {
                        // To the left of the % sign is the Description
                        // To the right is the Format String.
                        // No % character found then its normal display text
                        if (DispStr[0].IndexOf('%') == -1)
                        {
                            // Text without % is plain text, so the function becomes TextOnly.
                            this.displayText = DispStr[0].Trim(' ');
                            this.display.Type = DisplayTextFormat.TextOnly;
                        }
                        else
                        {
                            // The decoder receives everything from the first % onward; what it
                            // yields decides whether the text before % is kept whole or split off.
                            this.display = DisplayFormatConverter.DecodeValue(DispStr[0].Substring(DispStr[0].IndexOf("%")).Trim(' '));
                            if (this.display.Type == DisplayTextFormat.TextOnly)
                            {
                                this.displayText = DispStr[0].Trim(' ');
                            }
                            else
                            {
                                // The text before % loses its last character, which is the
                                // separating space FormatDisplay inserts. For example, "Iris "
                                // becomes "Iris".
                                this.displayText = DispStr[0].Substring(0, DispStr[0].IndexOf("%"));
                                if (this.displayText.Length > 0)
                                {
                                    // remove the separating last character
                                    this.displayText = this.displayText.Remove(this.displayText.Length - 1);
                                }
                            }
                        }

                        // Do we have a second parter (e.g. 'Frost Effect 0%, 0~100')
                        if (DispStr.Length > 1)
                        {
                            // Leading and trailing commas and spaces go first, so ",0~100" becomes
                            // "0~100", which splits into exactly two numbers.
                            DispStr[1] = DispStr[1].Trim(',').Trim(' ');
                            if (!String.IsNullOrEmpty(DispStr[1]))
                            {
                                string[] StartEnd = DispStr[1].Split('~');
                                if (StartEnd.Length == 2)
                                {
                                    // InvariantCulture parsing matches the InvariantCulture
                                    // formatting in FormatDisplay, so "0.5" round-trips on any
                                    // locale.
                                    this.rangeStart = float.Parse(StartEnd[0], CultureInfo.InvariantCulture);
                                    this.rangeEnd = float.Parse(StartEnd[1], CultureInfo.InvariantCulture);
                                    // Text-only display with a range is promoted to CustomRange.
                                    // The decimal places are counted from the start value's
                                    // fraction: "0.25~1" gives 2, and "0~100" gives none.
                                    if (this.display.Type == DisplayTextFormat.TextOnly)
                                    {
                                        this.display.Type = DisplayTextFormat.CustomRange;
                                        string[] VariablePlaces = StartEnd[0].Trim(' ').Split('.');
                                        if (VariablePlaces.Length < 2)
                                        {
                                            this.display.DecimalPlaces = DecimalPlaces.None;
                                        }
                                        else
                                        {
                                            this.display.DecimalPlaces = (DecimalPlaces)VariablePlaces[1].Length;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any count other than two parts, such as "0~50~100" or a
                                    // missing "~", is reported by throwing.
                                    throw new PersonalityException(string.Format("The display text '{0}' for function '{1}' contains characters after the display string that were not reconised as a valid range. As a result these characters were removed. This may cause the personality to behave differently to how it was originally intended.", DisplayString, this.Id));
                                }

                            }
                        }
                        else
                        {
                            // A numeric display type with no range part is rejected by throwing.
                            if (this.Display.Type != DisplayTextFormat.TextOnly)
                            {
                                throw new PersonalityException("This function Type was not set to 'Text Only' however no range has been specified. This may mean the personality will not work in the desk correctly. It is recomended that you specify a range for this function.");
                            }
                        }

                    }
                }
            }
            catch (FormatException)
            {
                throw new PersonalityException(string.Format("The format of the display string is incorrect for function Id {0} name {1}", this.id.ToString(), this.Name));
            }

            // This runs after the display format and range are parsed, because FormatPearlDispStr
            // reads both to size the short text.
            if (!String.IsNullOrEmpty(this.displayText))
            {
                this.pearlDisplayText = this.FormatPearlDispStr(this.displayText);
            }
            else
            {
                this.pearlDisplayText=String.Empty;
            }

            // "0~127" gives start 0 and end 127, and "64" gives 64 for both. Parts after the
            // second are ignored. int.Parse failures here are outside the try, so they propagate
            // as FormatException.
            DMX = ReadAttributeString(xml, "Dmx");
            if (String.IsNullOrEmpty(DMX))
            {
                this.dmxStart = 0;
                this.dmxEnd= 0;
            }
            else
            {
                string DmxTmp = DMX;
                if (DmxTmp.Split('~').Length == 1)
                {
                    this.dmxStart = int.Parse(DmxTmp);
                    this.dmxEnd=int.Parse(DmxTmp);
                }
                else if (DmxTmp.Split('~').Length > 1)
                {
                    this.dmxStart = int.Parse(DmxTmp.Split('~')[0]);
                    this.dmxEnd = int.Parse(DmxTmp.Split('~')[1]);
                }
                else
                {
                    throw new PersonalityException("Could not determine DMX Range for " + ((Attribute)this.Parent).Name + " on Function ID " + this.id);
                }
            }

            // This only ever sets the flag to true; a freshly constructed function starts with it
            // false.
            if (this.dmxStart == this.dmxEnd)
            {
                this.dmxSingle = true;
            }

            // SetControl and SetDmx are merged into one code string joined by a comma. WriteXml
            // splits them back apart with ToString("Control") and ToString("DMX").
            this.Set.Code = this.ReadAttributeString(xml, "SetControl");
            SetDMX = this.ReadAttributeString(xml, "SetDmx");
            if (!String.IsNullOrEmpty(SetDMX))
            {
                this.Set.Code = this.Set.Code + ',' + SetDMX;
            }

            Colr = this.ReadAttributeString(xml, "Colour");
            if (!String.IsNullOrEmpty(Colr))
            {
                // Parsed like the Colour setter, with alpha 255, but with no group check, so any
                // attribute can carry a colour from XML.
                this.colour = Color.FromArgb(255, int.Parse(Colr.Split(',')[0]), int.Parse(Colr.Split(',')[1]), int.Parse(Colr.Split(',')[2]));
            }

            // Swatch - Some fixtures have a 'Swatch=' attribute that holds the resource id,
            // others have it as an element.
            string swatchId;
            // A Swatch child element's text takes precedence over a Swatch attribute.
            XPathNavigator swatchNav = xml.SelectSingleNode("Swatch/text()");
            // Select Swatchtag from xml where parent is Function element text node... bit clunky but works.
            if (swatchNav != null)
            {
                swatchId = swatchNav.Value;
            }
            else
            {
                swatchId = this.ReadAttributeString(xml, "Swatch");
            }

            // Assigning through the property swaps the change handler onto the new binding.
            SwatchImage = new FixtureResourceBinding<Swatch>(this.swatchLibrary,swatchId);

            // An id that resolves to no resource is logged as a fixable error only when an error
            // list was supplied; FromXml passes null and logs nothing. Either way the binding
            // keeps the unresolved id.
            if (!String.IsNullOrEmpty(SwatchImage.ResourceId) && this.SwatchImage.Resource == null && data != null && data.Errors != null )
	        {
	            var Msg="";
	            if(this.Parent!=null)
	            {
	                Msg=" Attribute: "+this.Parent.Name;
	            }
                Msg=Msg + " Function: "+this.Name;
                data.Errors.Add(new ParseError
                {
                    Message = string.Format("A resource with the id '{0}' does not exist. In{1}.", this.SwatchImage.ResourceId, Msg) ,
                    IsFixable = true,
                    IsFixed = false,
                    Severity = TraceEventType.Error,
                    FaultedXml = xml.OuterXml
                });
	        }

            // Fields are written directly, bypassing the group checks in the setters, so any
            // attribute reads these values; the getters then hide the ones that do not match its
            // group.
            this.goboSpin = Range.Parse(this.ReadAttributeString(xml, "GoboSpin"));
            this.goboAngle = Range.Parse(this.ReadAttributeString(xml, "GoboOrientation"));
            this.iris = Range.Parse(this.ReadAttributeString(xml, "Iris"));
            this.zoom = Range.Parse(this.ReadAttributeString(xml, "Zoom"));

            this.intensity = Range.Parse(this.ReadAttributeString(xml, "Intensity"));

            string upVal = this.ReadAttributeString(xml, "Update");
            // The validator is what stores the update field, either as read or de-duplicated.
            this.ValidateUpdateValues(upVal, this.Name, xml, data);
            // Goes through the Index setter, so a value below -1 throws here and raises an "Index"
            // change when it differs.
            this.Index = ReadAttributeInteger(xml, "WheelPosition", -1);
        }

        /// <summary>
        /// Each comma-separated entry is trimmed. Its first occurrence goes to uniques and any
        /// repeat to duplicates. For example, "Gobo1, Gobo1Rot, Gobo1" gives uniques Gobo1,
        /// Gobo1Rot and duplicates Gobo1. Empty entries count too, so "A,,B," reports "" as a
        /// duplicate.
        /// </summary>
        private void ValidateUpdateValues(string update, string functionName, XPathNavigator xml, ParseData data)
        {
            var duplicates = new List<string>();
            var uniques = new List<string>();
            foreach (var s in update.Split(','))
            {
                if (!uniques.Contains(s.Trim()))
                {
                    uniques.Add(s.Trim());
                }
                else
                {
                    duplicates.Add(s.Trim());
                }
            }

            // Without duplicates the original string is stored untouched, spacing included.
            if (duplicates.Count == 0)
            {
                this.update = update;
                return;
            }

            if (data != null && data.Errors != null)
            {
                // IsFixed mirrors data.FixErrors because the de-duplicated list is stored below
                // exactly when that flag is set.
                data.Errors.Add(new DuplicateAttributeIdParseError
                {
                    Message = "The Function '" + functionName + "' contains duplicate Attribute ID References.",
                    FaultedXml = xml.OuterXml,
                    OriginalString = update,
                    Unique = string.Join(", ", uniques.ToArray()),
                    Duplicates = string.Join(", ", duplicates.ToArray()),
                    IsFixable = true,
                    IsFixed = data.FixErrors
                });
            }

            if (data != null && data.FixErrors)
            {
                // The stored list is rejoined with ", ", so "A,B,A" becomes "A, B".
                this.update = string.Join(", ", uniques.ToArray());
            }
            else
            {
                this.update = update;
            }
        }


        /// <summary>
        /// Writes the object out as an XmlNode - recursively.
        /// </summary>
        public override void WriteXml(XmlWriter Writer)
        {

            // Writes one Function element whose attribute names match the ones ReadXml reads back.
            Writer.WriteStartElement("Function");
            Writer.WriteAttributeString("ID", this.id.ToString());
            Writer.WriteAttributeString("Name", this.Name);

            Writer.WriteAttributeString("Display", FormatDisplay(this.displayText, this.display, this.rangeStart, this.rangeEnd));
            // Check that dmx values don't go outside the resolution of the attribute.
            Attribute parentAttr = this.Parent as Attribute;
            // Clamping changes the stored dmxStart and dmxEnd with no change events and no
            // dmxSingle update. For example, with a maximum of 255 a dmxEnd of 300 is both written
            // and kept as 255. Without an Attribute parent nothing is clamped.
            if (parentAttr != null)
            {
                var maxValue = parentAttr.GetMaxDmxValue();
                if (this.dmxStart < 0)
                {
                    this.dmxStart = 0;
                }
                if (this.dmxStart > maxValue)
                {
                    this.dmxStart = maxValue;
                }

                if (this.dmxEnd < 0)
                {
                    this.dmxEnd = 0;
                }
                if (this.dmxEnd > maxValue)
                {
                    this.dmxEnd = maxValue;
                }
            }
            // The range form is always written, for example "64~64" for a single value; ReadXml
            // accepts both forms.
            Writer.WriteAttributeString("Dmx", this.dmxStart.ToString() + "~" + this.dmxEnd.ToString());
            // The set codes are split by kind into two attributes, mirroring how ReadXml merges
            // them.
            string setControl = this.Set.ToString("Control");

            if (!String.IsNullOrEmpty(setControl))
            {
                Writer.WriteAttributeString("SetControl", setControl);
            }

            string setDmx = this.Set.ToString("DMX");
            if (!String.IsNullOrEmpty(setDmx))
            {
                Writer.WriteAttributeString("SetDmx", setDmx);
            }


            if (!String.IsNullOrEmpty(this.update))
            {
                Writer.WriteAttributeString("Update", this.update);
            }
            // The default -1 is omitted, so reading the element again falls back to -1.
            if (this.index > -1)
            {
                Writer.WriteAttributeString("WheelPosition", this.index.ToString());
            }
            // Colour is null for non-colour groups, so only colour-group or parentless functions
            // write it, and they do so even when the colour is Color.Empty ("0,0,0").
            if (Colour != null)
            {
                Writer.WriteAttributeString("Colour", this.colour.R + "," + this.colour.G + "," + this.colour.B);
            }

            // GOBO ONLY
            if (this.GoboSpin != Range.Empty)
            {
                Writer.WriteAttributeString("GoboSpin", this.goboSpin.Min + "~" + this.goboSpin.Max);
            }

            // GOBO ONLY
            if (this.GoboAngle != Range.Empty)
            {
                Writer.WriteAttributeString("GoboOrientation", this.goboAngle.Min + "~" + this.goboAngle.Max);
            }

            // BEAM ONLY
            if (this.Iris != Range.Empty)
            {
                Writer.WriteAttributeString("Iris", this.iris.Min + "~" + this.iris.Max);
            }

            // BEAM ONLY
            if (this.Zoom != Range.Empty)
            {
                Writer.WriteAttributeString("Zoom", this.zoom.Min + "~" + this.zoom.Max);
            }

            // INTENSITY ONLY
            if (this.Intensity != Range.Empty)
            {
                Writer.WriteAttributeString("Intensity", this.intensity.Min + "~" + this.intensity.Max);
            }

            // Written as a child element, the form ReadXml checks first.
            if(!this.SwatchImage.IsEmpty())
            {
                Writer.WriteElementString("Swatch", this.SwatchImage.ToString());
            }
            Writer.WriteEndElement();

        }

        /// <summary>
        /// Null ParseData means unresolved swatches are not logged and duplicate update entries are
        /// kept as read.
        /// </summary>
        public static Function FromXml(FixtureElement parent, XPathNavigator xml)
        {
            Function fn = new Function(parent);
            fn.ReadXml(xml, null);
            return fn;
        }
        #endregion


        #region Public Overrides

        public override string ToString()
        {
            // For example, Id 3 named "Open" gives 3: "Open".
            return string.Format("{0}: \"{1}\"", this.Id, this.TitanDispText);
        }

        #endregion

        /// <summary>
        /// First detaches this function from every condition found by its Id and from the else
        /// condition, then drops it from the attribute's Functions. It returns this function either
        /// way and does nothing when the parent is not an Attribute.
        /// </summary>
        public override IFixtureElement Remove()
        {
            Attribute attribute = this.Parent as Attribute;
            if (attribute != null)
            {
                foreach (Condition c in attribute.Conditions.FindFromFunction(this.Id))
                {
                    c.Remove(this);
                }
                if (attribute.ElseCondition != null)
                {
                    attribute.ElseCondition.Remove(this);
                }
                attribute.Functions.Remove(this);
            }
            return this;
        }

        #region Personality String Manipulations

        private string FormatPearlDispStr(string DispStr)
        {
            // The budget starts at 11 characters and shrinks to leave room for the value shown
            // after the text. For example, Percentage with range 0~100 and no decimals gives
            // rangeSize 3 and a budget of 11-(3+2)=6.
            int MaxPearlLength = 11;
            // get the max length of the function range
            int rangeSize = Math.Max(this.RangeStart.ToString().Length, this.RangeEnd.ToString().Length);

            // deduct the maximum number of spaces that could be used as padding from the end of 
            // the personality display string to the location of the percentage sign
            if (this.display.DecimalPlaces != 0)
            {
                // Decimal digits plus the decimal point are reserved, so 2 places take 3
                // characters.
                MaxPearlLength -= ((int)display.DecimalPlaces + 1);
            }

            // if we are not displaying Text Only Display Types
            try
            {
                switch (this.display.Type)
                {
                    case DisplayTextFormat.Value: MaxPearlLength -= rangeSize;
                        break;
                    case DisplayTextFormat.Percentage: MaxPearlLength -= (rangeSize + 2);
                        break;
                    case DisplayTextFormat.Frequency_Hz: MaxPearlLength -= (rangeSize + 3);
                        break;
                    case DisplayTextFormat.Seconds: MaxPearlLength -= (rangeSize + 2);
                        break;
                    case DisplayTextFormat.Degrees: MaxPearlLength -= (rangeSize + 1);
                        break;
                    default:
                        break;
                }

                // The tests read the displayText field while the replacements act on the argument;
                // both callers store the text in the field before calling. "CW" also matches
                // "CCW". Any exception in this block is swallowed, leaving DispStr as far as it
                // got, and the budget computed above still applies.
                if (displayText.Contains("Scroll") & (displayText.Contains("CCW") | displayText.Contains("CW")))
                {
                    DispStr = DispStr.Replace("Scroll", "Sc");
                }
                else if (displayText.Contains("Spin") & (displayText.Contains("CCW") | displayText.Contains("CW")))
                {
                    DispStr = DispStr.Replace("Spin", "Sp");
                }
                else if (displayText.Contains("Open Pulse"))
                {
                    DispStr = DispStr.Replace("Open Pulse", "Op Pls");
                }
                else if (displayText.Contains("Close Pulse"))
                {
                    DispStr = DispStr.Replace("Close Pulse", "Cl Pls");
                }
                else if (this.Parent != null && !((Attribute)this.Parent).Id.StartsWith("Gobo") && ((Attribute)this.Parent).Id.StartsWith("Colour") && displayText.Contains("/"))
                {
                    DispStr = DispStr.Replace("Open", "Op");
                    string TmpString = displayText.Split('/')[0];
                    string[] Words;
                    Words = TmpString.Trim().Split(' ');
                    if (Words[Words.Length - 1].Length > 2)
                    {
                        DispStr = DispStr.Replace(TmpString, Words[Words.Length - 1].Substring(0, 2));
                    }
                    else
                    {
                        DispStr = DispStr.Replace(TmpString, Words[Words.Length - 1]);
                    }
                    // Only the first two slash-separated parts are used; any third part is left as
                    // is.
                    TmpString = displayText.Split('/')[1];
                    Words = TmpString.Trim().Split(' ');
                    if (Words[Words.Length - 1].Length > 2)
                    {
                        DispStr = DispStr.Replace(TmpString, Words[Words.Length - 1].Substring(0, 2));
                    }
                    else
                    {
                        DispStr = DispStr.Replace(TmpString, Words[Words.Length - 1]);
                    }                
                }
            }
            catch (Exception)
            {
            }

            // Check the display string length is now valid
            // if not shorten it as much as we can to make the 'special' wording we use legiable to people!
            if (DispStr.Length > MaxPearlLength)
            {
                DispStr = DispStr.Replace("Random", "Rnd");
                DispStr = DispStr.Replace("Index", "Ind");
                DispStr = DispStr.Replace("Speed", "Spd");
                if (DispStr.Length > MaxPearlLength) DispStr = DispStr.Substring(0, MaxPearlLength);
            }

            return DispStr;
        }

        #endregion

        #region Format Display Sring
        /// <summary>
        ///  Builds an M3 display string
        /// </summary>
        /// <param name="Text">The text to be displayed</param>
        /// <param name="Disp">Text format</param>
        /// <param name="StartAt">Start of range number</param>
        /// <param name="EndAt">End of range number</param>
        /// <returns></returns>
        public static string FormatDisplay(string Text, DisplayFormat Disp, float StartAt, float EndAt)
        {
            // Builds the Display attribute that ReadXml parses. TextOnly gives just the quoted
            // text, for example "'Open'". CustomRange gives "'Text',start~end" with NumberAdd's
            // suffix after each number. Other types embed the coded format after the text. Numbers
            // use InvariantCulture to match ReadXml.
            string M3DispStr=null;
            DisplayFormatConverter DispFormatConv = new DisplayFormatConverter();

            switch (Disp.Type)
            {
                case DisplayTextFormat.TextOnly:
                    M3DispStr = '\'' + Text + '\'';
                    break;
                case DisplayTextFormat.CustomRange:
                    M3DispStr = '\'' + Text + "'," + StartAt.ToString(CultureInfo.InvariantCulture) + DispFormatConv.NumberAdd(Disp) + '~' + EndAt.ToString(CultureInfo.InvariantCulture) + DispFormatConv.NumberAdd(Disp);
                    break;
                default:
                    // Complete the mandatory sections
                    if (!String.IsNullOrEmpty(Text)) Text = Text + ' ';
                    M3DispStr = '\'' + Text + DispFormatConv.CodeValue(Disp, StartAt, EndAt) + "'," + StartAt.ToString(CultureInfo.InvariantCulture) + DispFormatConv.NumberAdd(Disp) + '~' + EndAt.ToString(CultureInfo.InvariantCulture) + DispFormatConv.NumberAdd(Disp);
                    break;
            }
            return M3DispStr;
        }
        #endregion
    }
}
