/*
 * Declares the track property keys (id, legend, enabled, locked, solo) in the same pattern: string
 * constants, a static instance per key, and implicit string conversions via PropertyId.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	[DataContract]
	public class TimelineTrackProperties : PropertyId<TimelineTrackProperties>
	{
		public const string Id = "Id";
		static TimelineTrackProperties id =
			new TimelineTrackProperties( Id );

		public const string Legend = "Legend";
		static TimelineTrackProperties legend =
			new TimelineTrackProperties( Legend );

		public const string Enabled = "Enabled";
		static TimelineTrackProperties enabled =
			new TimelineTrackProperties( Enabled );

		public const string Locked = "Locked";
		static TimelineTrackProperties locked =
			new TimelineTrackProperties( Locked );

		public const string Solo = "Solo";
		static TimelineTrackProperties solo =
			new TimelineTrackProperties( Solo );

		/// <summary>
		/// Private, so only this class creates track key instances.
		/// </summary>
		TimelineTrackProperties(string key)
			: base(key)
		{
		}

		public static implicit operator string(TimelineTrackProperties a)
		{
			return (string)(PropertyId<TimelineTrackProperties>)a;
		}

		/// <summary>
		/// Downcasts the base conversion's result; a mismatched type throws InvalidCastException.
		/// </summary>
		public static implicit operator TimelineTrackProperties(string a)
		{
			return (TimelineTrackProperties)(PropertyId<TimelineTrackProperties>)a;
		}
	}
}
