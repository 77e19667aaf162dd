using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Weltezo.Acw.Attributes;
using Weltezo.Acw.Events;
using Weltezo.Acw.Agents;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.Utilities;

#pragma warning disable 1591

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// This contains an individual fixture's information.
	/// </summary>
	[DataContract]
	public class FixtureControlFunctionsList : IExtensibleDataObject
	{
		/// <summary>
		/// Holds data the contract does not know about, so a round trip through an older or newer
		/// client keeps unknown members.
		/// </summary>
		private ExtensionDataObject extensionDataField;

		/// <summary>
		/// Gets or sets the control id.
		/// </summary>
		[DataMember]
		public int ControlId
		{
			// Identifies the control whose functions are listed; each entry in Functions also
			// carries its own ControlId.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the functions for the control.
		/// </summary>
		[DataMember]
		public List<FixtureControlFunctionInformation> Functions
		{
			// Can be null after deserialization when the sender omits it, since no initializer
			// runs for auto-properties on that path.
			get;
			set;
		}

		/// <summary>
		/// ExtensionData
		/// </summary>
		public ExtensionDataObject ExtensionData
		{
			get { return this.extensionDataField; }
			set { this.extensionDataField = value; }
		}
	} // public class FixtureControlFunctionsList

	/// <summary>
	/// This contains per control function information.
	/// </summary>
	[DataContract]
	public class FixtureControlFunctionInformation : IExtensibleDataObject
	{
		private int id;
		private string name;
		private float maxValue;
		private float minValue;
		private float precision;
		private bool invert;
		private string displayFormat;
		private int swatchId;
		private ExtensionDataObject extensionDataField;

		/// <summary>
		/// Gets or sets the control id.
		/// </summary>
		[DataMember]
		public int ControlId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the function id.
		/// </summary>
		[DataMember]
		public int Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// Gets or sets the name of the function.
		/// </summary>
		[DataMember]
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets or sets the condition this function is active for.
		/// </summary>
		[DataMember]
		public string ConditionName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the max value of the function.
		/// </summary>
		[DataMember]
		public float MaxValue
		{
			get { return this.maxValue; }
			set { this.maxValue = value; }
		}

		/// <summary>
		/// Gets or sets the min value of the function.
		/// </summary>
		[DataMember]
		public float MinValue
		{
			get { return this.minValue; }
			set { this.minValue = value; }
		}

		/// <summary>
		/// Gets or sets the precision of the function.
		/// </summary>
		[DataMember]
		public float Precision
		{
			get { return this.precision; }
			set { this.precision = value; }
		}

		/// <summary>
		/// Gets or sets a value to inverted the display controls.
		/// </summary>
		[DataMember]
		public bool Invert
		{
			get { return this.invert; }
			set { this.invert = value; }
		}

		/// <summary>
		/// Gets or sets the dispaly format for the function.
		/// </summary>
		[DataMember]
		public string DisplayFormat
		{
			get { return this.displayFormat; }
			set { this.displayFormat = value; }
		}

		/// <summary>
		/// Gets or sets the swatch id for the function.
		/// </summary>
		[DataMember]
		public int SwatchId
		{
			get { return this.swatchId; }
			set { this.swatchId = value; }
		}

		/// <summary>
		/// Gets whether this function has a range.
		/// </summary>
		public bool HasRange
		{
			// Exact float comparison: a function with MinValue equal to MaxValue is treated as a
			// single fixed value rather than a range.
			get { return (this.MinValue != this.MaxValue); }
		}

		/// <summary>
		/// ExtensionData
		/// </summary>
		public ExtensionDataObject ExtensionData
		{
			get { return this.extensionDataField; }
			set { this.extensionDataField = value; }
		}
	} // public class FixtureControlFunctionInformation

	/// <summary>
	/// This contains an individual fixture's control information.
	/// </summary>
	[DataContract]
	public class FixtureControlInformation : IExtensibleDataObject
	{
		private int id;
		private int wheel;
		private string name;
		private ControlValue outputLevel;
		private AttributeTimes times = new AttributeTimes();
		private AcwRecordMask group;
		private bool inverted;
		private bool frozen;
		private int activeCue;
		private int activePlayback;
		private List<int> channelOffsets = new List<int>();
		private string curve;
		private float upperLimit;
		private float lowerLimit;
		private float offset;
		private AcwTrackingType tracking;
		private ExtensionDataObject extensionDataField;
		/// <summary>
		/// Three slots, read through AcwLevelIndex as Live, BlindLevel and AbLevel; the copy
		/// constructor and the level getters assume at least three entries.
		/// </summary>
		private ControlValue[] levels = new ControlValue[3];

		/// <summary>
		/// Default constructor
		/// </summary>
		public FixtureControlInformation()
		{ }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="fixtureControl"></param>
		public FixtureControlInformation(FixtureControlInformation fixtureControl)
		{
			// Copies values field by field; Times, ChannelOffsets, Group and the ControlValue
			// entries are reference assignments, so the copy shares them with the source unless
			// their types are value types.
			this.Id = fixtureControl.Id;
			this.Wheel = fixtureControl.Wheel;
			this.Name = fixtureControl.Name;
			// Reads fixtureControl.Levels, which is throw if the source array has fewer than three
			// entries or is null.
			for (int i = 0; i < 3; ++i)
			{
				this.levels[i] = fixtureControl.Levels[i];
			}
			this.OutputLevel = fixtureControl.OutputLevel;
			this.Times = fixtureControl.Times;
			this.Group = fixtureControl.Group;
			this.Inverted = fixtureControl.Inverted;
			this.Frozen = fixtureControl.Frozen;
			this.ActiveCue = fixtureControl.ActiveCue;
			this.ActivePlayback = fixtureControl.ActivePlayback;
			this.ChannelOffsets = fixtureControl.ChannelOffsets;
			this.Curve = fixtureControl.Curve;
			this.UpperLimit = fixtureControl.UpperLimit;
			this.LowerLimit = fixtureControl.LowerLimit;
			this.Offset = fixtureControl.Offset;
			this.Tracking = fixtureControl.Tracking;
			this.CueFadeDirection = fixtureControl.CueFadeDirection;
			this.PlaybackPriority = fixtureControl.PlaybackPriority;
		}

		/// <summary>
		/// Gets or sets the control id.
		/// </summary>
		[DataMember]
		public int Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// Gets or sets the control wheel.
		/// </summary>
		[DataMember]
		public int Wheel
		{
			get { return this.wheel; }
			set { this.wheel = value; }
		}

		/// <summary>
		/// Gets or sets the name of the control.
		/// </summary>
		[DataMember]
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets or sets a value for the control level.
		/// </summary>
		[DataMember]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public ControlValue[] Levels
		{
			get
			{
				return this.levels;
			}
			set
			{
				this.levels = value;
			}
		}

		/// <summary>
		/// Check to see if this channel is live.
		/// </summary>
		/// <returns></returns>
		public bool HasLiveLevel()
		{
			// Live level counts only when both the slot and its RangeValue are set.
			return Levels[0] != null && Levels[0].RangeValue != null;
		}

		/// <summary>
		/// Gets or sets a value for the control Output level.
		/// </summary>
		[DataMember]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public ControlValue OutputLevel
		{
			get { return this.outputLevel; }
			set { this.outputLevel = value; }
		}

		/// <summary>
		/// Gets the programmer level.
		/// </summary>
		public ControlValue ProgrammerLevel
		{
			get
			{
				// Precedence is A/B level, then blind, then live; a slot only wins if it is
				// present and its Source is not NotSet, so live is returned even when null.
				if (Levels[(int)AcwLevelIndex.AbLevel] != null && Levels[(int)AcwLevelIndex.AbLevel].Source != AcwFixtureControlLevelSource.NotSet)
				{
					return Levels[(int)AcwLevelIndex.AbLevel];
				}

				if (Levels[(int)AcwLevelIndex.BlindLevel] != null && Levels[(int)AcwLevelIndex.BlindLevel].Source != AcwFixtureControlLevelSource.NotSet)
				{
					return Levels[(int)AcwLevelIndex.BlindLevel];
				}

				return Levels[(int)AcwLevelIndex.Live];
			}
		}

		public ControlValue LiveLevel
		{
			get
			{
				return Levels[(int)AcwLevelIndex.Live];
			}
		}
		public ControlValue BlindLevel
		{
			get
			{
				return Levels[(int)AcwLevelIndex.BlindLevel];
			}
		}
		public ControlValue ABLevel
		{
			get
			{
				return Levels[(int)AcwLevelIndex.AbLevel];
			}
		}

		/// <summary>
		/// Gets or sets a value for the control level.
		/// </summary>
		[DataMember]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public AttributeTimes Times
		{
            get { return this.times; }
			set { this.times = value; }
		}

		/// <summary>
		/// Check to see if this channel has a delay.
		/// </summary>
		/// <returns></returns>
		public bool HasDelay()
		{
            // Throws if Times has been set to null, for example by a sender that omitted it.
            return Times.Delay != null;
		}

		/// <summary>
		/// Check to see if the channel has a fade
		/// </summary>
		/// <returns></returns>
		public bool HasFade()
		{
            return Times.Fade != null;
		}

		/// <summary>
		/// Gets or sets the group this control is in.
		/// </summary>
		[DataMember]
		public AcwRecordMask Group
		{
			get { return this.group; }
			set { this.group = value; }
		}

		/// <summary>
		/// Gets or sets a value that denotes if this channel is inverted.
		/// </summary>
		[DataMember]
		public bool Inverted
		{
			get { return this.inverted; }
			set { this.inverted = value; }
		}

		/// <summary>
		/// Gets or sets a value that denotes if this channel is frozen.
		/// </summary>
		[DataMember]
		public bool Frozen
		{
			get { return this.frozen; }
			set { this.frozen = value; }
		}

		/// <summary>
		/// Gets or sets the id of the cue that last set this control.
		/// </summary>
		[DataMember]
		public int ActiveCue
		{
			get { return this.activeCue; }
			set { this.activeCue = value; }
		}

		/// <summary>
		/// Gets or sets the id of the playback that last set this control.
		/// </summary>
		[DataMember]
		public int ActivePlayback
		{
			get { return this.activePlayback; }
			set { this.activePlayback = value; }
		}

		/// <summary>
		/// Gets or sets a list of DMX channel offsets for this control.
		/// </summary>
		[DataMember]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public List<int> ChannelOffsets
		{
			get { return this.channelOffsets; }
			set { this.channelOffsets = value; }
		}

		/// <summary>
		/// Gets or sets a value that represents the channel curve. See ACW documentation for a list of the curves available.
		/// </summary>
		[DataMember]
		public string Curve
		{
			get { return this.curve; }
			set { this.curve = value; }
		}

		/// <summary>
		/// Check to see if the control has a curve.
		/// </summary>
		/// <returns></returns>
		public bool HasCurve()
		{
			return !string.IsNullOrEmpty(this.Curve);
		}

		/// <summary>
		/// Gets or sets a value for the control upper limit.
		/// </summary>
		[DataMember]
		public float UpperLimit
		{
			get { return this.upperLimit; }
			set { this.upperLimit = value; }
		}

		/// <summary>
		/// Gets or sets a value for the control lower limit.
		/// </summary>
		[DataMember]
		public float LowerLimit
		{
			get { return this.lowerLimit; }
			set { this.lowerLimit = value; }
		}

		/// <summary>
		/// Check to see if the control has a limit.
		/// </summary>
		/// <returns></returns>
		public bool HasLimit()
		{
			// A negative value marks a limit as unset, so 0 counts as a real limit; with both
			// limits at -1 this returns false.
			return this.LowerLimit >= 0.0f || this.UpperLimit >= 0.0f;
		}

		/// <summary>
		/// Gets or sets a value for the control percentage offset.
		/// </summary>
		[DataMember]
		public float Offset
		{
			get { return this.offset; }
			set { this.offset = value; }
		}

		/// <summary>
		/// Check to see if the control has an offset.
		/// </summary>
		/// <returns></returns>
		public bool HasOffset()
		{
			// Rounds to two places first, so an offset of 0.004 counts as none while 0.005 counts
			// as set.
			return Math.Round(this.Offset, 2) != 0.0;
		}

		/// <summary>
		/// Gets or sets a value for the control offset, cue or beat tracking.
		/// </summary>
		[DataMember]
		public AcwTrackingType Tracking
		{
			get { return this.tracking; }
			set { this.tracking = value; }
		}

		/// <summary>
		/// Gets or sets a value for if the control is fading up or down a cue.
		/// </summary>
		[DataMember]
		public AcwFadeDirection CueFadeDirection
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the control playback priority.
		/// </summary>
		[DataMember]
		public int PlaybackPriority
		{
			get;
			set;
		}

		/// <summary>
		/// ExtensionData
		/// </summary>
		public ExtensionDataObject ExtensionData
		{
			get { return this.extensionDataField; }
			set { this.extensionDataField = value; }
		}
	} // public class FixtureControlInformation
} // namespace Weltezo.Acw.Titan
