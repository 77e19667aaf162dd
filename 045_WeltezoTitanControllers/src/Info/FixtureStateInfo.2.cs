using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Shared;
using Weltezo.Titan.Menu.Support;



namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a model object for a fixture state.
    /// </summary>
    public class FixtureStateInfo : StateInfo, IFixtureStateInfo
    {
        private FixtureInformation fixtureInfo;
        private Dictionary<AcwRecordMask, List<FixtureControlStateInfo>> controlsPerAttributeGroup;
        private AttributeTimes times;
        private AcwRecordMask attributeGroupInProgrammer;
        /// <summary>
        /// Null means time groups do not apply to this fixture, which is different from an empty
        /// mask.
        /// </summary>
        private AcwRecordMask? timeGroups = null; 
        private ShapeFixtureInformation shapeInfo;
        private ShapeEditor.ShapeParameters shapeDisplay;
        /// <summary>
        /// Keyed by control id, so one fixture holds at most one control per id.
        /// </summary>
        private Dictionary<int, FixtureControlStateInfo> controlMap = new Dictionary<int, FixtureControlStateInfo>();
        /// <summary>
        /// Starts true so the first pass builds the controls before anything reads them.
        /// </summary>
        private bool controlsInvalidated = true;
        private int lastEditedFixtureControlId;
        private PhysicalInformationStateInfo physicalInfo;
        private FixtureModelModeStateInfo fixtureModelModeInfo;

        /// <summary>
        /// fixtureOrderNumber is -2 when not in use, -1 in use before the fixture number is specified
        /// </summary>
        private float fixtureOrderNumber = -2;

        /// <summary>
        /// Creates a fixture state with an empty control list for each attribute group.
        /// </summary>
        public FixtureStateInfo()
        {
            ResetControlGroupMapping();
        }

        /// <summary>
        /// Reset the control group mapping to be cleared as we start to re-store defs.
        /// </summary>
        public void ResetControlGroupMapping()
        {
            // Build the new mapping.
            controlsPerAttributeGroup = new Dictionary<AcwRecordMask, List<FixtureControlStateInfo>>();
            // These seven groups are the only keys, so indexing the dictionary with any other mask
            // throws KeyNotFoundException.
            AcwRecordMask[] masks = {AcwRecordMask.DIMMER, AcwRecordMask.GOBO, AcwRecordMask.COLOR, AcwRecordMask.POSITION, AcwRecordMask.BEAM, AcwRecordMask.OTHER, AcwRecordMask.SPECIAL};
            foreach (AcwRecordMask mask in masks)
            {
                // Each group gets its own list; sharing one list would put every control under
                // every group.
                List<FixtureControlStateInfo> aList = new List<FixtureControlStateInfo>();
                controlsPerAttributeGroup.Add(mask, aList);
            }
        }

        /// <summary>
        /// The acw object the info object refers to
        /// </summary>
        public FixtureInformation FixtureInfo
        {
            get { return fixtureInfo; }
            set { fixtureInfo = value; }
        }

        /// <summary>
        /// Gets the icon associated with the source
        /// </summary>
        public override int Icon
        {
            // Falls back to the base icon until fixture information has been assigned.
            get { return FixtureInfo != null ? FixtureInfo.IconId : base.Icon; }
        }

        /// <summary>
        /// Enumerates the fixture controls sorting them by the attribute group (as determined by the Titan Unit system)
        /// </summary>
        public Dictionary<AcwRecordMask, List<FixtureControlStateInfo>> ControlsPerAttributeGroup
        {
            get { return controlsPerAttributeGroup; }
            // Private setter, so callers can fill the group lists but cannot swap the dictionary.
            private set { controlsPerAttributeGroup = value; }
        }

        /// <summary>
        /// Gets whether this fixture is being edited for order
        /// </summary>
        public bool EditingFixtureOrder { get { return FixtureOrderNumber >= -1; } }

        /// <summary>
        /// Gets or sets the fixture order number of the fixture, set to -2 when not in use
        /// </summary>
        public float FixtureOrderNumber
        {
            get { return fixtureOrderNumber; }
            set
            {
                // Setting the same value again raises no update, so listeners are not told twice.
                if (fixtureOrderNumber != value)
                {
                    fixtureOrderNumber = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Gets or sets the times for the fixture. if null, then times are not relevant for this cue. A blank 
        /// time may have zeros for times
        /// </summary>
        public AttributeTimes Times
        {
            get { return times; }
            set
            {
                // Compares by reference unless AttributeTimes overrides equality, so an equal but
                // new object still raises an update.
                if (times != value)
                {
                    times = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Returns true if times are relevant for this fixture
        /// </summary>
        public bool HasTimes { get { return (Times != null); } }

        /// <summary>
        /// Gets or sets the time groups for the fixture. if null, then time groups are not relevant for this cue. 
        /// </summary>
        public AcwRecordMask? TimeGroups
        {
            get { return timeGroups; }
            set
            {
                // Nullable comparison, so null to a mask and a mask to null both count as changes.
                if (timeGroups != value)
                {
                    timeGroups = value;
                    OnUpdated();
                }
            }
        }
        /// <summary>
        /// Gets or sets value that shows which attributes values are in the programmer for this
        /// fixture.
        /// </summary>
        public AcwRecordMask AttributeGroupInProgrammer
        {
            get { return attributeGroupInProgrammer; }
            set
            {
                if (attributeGroupInProgrammer != value)
                {
                    attributeGroupInProgrammer = value;
                    OnUpdated();
                }
            }
        }
        /// <summary>
        /// Returns true if time groups are relevant for this fixture
        /// </summary>
        public bool HasTimeGroups { get { return (TimeGroups != null); } }

        /// <summary>
        /// The acw  shape object the fixture refers to
        /// </summary>
        public ShapeFixtureInformation ShapeInfo
        {
            get { return shapeInfo; }
            set
            {
                if (shapeInfo != value)
                {
                    shapeInfo = value;
                    // Clearing the shape also resets the display to None. That setter raises the
                    // update only if the display was not None already, so a clear can pass without
                    // any event.
                    if (shapeInfo == null)
                    {
                        ShapeParameterDisplay = ShapeEditor.ShapeParameters.None;
                    }
                    else
                    {
                        // A non-null shape always raises an update, even when the display
                        // parameters stay the same.
                        OnUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// The parameters to display in the shape editor
        /// </summary>
        public ShapeEditor.ShapeParameters ShapeParameterDisplay
        {
            get { return shapeDisplay; }
            set
            {
                if (shapeDisplay != value)
                {
                    shapeDisplay = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// A map of control ids to control objects
        /// </summary>
        public Dictionary<int, FixtureControlStateInfo> ControlMap
        {
            get { return controlMap; }
            set
            {
                // Replacing the map raises no update, and LastEditedFixtureControlId is not
                // checked against the new map.
                if (controlMap != value)
                {
                    controlMap = value;
                }
            }
        }


        /// <summary>
        /// A flag set if the information for the fixture definition is changed
        /// </summary>
        public bool ControlsInvalidated
        {
            get { return controlsInvalidated; }
            set { controlsInvalidated = value; }
        }


        /// <summary>
        /// Ids that are not in ControlMap are ignored and the previous id is kept, so the map must
        /// be filled before this is set.
        /// </summary>
        public int LastEditedFixtureControlId
        {
            get { return lastEditedFixtureControlId; }
            set
            {
                if (ControlMap.ContainsKey(value))
                {
                    lastEditedFixtureControlId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a reference to the fixtures physical information. Empty if there is no relevance to the Fixture
        /// </summary>
        public PhysicalInformationStateInfo PhysicalInfo
        {
            get { return physicalInfo; }
            set
            {
                if (physicalInfo != value)
                {
                    // Unhook from the old object first, so an object that has been replaced cannot
                    // keep raising updates on this fixture.
                    if (physicalInfo != null)
                        physicalInfo.Updated -= physicalInfo_Updated;

                    physicalInfo = value;

                    if (physicalInfo != null)
                        physicalInfo.Updated += physicalInfo_Updated;

                    // Raises PhysicalInfoChanged instead of Updated. Later changes inside the
                    // object arrive through physicalInfo_Updated as Updated.
                    RaisePhysicalInfoChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when a physical info is changed from the fixtureStateInfo 
        /// </summary>
        public event EventHandler PhysicalInfoChanged;

        /// <summary>
        /// Raises the PhysicalInfoChanged() event.
        /// </summary>
        private void RaisePhysicalInfoChanged()
        {
            if (PhysicalInfoChanged != null)
                PhysicalInfoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the underlying physical info object is updated. Raises an update
        /// event against the fixture object.
        /// </summary>
        /// <param name="sender"> The object sending this event</param>
        /// <param name="e">The event data</param>
        private void physicalInfo_Updated(object sender, EventArgs e)
        {
            // Passes changes inside the physical info on to listeners of this fixture.
            OnUpdated();
        }

        /// <summary>
        /// Gets or sets a reference to the pending fixture type information
        /// </summary>
        public FixtureModelModeStateInfo FixtureModelModeInfo
        {
            get { return fixtureModelModeInfo; }
            set
            {
                if (fixtureModelModeInfo != value)
                {
                    // Same unhook-then-hook order as PhysicalInfo, so only the current type object
                    // can raise updates here.
                    if (fixtureModelModeInfo != null)
                        fixtureModelModeInfo.Updated -= fixtureModelModeInfo_Updated;

                    fixtureModelModeInfo = value;

                    if (fixtureModelModeInfo != null)
                        fixtureModelModeInfo.Updated += fixtureModelModeInfo_Updated;

                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Used to monitor the update of pending fixture
        /// model/mode information for changed events
        /// </summary>
        /// <param name="sender">object that raised the event</param>
        /// <param name="e">Empty event args</param>
        private void fixtureModelModeInfo_Updated(object sender, EventArgs e)
        {
            // Passes changes in the pending type information on to listeners of this fixture.
            OnUpdated();
        }

        /// <summary>
        /// Converts the fixture type information to a string
        /// </summary>
        public string GetFixtureTypeModeString
        {
            // Throws when FixtureModelModeInfo is null. The same holds for the type-based
            // properties below.
            get { return AcwFixtureModelModeInformation.GetFixtureModelModeString(FixtureModelModeInfo.Info); }
        }
        #region IFixtureStateInfo Members

        /// <summary>
        /// Gets the DMX address of the fixture
        /// </summary>
        public DmxAssignment DmxAddress { get { return FixtureInfo.DmxAddress; } }

        /// <summary>
        /// Gets the backup DMX address of the fixture
        /// </summary>
        public DmxAssignment BackupDmxAddress { get { return FixtureInfo.BackupDmxAddress; } }

        /// <summary>
        /// Gets the model number of the fixture
        /// </summary>
        public int ModelId { get { return FixtureInfo.FixtureModelModeId.ModelId; } }

        /// <summary>
        /// Gets a value indicating whether this fixture is parked.
        /// </summary>
        public bool Parked { get { return FixtureInfo.Parked; } }

        /// <summary>
        /// Gets the user number of the fixture
        /// </summary>
        public AcwUserNumber UserNumber { get { return FixtureInfo.UserNumber; } }

        /// <summary>
        /// Gets the legend of the fixture
        /// </summary>
        public string Legend { get { return FixtureInfo.Legend; } }

        /// <summary>
        /// Gets the super id associated with this fixture
        /// </summary>
        public int SuperId { get { return FixtureInfo.SuperId; } }

        /// <summary>
        /// Gets the number of control channels used by the fixture.
        /// </summary>
        public int ChannelCount { get { return FixtureModelModeInfo.Info.ChannelCount; } }

        /// <summary>
        /// Gets a value indicating whether this instance has pending dimmer.
        /// </summary>
        public bool HasPendingDimmer { get { return FixtureModelModeInfo.Info.HasPendingDimmer; } }

        /// <summary>
        /// Gets a value indicating whether this fixture is a dimmer.
        /// </summary>
        public bool IsDimmer { get { return FixtureModelModeInfo.Info.IsDimmer; } }
        /// <summary>
        /// Gets the manufacturer of the fixture
        /// </summary>
        public string Manufacturer { get { return FixtureModelModeInfo.Info.Manufacturer; } }

        /// <summary>
        /// Gets the fixture model information
        /// </summary>
        public string Model { get { return FixtureModelModeInfo.Info.Model; } }

        /// <summary>
        /// Gets the fixture mode information
        /// </summary>
        public string Mode { get { return FixtureModelModeInfo.Info.Mode; } }

        /// <summary>
        /// Gets the fixture name
        /// </summary>
        public string ShortName { get { return FixtureModelModeInfo.Info.ShortName; } }

        /// <summary>
        /// Gets the atla base
        /// </summary>
        public AtlaBaseKey AtlaBase { get { return FixtureModelModeInfo.Info.AtlaBase; } }

        /// <summary>
        /// Gets the Fixture mode information from the Atla file
        /// </summary>
        public string VisualiserReference { get { return FixtureModelModeInfo.Info.VisualiserReference; } }
        /// <summary>
        /// Gets the id of this fixture
        /// </summary>
        public int FixtureId { get { return FixtureInfo.Id; } }

        /// <summary>
        /// Gets the control ids of the fixture
        /// </summary>
        public IEnumerable<int> ControlIds
        {
            // A live view of the map keys, so adding or removing a control while enumerating
            // throws.
            get { return ControlMap.Keys; }
        }

        /// <summary>
        /// Gets the control with the specified Id
        /// </summary>
        /// <param name="controlId"></param>
        /// <returns></returns>
        public IControlStateInfo GetControl(int controlId)
        {
            // Throws KeyNotFoundException for an unknown id instead of returning null.
            return ControlMap[controlId];
        }

        /// <summary>
        /// Gets the controls in the fixture
        /// </summary>
        public IEnumerable<IControlStateInfo> Controls
        {
            // A lazy cast over the live map, so it shows later changes to the controls.
            get { return ControlMap.Values.Cast<IControlStateInfo>(); }
        }

        /// <summary>
        /// Gets an object that indicates when the state has changed.
        /// </summary>
        public event EventHandler SelfUpdated
        {
            // Another name for Updated, so handlers added here also hear every OnUpdated call.
            add { Updated += value; }
            remove { Updated -= value; }
        }

        /// <summary>
        /// Returns the fixture legend, or the fixture type short name when there is no legend.
        /// The long form is "Fixture &lt;legend&gt; &lt;user number&gt;".
        /// </summary>
        /// <param name="shortDescription">if true the legend and number will be returned, else description</param>
        /// <returns>The desired display legend.</returns>
        public string GetDisplayLegend(bool shortDescription)
        {
            // With no fixture information there is no legend or user number, so a fixed word is
            // returned.
            if (FixtureInfo == null)
                return "Fixture";

            string displaylegend = FixtureInfo.Legend;

            if (string.IsNullOrEmpty(displaylegend) && FixtureModelModeInfo != null)
            {
                // Collapses whitespace runs to one space, so "Spot   250 " gives "Spot 250".
                // Throws if ShortName is null.
                displaylegend = multipleSpaceRemover.Replace(FixtureModelModeInfo.Info.ShortName.Trim(), " ");
            }

            // just return the abbreviation
            if (shortDescription)
            {
                // Can be null or empty when there is no legend and no type information.
                return displaylegend;
            }

            // return with a different format "Fixture <abbrev> <user number>"
            return string.Format("Fixture {0} {1}", displaylegend, FixtureInfo.UserNumber);

        }

        /// <summary>
        /// Regex instance used to remove multiple whitespace characters from the fixture name.
        /// </summary>
        static System.Text.RegularExpressions.Regex multipleSpaceRemover =
            new System.Text.RegularExpressions.Regex(@"\s+",
                                                     System.Text.RegularExpressions.RegexOptions.
                                                         Compiled);
        #endregion
    }
}
