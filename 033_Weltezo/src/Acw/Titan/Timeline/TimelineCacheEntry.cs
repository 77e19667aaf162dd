/*
 * Holds one scheduled timeline event for a playback cue (its time, action type, fade and delay
 * timing, level and cue mode) and is serialized through DataContract. Fade and delay come from the
 * serialized values unless a control override with a value is set, and TimeWithDelay adds the
 * resulting delay to Time. Clone copies only the serialized fields. The nested comparer orders
 * entries by time, then by action type, ranking actions in a fixed order when two entries belong
 * to different cues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline
{
	[DataContract]
	public class TimelineCacheEntry
	{
		public TimelineCacheEntry()
		{
			// Starting with no cue mode means IsXFade returns false for non-dimmers until a mode
			// is assigned.
			CueMode = AcwCueMode.None;
		}

		[DataMember]
		public TimeSpan Time { get; set; }

		/// <summary>
		/// Uses the effective delay, so an override applies here too: Time 2s with delay 500ms
		/// gives 2.5s.
		/// </summary>
		public TimeSpan TimeWithDelay 
        {
            get 
            {
                return Time + CalculatedDelayTime;
            }
        }

		[DataMember]
		public int PlaybackId { get; set; }

		[DataMember]
		public int CueId { get; set; }

		[DataMember]
		public TimelineControlActionType ActionType { get; set; }

		/// <summary>
		/// The getter is private, so outside this class the value is read only through
		/// CalculatedFadeTime.
		/// </summary>
		[DataMember]
		public TimeSpan FadeTime { private get; set; }

		[DataMember]
		public TimeSpan DelayTime { private get; set; }

		[DataMember]
		public float FixtureOverlap { get; set; }

		[DataMember]
		public int FixtureOverlapCount { get; set; }

        /// <summary>
        /// These overrides are not data members, so they are neither serialized nor copied by
        /// Clone.
        /// </summary>
        public AcwTimeSpan ControlFadeTime { private get; set; }
        public AcwTimeSpan ControlDelayTime { private get; set; }

        public TimeSpan CalculatedFadeTime
        {
            get
            {
                // An override holding 1s wins over a FadeTime of 3s; without a value, FadeTime is
                // used.
                if (!ControlFadeTime.HasValue)
                {
                    return FadeTime;
                }
                else
                {
                    return ControlFadeTime.TimeValue;
                }
            }
        }

        public TimeSpan CalculatedDelayTime
        {
            get
            {
                if (!ControlDelayTime.HasValue)
                {
                    return DelayTime;
                }
                else
                {
                    return ControlDelayTime.TimeValue;
                }
            }
        }

		[DataMember]
		public double Level { get; set; }

		[DataMember]
		public AcwCueMode CueMode { get; set; }

        /// <summary>
        /// Any dimmer always cross-fades; other channels do so only in Mode2 or Mode3.
        /// </summary>
        public bool IsXFade(bool isDimmer)
        {
            if (isDimmer)
            {
                return true;
            }
            if (CueMode == AcwCueMode.Mode2 || CueMode == AcwCueMode.Mode3)
            {
                return true;
            }

            return false;
        }

		[DataMember]
		public int TimelineTrackId { get; set; }


		/// <summary>
		/// A null source throws on the first field access.
		/// </summary>
		public static TimelineCacheEntry Clone(TimelineCacheEntry source)
		{
			return new TimelineCacheEntry
			{

				Time = source.Time,
				ActionType = source.ActionType,
				CueId = source.CueId,
				DelayTime = source.DelayTime,
				FadeTime = source.FadeTime,
				Level = source.Level,
				PlaybackId = source.PlaybackId,
				TimelineTrackId = source.TimelineTrackId,
				CueMode = source.CueMode,
			   FixtureOverlap = source.FixtureOverlap,
			   FixtureOverlapCount = source.FixtureOverlapCount,

			};
		}


		public class TimelineCacheEntryComparer : IComparer<TimelineCacheEntry>
		{
			/// <summary>
			/// The constructor is private, so all sorting shares the single Instance.
			/// </summary>
			private TimelineCacheEntryComparer()
			{
			}

			public static TimelineCacheEntryComparer Instance
			{
				get { return instance; }
			}

			public int Compare(TimelineCacheEntry a, TimelineCacheEntry b)
			{
				// Null entries sort before any non-null entry, and two nulls are equal.
				if (a == null)
				{
					if (b == null)
					{
						return 0;
					}
					else
					{
						return -1;
					}
				}

				if (b == null)
				{
					return 1;
				}

				if (a.Time > b.Time)
				{
					return 1;
				}
				else if (a.Time < b.Time)
				{
					return -1;
				}

				// Entries at the same time are ordered by their actions.
				return CompareActions(a, b);
			}

			private int CompareActions(TimelineCacheEntry a, TimelineCacheEntry b)
			{
				int aActionVal = (int)a.ActionType;
				int bActionVal = (int)b.ActionType;

				// Within one cue the raw enum values are compared. Across cues the ranking
				// applies: cue 1 FadingOut (0) sorts before cue 2 InitialValues (2) at the same
				// time.
				if (a.CueId != b.CueId)
				{
					// Simultaneous events need to be sorted in a certain order...

					// When transitioning directly from one cue to another we 
					// need to 'FadingOut' the last playback cue before adding
					// it's final values from 'InitialValues' of the next cue.
					aActionVal = GetActionValueForDifferentPlaybacks(a.ActionType);
					bActionVal = GetActionValueForDifferentPlaybacks(b.ActionType);
				}


				if (aActionVal > bActionVal)
				{
					return 1;
				}
				else if (aActionVal < bActionVal)
				{
					return -1;
				}

				return 0;
			}
			private int GetActionValueForDifferentPlaybacks(TimelineControlActionType action)
			{
				switch (action)
				{

					case TimelineControlActionType.FadingOut:
					case TimelineControlActionType.ReleaseFadingOut:
						{
							return 0;
						}

					case TimelineControlActionType.Finished:
					case TimelineControlActionType.FinishedActive:
					{
							return 1;
						}
					case TimelineControlActionType.InitialValues:
						{
							return 2;
						}
					case TimelineControlActionType.PreloadFadingIn:
						{
							return 3;
						}
					case TimelineControlActionType.FadingInPlayback:
					case TimelineControlActionType.FadingInCue:
						{
							return 4;
						}
					case TimelineControlActionType.Active:
						{
							return 5;
						}
				}

				// Any other action type throws, but only when the two entries' CueIds differ.
				throw new NotImplementedException("Failed to get timeline cache action comparison. Unknown action type");
			}

			private static TimelineCacheEntryComparer instance = new TimelineCacheEntryComparer();
		}
	}
}
