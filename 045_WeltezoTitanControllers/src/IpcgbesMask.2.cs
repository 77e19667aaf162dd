/*
 * Keeps one include/exclude state for each attribute flag of a record mask, switches those states
 * as bank, group and time buttons are pressed, and publishes the result as menu properties and
 * events. Every change to the state dictionary ends in RefreshAttributeMaskProperties, which
 * recomputes the combined mask, the text summary and the bank index lists, then fires the mask's
 * Changed event. How a press changes a flag depends on the selection mode: binary modes switch
 * between Include and Exclude, while TriState cycles through IncludeProgrammer, Exclude and
 * IncludeAll. Save and Load write and read the state dictionary as XML, and Reset rebuilds it as
 * all included or all excluded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Named attribute mask registered under one menu provider name per mask operation, with events
    /// keyed by its MaskId. A flag with no entry in the state dictionary counts as included when
    /// the combined mask is computed.
    /// </summary>
    [MenuProvider("Attribute.Mask.Record")]
    [MenuProvider("Attribute.Mask.Release")]
    [MenuProvider("Attribute.Mask.Palette")]
    [MenuProvider("Attribute.Mask.Locate")]
    [MenuProvider("Attribute.Mask.OnOff")]
    [MenuProvider("Attribute.Mask.Include")]
    [MenuProvider("Attribute.Mask.Clear")]
    [MenuProvider("Attribute.Mask.Highlight")]
    [MenuProvider("Attribute.Mask.OnOffPlayback")]
    [MenuProvider("Attribute.Mask.Update")]
    [MenuProvider("Attribute.Mask.EditTimes")]
    [MenuProvider("Attribute.Mask.GlobalRelease")]
    [MenuProvider("Attribute.Mask.TempRelease")]
    [MenuProvider("Attribute.Mask.Patch")]
    [MenuProvider("Attribute.Mask.Align")]
    public class IpcgbesMask : EditorItem, ISaveable
    {
        /// <summary>
        /// Element name written by Save and returned by XmlNodeName.
        /// </summary>
        public static String XmlName = "attributeMask";

        /// <summary>
        /// Binary toggles one flag between Include and Exclude, TriState cycles through three
        /// states, ExclusiveBinary leaves only the pressed flag included, and
        /// BinaryStartNewSelection picks one of the binary modes per press from StartNewSelection.
        /// </summary>
        public enum MaskSelectionModes
        {
            Binary,
            TriState,
            ExclusiveBinary,
            BinaryStartNewSelection
        };

        /// <summary>
        /// Per-flag states, keyed by single AcwRecordMask flags, or by whatever mask a group button
        /// passes. Reset replaces the whole dictionary, so code should not hold on to the instance
        /// returned by AttributeMaskState across a Reset.
        /// </summary>
        private Dictionary<AcwRecordMask, MaskStates> attributeMaskState = new Dictionary<AcwRecordMask, MaskStates>();

        private String maskId;

        private MaskSelectionModes selectionMode;

		/// <summary>
		/// When true, Reset starts from everything excluded instead of everything included.
		/// </summary>
		private bool excludeOnReset;

		/// <summary>
		/// Assigning a different mode converts the stored states to fit it and republishes;
		/// assigning the current mode does nothing.
		/// </summary>
		public MaskSelectionModes SelectionMode
		{
			get
			{
				return selectionMode;
			}
			set
			{
				if (selectionMode != value)
				{
					selectionMode = value;
					UpdateSelectionState();
				}
			}
		}

		/// <summary>
		/// Single-shot flag: ToggleMaskAttributeState reads it on the next press and clears it.
		/// </summary>
		public bool StartNewSelection { get; set; }

		/// <summary>
		/// Leaves maskId unset, registers nothing and does not call Reset, so the state dictionary
		/// stays empty until Load or Reset is called.
		/// </summary>
		public IpcgbesMask()
			: base(null)
		{

		}

		public IpcgbesMask(String maskId)
			: this(maskId, MaskSelectionModes.Binary)
		{
		}

		public IpcgbesMask(String maskId, MaskSelectionModes selectionMode, bool excludeOnReset = false)
			: base(null)
		{
			this.maskId = maskId;
            this.selectionMode = selectionMode;
			this.excludeOnReset = excludeOnReset;

            // Label shown for the Value property, e.g. maskId "Record" gives "Record Mask".
            maskValue.DisplayName = string.Format("{0} Mask", maskId);

            // Events are registered before Reset, because Reset publishes through
            // RefreshAttributeMaskProperties, which fires the Changed event.
            RegisterInterfaces();

			Reset();
		}

        /// <summary>
        /// Provider and event names are built from MaskId, so this needs maskId set first, as the
        /// main constructor does.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this, "Attribute.Mask." + MaskId);
            Provider.RegisterEvent("Attribute.Mask." + MaskId + ".Changed");
            Provider.RegisterEvent("Attribute.Mask." + MaskId + ".ContextGroupChanged");
        }

        protected override void RefreshProperties()
        {
            RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.System);
        }

        public String MaskId { get { return maskId; } }

        /// <summary>
        /// Combined include mask, written by every refresh from GetIncludeMask.
        /// </summary>
        [MenuProperty("Value", false)]
        private readonly MenuProperty<AcwRecordMask> maskValue = new MenuProperty<AcwRecordMask>(AcwRecordMask.None);

        public AcwRecordMask MaskValue { get { return maskValue.Value; } set { maskValue.Value = value; } }

        /// <summary>
        /// Only changes made by the distributed system are fed back into the state dictionary;
        /// changes from other authors already come from this class's own refresh.
        /// </summary>
        [MenuPropertyChanged("Value")]
        void OnValueChanged(Object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;
            if (args != null && args.Author == MenuPropertyAuthorCredentials.DistributedSystem)
            {
                SetAttributeMask((AcwRecordMask)args.NewValue, args.Author);
            }
        }

		[MenuProperty("Text", false)]
        private readonly MenuProperty<String> maskText = new MenuProperty<String>(string.Empty);

		public String MaskText { get { return maskText.Value; } set { maskText.Value = value; } }

        /// <summary>
        /// Group that has the current focus, starting as all attribute banks plus Time; toggles
        /// move it to the flag that was just included.
        /// </summary>
        [MenuProperty("ContextGroup", false)]
        private readonly MenuProperty<AcwRecordMask> contextGroup = new MenuProperty<AcwRecordMask>((AcwRecordMask)(AcwScreenMasks.AttributeBanks | AcwRecordMask.Time));

        public AcwRecordMask ContextGroup { get { return contextGroup.Value; } set { contextGroup.Value = value; } }

        /// <summary>
        /// Tells listeners both the new and the previous group.
        /// </summary>
        [MenuPropertyChanged("ContextGroup")]
        void OnContextGroupChanged(Object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;

            if (args != null)
                Provider.FireEvent("Attribute.Mask." + MaskId + ".ContextGroupChanged",
                                   new ActionParameter("Group", (AcwRecordMask)args.NewValue),
                                   new ActionParameter("OldGroup", (AcwRecordMask)args.OldValue));
        }

        /// <summary>
        /// Zero-based bank indexes of banks stored as Include or IncludeAll, matching the indexes
        /// that BankButtonPressed accepts.
        /// </summary>
        [MenuProperty("IncludeIndexes", false)]
        private readonly MenuProperty<List<Int32>> includeIndexes = new MenuProperty<List<Int32>>(null);

        public List<Int32> IncludeIndexes { get { return includeIndexes.Value; } set { includeIndexes.Value = value; } }

        /// <summary>
        /// Raw flag values of included banks, plus Time when Time is included.
        /// </summary>
        [MenuProperty("IncludeGroups", false)]
        private readonly MenuProperty<List<Int32>> includeGroups = new MenuProperty<List<int>>(null);

        public List<Int32> IncludeGroups { get { return includeGroups.Value; } set { includeGroups.Value = value; } }

        /// <summary>
        /// Zero-based indexes of banks stored as IncludeProgrammer.
        /// </summary>
        [MenuProperty("IncludeProgrammerIndexes", false)]
        private readonly MenuProperty<List<Int32>> includeProgrammerIndexes = new MenuProperty<List<Int32>>(null);

        public List<Int32> IncludeProgrammerIndexes { get { return includeProgrammerIndexes.Value; } set { includeProgrammerIndexes.Value = value; } }

        /// <summary>
        /// Converts stored states to the current mode: TriState turns Include into
        /// IncludeProgrammer, and the binary modes turn IncludeProgrammer and IncludeAll into
        /// Include. Exclude and missing entries stay as they are.
        /// </summary>
        private void UpdateSelectionState()
        {
            // Loops over a copy of the keys so that values can be written inside the loop.
            var keys = new List<AcwRecordMask>(attributeMaskState.Keys);
            foreach (var key in keys)
            {
                switch (SelectionMode)
                {
                    case MaskSelectionModes.TriState:
                        if (attributeMaskState[key] == MaskStates.Include)
                        {
                            attributeMaskState[key] = MaskStates.IncludeProgrammer;
                        }
                        break;
                    case MaskSelectionModes.Binary:
                    case MaskSelectionModes.ExclusiveBinary:
                    case MaskSelectionModes.BinaryStartNewSelection:
                        if (attributeMaskState[key] == MaskStates.IncludeProgrammer || attributeMaskState[key] == MaskStates.IncludeAll)
                        {
                            attributeMaskState[key] = MaskStates.Include;
                        }
                        break;
                    default:
                        break;
                }
            }

            RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
        }

        public void SetTriStateMode()
        {
            SelectionMode = MaskSelectionModes.TriState;
        }

        public void SetBinaryStateMode()
        {
            SelectionMode = MaskSelectionModes.Binary;
        }

		public void SetBinaryExclusiveMode()
		{
			SelectionMode = MaskSelectionModes.ExclusiveBinary;
		}

		public Dictionary<AcwRecordMask, MaskStates> AttributeMaskState { get { return attributeMaskState; } }

        /// <summary>
        /// A flag with no stored state reports the implicit default of the current mode, the same
        /// state IncludeAll would give it.
        /// </summary>
        public MaskStates GetAttrbuteState(AcwRecordMask key)
        {
            if (attributeMaskState.ContainsKey(key))
                return attributeMaskState[key];

            if (SelectionMode == MaskSelectionModes.TriState)
                return MaskStates.IncludeProgrammer;

            return MaskStates.Include;
        }

        /// <summary>
        /// Enum.Parse takes a flag name or a comma-separated list of names and throws on an unknown
        /// name.
        /// </summary>
        public static AcwRecordMask MaskFromString(String value)
        {
            return (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value);
        }

        /// <summary>
        /// Display labels for states; any value not listed comes out as "Error".
        /// </summary>
        public static String ToString(MaskStates state)
        {
            switch (state)
            {
                case MaskStates.Exclude:
                    return "Exclude";
                case MaskStates.Include:
                    return "Include";
                case MaskStates.IncludeProgrammer:
                    return "In Programmer";
                case MaskStates.IncludeAll:
                    return "All";
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// bankButtonIndex is zero-based and AttributeBankNames starts one higher, so button 0 maps
        /// to bank value 1. The mask becomes exactly that bank's flags and the context group
        /// follows it.
        /// </summary>
        [MenuAction("SetSoloAttribute", typeof(IntHandler))]
        public void SetSoloAttribute(Int32 bankButtonIndex)
        {
            var attribute = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)bankButtonIndex + 1);
            AcwAttributeMask = attribute;
            ContextGroup = attribute;
        }

        public void BankButtonPressed(Int32 bankButtonIndex)
        {
            ToggleMaskAttributeState(AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)bankButtonIndex + 1));
        }

        /// <summary>
        /// The integer is used directly as mask bits, not as a bank index.
        /// </summary>
        public void GroupButtonPressed(Int32 bankButtonIndex)
        {
            ToggleMaskAttributeState((AcwRecordMask)bankButtonIndex);
        }

        public void TimeButtonPressed()
        {
            ToggleMaskAttributeState(AcwRecordMask.Time);
        }

        /// <summary>
        /// Same as SetSoloAttribute, but the integer is taken as raw mask bits.
        /// </summary>
        [MenuAction("SetSoloGroup", typeof(IntHandler))]
        public void SetSoloGroup(Int32 groupIndex)
        {
            var attribute = (AcwRecordMask)groupIndex;
            AcwAttributeMask = attribute;
            ContextGroup = attribute;
        }

        /// <summary>
        /// The AcwAttributeMask setter already refreshes; the extra refresh publishes the result a
        /// second time.
        /// </summary>
        [MenuAction("SetAllGroups", typeof(VoidHandler))]
        public void SetAllGroups()
        {
            var attribute = AcwScreenMasks.AttributeBanks | AcwRecordMask.Time;
            AcwAttributeMask = attribute;
            ContextGroup = attribute;
            RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
        }

        [MenuAction("SetStartNewSelection", typeof(BooleanHandler))]
        public void SetStartNewSelection(bool state)
        {
            StartNewSelection = state;
        }

        /// <summary>
        /// Applies one button press to one flag according to the effective mode, then republishes.
        /// The context group moves only when the press includes something.
        /// </summary>
        public void ToggleMaskAttributeState(AcwRecordMask attribute)
        {
            var localSelectionMode = SelectionMode;

            // BinaryStartNewSelection resolves per press: with StartNewSelection set it acts as
            // ExclusiveBinary, otherwise as Binary. The flag is cleared here, so the
            // start-new-selection block below never runs in this mode.
            if (localSelectionMode == MaskSelectionModes.BinaryStartNewSelection)
            {
                localSelectionMode = StartNewSelection ? MaskSelectionModes.ExclusiveBinary : MaskSelectionModes.Binary;
                StartNewSelection = false;
            }

            // Starting a new selection in Binary clears every flag first, so the press leaves only
            // the pressed flag included. In ExclusiveBinary the switch below excludes everything
            // anyway.
            if (StartNewSelection)
            {
                if (localSelectionMode == MaskSelectionModes.Binary)
                {
                    ExcludeAll(MenuPropertyAuthorCredentials.User);
                }
                else if (localSelectionMode == MaskSelectionModes.ExclusiveBinary)
                {
                    IncludeAll(AcwRecordMask.None, MenuPropertyAuthorCredentials.User);
                }

                StartNewSelection = false;
            }

            switch (localSelectionMode)
            {
                // Cycle per press: IncludeProgrammer or Include goes to Exclude, Exclude goes to
                // IncludeAll, IncludeAll goes to IncludeProgrammer. A flag with no entry is taken
                // to IncludeProgrammer.
                case MaskSelectionModes.TriState:
                    if (!attributeMaskState.ContainsKey(attribute))
                    {
                        attributeMaskState[attribute] = MaskStates.IncludeProgrammer;
                        ContextGroup = attribute;
                    }
                    else if (attributeMaskState[attribute] == MaskStates.Exclude)
                    {
                        attributeMaskState[attribute] = MaskStates.IncludeAll;
                        ContextGroup = attribute;
                    }
                    else if (attributeMaskState[attribute] == MaskStates.IncludeAll)
                    {
                        attributeMaskState[attribute] = MaskStates.IncludeProgrammer;
                        ContextGroup = attribute;
                    }
                    else
                    {
                        attributeMaskState[attribute] = MaskStates.Exclude;
                    }
                    break;
                // Excludes every single flag and then includes only the pressed one, so one press
                // selects exactly one attribute.
                case MaskSelectionModes.ExclusiveBinary:
                    foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
                    {
                        if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                        {
                            attributeMaskState[key] = MaskStates.Exclude;
                        }
                    }
                    attributeMaskState[attribute] = MaskStates.Include;
                    ContextGroup = attribute;
                    break;
                // A missing entry counts as excluded here, so the first press on an unset flag
                // includes it.
                case MaskSelectionModes.Binary:
                    if (!attributeMaskState.ContainsKey(attribute) || attributeMaskState[attribute] == MaskStates.Exclude)
                    {
                        attributeMaskState[attribute] = MaskStates.Include;
                        ContextGroup = attribute;
                    }
                    else
                    {
                        attributeMaskState[attribute] = MaskStates.Exclude;
                    }
                    break;
            }

			RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// Formats a plain bit mask as a binary-mode, column-aligned summary: each flag whose bit
        /// is set in the mask counts as Include, every other flag as Exclude.
        /// </summary>
        public static String FormatAttributeMaskToText(AcwRecordMask mask)
        {
            var states = new Dictionary<AcwRecordMask, MaskStates>();

            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if((key & mask) > 0)
                {
                    states.Add(key, MaskStates.Include);
                }
                else
                {
                    states.Add(key, MaskStates.Exclude);
                }
            }

            return FormatAttributeMaskToText(MaskSelectionModes.Binary, states, true);
        }


        /// <summary>
        /// Builds one token per single flag: the flag name for Include or IncludeProgrammer, "a"
        /// plus the name for IncludeAll, and "-" for Exclude. The composite AttributeBanks,
        /// BankGroups and None values are skipped.
        /// </summary>
        public static string FormatAttributeMaskToText(MaskSelectionModes maskSelectionMode, Dictionary<AcwRecordMask, MaskStates> maskStates, bool columnAligned)
		{
			string maskText = "";

			foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
			{
			    if (key == AcwScreenMasks.AttributeBanks || key == AcwRecordMask.BankGroups ||
			        key == AcwRecordMask.None) continue;

			    // A missing entry counts as IncludeAll in the binary modes but as
			    // IncludeProgrammer in TriState, matching what IncludeAll stores for each mode.
			    // For example, an empty dictionary in Binary mode prints every flag with the "a"
			    // prefix.
			    if ((maskSelectionMode != MaskSelectionModes.TriState && !maskStates.ContainsKey(key)) ||
			        (maskStates.ContainsKey(key) && maskStates[key] == MaskStates.IncludeAll))
			    {
			        maskText += "a" + key + " ";
			    }
			    else if ((maskSelectionMode == MaskSelectionModes.TriState && !maskStates.ContainsKey(key)) ||
			             maskStates[key] == MaskStates.Include || maskStates[key] == MaskStates.IncludeProgrammer)
			    {
			        maskText += key + " ";
			    }
			    else
			    {
			        // When columnAligned is set, an excluded flag gets an extra space so the
			        // dashes line up; Intensity and Position get only one space.
			        maskText += "- ";

			        if (columnAligned && key != AcwRecordMask.Intensity && key != AcwRecordMask.Position)
			        {
			            maskText += " ";
			        }
			    }
			}
			
			// Removes the trailing space added after the last token.
			return maskText.Trim();
		}

    	/// <summary>
    	/// Publishes the current state under the given author: the Value and Text properties, the
    	/// three index lists, and the Changed event with the include mask. Each state-changing
    	/// method ends by calling this.
    	/// </summary>
    	void RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials author)
        {
            maskValue.SetValue(GetIncludeMask(), author);

			// The live text uses the current mode and no column alignment.
			var maskText = FormatAttributeMaskToText(SelectionMode, attributeMaskState, false);

			this.maskText.SetValue(maskText.Trim(), author);

            var indexes = new List<Int32>();
            var groups = new List<Int32>();
            var programmerIndexes = new List<Int32>();

            // Unlike GetIncludeMask, a bank with no stored state is left out of all three lists.
            foreach(AttributeBankNames attributeBankName in Enum.GetValues(typeof(AttributeBankNames)))
            {
                var attribute = AttributeGroup.AcwAttributeMaskFromAttributeGroup(attributeBankName);

                if(attributeMaskState.ContainsKey(attribute))
                {
                    if(attributeMaskState[attribute] == MaskStates.Include || AttributeMaskState[attribute] == MaskStates.IncludeAll)
                    {
                        // Subtracts one to get back to the zero-based button index, the reverse of
                        // the +1 in BankButtonPressed.
                        indexes.Add((Int32)attributeBankName - 1);
                        groups.Add((Int32)attribute);
                    }
                    else if (AttributeMaskState[attribute] == MaskStates.IncludeProgrammer)
                    {
                        programmerIndexes.Add((Int32)attributeBankName - 1);
                    }
                }
            }

            // Time is not a bank, so it is added only to the group list and never to the index
            // lists.
            var attrib = AcwRecordMask.Time;
            if (attributeMaskState.ContainsKey(attrib))
            {
                if(attributeMaskState[attrib] == MaskStates.Include || AttributeMaskState[attrib] == MaskStates.IncludeAll)
                {
                    groups.Add((Int32)attrib);
                }
            }

            IncludeIndexes = indexes;
            IncludeGroups = groups;
            IncludeProgrammerIndexes = programmerIndexes;


            // fire event with required info
            Provider.BeginFireEvent("Attribute.Mask." + MaskId + ".Changed"
                                    , new ActionParameter("Mask", GetIncludeMask())
                                    , new ActionParameter("author", author.AuthorType));
        }

        /// <summary>
        /// Stores Exclude for every single flag and clears the context group.
        /// </summary>
        public void ExcludeAll(MenuPropertyAuthorCredentials author)
        {
            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                {
                    attributeMaskState[key] = MaskStates.Exclude;
                }
            }

            ContextGroup = AcwRecordMask.None;

            RefreshAttributeMaskProperties(author);
        }

        /// <summary>
        /// Includes every single flag. Outside TriState, flags in exclude get IncludeProgrammer and
        /// all others get Include, and the context group leaves out the excluded bits.
        /// </summary>
        public void IncludeAll(AcwRecordMask exclude, MenuPropertyAuthorCredentials author)
        {
            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                {
                    // In TriState only missing or excluded flags change; flags already in Include
                    // or IncludeAll keep their state.
                    if (SelectionMode == MaskSelectionModes.TriState)
                    {
                        if (!attributeMaskState.ContainsKey(key) || attributeMaskState[key] == MaskStates.Exclude)
                            attributeMaskState[key] = MaskStates.IncludeProgrammer;
                    }
                    else
                    {
                        attributeMaskState[key] = (key & exclude) == 0 ? MaskStates.Include : MaskStates.IncludeProgrammer;
                    }
                }
            }

            ContextGroup = (AcwScreenMasks.AttributeBanks | AcwRecordMask.Time) & ~exclude;

            RefreshAttributeMaskProperties(author);
        }

        /// <summary>
        /// If any flag has a stored state other than Exclude, everything is excluded; otherwise
        /// everything is included. Flags with no entry do not count as included here. In
        /// ExclusiveBinary the call does nothing.
        /// </summary>
        public void ToggleAll()
        {
            if (SelectionMode == MaskSelectionModes.ExclusiveBinary)
            {
                return;
            }

            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None && attributeMaskState.ContainsKey(key) && attributeMaskState[key] != MaskStates.Exclude)
                {
                    ExcludeAll(MenuPropertyAuthorCredentials.User);
                    return;
                }
            }

            IncludeAll(AcwRecordMask.None, MenuPropertyAuthorCredentials.User);
        }

        public AcwRecordMask AcwAttributeMask
        {
            get
            {
                return GetIncludeMask();
            }
            set
            {
                SetAttributeMask(value, MenuPropertyAuthorCredentials.User);
            }
        }

        /// <summary>
        /// ORs together every single flag that is not stored as Exclude. For example, an empty
        /// dictionary gives every flag, because missing entries count as included.
        /// </summary>
        public AcwRecordMask GetIncludeMask()
        {
            AcwRecordMask returnValue = AcwRecordMask.None;

            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                {
                    if (!attributeMaskState.ContainsKey(key) || attributeMaskState[key] != MaskStates.Exclude)
                    {
                        returnValue = returnValue | key;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Overwrites every single flag from the mask bits, so any IncludeAll states are lost. A
        /// set bit becomes IncludeProgrammer in TriState and Include in the other modes.
        /// </summary>
        public void SetAttributeMask(AcwRecordMask value, MenuPropertyAuthorCredentials author)
        {
            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                {
                    if ((value & key) != 0)
                    {
                        if (SelectionMode == MaskSelectionModes.TriState)
                        {
                            AttributeMaskState[key] = MaskStates.IncludeProgrammer;
                        }
                        else
                        {
                            AttributeMaskState[key] = MaskStates.Include;
                        }
                    }
                    else
                    {
                        AttributeMaskState[key] = MaskStates.Exclude;
                    }
                }
            }

            RefreshAttributeMaskProperties(author);
        }

        /// <summary>
        /// A string equal to the text form of the combined banks, groups and None mask is applied
        /// as that mask. Any other string is matched per flag by whether the flag's name appears
        /// anywhere in it.
        /// </summary>
        public void SetAttributeMask(String stringMask)
        {
            if (stringMask == (AcwScreenMasks.AttributeBanks | AcwRecordMask.BankGroups | AcwRecordMask.None).ToString())
            {
                SetAttributeMask(AcwScreenMasks.AttributeBanks | AcwRecordMask.BankGroups | AcwRecordMask.None,
                                 MenuPropertyAuthorCredentials.User);
            }
            else
            {
                foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
                {
                    if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                    {
                        if (stringMask.Contains(key.ToString()))
                        {
                            if (SelectionMode == MaskSelectionModes.TriState)
                            {
                                AttributeMaskState[key] = MaskStates.IncludeProgrammer;
                            }
                            else
                            {
                                AttributeMaskState[key] = MaskStates.Include;
                            }
                        }
                        else
                        {
                            AttributeMaskState[key] = MaskStates.Exclude;
                        }
                    }
                }

                RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
            }
        }


        /// <summary>
        /// A flag with no stored state is left out of the mask.
        /// </summary>
        public AcwRecordMask GetIncludeAllMask()
        {
            AcwRecordMask returnValue = AcwRecordMask.None;

            foreach (AcwRecordMask key in Enum.GetValues(typeof(AcwRecordMask)))
            {
                if (key != AcwScreenMasks.AttributeBanks && key != AcwRecordMask.BankGroups && key != AcwRecordMask.None)
                {
                    if (attributeMaskState.ContainsKey(key) && attributeMaskState[key] == MaskStates.IncludeAll)
                    {
                        returnValue = returnValue | key;
                    }
                }
            }

            return returnValue;
        }



        public String XmlNodeName { get { return XmlName; } }

        /// <summary>
        /// Writes each stored state as a state element whose id attribute is the flag name and
        /// whose text is the state name. Flags with no entry are not written.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("id", MaskId);

            foreach (KeyValuePair<AcwRecordMask, MaskStates> item in AttributeMaskState)
            {
                writer.WriteStartElement("state");
                writer.WriteAttributeString("id", item.Key.ToString());
                writer.WriteValue(item.Value.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Merges the saved states into the current dictionary without clearing it first, so flags
        /// missing from the XML keep their present state. An unknown flag or state name makes
        /// Enum.Parse throw.
        /// </summary>
        public void Load(XmlNode node)
        {
            foreach (XmlNode item in node.SelectNodes("state"))
            {
                var attributeNode = item.SelectSingleNode("@id");
                var itemStateNode = item.SelectSingleNode("text()");

                if (attributeNode != null && itemStateNode != null)
                {
                    AttributeMaskState[(AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), attributeNode.Value)] =
                        (MaskStates)Enum.Parse(typeof(MaskStates), itemStateNode.Value);
                }
            }

            RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>
        /// Starts from a new, empty dictionary, then stores a state for every single flag, either
        /// excluded or included depending on excludeOnReset, and finally republishes under the
        /// system author.
        /// </summary>
        public override void Reset()
        {
            attributeMaskState = new Dictionary<AcwRecordMask, MaskStates>();

			if (excludeOnReset)
			{
				ExcludeAll(MenuPropertyAuthorCredentials.Owner);
			}
			else
			{
				IncludeAll(AcwRecordMask.None, MenuPropertyAuthorCredentials.Owner);
			}

            RefreshProperties();
        }
    }
}
