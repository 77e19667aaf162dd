using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;

using Wintellect.PowerCollections;
using System.Drawing;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State information for an individual fixture record.
    /// </summary>
    public class FixtureStateInfo : StateInfo, IFixtureStateInfo
    {
        #region Fixture record

        /// <summary>
        /// Information about the fixture, as retrieved from server.
        /// </summary>
        private FixtureInformation fixtureInfo;

        /// <summary>
        /// The state information for all controls applicable to the fixture.
        /// </summary>
        private Dictionary<int, FixtureControlStateInfo> controlMap = new Dictionary<int, FixtureControlStateInfo>();

        /// <summary>
        /// A flag to indicate wether the information was dirty
        /// </summary>
        private bool controlsInvalidated = true;

        /// <summary>
        /// Dictionary of attribute group to controls for the fixture
        /// </summary>
        private Dictionary<AcwRecordMask, List<FixtureControlStateInfo>> controlsPerAttributeGroup;

        /// <summary>
        /// Common times for this fixture, if they exist
        /// </summary>
        /// <value></value>
        private AttributeTimes times;

        /// <summary>
        /// Null means the fixture has no time groups; HasTimeGroups reports exactly this.
        /// </summary>
        private AcwRecordMask? timeGroups = null;


        /// <summary>
        /// This starts at default(AcwRecordMask) until the programmer sets a group.
        /// </summary>
        AcwRecordMask attributeGroupInProgrammer;

        //the shape we are inside
        private ShapeFixtureInformation shapeInfo;
        /// <summary>
        /// When ShapeInfo is cleared this is forced back to None.
        /// </summary>
        private ShapeEditor.ShapeParameters shapeDisplay;
        private Image swatch;

        /// <summary>
        /// State info for the fixture's physical information (focus and facet)
        /// </summary>
        private PhysicalInformationStateInfo physicalInfo;

        #endregion
        #region *** Constructor/Destructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FixtureStateInfo()
        {
            // The mapping is built here so ControlsPerAttributeGroup is never null and each listed
            // group has a list from the start.
            this.ResetControlGroupMapping();
        }
        #endregion
        #region ****PUBLIC

        /// <summary>
        /// Resets the mapping of attribute groups to controls.
        /// </summary>
        public void ResetControlGroupMapping()
        {
            // The dictionary is replaced rather than cleared, so anyone holding the old dictionary
            // keeps the old lists and sees no reset.
            controlsPerAttributeGroup = new Dictionary<AcwRecordMask, List<FixtureControlStateInfo>>();
            // Only these seven groups get an entry. A lookup with any other mask throws
            // KeyNotFoundException.
            foreach (AcwRecordMask mask in new[] { AcwRecordMask.Colour, AcwRecordMask.Beam, AcwRecordMask.Gobo, AcwRecordMask.Position, AcwRecordMask.Intensity, AcwRecordMask.Special, AcwRecordMask.Effect })
            {
                List<FixtureControlStateInfo> list = new List<FixtureControlStateInfo>();
                controlsPerAttributeGroup.Add(mask, list);
            }
        }

        /// <summary>
        /// Gets/sets the fixture information.
        /// </summary>
        /// <value>The fixture information.</value>
        public FixtureInformation FixtureInfo
        {
            get { return this.fixtureInfo; }
            set { this.fixtureInfo = value; }
        }

        /// <summary>
        /// Gets the icon identifier to use for this state.
        /// </summary>
        /// <value>The icon identifier.</value>
        public override int Icon
        {
            get
            {
                if( this.FixtureInfo == null )
                {
                    return base.Icon;
                }

                return this.FixtureInfo.IconId;
            }
        }

        /// <summary>
        /// Gets or sets the wheel to control mapping for the fixture
        /// </summary>
        /// <value>The wheel map.</value>
        public Dictionary<AcwRecordMask, List<FixtureControlStateInfo>> ControlsPerAttributeGroup
        {
            get { return this.controlsPerAttributeGroup; }
            private set { this.controlsPerAttributeGroup = value; }
        }

        /// <summary>
        /// -2 is below the -1 threshold in EditingFixtureOrder, so a new fixture starts out not
        /// editing the order.
        /// </summary>
        private float fixtureOrderNumber = -2.0f;
        /// <summary>
        /// Gets a value indicating whether this instance is editing fixture order
        /// </summary>
        /// <value>
        /// 	<c>true</c> if editing fixture order; otherwise, <c>false</c>.
        /// </value>
        public bool EditingFixtureOrder
        {
            // Any value of -1 or more means editing. For example, -1.0 and 0.0 are editing, while
            // -1.5 and -2.0 are not.
            get { return (this.FixtureOrderNumber >= -1.0f); }
        }

        /// <summary>
        /// Gets/sets The order number to indicate we are editing the fixture order
        /// </summary>
        /// <value>Order number</value>
        public float FixtureOrderNumber
        {
            get { return fixtureOrderNumber; }
            set
            {
                // The float compare is exact, so any change, however small, raises Updated.
                if (this.fixtureOrderNumber != value)
                {
                    fixtureOrderNumber = value;
                    OnUpdated();
                }
            }
        }

             /// <summary>
        /// Gets/sets the state information for the fixture's common times.
        /// </summary>
        /// <value>The state information for the fixture's common times.</value>
        public AttributeTimes Times
        {
            get { return this.times; }
            set 
            {
                if ( this.times != value )
                {
                    this.times = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Determines whether this instance has times].
        /// </summary>
        /// <returns></returns>
        public bool HasTimes
        {
            get { return Times != null;  }
        }

        /// <summary>
        /// Gets/sets the state information for the fixture's common times.
        /// </summary>
        /// <value>The state information for the fixture's common times.</value>
        public AcwRecordMask? TimeGroups
        {
            get { return this.timeGroups; }
            set
            {
                // The comparison is lifted, so going from null to a mask, or from a mask back to
                // null, counts as a change and raises Updated.
                if (this.timeGroups != value)
                {
                    this.timeGroups = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// The mask of the attribute group which is active in the programmer, but not necessarily selected
        /// </summary>
        public AcwRecordMask AttributeGroupInProgrammer
        {
            get { return this.attributeGroupInProgrammer; }
            set
            {
                if (this.attributeGroupInProgrammer != value)
                {
                    attributeGroupInProgrammer = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Determines whether this instance has time groups].
        /// </summary>
        /// <returns></returns>
        public bool HasTimeGroups
        {
            get { return TimeGroups.HasValue; }
        }

        /// <summary>
        /// Gets/sets the shape which defines our layout
        /// </summary>
        /// <value></value>
        public ShapeFixtureInformation ShapeInfo
        {
            get { return this.shapeInfo; }
            set 
            {
                if (this.shapeInfo != value)
                {
                    shapeInfo = value;
                    // Clearing the shape notifies only through ShapeParameterDisplay. That raises
                    // Updated only if the display was not already None.
                    if (shapeInfo == null)
                    {
                        ShapeParameterDisplay = ShapeEditor.ShapeParameters.None;
                    }
                    else
                    {
                        OnUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether the menu is displaying x, y, z, or rotation.
        /// </summary>
        /// <value></value>
        public ShapeEditor.ShapeParameters ShapeParameterDisplay
        {
            get { return this.shapeDisplay; }
            set 
            {
                if (this.shapeDisplay != value)
                {
                    this.shapeDisplay = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Gets/sets the map of control
        /// (which are all managed by the connection object).
        /// </summary>
        /// <value>The control map.</value>
        /// <remarks>
        /// These are initialized on show opened and NOT created or managed
        /// by our state info class.
        /// </remarks>
        public Dictionary<int, FixtureControlStateInfo> ControlMap
        { 
            get
            {
                return controlMap;
            }

            set
            {
                // The lock is static, so swaps are serialised across every fixture and against
                // DistinctControls. The getter does not take it.
                lock (controlMapLock)
                {
                    if (this.controlMap != value)
                    {
                        controlMap = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the FixtureControlStateInfo objects of the controls that are overlayed on the j-wheel in the fixture dialog.
        /// </summary>
        /// <param name="distinctFixtureTypes"></param>
        /// <returns></returns>
        public static List<FixtureControlStateInfo> DistinctControls(IEnumerable<FixtureStateInfo> distinctFixtureTypes)
        {
            // This uses the same static lock as the ControlMap setter, so no map can be swapped
            // while the controls are collected.
            lock (controlMapLock)
            {
                // This takes one control per ControlId across all fixtures, ordered by the numeric
                // value of its attribute group. For example, fixtures with controls {1,2} and
                // {2,3} give three controls. A control with a null ControlInfo throws during the
                // ordering.
                return distinctFixtureTypes
                    .SelectMany(fixtureInfo => fixtureInfo.ControlMap.Values)
                    .Distinct(controlInfo => controlInfo.ControlId)
                    .OrderBy(controlInfo => (int)controlInfo.ControlInfo.Group).ToList();
                 }
        }

        /// <summary>
        /// Flags whether the list of controls needs updating from the server
        /// </summary>
        /// <value>
        /// Flags the internal set of controls as invalid to reflect any pending update from the server.
        /// </value>
        public bool ControlsInvalidated
        {
            get { return this.controlsInvalidated; }
            set { this.controlsInvalidated = value; }
        }

        /// <summary>
        /// Whether there are pending changes to this fixture type on the server
        /// </summary>
        public bool Contaminated { get; set; }

        /// <summary>
        /// Called on a fixture type when update notifications are lost
        /// </summary>
        internal void FlagContaminated()
        {
            // Both flags are set together: the controls must be fetched again, and the server is
            // known to hold changes this copy missed.
            ControlsInvalidated = true;
            Contaminated = true;
        }

        /// <summary>
        /// Gets/sets the swatch
        /// </summary>
        /// <value></value>
        public Image Swatch
        {
            get { return swatch; }
            set 
            {
                // The swatch is compared by reference, so assigning the same image again raises no
                // Updated.
                if (swatch != value)
                {
                    swatch = value;
                    OnUpdated();
                }
            }
        }
        private int lastEditedFixtureControlId;

        /// <summary>
        /// Gets/Sets the last edited control
        /// </summary>
        /// <value></value>
        public int LastEditedFixtureControlId
        {
            get { return lastEditedFixtureControlId; }
            set
            {
                // An id that is not in ControlMap is ignored and the previous value stays. Before
                // any valid id is set, the value is 0 whether or not 0 is in the map.
                if (ControlMap.ContainsKey(value))
                {
                    lastEditedFixtureControlId = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the state information for the fixture's physical information (focus and facet).
        /// </summary>
        /// <value>The state information for the fixture's physical information (focus and facet)..</value>
        public PhysicalInformationStateInfo PhysicalInfo
        {
            get { return this.physicalInfo; }
            set
            {
                if (this.physicalInfo != value)
                {
                    // unhook old handler
                    if (this.physicalInfo != null)
                    {
                        // Removal matches on target and method, so this new delegate detaches the
                        // handler added earlier. Unhooking before the swap stops the old record
                        // from still updating this fixture.
                        this.physicalInfo.Updated -= new EventHandler(physicalInfo_Updated);
                    }

                    // store new info and attach new event handler
                    this.physicalInfo = value;

                    // hook new handler
                    if (this.physicalInfo != null)
                    {
                        this.physicalInfo.Updated += new EventHandler(physicalInfo_Updated);
                    }

                    // Replacing the physical info raises PhysicalInfoChanged but not Updated.
                    // Updated follows only when the new record itself updates.
                    RaisePhysicalInfoChanged();
                }
            }
         }

        /// <summary>
        /// Raised when the physical info records are changed.
        /// </summary>
        public event EventHandler PhysicalInfoChanged;

        /// <summary>
        /// Raises the <see cref="PhysicalInfoChanged"/> event.
        /// </summary>
        private void RaisePhysicalInfoChanged()
        {
            if (PhysicalInfoChanged != null)
            {
                PhysicalInfoChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the Updated event of the physicalInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void physicalInfo_Updated(object sender, EventArgs e)
        {
            // Changes inside the physical info record are re-raised as this fixture's Updated.
            this.OnUpdated();
        }

        /// <summary>
        /// The state information for all fixtures referencing this fixture model mode.
        /// </summary>
        private FixtureModelModeStateInfo fixtureModelModeInfo;

        /// <summary>
        /// Gets/sets the state information for the fixture model/mode record.
        /// </summary>
        /// <value>The state information for all fixtures referencing this fixture model mode.</value>
        public FixtureModelModeStateInfo FixtureModelModeInfo
        {
            get { return this.fixtureModelModeInfo; }
            set
            {
                if (this.fixtureModelModeInfo != value)
                {
                    // unhook old handler
                    if (this.fixtureModelModeInfo != null)
                    {
                         // Unhooking here keeps a replaced model/mode state from still raising
                         // Updated on this fixture.
                         this.fixtureModelModeInfo.Updated -= new EventHandler(fixtureModelModeInfo_Updated);
                    }

                    // store new info and attach new event handler
					this.fixtureModelModeInfo = value;
                 
                    // hook new handler
                    if (this.fixtureModelModeInfo != null)
                    {
                        this.fixtureModelModeInfo.Updated += new EventHandler(fixtureModelModeInfo_Updated);
                    }

                    // Unlike PhysicalInfo, a new model/mode raises Updated straight away.
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Handles the Updated event of the fixtureModelModeInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void fixtureModelModeInfo_Updated(object sender, EventArgs e)
        {
            this.OnUpdated();
        }

        /// <summary>
        /// Gets a combination string representing model name and mode
        /// </summary>
        /// <value>The fixture type mode string.</value>
		public string GetFixtureTypeModeString
		{
            // This throws if FixtureModelModeInfo has not been set. The same is true of every
            // pass-through property below that reads FixtureInfo or FixtureModelModeInfo.Info.
            get { return AcwFixtureModelModeInformation.GetFixtureModelModeString( FixtureModelModeInfo.Info ); }
		}

        /// <summary>
        /// Gets the dmx address.
        /// </summary>
        /// <value>The dmx address.</value>
        public DmxAssignment DmxAddress { get { return FixtureInfo.DmxAddress; } }

        /// <summary>
        /// Gets the backup dmx address.
        /// </summary>
        /// <value>The backup dmx address.</value>
        public DmxAssignment BackupDmxAddress { get { return FixtureInfo.BackupDmxAddress; } }

        /// <summary>
        /// Gets the model id.
        /// </summary>
        /// <value>The model id.</value>
        public int ModelId { get { return FixtureInfo.FixtureModelModeId.ModelId; } }

        /// <summary>
        /// Gets the user number.
        /// </summary>
        /// <value>The user number.</value>
        public AcwUserNumber UserNumber { get { return FixtureInfo.UserNumber; } }

        /// <summary>
        /// Gets the legend.
        /// </summary>
        /// <value>The legend.</value>
        public string Legend { get { return FixtureInfo.Legend; } }

        /// <summary>
        /// Gets the super id.
        /// </summary>
        /// <value>The super id.</value>
        public int SuperId { get { return FixtureInfo.SuperId; } }

        /// <summary>
        /// Gets the surface layer key.
        /// </summary>
        /// <value>The surface layer key.</value>
        public SurfaceLayerKey SurfaceLayerKey { get { return FixtureInfo.SurfaceLayerKey; } }

        /// <summary>
        /// Gets the channel count.
        /// </summary>
        /// <value>The channel count.</value>
        public int ChannelCount { get { return FixtureModelModeInfo.Info.ChannelCount; } }

        /// <summary>
        /// Gets a value indicating whether this instance has pending dimmer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has pending dimmer; otherwise, <c>false</c>.
        /// </value>
        public bool HasPendingDimmer { get { return FixtureModelModeInfo.Info.HasPendingDimmer; } }

        /// <summary>
        /// Gets a value indicating whether this instance is dimmer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is dimmer; otherwise, <c>false</c>.
        /// </value>
        public bool IsDimmer { get { return FixtureModelModeInfo.Info.IsDimmer; } }

        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        public string Manufacturer { get { return FixtureModelModeInfo.Info.Manufacturer; } }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get { return FixtureModelModeInfo.Info.Model; } }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public string Mode { get { return FixtureModelModeInfo.Info.Mode; } }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The short name.</value>
        public string ShortName { get { return FixtureModelModeInfo.Info.ShortName; } }

        /// <summary>
        /// Gets the atla base.
        /// </summary>
        /// <value>The atla base.</value>
        public AtlaBaseKey AtlaBase { get { return FixtureModelModeInfo.Info.AtlaBase; } }

        /// <summary>
        /// Gets the visualiser reference.
        /// </summary>
        /// <value>The visualiser reference.</value>
        public string VisualiserReference { get { return FixtureModelModeInfo.Info.VisualiserReference; } }

        /// <summary>
        /// Short-hand method to return fixture id
        /// </summary>
        public int FixtureId { get {return FixtureInfo.Id; } }

        /// <summary>
        /// Gets all fixture control info objects present.
        /// </summary>
        /// <value>All fixture control info objects.</value>
        public IEnumerable<int> ControlIds
        {
            // This is a live view of the map's keys, so changes to the map show through it.
            get { return this.ControlMap.Keys; }
        }

        /// <summary>
        /// Gets the control info corresponding to the control id.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        public IControlStateInfo GetControl(int controlId)
        {
            // An id that is not in the map throws KeyNotFoundException.
            return this.ControlMap[ controlId ];
        }

        /// <summary>
        /// Gets the controls.
        /// </summary>
        /// <value>The controls.</value>
        public IEnumerable<IControlStateInfo> Controls
        {
            // This is a lazy cast over the live map. Enumerating it while the map changes throws
            // InvalidOperationException.
            get { return this.ControlMap.Values.Cast<IControlStateInfo>(); }
        }

        /// <summary>
        /// Raised when this node needs to update its own properties (e.g. label and icon).
        /// </summary>
        public event EventHandler SelfUpdated
        {
            // SelfUpdated is only an alias for Updated, so subscribers to either receive exactly
            // the same notifications.
            add { this.Updated += value; }
            remove { this.Updated -= value; }
        }

        /// <summary>
        /// Gets the display legend for this fixture.
        /// </summary>
        /// <param name="shortDescription">Indicates whether to use a short description.</param>
        /// <returns>String describing the object.</returns>
        public string GetDisplayLegend(bool shortDescription)
        {
            // This is the only member besides Icon that copes with a missing FixtureInfo.
            if (this.FixtureInfo == null)
            {
                return "Fixture";
            }

            // fixture id, name and user id
            string legend = this.FixtureInfo.Legend;
            if (string.IsNullOrEmpty(legend))
            {
                // A surface layer fixture with no legend is labelled by layer, counted from 1, for
                // both short and long forms. For example, LayerIndex 0 gives "Layer 1".
                if( this.SurfaceLayerKey.IsEmpty == false )
                {
                    return String.Format( "Layer {0}", this.SurfaceLayerKey.LayerIndex + 1 );
                }

                // no legend, use short name
                if (this.FixtureModelModeInfo != null)
                {
                    // With no model/mode state the legend stays null or empty. Only this branch
                    // reads ShortName, and a null ShortName throws.
                    legend = this.FixtureModelModeInfo.Info.ShortName.RemoveWhitespace();
                }
            }

            if (shortDescription == true)
            {
                return legend;
            }
            else
            {
                // For example, legend "Spot" gives "Fixture Spot " followed by the user number as
                // formatted by its ToString.
                return String.Format(
                    "Fixture {0} {1}", legend, this.FixtureInfo.UserNumber);
            }
        }
        #endregion

        /// <summary>
        /// Object being used to limit access to the control map.
        /// </summary>
        static object controlMapLock = new object();
    }
}
