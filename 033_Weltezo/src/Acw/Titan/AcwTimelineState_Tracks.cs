/*
 * Two small serializable value types pair a track id with either a trigger group id or a trigger
 * id, so one value can name an item on a particular track. Both structs have the same shape: a
 * constructor sets the two ids, and ToString prints them as "(track, other)". Every equality path
 * (the object override, IEquatable, == and !=) ends in one static Equals that compares both ids
 * through EqualityHelper. GetHashCode combines the same two ids. Only the trigger pair has Create,
 * which fans one track id out over many trigger ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.General.Utilities.EqualityHelper;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// A simple struct to contain both a trackId and triggerGroupId
	/// </summary>
	[DataContract]
	public struct AcwTimelineTrackTriggerGroupPair
		: System.IEquatable<AcwTimelineTrackTriggerGroupPair>
	{
		[DataMember]
		public int TrackId { get; set; }

		[DataMember]
		public int TriggerGroupId { get; set; }

		public AcwTimelineTrackTriggerGroupPair(
			int trackId,
			int triggerGroupId
		)
		{
			// Assigning default first meets the struct rule that all fields be definitely assigned
			// before the auto-property setters below can be called on this.
			this = default(AcwTimelineTrackTriggerGroupPair);
			this.TrackId = trackId;
			this.TriggerGroupId = triggerGroupId;
		}

		public override string ToString()
		{
			return string.Format(
				"({0}, {1})",
				this.TrackId,
				this.TriggerGroupId
			);
		}

		#region Equality members

		public override bool Equals(object obj)
		{
			return EqualityHelper.Equals(
				this,
				obj,
				(a, b) =>
					a.TrackId == b.TrackId &&
					a.TriggerGroupId == b.TriggerGroupId
			);
		}

		public static bool Equals(
			AcwTimelineTrackTriggerGroupPair a,
			AcwTimelineTrackTriggerGroupPair b
		)
		{
			return EqualityHelper.Equals(
				a,
				b,
				(x, y) =>
					x.TrackId == y.TrackId &&
					x.TriggerGroupId == y.TriggerGroupId
			);
		}

		public bool Equals(AcwTimelineTrackTriggerGroupPair other)
		{
			// Overload resolution picks the static two-pair Equals here rather than object.Equals,
			// so every typed comparison path shares that one rule.
			return Equals(this, other);
		}

		public override int GetHashCode()
		{
			// Hashes the same two ids that equality compares, which keeps hashing consistent with
			// Equals when pairs are used as dictionary or set keys.
			return EqualityHelper.GetHashCode(
				this,
				a => EqualityHelper.CombineHashCodes(
					a.TrackId,
					a.TriggerGroupId
				)
			);
		}

		public static bool operator ==(
			AcwTimelineTrackTriggerGroupPair a,
			AcwTimelineTrackTriggerGroupPair b
		)
		{
			return Equals(a, b);
		}

		public static bool operator !=(
			AcwTimelineTrackTriggerGroupPair a,
			AcwTimelineTrackTriggerGroupPair b
		)
		{
			return !Equals(a, b);
		}

		#endregion
	}

	/// <summary>
	/// A simple struct to contain both a trackId and triggerId
	/// </summary>
	[DataContract]
	public struct AcwTimelineTrackTriggerPair
		: System.IEquatable<AcwTimelineTrackTriggerPair>
	{
		[DataMember]
		public int TrackId { get; set; }

		[DataMember]
		public int TriggerId { get; set; }

		public AcwTimelineTrackTriggerPair(
			int trackId,
			int triggerId
		)
		{
			this = default(AcwTimelineTrackTriggerPair);
			this.TrackId = trackId;
			this.TriggerId = triggerId;
		}

		public override string ToString()
		{
			return string.Format(
				"({0}, {1})",
				this.TrackId,
				this.TriggerId
			);
		}

		/// <summary>
		/// The result is deferred, so each enumeration re-reads triggerIds; for example trackId 3
		/// with triggerIds {5, 7} yields (3, 5) then (3, 7), and an empty sequence yields nothing.
		/// </summary>
		public static IEnumerable<AcwTimelineTrackTriggerPair> Create(
			int trackId,
			IEnumerable<int> triggerIds
		)
		{
			return 
				triggerIds
					.Select(t => new AcwTimelineTrackTriggerPair(trackId, t));
		}

		#region Equality members

		public override bool Equals(object obj)
		{
			return EqualityHelper.Equals(
				this,
				obj,
				(a, b) =>
					a.TrackId == b.TrackId &&
					a.TriggerId == b.TriggerId
			);
		}

		public static bool Equals(
			AcwTimelineTrackTriggerPair a,
			AcwTimelineTrackTriggerPair b
		)
		{
			return EqualityHelper.Equals(
				a,
				b,
				(x, y) =>
					x.TrackId == y.TrackId &&
					x.TriggerId == y.TriggerId
			);
		}

		public bool Equals(AcwTimelineTrackTriggerPair other)
		{
			return Equals(this, other);
		}

		public override int GetHashCode()
		{
			return EqualityHelper.GetHashCode(
				this,
				a => EqualityHelper.CombineHashCodes(
					a.TrackId,
					a.TriggerId
				)
			);
		}

		public static bool operator ==(
			AcwTimelineTrackTriggerPair a,
			AcwTimelineTrackTriggerPair b
		)
		{
			return Equals(a, b);
		}

		public static bool operator !=(
			AcwTimelineTrackTriggerPair a,
			AcwTimelineTrackTriggerPair b
		)
		{
			return !Equals(a, b);
		}

		#endregion
	}
}
