/*
 * Holds the full state of one fixture control as a data contract. Three level slots hold the live,
 * blind and AB levels, and ProgrammerLevel picks among them by priority. The Has... methods turn
 * stored values into yes/no tests. The copy constructor duplicates every property into a new
 * instance, sharing the reference-typed members with the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureControlInformation : IExtensibleDataObject
    {
        #region Fields

        /// <summary>
        /// Contains 3 ControlValue levels of the Control
        /// </summary>
        private ControlValue[] levels = new ControlValue[3];

        /// <summary>
        /// Stores the times associated with the Control
        /// </summary>
        private AttributeTimes times = new AttributeTimes();

        private int id;
        private int wheel;
        private string name;
        private ControlValue outputLevel;
        private AcwRecordMask group;
        private bool inverted;
        private bool frozen;
        private int activeCue;
        private int activePlayback;
        /// <summary>
        /// Starts empty for objects built in code; DataContractSerializer does not run field
        /// initializers, so after deserialization this list, levels and times hold only what the
        /// data carried.
        /// </summary>
        private List<int> channelOffsets = new List<int>();
        private string curve;
        private float upperLimit;
        private float lowerLimit;
        private float offset;
        private AcwTrackingType tracking;

        /// <summary>
        /// Starts null; check it before reading.
        /// </summary>
        private Dictionary<int, AcwFixtureControlFunctionLookupValue> functionLegendLookup;

        private ExtensionDataObject extensionDataField;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves levels as three null slots, times as a new AttributeTimes and channelOffsets
        /// empty, while FunctionLegendLookup stays null.
        /// </summary>
        public FixtureControlInformation()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="fixtureControl"></param>
        public FixtureControlInformation(FixtureControlInformation fixtureControl)
        {
            //
            // Copy properties fields here
            //
            this.Id = fixtureControl.Id;
            this.Wheel = fixtureControl.Wheel;
            this.Name = fixtureControl.Name;

            // Copies element by element into this object's own three-slot array, so the source's
            // Levels must have at least three entries.
            for (int i = 0; i < levels.Length; i++)
                this.levels[i] = fixtureControl.Levels[i];

            this.OutputLevel = fixtureControl.OutputLevel;
            this.Times = fixtureControl.Times;
            this.Group = fixtureControl.Group;
            this.Inverted = fixtureControl.Inverted;
            this.Frozen = fixtureControl.Frozen;
            this.ActiveCue = fixtureControl.ActiveCue;
            this.ActivePlayback = fixtureControl.ActivePlayback;
            // List and Dictionary are reference types, so ChannelOffsets and FunctionLegendLookup
            // end up shared: adding to one object's list or dictionary changes the other's.
            this.ChannelOffsets = fixtureControl.ChannelOffsets;
            this.Curve = fixtureControl.Curve;
            this.UpperLimit = fixtureControl.UpperLimit;
            this.LowerLimit = fixtureControl.LowerLimit;
            this.Offset = fixtureControl.Offset;
            this.Tracking = fixtureControl.Tracking;
            this.CueFadeDirection = fixtureControl.CueFadeDirection;
            this.PlaybackPriority = fixtureControl.PlaybackPriority;
            this.FunctionLegendLookup = fixtureControl.FunctionLegendLookup;
        }
        #endregion

        #region Properties        
        [DataMember()]
        public int Id
        {
            get { return id; }
            set { this.id = value; }
        }

        [DataMember()]
        public int Wheel
        {
            get { return wheel; }
            set { wheel = value; }
        }

        [DataMember()]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The setter can replace the array, and the level getters below index slots 0 to 2
        /// directly, so a replacement shorter than three throws IndexOutOfRangeException on access.
        /// </summary>
        [DataMember()]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ControlValue[] Levels
        {
            get { return levels; }
            set { levels = value; }
        }

        /// <summary>
        /// Needs slot 0 to be non-null and to carry a RangeValue; HasLiveShape instead needs a
        /// non-zero ShapeId.
        /// </summary>
        public bool HasLiveLevel()
        {
            return levels[0] != null && levels[0].RangeValue != null;
        }

        public bool HasLiveShape()
        {
            return levels[0] != null && levels[0].ShapeId != 0;
        }

        [DataMember()]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ControlValue OutputLevel
        {
            get { return outputLevel; }
            set { outputLevel = value; }
        }

        public ControlValue ProgrammerLevel
        {
            get
            {
                // Priority is AB, then blind, then live: a slot wins only if it is non-null and
                // its Source is not None. For example, AB null and blind set with a source gives
                // blind. If neither qualifies, levels[0] is returned even if null.
                if ((levels[2] != null) && (levels[2].Source != ControlValueSource.None))
                {
                    return levels[2];
                }
                if ((levels[1] != null) && (levels[1].Source != ControlValueSource.None))
                {
                    return levels[1];
                }

                return levels[0];
            }
        }

        /// <summary>
        /// LiveLevel, BlindLevel and ABLevel read slots 0, 1 and 2 directly and may return null.
        /// </summary>
        public ControlValue LiveLevel
        {
            get { return levels[0]; }
        }

        public ControlValue BlindLevel
        {
            get { return levels[1]; }
        }

        public ControlValue ABLevel
        {
            get { return levels[2]; }
        }

        [DataMember()]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AttributeTimes Times
        {
            get { return times; }
            set { times = value; } //null to be cleared.
        }

        /// <summary>
        /// Both this and HasFade dereference Times, so they require Times to be non-null.
        /// </summary>
        public bool HasDelay()
        {
            return (Times.Delay != null);
        }

        public bool HasFade()
        {
            return (Times.Fade != null);
        }

        [DataMember]
        public AcwRecordMask Group
        {
            get { return this.group; }
            set { this.group = value; }
        }

        [DataMember]
        public bool Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        [DataMember]
        public bool Frozen
        {
            get { return frozen; }
            set { frozen = value; }
        }

        [DataMember]
        public int ActiveCue
        {
            get { return activeCue; }
            set { activeCue = value; }
        }

        [DataMember]
        public int ActivePlayback
        {
            get { return activePlayback; }
            set { activePlayback = value; }
        }


        [DataMember]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public List<int> ChannelOffsets
        {
            get { return channelOffsets; }
            set { channelOffsets = value; }
        }
        
        [DataMember()]
        public String Curve
        {
            get { return curve; }
            set { curve = value; }
        }

        /// <summary>
        /// Both null and "" count as no curve.
        /// </summary>
        public bool HasCurve()
        {
            return !String.IsNullOrEmpty(Curve);
        }

        [DataMember()]
        public Single UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        [DataMember()]
        public Single LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }

        /// <summary>
        /// Negative limits mean unset: (-1,-1) gives false, while either limit at 0 or above gives
        /// true, so a new object with both at 0 reports a limit.
        /// </summary>
        public bool HasLimit()
        {
            return (LowerLimit >= 0 || UpperLimit >= 0);
        }

        [DataMember()]
        public Single Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Rounds to two decimals before comparing, so very small offsets count as none: 0.004
        /// rounds to 0 and gives false, while 0.01 gives true.
        /// </summary>
        public bool HasOffset()
        {
            return !Math.Round(this.Offset, 2).Equals(0);
        }

        [DataMember]
        public AcwTrackingType Tracking
        {
            get { return this.tracking; }
            set { this.tracking = value; }
        }

        [DataMember()]
        public AcwFadeDirection CueFadeDirection { get; set; }

        [DataMember]
        public Int32 PlaybackPriority { get; set; }

        [DataMember()]
        public Dictionary<int, AcwFixtureControlFunctionLookupValue> FunctionLegendLookup
        {
            get { return functionLegendLookup; }
            set { functionLegendLookup = value; }
        }       

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        #endregion
    }
}
