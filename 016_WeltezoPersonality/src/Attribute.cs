/*
 * Models one attribute of a fixture personality: its identity and group, merge mode, output
 * resolution, the functions that divide its output range, optional conditions with an else branch,
 * and seven reference pairs (Locate, PowerOn, Highlight, TopHighlight, BottomHighlight, Lowlight,
 * Clear), each naming a function id and a value inside that function's range. ReadXml loads all of
 * this from an Attribute element. WriteXml saves it back, first correcting dangling references and
 * out-of-range values in place, and writes a Raw DMX function when the list is empty. The property
 * setters carry component-model metadata for a property grid; they check input, throw
 * PersonalityException on rejected values and raise change notifications. A ListChanged handler
 * attached in the constructor gives every added function an id and a shared update mode, and
 * changing MaxResolution rescales every function's DMX bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Personality.Conditions;
using Weltezo.Personality.Converters;
using Weltezo.Personality.Validation;

namespace Weltezo.Personality
{
    /// <summary>
    /// Owned by a Fixture parent. Equals and GetHashCode follow Id, while == and != compare
    /// references, so a copy made with the copy constructor is Equals to its source but not == to
    /// it.
    /// </summary>
    [Serializable()]
    public class Attribute : WheelElement
    {
        /// <summary>
        /// One shared converter instance serves the Group getter for every attribute; the Group
        /// setter calls a static method on the same converter type instead.
        /// </summary>
        private static AttributeGroupConverter groupConverter = new AttributeGroupConverter();

        /// <summary>
        /// The constructors do not make this default unique; the uniqueness check runs only in the
        /// Id setter, so two new attributes both start as "Attribute1".
        /// </summary>
        private string id = "Attribute1";
        private string description;
        /// <summary>
        /// Holds the letter form of the group, which is what ReadXml and WriteXml exchange; Group
        /// presents it as a display name.
        /// </summary>
        private string groupId = "S";
        private MergeMode merge;
        /// <summary>
        /// Additions from any path pass through Functions_ListChanged, which gives them an id and
        /// an update mode.
        /// </summary>
        private BindingList<Function> functions = new BindingList<Function>();
        /// <summary>
        /// WriteXml omits Size for 8 bit and ReadXml falls back to 8 bit when Size is absent, so
        /// this default survives a save and load.
        /// </summary>
        private ResolutionValues maxResolution = ResolutionValues._8_Bit;
        private BindingList<Condition> conditions = new BindingList<Condition>();
        private Condition elseCondition;
        /// <summary>
        /// Each reference pair below is a function id, with -1 meaning unset, and a value in that
        /// function's range, with -1 meaning no value. Locate starts on function 1 at value 0,
        /// PowerOn starts unset with value 0, and the rest start at -1 and -1.
        /// </summary>
        private int locate = 1;
        private float locateAt;
        private int powerOn = -1;
        private float powerOnAt;
        private int highlight = -1;
        private float highlightAt = -1;
        private int topHighlight = -1;
        private float topHighlightAt = -1;
        private int bottomHighlight = -1;
        private float bottomHighlightAt = -1;
        private int lowlight = -1;
        private float lowlightAt = -1;
        private int clear = -1;
        private float clearAt = -1;

        /// <summary>
        /// ListChanged is hooked before anything can be added, so functions later added by the copy
        /// constructor, ReadXml or callers all get an id and update mode. The else condition is
        /// created here and flagged so it is never empty or null after construction.
        /// </summary>
        public Attribute(Fixture parent)
            : base(parent)
        {
            Functions.ListChanged += Functions_ListChanged;

            elseCondition = new Condition(this);
            elseCondition.IsElseCondition = true;
        }

        /// <summary>
        /// Chains to the first constructor, so the ListChanged handler is in place before the
        /// functions are copied. Fields are copied directly, which skips the Id uniqueness check,
        /// the 14-character name limit and the Wheel group rule, and the copy keeps the source's
        /// Id.
        /// </summary>
        public Attribute(Fixture parent, Attribute source)
            : this(parent)
        {
            this.id = source.id;
            base.Name = source.Name;
            this.description = source.description;
            this.groupId = source.groupId;
            this.merge = source.merge;
            this.bank = source.bank;
            this.page = source.page;
            this.wheel = source.wheel;
            this.locate = source.locate;
            this.maxResolution = source.maxResolution;
            this.powerOn = source.powerOn;
            this.highlight = source.highlight;
            this.topHighlight = source.topHighlight;
            this.bottomHighlight = source.bottomHighlight;
            this.lowlight = source.lowlight;
            this.clear = source.clear;
            this.locateAt = source.locateAt;
            this.powerOnAt = source.powerOnAt;
            this.highlightAt = source.highlightAt;
            this.topHighlightAt = source.topHighlightAt;
            this.bottomHighlightAt = source.bottomHighlightAt;
            this.lowlightAt = source.lowlightAt;
            this.clearAt = source.clearAt;

            // A fresh else condition owned by this attribute is built from the source's one and
            // flagged again as the else branch.
            elseCondition = new Condition(this, source.elseCondition);
            elseCondition.IsElseCondition = true;

            // Each copied function goes through Functions_ListChanged: if it arrives with Id 0 it
            // gets a new id, and its Update mode is overwritten by that of the first other
            // function in the list.
            foreach (var function in source.Functions)
            {
                this.Functions.Add(new Function(this, function));
            }
            foreach (var condition in source.Conditions)
            {
                this.Conditions.Add(new Condition(this, condition));
            }
        }

        /// <summary>
        /// Spaces become underscores before the comparison, so "Pan Fine" is stored as "Pan_Fine",
        /// and setting the current id again does nothing and raises no notification. Because the
        /// checks run only when the value differs, the attribute's own id never counts as a
        /// duplicate. An empty id or one already returned by the parent's LookupAttribute throws
        /// and leaves id unchanged. With no parent, uniqueness is not checked.
        /// </summary>
        [Category("Attribute Properties")]
        [DisplayName("Attribute ID")]
        [Description("The internal identifier for the attribute. It is recommended that you leave this as default.")]
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                value = value.Replace(" ", "_");

                if (value != id)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        throw new PersonalityException("Attribute ID cannot be empty.");
                    }
                    else if (Parent != null && ((Fixture)Parent).LookupAttribute(value) != null)
                    {
                        throw new PersonalityException("The entered ID already exists, Attribute IDs must be unique!");
                    }
                    id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// An empty name throws before anything is stored. A name over 14 characters is stored and
        /// announced first and only then throws, so the long name is kept and the exception works
        /// as a warning to the caller.
        /// </summary>
        [Category("Attribute Properties")]
        [DisplayName("Wheel Name")]
        [Description("The text displayed on your console's wheels.")]
        [Browsable(true)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new PersonalityException("Attribute name cannot be empty.");
                }
                base.Name = value;
                RaisePropertyChanged("Name");

                if (Name.Length > 14)
                {
                    throw new PersonalityException("The entered attribute name exceeds 14 characters and so may not display correctly on the console.");
                }
            }
        }

        /// <summary>
        /// Stored without checks, and a notification is raised on every set, even when the text is
        /// unchanged.
        /// </summary>
        [Category("Attribute Properties")]
        [Description("Description of the function of this attribute on the light.")]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Notifies only on an actual change; WriteXml leaves Merge out when it is None.
        /// </summary>
        [Category("Attribute Properties")]
        [Description("Determines how the output values of this attribute can be merged together.")]
        public MergeMode Merge
        {
            get { return merge; }
            set
            {
                if (merge != value)
                {
                    merge = value;
                    RaisePropertyChanged("Merge");
                }
            }
        }

        /// <summary>
        /// Hidden from the grid; this letter form is the value ReadXml reads and WriteXml writes
        /// under "Group".
        /// </summary>
        [Browsable(false)]
        public string GroupId
        {
            get { return groupId; }
            set
            {
                if (groupId != value)
                {
                    groupId = value;
                    RaisePropertyChanged("GroupId");
                }
            }
        }

        /// <summary>
        /// Display form of GroupId. Setting a different name converts it back to a letter and
        /// stores it through GroupId, so a GroupId notification is raised before the Group one;
        /// setting the current name does nothing.
        /// </summary>
        [Category("Attribute Properties")]
        [DisplayName("Attribute Group")]
        [Description("Defines the IPCGBES attribute group for this attribute. These groups are used for Attribute Masks when programming your console.")]
        [TypeConverter(typeof(AttributeGroupConverter))]
        public string Group
        {
            get { return groupConverter.ConvertFromLetter(GroupId); }
            set
            {
                if (value != Group)
                {
                    var groupValue = AttributeGroupConverter.ConvertToLetter(value);
                    GroupId = groupValue;
                    RaisePropertyChanged("Group");
                }
            }
        }


        /// <summary>
        /// For the Dimmer, Pan and Tilt groups the wheel is forced to the group name and the
        /// supplied value is ignored; for example, with Group "Pan", setting "Colour" stores "Pan".
        /// A notification is raised on every set.
        /// </summary>
        [Category("Diamond 4 Wheel Mapping")]
        [DisplayName("D4 Wheel")]
        [Description("Determines the Diamond 4 that the attribute appears on, can also be configured via the Wheel Mapping tab.")]
        public override string Wheel
        {
            get { return base.Wheel; }
            set
            {
                if (Group == "Dimmer" | Group == "Pan" | Group == "Tilt")
                {
                    base.Wheel = Group;
                }
                else
                {
                    base.Wheel = value;
                }
                RaisePropertyChanged("Wheel");
            }
        }

        /// <summary>
        /// Notifies only when the bank actually changes.
        /// </summary>
        [Category("Diamond 4 Wheel Mapping")]
        [DisplayName("Attribute Bank")]
        [Description("Determines the Attribute Bank, can also be configured via the Wheel Mapping tab.")]
        public override string Bank
        {
            get { return base.Bank; }
            set
            {
                if (base.Bank != value)
                {
                    base.Bank = value;
                    RaisePropertyChanged("Bank");
                }
            }
        }

        /// <summary>
        /// Notifies only on change; ReadXml turns a stored page of 0 into 1.
        /// </summary>
        [Category("Diamond 4 Wheel Mapping")]
        [DisplayName("Wheel Page")]
        [Description("Determines the wheel page, can also be configured via the Wheel Mapping tab.")]
        public override int Page
        {
            get { return base.Page; }

            set
            {
                if (base.Page != value)
                {
                    base.Page = value;
                    RaisePropertyChanged("Page");
                }
            }
        }

        /// <summary>
        /// The list itself is exposed, so callers add and remove functions directly; the property
        /// has no setter, so the list and its handler stay attached.
        /// </summary>
        [Browsable(false)]
        public BindingList<Function> Functions
        {
            get { return functions; }
        }

        /// <summary>
        /// Reacts only to ItemAdded. ElementAtOrDefault gives null when NewIndex is past the end,
        /// and the null check skips such an entry.
        /// </summary>
        private void Functions_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                var newFunction = Functions.ElementAtOrDefault(e.NewIndex);
                if (newFunction != null)
                {
                    // set ID
                    if (newFunction.Id == 0)
                    {
                        // An Id of 0 counts as unassigned and is replaced with an id from the
                        // list's GetUniqueId(1); a function that already has an id keeps it.
                        newFunction.Id = Functions.GetUniqueId(1);
                    }
                    // set update mode
                    var otherFunction = Functions.FirstOrDefault(f => f != newFunction);
                    // The new function copies the Update mode of the first other function in the
                    // list, so one update mode spreads to all functions. The first function added
                    // has no other function to copy and keeps its own mode.
                    if (otherFunction != null)
                    {
                        newFunction.Update = otherFunction.Update;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first function with the given id, or null when none matches, which includes
        /// the unset marker -1. Every reference setter uses it to find the range that bounds its
        /// value.
        /// </summary>
        public Function LookupFunction(int id)
        {
            return Functions.FirstOrDefault(item => item.Id == id);
        }


        /// <summary>
        /// Changing the resolution passes the DMXStart and DMXEnd of every function through
        /// ResolutionConverter.ScaleResolution from the old resolution to the new one. RangeStart
        /// and RangeEnd are left alone. Setting the current value does nothing.
        /// </summary>
        [Category("Attribute Properties")]
        [DisplayName("Maximum Resolution")]
        [Description("Sets the selected attribute to None, 8 bit (1 DMX channel) or 16 bit (2 DMX channels).")]
        [DefaultValue(ResolutionValues._8_Bit)]
        public ResolutionValues MaxResolution
        {
            get { return maxResolution; }
            set
            {
                if (value != maxResolution)
                {
                    // The old resolution is kept before the field is overwritten because
                    // ScaleResolution needs both ends of the conversion.
                    ResolutionValues oldResolution = maxResolution;
                    maxResolution = value;

                    // Modify any existing functions to suit the new resolution
                    foreach (Function function in Functions)
                    {
                        function.DMXStart = ResolutionConverter.ScaleResolution(function.DMXStart, oldResolution, value);
                        function.DMXEnd = ResolutionConverter.ScaleResolution(function.DMXEnd, oldResolution, value);
                    }

                    RaisePropertyChanged("MaxResolution");
                }
            }
        }

        /// <summary>
        /// The list is exposed directly; WriteXml writes the Else element only when this list has
        /// at least one entry.
        /// </summary>
        [Browsable(false)]
        public BindingList<Condition> Conditions
        {
            get { return conditions; }
        }

        /// <summary>
        /// Returns the first condition whose Name matches, or null when none does.
        /// </summary>
        public Condition LookupCondition(string name)
        {
            return Conditions.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// The setter stores the value as given; only the constructors set IsElseCondition on an
        /// else condition.
        /// </summary>
        [Browsable(false)]
        public Condition ElseCondition
        {
            get { return elseCondition; }
            set
            {
                if (value != elseCondition)
                {
                    elseCondition = value;
                    RaisePropertyChanged("ElseCondition");
                }
            }
        }

        /// <summary>
        /// Called only from WriteXml, and it changes the fields it receives by ref, so saving can
        /// alter the in-memory attribute without raising notifications. If Required is false and
        /// the reference is -1, the value is cleared to -1.
        /// </summary>
        private void ValidateLocateValue(ref int locateFunction, ref float locateAtValue, bool Required = false)
        {
            if (!Required && locateFunction == -1)
            {
                locateAtValue = -1;
                return;
            }
            // An unset Locate or PowerOn stays unset, so saving writes no value the attribute
            // did not hold.
            if (locateFunction == -1)
            {
                return;
            }

            // A reference to an id that no function has falls back to the first function: with
            // function ids 1 and 2 and Locate 5, Locate becomes 1 and LocateAt is clamped into
            // function 1's range. With no functions at all, the reference and the value are left
            // as they are.
            var function = LookupFunction(locateFunction);
            if (function == null && Functions.Count > 0)
            {
                function = Functions[0];
            }

            // For a reference that already resolved, this stores the same id; after the fallback
            // it stores the first function's id.
            if (function != null)
            {
                locateFunction = function.Id;
                ValidateAtValue(function, locateFunction, ref locateAtValue);
            }
        }

        /// <summary>
        /// Brings a stored value into line with the function a reference points at. A missing
        /// function leaves the value as it is.
        /// </summary>
        private void ValidateAtValue(Function LocateFunction, int LocateValue, ref float AtValue)
        {
            // An unset reference always carries the no-value marker -1.
            if(LocateValue == -1)
            {
                AtValue = -1;
                return;
            }

            if(LocateFunction != null)
            {
                // A function with a Blank display gets -1, the same no-value marker the value
                // setters store for such functions.
                if (LocateFunction.Display.Type == DisplayTextFormat.Blank)
                {
                    AtValue = -1;
                    return;
                }

                // Clamps into the range in whichever direction it runs. With RangeStart 0 and
                // RangeEnd 100, a value of 150 becomes 100. With RangeStart 100 and RangeEnd 0, a
                // value of -5 gives Min(-5, 100) = -5, then Max(-5, 0) = 0. Equal ends take the
                // second branch and yield that single value.
                if (LocateFunction.RangeEnd > LocateFunction.RangeStart)
                {
                    AtValue = Math.Max(Math.Min(AtValue, LocateFunction.RangeEnd), LocateFunction.RangeStart);
                }
                else
                {
                    AtValue = Math.Max(Math.Min(AtValue, LocateFunction.RangeStart), LocateFunction.RangeEnd);
                }
            }
        }

        /// <summary>
        /// Only ids above 0 are accepted; 0 or -1 are ignored without a notification, so Locate
        /// cannot be cleared through this setter. After storing, LocateAt is clamped into the new
        /// function's range, or set to -1 for a Blank function; an id that matches no function
        /// leaves LocateAt as it is.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Locate Function")]
        [Description("The function ID containing this attribute's Locate value. (-1 signifies that this attribute does not have a Locate value).")]
        public int Locate
        {
            get { return locate; }
            set
            {
                if (value > 0)
                {
                    var old = locate;
                    locate = value;
                    ValidateAtValue(LookupFunction(value), locate, ref locateAt);
                    RaisePropertyChanged<int>(old, value, "Locate");
                }
            }
        }

        /// <summary>
        /// Looks up the function through the current Locate. If that function is missing or Blank,
        /// the setter stores -1 whatever value was given and raises no notification. Otherwise a
        /// value in the range is stored and announced, and a value outside it throws and keeps the
        /// old value.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Locate Value")]
        [Description("The percentage value output by this attribute on Locate (-1 signifies that this attribute does not have a Locate value).")]
        public float LocateAt
        {
            get { return locateAt; }
            set
            {
                var function = LookupFunction(Locate);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    locateAt = -1;
                    return;
                }
                else
                {
                    // Accepts a value between the two ends in either order, so a range running
                    // from 100 down to 0 accepts 30. A -1 is rejected unless it falls in the
                    // range.
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        locateAt = value;
                        RaisePropertyChanged("LocateAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Locate Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }

        /// <summary>
        /// Same rule as Locate: only ids above 0 are accepted, and PowerOnAt is then clamped or
        /// cleared to fit the new function.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Power On Function")]
        [Description("The function ID containing this attribute's Power On value. (-1 signifies that this attribute does not have a Power On value).")]
        public int PowerOn
        {
            get { return powerOn; }
            set
            {
                if (value > 0)
                {
                    var old = powerOn;
                    powerOn = value;
                    ValidateAtValue(LookupFunction(value), powerOn, ref powerOnAt);
                    RaisePropertyChanged<int>(old, value, "PowerOn");
                }
            }
        }

        /// <summary>
        /// Same checks as LocateAt, against the function named by PowerOn.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Power On Value")]
        [Description("The percentage value output by this attribute when the fixture powers on (-1 signifies that this attribute does not have a Power On value).")]
        public float PowerOnAt
        {
            get { return powerOnAt; }
            set
            {
                var function = LookupFunction(PowerOn);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    powerOnAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        powerOnAt = value;
                        RaisePropertyChanged("PowerOnAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Power On Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }

        /// <summary>
        /// Any id is accepted, including -1, which also sets HighlightAt to -1 through
        /// ValidateAtValue. The notification carries both the old and the new id.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Highlight Function")]
        [Description("The function ID containing this attribute's Highlight value. (-1 signifies that this attribute does not have a Highlight value).")]
        [DefaultValue(-1)]
        public int Highlight
        {
            get { return highlight; }
            set
            {
                var old = highlight;
                highlight = value;
                ValidateAtValue(LookupFunction(value), highlight, ref highlightAt);
                RaisePropertyChanged<int>(old, value, "Highlight");
            }
        }

        /// <summary>
        /// Same checks as LocateAt, against the function named by Highlight.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Highlight Value")]
        [Description("The percentage value output by this attribute on Highlight (-1 signifies that this attribute does not have a Highlight value).")]
        [DefaultValue(-1.0f)]
        public float HighlightAt
        {
            get { return highlightAt; }
            set
            {
                var function = LookupFunction(Highlight);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    highlightAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        highlightAt = value;
                        RaisePropertyChanged("HighlightAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Highlight Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }


        /// <summary>
        /// Accepts any id as Highlight does, but raises the plain notification without the old
        /// value.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Top Highlight Function")]
        [Description("The function ID containing this attribute's Top Highlight value. This value is used to highlight the top cell differently to help orient a fixture. -1 signifies that this value is not set.")]
        [DefaultValue(-1)]
        public int TopHighlight
        {
            get { return topHighlight; }
            set
            {
                topHighlight = value;
                ValidateAtValue(LookupFunction(value), topHighlight, ref topHighlightAt);
                RaisePropertyChanged("TopHighlight");
            }
        }
        /// <summary>
        /// Same checks as LocateAt, against the function named by TopHighlight.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Top Highlight Value")]
        [Description("The percentage value output by this attribute on Top Highlight. This value is used to highlight the top cell differently to help orient a fixture. -1 signifies that this value is not set.")]
        [DefaultValue(-1.0f)]
        public float TopHighlightAt
        {
            get { return topHighlightAt; }
            set
            {
                var function = LookupFunction(TopHighlight);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    topHighlightAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        topHighlightAt = value;
                        RaisePropertyChanged("TopHighlightAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Top Highlight Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }


        /// <summary>
        /// Accepts any id and raises the plain notification, like TopHighlight.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Bottom Highlight Function")]
        [Description("The function ID containing this attribute's Bottom Highlight value. This value is used to highlight the bottom cell differently to help orient a fixture. -1 signifies that this value is not set.")]
        [DefaultValue(-1)]
        public int BottomHighlight
        {
            get { return bottomHighlight; }
            set
            {
                bottomHighlight = value;
                ValidateAtValue(LookupFunction(value), bottomHighlight, ref bottomHighlightAt);
                RaisePropertyChanged("BottomHighlight");
            }
        }
        /// <summary>
        /// Same checks as LocateAt, against the function named by BottomHighlight.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Bottom Highlight Value")]
        [Description("The percentage value output by this attribute on Bottom Highlight. This value is used to highlight the bottom cell differently to help orient a fixture. -1 signifies that this value is not set.")]
        [DefaultValue(-1.0f)]
        public float BottomHighlightAt
        {
            get { return bottomHighlightAt; }
            set
            {
                var function = LookupFunction(BottomHighlight);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    bottomHighlightAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        bottomHighlightAt = value;
                        RaisePropertyChanged("BottomHighlightAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Bottom Highlight Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }


        /// <summary>
        /// Accepts any id, including -1, and reports the old and new id as Highlight does.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Lowlight Function")]
        [Description("The function ID containing this attribute's Lowlight value. (-1 signifies that this attribute does not have a Lowlight value).")]
        [DefaultValue(-1)]
        public int Lowlight
        {
            get { return lowlight; }
            set
            {
                var old = lowlight;
                lowlight = value;
                ValidateAtValue(LookupFunction(value), lowlight, ref lowlightAt);
                RaisePropertyChanged<int>(old, lowlight, "Lowlight");
            }
        }

        /// <summary>
        /// Same checks as LocateAt, against the function named by Lowlight.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Lowlight Value")]
        [Description("The percentage value output by this attribute on Lowlight (-1 signifies that this attribute does not have a Lowlight value).")]
        [DefaultValue(-1.0f)]
        public float LowlightAt
        {
            get { return lowlightAt; }
            set
            {
                var function = LookupFunction(Lowlight);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    lowlightAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        lowlightAt = value;
                        RaisePropertyChanged("LowlightAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Lowlight Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }

        /// <summary>
        /// Accepts any id, including -1, and reports the old and new id.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Clear Function")]
        [Description("The function ID containing this attribute's Clear value. (-1 signifies that this attribute does not have a Clear value).")]
        [DefaultValue(-1)]
        public int Clear
        {
            get { return clear; }
            set
            {
                var old = clear;
                clear = value;
                ValidateAtValue(LookupFunction(value), clear, ref clearAt);
                RaisePropertyChanged<int>(old, clear, "Clear");
            }
        }

        /// <summary>
        /// Same checks as LocateAt, against the function named by Clear.
        /// </summary>
        [Category("Locate Properties")]
        [DisplayName("Clear Value")]
        [Description("The percentage value output by this attribute when Cleared (-1 signifies that this attribute does not have a Clear value).")]
        [DefaultValue(-1.0f)]
        public float ClearAt
        {
            get { return clearAt; }
            set
            {
                var function = LookupFunction(Clear);

                if (function == null || function.Display.Type == DisplayTextFormat.Blank)
                {
                    clearAt = -1;
                    return;
                }
                else
                {
                    if (
                        (value >= function.RangeStart && value <= function.RangeEnd)
                        ||
                        (value <= function.RangeStart && value >= function.RangeEnd)
                        )
                    {
                        clearAt = value;
                        RaisePropertyChanged("ClearAt");
                        return;
                    }
                }

                throw new PersonalityException(String.Format("Clear Value must be between {0} and {1}", function.RangeStart, function.RangeEnd));
            }
        }

        /// <summary>
        /// Writes to fields directly, skipping the Id and Name checks, so a duplicate id or a long
        /// name in the file is accepted. Functions and conditions are appended rather than
        /// replaced, so this expects a freshly built attribute such as the one FromXml creates.
        /// </summary>
        internal override void ReadXml(XPathNavigator xml, ParseData data)
        {
            id = ReadAttributeString(xml, "ID");
            base.Name = ReadAttributeString(xml, "Name");
            // Goes through the property, so a changed group raises a notification; the other
            // scalar fields are set without one.
            GroupId = ReadAttributeString(xml, "Group");
            description = ReadAttributeString(xml, "Description");
            // TryParse leaves merge at the default MergeMode when the text is missing or not
            // recognised.
            Enum.TryParse(ReadAttributeString(xml, "Merge"), out merge);
            // An empty Size means 8 bit. Otherwise Enum.Parse accepts a member name or the integer
            // text that WriteXml writes, and an unrecognised name throws.
            string extSize = ReadAttributeString(xml, "Size");
            maxResolution = String.IsNullOrEmpty(extSize) ?
                            ResolutionValues._8_Bit : (ResolutionValues)Enum.Parse(typeof(ResolutionValues), extSize);

            // Functions are added in document order and each passes through Functions_ListChanged,
            // so an Id of 0 is replaced and every function after the first takes the first one's
            // Update mode.
            foreach (XPathNavigator functionXml in xml.Select("Function"))
            {
                var function = new Function(this);
                function.ReadXml(functionXml, data);
                Functions.Add(function);
            }

            // Locate values
            XPathNavigator locateXml = xml.SelectSingleNode("Locate");
            // The Locate element and each of its entries are optional; any that are missing leave
            // the constructor defaults in place.
            if (locateXml != null)
            {
                string locateValue = ReadAttributeString(locateXml, "Locate");
                string powerOnValue = ReadAttributeString(locateXml, "PowerOn");
                string highlightValue = ReadAttributeString(locateXml, "Highlight");
                string topHighlightValue = ReadAttributeString(locateXml, "TopHighlight");
                string bottomHighlightValue = ReadAttributeString(locateXml, "BottomHighlight");
                string lowlightValue = ReadAttributeString(locateXml, "Lowlight");
                string clearValue = ReadAttributeString(locateXml, "Clear");

                // Each entry is "id" or "id:value", as FormatLocate writes it: "2:50.5" gives
                // locate 2 and locateAt 50.5, and "3" gives locate 3 and locateAt -1. The
                // invariant culture makes '.' the decimal point on every machine. Nothing is
                // checked against the functions here; WriteXml corrects references on save, and a
                // non-numeric id throws.
                if (!String.IsNullOrEmpty(locateValue))
                {
                    var Values = locateValue.Split(':');
                    locate = Int32.Parse(Values[0]);
                    locateAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(powerOnValue))
                {
                    var Values = powerOnValue.Split(':');
                    powerOn = Int32.Parse(Values[0]);
                    powerOnAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(highlightValue))
                {
                    var Values = highlightValue.Split(':');
                    highlight = Int32.Parse(Values[0]);
                    highlightAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(topHighlightValue))
                {
                    var Values = topHighlightValue.Split(':');
                    topHighlight = Int32.Parse(Values[0]);
                    topHighlightAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(bottomHighlightValue))
                {
                    var Values = bottomHighlightValue.Split(':');
                    bottomHighlight = Int32.Parse(Values[0]);
                    bottomHighlightAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(lowlightValue))
                {
                    var Values = lowlightValue.Split(':');
                    lowlight = Int32.Parse(Values[0]);
                    lowlightAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }

                if (!String.IsNullOrEmpty(clearValue))
                {
                    var Values = clearValue.Split(':');
                    clear = Int32.Parse(Values[0]);
                    clearAt = Values.Length > 1 ? float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture) : -1;
                }
            }


            // Conditions
            XPathNavigator elseXml = xml.SelectSingleNode("Else");
            // The else branch is read before the conditions, so a later condition failure also
            // clears what was read here.
            if (elseXml != null)
            {
                ElseCondition.ReadXml(elseXml, data);
            }

            foreach (XPathNavigator conditionXml in xml.Select("Condition"))
            {
                Condition condition = new Condition(this);

                // A condition is added to the list only after it has parsed in full.
                try
                {
                    condition.ReadXml(conditionXml, data);
                    Conditions.Add(condition);
                }
                catch (PersonalityException ex)
                {
                    // The first failing condition is logged when a ParseData with an error list is
                    // given; FromXml passes null, so nothing is logged then. The error is marked
                    // fixable and already fixed, with the whole attribute's XML attached.
                    if (data != null && data.Errors != null) data.Errors.Add(new ParseError()
                    {
                        Message = ex.Message,
                        IsFixable = true,
                        IsFixed = true,
                        FaultedXml = xml.OuterXml
                    });
                    // Drops the conditions parsed before the failure and the else branch, and the
                    // break skips any later conditions, so the attribute loads with no conditions.
                    Conditions.Clear();
                    ElseCondition.Clear();
                    // Remove all conditions, leaving a simple attribute
                    break;
                }
            }

            // Bank, page and wheel go into the base fields directly, so the Wheel setter's group
            // rule is not applied on load.
            bank = ReadAttributeString(xml, "Bank");
            page = ReadAttributeInteger(xml, "Page");
            // Pages count from 1, so a page of 0 is stored as 1.
            if (page == 0)
            {
                page = 1;
            }
            wheel = ReadAttributeString(xml, "Wheel");
        }

        /// <summary>
        /// Writes the attribute's own XML attributes first, then the Locate element, then the
        /// conditions and the else branch, and the functions last. Each reference pair passes
        /// through ValidateLocateValue before it is written, which rewrites those fields in memory.
        /// </summary>
        public override void WriteXml(XmlWriter xml)
        {
            xml.WriteStartElement("Attribute");

            xml.WriteAttributeString("ID", id);
            xml.WriteAttributeString("Name", Name);
            xml.WriteAttributeString("Description", description);
            xml.WriteAttributeString("Group", GroupId);

            // Merge and Size are written only when they differ from the defaults that ReadXml
            // falls back to.
            if (Merge != MergeMode.None)
            {
                xml.WriteAttributeString("Merge", Merge.ToString());
            }

            if (maxResolution != ResolutionValues._8_Bit)
            {
                // Size is written as the enum's integer value, which Enum.Parse in ReadXml
                // accepts.
                xml.WriteAttributeString("Size", ((int)maxResolution).ToString());
            }

            // The Locate element is always written, even when it ends up with no entries.
            xml.WriteStartElement("Locate");
            // Locate and PowerOn use Required, so an unset reference keeps its stored value; the
            // other five clear the value to -1 when unset. Each entry is written only when its
            // reference is not -1.
            ValidateLocateValue(ref locate, ref locateAt, true);
            if (locate != -1)
            {
                xml.WriteAttributeString("Locate", FormatLocate(locate, locateAt));
            }
            ValidateLocateValue(ref powerOn, ref powerOnAt, true);
            if (powerOn != -1)
            {
                xml.WriteAttributeString("PowerOn", FormatLocate(powerOn, powerOnAt));
            }
            ValidateLocateValue(ref highlight, ref highlightAt);
            if (highlight != -1)
            {
                xml.WriteAttributeString("Highlight", FormatLocate(highlight, highlightAt));
            }
            ValidateLocateValue(ref topHighlight, ref topHighlightAt);
            if (topHighlight != -1)
            {
                xml.WriteAttributeString("TopHighlight", FormatLocate(topHighlight, topHighlightAt));
            }
            ValidateLocateValue(ref bottomHighlight, ref bottomHighlightAt);
            if (bottomHighlight != -1)
            {
                xml.WriteAttributeString("BottomHighlight", FormatLocate(bottomHighlight, bottomHighlightAt));
            }
            ValidateLocateValue(ref lowlight, ref lowlightAt);
            if (lowlight != -1)
            {
                xml.WriteAttributeString("Lowlight", FormatLocate(lowlight, lowlightAt));
            }
            ValidateLocateValue(ref clear, ref clearAt);
            if (clear != -1)
            {
                xml.WriteAttributeString("Clear", FormatLocate(clear, clearAt));
            }
            xml.WriteEndElement(); // Locate

            // Conditions are written in list order.
            foreach (Condition condition in Conditions)
            {
                condition.WriteXml(xml);
            }

            // The Else element is written only when at least one condition exists, with
            // ElseCondition.ToString() as its ID text.
            if (Conditions.Count > 0)
            {
                if (ElseCondition != null)
                {
                    var Intext = "";
                    Intext = ElseCondition.ToString();
                    WriteElseCond(xml, ref Intext);
                }
                else
                {
                    // When there is no else condition, the ID text lists every function id. For
                    // ids 1, 2 and 3 the loop builds ",1,2,3" and Trim(',') gives "1,2,3"; with no
                    // functions, no Else element is written.
                    var Intext = string.Empty;
                    if (Functions.Count != 0)
                    {
                        foreach (Function function in Functions)
                        {
                            Intext = Intext + "," + function.Id;
                        }
                        Intext = Intext.Trim(',');

                        WriteElseCond(xml, ref Intext);
                    }
                }
            }

            // With no functions, a Raw DMX function is built and written but never added to
            // Functions, so the in-memory attribute stays empty and each save writes it again. A
            // file loaded after such a save contains it as a real function.
            if (Functions.Count == 0)
            {
                // Write a raw DMX Function
                var function = new Function(this);
                function.Name = "Raw DMX";
                function.DisplayText = function.Name;
                function.Display = new DisplayFormat(DisplayTextFormat.Value, DecimalPlaces.None);
                function.DMXStart = 0;
                function.RangeStart = 0;
                // The range ends mirror the DMX values, from 0 to the maximum for MaxResolution,
                // so the displayed value equals the raw DMX value.
                function.DMXEnd = MaxResolution.GetMaxDmxValue();
                function.RangeEnd = function.DMXEnd;
                function.WriteXml(xml);
            }
            else
            {
                foreach (Function function in Functions)
                {
                    function.WriteXml(xml);
                }
            }

            xml.WriteEndElement(); // Attribute
        }

        /// <summary>
        /// Formats a reference pair for the Locate element; ReadXml splits it back on ':'.
        /// </summary>
        private string FormatLocate(int id, float value)
        {
            // A value of -1 writes the id alone, for example "4", which ReadXml reads back as
            // value -1. Otherwise the result is "4:25" in the invariant culture. -1 is exact in a
            // float, so the equality test is reliable.
            if (value == -1)
            {
                return id + "";
            }
            return id + ":" + value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Writes an empty Else element with the given ID text; the string passed by ref is not
        /// changed.
        /// </summary>
        private void WriteElseCond(XmlWriter Writer, ref string IDString)
        {
            Writer.WriteStartElement("Else");
            Writer.WriteAttributeString("ID", IDString);
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Reads with no ParseData, so a failing condition is still dropped but no error is logged.
        /// </summary>
        public static Attribute FromXml(Fixture parent, XPathNavigator xml)
        {
            Attribute attribute = new Attribute(parent);
            attribute.ReadXml(xml, null);
            return attribute;
        }

        /// <summary>
        /// An Id of "Pan_Fine" with Name "Pan Fine" gives Pan_Fine: "Pan Fine".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: \"{1}\"", Id, Name);
        }

        /// <summary>
        /// Renumbers functions 1, 2, 3 and so on in list order. Any Locate, PowerOn, highlight,
        /// lowlight or clear reference that matches a function's current id is moved to that
        /// function's new id once all functions are renumbered.
        /// </summary>
        public void AutoAssignIds()
        {
            // Each reference starts at its current id, so one that matches no function keeps its
            // old number.
            int id = 1;
            int locateId = Locate, powerOnId = PowerOn, highlightId = Highlight, topHighlightId = TopHighlight,
                bottomHighlightId = BottomHighlight, lowlightId = Lowlight, clearId = Clear;
            // Within each pass the function's old Id is compared before it is overwritten, and the
            // properties are not touched until after the loop. With ids 3 and 7 and Locate 7, the
            // second pass sets locateId to 2, the ids become 1 and 2, and Locate is then set to 2.
            foreach (Function function in Functions)
            {
                if (function.Id == Locate)
                {
                    locateId = id;
                }
                if (function.Id == PowerOn)
                {
                    powerOnId = id;
                }
                if (function.Id == Highlight)
                {
                    highlightId = id;
                }
                if (function.Id == TopHighlight)
                {
                    topHighlightId = id;
                }
                if (function.Id == BottomHighlight)
                {
                    bottomHighlightId = id;
                }
                if (function.Id == Lowlight)
                {
                    lowlightId = id;
                }
                if (function.Id == Clear)
                {
                    clearId = id;
                }
                function.Id = id++;
            }
            // The updates go through the setters, so each value is clamped again against its
            // renumbered function and a notification is raised; only references that changed are
            // set. New ids start at 1, so the positive-only rule of Locate and PowerOn always
            // accepts them.
            if (locateId != Locate) { Locate = locateId; }
            if (powerOnId != PowerOn) { PowerOn = powerOnId; }
            if (highlightId != Highlight) { Highlight = highlightId; }
            if (topHighlightId != TopHighlight) { TopHighlight = topHighlightId; }
            if (bottomHighlightId != BottomHighlight) { BottomHighlight = bottomHighlightId; }
            if (lowlightId != Lowlight) { Lowlight = lowlightId; }
            if (clearId != Clear) { Clear = clearId; }
        }

        /// <summary>
        /// Does nothing when the parent is not a Fixture. Otherwise it first removes every mode
        /// attribute whose RootAttribute is this attribute, in every mode of the fixture, then
        /// removes this attribute from the fixture's Attributes, and returns this attribute.
        /// </summary>
        public override IFixtureElement Remove()
        {
            var fixture = Parent as Fixture;
            if (fixture != null)
            {
                foreach (var mode in fixture.Modes)
                {
                    // ToList takes a snapshot, so removing mode attributes cannot disturb the
                    // enumeration of mode.Attributes.
                    foreach (var modeAttribute in mode.Attributes.Where(item => item.RootAttribute == this).ToList())
                    {
                        modeAttribute.Remove();
                    }
                }

                ((Fixture)Parent).Attributes.Remove(this);
            }
            return this;
        }

        /// <summary>
        /// The hash comes from the id field, in line with Equals comparing Id.
        /// </summary>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        /// <summary>
        /// True for any Attribute with the same Id, including a copy made with the copy
        /// constructor.
        /// </summary>
        public override bool Equals(object obj)
        {
            var attr = obj as Attribute;

            return (attr != null) && string.Equals(Id, attr.Id);
        }

        /// <summary>
        /// Compares references only, so a == b is false for two separate instances that Equals
        /// treats as equal. Collection lookups that use Equals, such as List&lt;T&gt;.IndexOf,
        /// match by Id instead.
        /// </summary>
        public static bool operator ==(Attribute a, Attribute b)
        {
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Attribute a, Attribute b)
        {
            return !(a == b);
        }
    }
}
