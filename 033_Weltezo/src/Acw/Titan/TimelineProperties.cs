/*
 * Declares the fixed set of timeline property keys. Each key is a public string constant plus a
 * static instance built from that constant. Implicit conversions let a key and its string stand in
 * for each other, routed through the PropertyId base.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// A class containing the properties related to timelines. These are properties
	/// that persist between ShowFile loads and that need to be properly stored in isf format.
	/// </summary>
	[DataContract]
	public class TimelineProperties : PropertyId<TimelineProperties>
	{
		public const string Id = "Id";
		static TimelineProperties id =
			new TimelineProperties( Id);

		public const string Legend = "Legend";
		static TimelineProperties legend =
			new TimelineProperties( Legend);

		public const string Icon = "IconId";
		static TimelineProperties icon =
			new TimelineProperties( Icon);

		public const string Halo = "Halo";
		static TimelineProperties halo =
			new TimelineProperties( Halo);

		// a UI Number to store for a given timeline
		public const string UserNumber = "UserNumber";
		static TimelineProperties userNumber =
			new TimelineProperties(UserNumber);

		public const string StartTime = "StartTime";
		static TimelineProperties startTime =
			new TimelineProperties( StartTime);

		public const string EndTime = "EndTime";
		static TimelineProperties endTime =
			new TimelineProperties( EndTime);

		public const string Stream = "Stream";
		static TimelineProperties stream =
			new TimelineProperties( Stream);

		public const string Loop = "Loop";
		static TimelineProperties loop =
			new TimelineProperties( Loop);

		public const string TimecodeId = "TimecodeId";
		static TimelineProperties timecodeId =
			new TimelineProperties( TimecodeId);

		public const string FaderLevel = "FaderLevel";
		static TimelineProperties faderLevel =
			new TimelineProperties( FaderLevel);

		public const string Enabled = "Enabled";
		static TimelineProperties enabled =
			new TimelineProperties( Enabled);

		public const string Preloaded = "Preloaded";
		static TimelineProperties preloaded =
			new TimelineProperties( Preloaded);

		public const string PreloadFade = "PreloadFade";
		static TimelineProperties preloadFade =
			new TimelineProperties( PreloadFade);

		public const string PreloadDelayOut = "PreloadDelayOut";
		static TimelineProperties preloadDelayOut =
			new TimelineProperties( PreloadDelayOut);

		public const string Offset = "Offset";
		static TimelineProperties offset =
			new TimelineProperties( Offset);

		/// <summary>
		/// Private, so only this class can create TimelineProperties instances; a new key needs
		/// both a constant and a static field here.
		/// </summary>
		TimelineProperties(string key)
			: base(key)
		{
		}

		/// <summary>
		/// Goes through the PropertyId&lt;TimelineProperties&gt; conversion to string, so any key
		/// converts wherever a string is expected.
		/// </summary>
		public static implicit operator string(TimelineProperties a)
		{
			return (string)(PropertyId<TimelineProperties>)a;
		}

		/// <summary>
		/// The base conversion produces a PropertyId, which is then downcast; a result of another
		/// derived type throws InvalidCastException, while null passes through as null.
		/// </summary>
		public static implicit operator TimelineProperties(string a)
		{
			return (TimelineProperties)(PropertyId<TimelineProperties>)a;
		}
	}
}
