/*
 * Describes an automatic action on a target playback, either loading it, going on it, or going to
 * one cue, as a serializable data contract. Each code-built instance gets its Action from the
 * constructor used, and only the Goto constructor sets GotoCueId.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AutoloadInformation : IExtensibleDataObject
    {
        int playbackId;
        AutoloadAction action;
        /// <summary>
        /// Starts at -1, so instances built with the bool constructor or the empty constructor keep
        /// -1 here.
        /// </summary>
        int gotoCueId = -1;

        public AutoloadInformation() { }

        /// <summary>
        /// goTarget picks the action: true gives Go and false gives Load, so (5, false) means load
        /// playback 5.
        /// </summary>
        public AutoloadInformation(int targetPlaybackId, bool goTarget)
        {
            if (goTarget)
            {
                Action = AutoloadAction.Go;
            }
            else
            {
                Action = AutoloadAction.Load;
            }
            TargetPlaybackId = targetPlaybackId;
        }

        /// <summary>
        /// This overload always means Goto, so (5, 12) means go to cue 12 on playback 5.
        /// </summary>
        public AutoloadInformation(int targetPlaybackId, int targetCueId)
        {
            Action = AutoloadAction.Goto;
            TargetPlaybackId = targetPlaybackId;
            GotoCueId = targetCueId;
        }

        [DataMember]
        public int TargetPlaybackId
        {
            get { return playbackId; }
            set { playbackId = value; }
        }

        [DataMember]
        public AutoloadAction Action
        {
            get { return action; }
            set { action = value; }
        }

        [DataMember]
        public int GotoCueId
        {
            get { return gotoCueId; }
            set { gotoCueId = value; }
        }

        public enum AutoloadAction
        {
            Load,
            Goto,
            Go,
        }

        /// <summary>
        /// Keeps unknown members from newer data so they are written back out on a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
