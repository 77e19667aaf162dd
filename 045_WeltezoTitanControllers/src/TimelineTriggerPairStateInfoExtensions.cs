/*
 * Turns trigger-group state into AcwTimelineTrackTriggerPair values, each a track id paired with a
 * trigger id, that mark a group's start or end trigger. For a playback group, the start is its
 * GotoCue trigger and the end is its ReleasePlayback trigger. For WaitForGo, the start is the
 * group's own TitanId, because that group is a single trigger. Every other case uses trigger id 0.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.Controllers
{
    public static class TimelineTriggerPairStateInfoExtensions
    {
        public static AcwTimelineTrackTriggerPair ToTriggerPair(this TimelineTriggerGroupStateInfo info)
        {
            switch (info.TriggerGroupType)
            {
                case TimelineTriggerTypes.Playback:
                    return new AcwTimelineTrackTriggerPair(
                            info.TrackId,
                            info.GetTriggerWithCommand(AcwEngineQueueCommands.GotoCue, true).Id
                    );
                case TimelineTriggerTypes.WaitForGo:
                    return new AcwTimelineTrackTriggerPair(
                        info.TrackId,
                        info.TitanId
                    );
                default:
                    return new AcwTimelineTrackTriggerPair(
                    info.TrackId,
                    0
                );
            }
        }

        /// <summary>
        /// Lazily maps each item with ToTriggerPair, so a group's pair is built only when the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<AcwTimelineTrackTriggerPair> ToTiggerPairs<T>(this IEnumerable<T> source)
            where T : TimelineTriggerGroupStateInfo
        {
            return source.Select(ToTriggerPair);
        }

        /// <summary>
        /// Only playback groups have a distinct end trigger; every other type, including WaitForGo,
        /// pairs its track with trigger id 0.
        /// </summary>
        public static AcwTimelineTrackTriggerPair ToEndTriggerPair(this TimelineTriggerGroupStateInfo info)
        {
            switch (info.TriggerGroupType)
            {
                case TimelineTriggerTypes.Playback:
                    return new AcwTimelineTrackTriggerPair(
                            info.TrackId,
                            info.GetTriggerWithCommand(AcwEngineQueueCommands.ReleasePlayback, false).Id
                    );
                default:
                    return new AcwTimelineTrackTriggerPair(
                    info.TrackId,
                    0
                );
            }
        }
    }
}
