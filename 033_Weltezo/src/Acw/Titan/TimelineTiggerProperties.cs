/*
 * Declares two fixed key sets built the same way, one for timeline trigger properties and one for
 * trigger group properties. Each key is a public string constant paired with a static instance
 * created from it through a private constructor. Each class converts implicitly to and from string
 * through its PropertyId base. Several group keys name trigger ids (start, end, preload, sub and
 * all), and the trigger set has its own TriggerGroupId key.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Timeline trigger properties
	/// </summary>
	[DataContract]
	public class TimelineTriggerProperties : PropertyId<TimelineTriggerProperties>
	{
		public const string Id = "Id";
		static TimelineTriggerProperties id =
			new TimelineTriggerProperties( Id);

		public const string Legend = "Legend";
		static TimelineTriggerProperties legend =
			new TimelineTriggerProperties( Legend);

		public const string Time = "Time";
		static TimelineTriggerProperties time =
			new TimelineTriggerProperties( Time);

		public const string TimeDelta = "TimeDelta";
		static TimelineTriggerProperties timeDelta =
			new TimelineTriggerProperties( TimeDelta);

		public const string Source = "Source";
		static TimelineTriggerProperties source =
			new TimelineTriggerProperties( Source);

		public const string TriggerGroupId = "TriggerGroupId";
		static TimelineTriggerProperties triggerGroupId =
			new TimelineTriggerProperties( TriggerGroupId);

		public const string Enabled = "Enabled";
		static TimelineTriggerProperties enabled =
			new TimelineTriggerProperties( Enabled);

		/// <summary>
		/// Private, so only this class creates TimelineTriggerProperties instances; adding a key
		/// means adding both the constant and its static field.
		/// </summary>
		TimelineTriggerProperties(string key)
			: base(key)
		{
		}

		/// <summary>
		/// Delegates to the PropertyId&lt;TimelineTriggerProperties&gt; string conversion, so a key
		/// can be passed where a string is expected.
		/// </summary>
		public static implicit operator string(TimelineTriggerProperties a)
		{
			return (string)(PropertyId<TimelineTriggerProperties>)a;
		}

		/// <summary>
		/// Converts the string through the base type and then downcasts; a null result stays null,
		/// and a base instance of another type throws InvalidCastException.
		/// </summary>
		public static implicit operator TimelineTriggerProperties(string a)
		{
			return (TimelineTriggerProperties)(PropertyId<TimelineTriggerProperties>)a;
		}
	}

	/// <summary>
	/// Trigger groups are groups of like player commands to execute
	/// upon entering the start trigger time window, a start and end time are allowed.
	///
	/// Trigger groups exist as a mechanism to easily add and move contiguous
	/// segments on the timeline without having to select and move each trigger
	/// individually.
	/// </summary>
	[DataContract]
	public class TimelineTriggerGroupProperties : PropertyId<TimelineTriggerGroupProperties>
	{
		public const string Id = "Id";
		static TimelineTriggerGroupProperties id =
			new TimelineTriggerGroupProperties( Id);

		public const string Legend = "Legend";
		static TimelineTriggerGroupProperties legend =
			new TimelineTriggerGroupProperties( Legend);

		public const string Halo = "Halo";
		static TimelineTriggerGroupProperties halo =
			new TimelineTriggerGroupProperties( Halo);

		public const string SourceItemHaloProperty = "SourceItemHaloProperty";
		static TimelineTriggerGroupProperties sourceItemHaloProperty =
			new TimelineTriggerGroupProperties( SourceItemHaloProperty);

		public const string ItemTitanId = "ItemTitanId";
		static TimelineTriggerGroupProperties itemTitanId =
			new TimelineTriggerGroupProperties( ItemTitanId);

		public const string StartTriggerId = "StartTriggerId";
		static TimelineTriggerGroupProperties startTriggerId =
			new TimelineTriggerGroupProperties( StartTriggerId);

		public const string EndTriggerId = "EndTriggerId";
		static TimelineTriggerGroupProperties endTriggerId =
			new TimelineTriggerGroupProperties( EndTriggerId);

		public const string SubTriggerIds = "SubTriggerIds";
		static TimelineTriggerGroupProperties subTriggerIds =
			new TimelineTriggerGroupProperties( SubTriggerIds);

		public const string AllTriggerIds = "AllTriggerIds";
		static TimelineTriggerGroupProperties allTriggerIds =
			new TimelineTriggerGroupProperties( AllTriggerIds);

		public const string PreloadTriggerId = "PreloadTriggerId";
		static TimelineTriggerGroupProperties preloadTriggerId =
			new TimelineTriggerGroupProperties( PreloadTriggerId);

		public const string Repetitions = "Repetitions";
		static TimelineTriggerGroupProperties repetitions =
			new TimelineTriggerGroupProperties( Repetitions);

		public const string RepetitionDelay = "RepetitionDelay";
		static TimelineTriggerGroupProperties repetitionDelay =
			new TimelineTriggerGroupProperties( RepetitionDelay);

		public const string Preload = "Preload";
		static TimelineTriggerGroupProperties preload =
			new TimelineTriggerGroupProperties( Preload);

		public const string PreloadFade = "PreloadFade";
		static TimelineTriggerGroupProperties preloadFade =
			new TimelineTriggerGroupProperties( PreloadFade);

		public const string PreloadDelayOut = "PreloadDelayOut";
		static TimelineTriggerGroupProperties preloadDelayOut =
			new TimelineTriggerGroupProperties( PreloadDelayOut);

		/// <summary>
		/// Private, so only this class creates group key instances; a new key needs its own
		/// constant and static field.
		/// </summary>
		TimelineTriggerGroupProperties(string key)
			: base(key)
		{
		}

		/// <summary>
		/// Uses the same base-routed string conversion as the trigger keys, here for
		/// TimelineTriggerGroupProperties.
		/// </summary>
		public static implicit operator string(TimelineTriggerGroupProperties a)
		{
			return (string)(PropertyId<TimelineTriggerGroupProperties>)a;
		}

		/// <summary>
		/// Downcasts after the base conversion from string; null stays null and a mismatched type
		/// throws InvalidCastException.
		/// </summary>
		public static implicit operator TimelineTriggerGroupProperties(string a)
		{
			return (TimelineTriggerGroupProperties)(PropertyId<TimelineTriggerGroupProperties>)a;
		}
	}
}
