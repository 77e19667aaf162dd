/*
 * Describes what happens to a target playback on autoload: load it, go it, or go to a given cue.
 * It is serialized as a data contract. Each non-default constructor sets Action together with the
 * fields that action needs.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AutoloadInformation : IExtensibleDataObject
    {
        private int playbackId;
        private AutoloadAction action;
        /// <summary>
        /// Defaults to -1. Only the Goto constructor or the setter assigns it, so Load and Go
        /// instances carry -1.
        /// </summary>
        private int gotoCueId = -1;

        #region Constructors

        public AutoloadInformation()
        {
        }

        /// <summary>
        /// goTarget chooses Go over Load; GotoCueId stays -1 for both.
        /// </summary>
        public AutoloadInformation(int targetPlaybackId, bool goTarget = false)
        {
            if (goTarget)
            {
                this.Action = AutoloadAction.Go;
            }
            else
            {
                this.Action = AutoloadAction.Load;
            }

            this.TargetPlaybackId = targetPlaybackId;
        }

        public AutoloadInformation(int targetPlaybackId, int targetCueId)
        {
            this.Action = AutoloadAction.Goto;
            this.TargetPlaybackId = targetPlaybackId;
            this.GotoCueId = targetCueId;
        }

        #endregion

        #region Data Members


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

        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        /// <summary>
        /// Load is 0, the enum default, so an instance made with the parameterless constructor has
        /// Action Load.
        /// </summary>
        public enum AutoloadAction : int
        {
            Load = 0,
            Goto = 1,
            Go = 2,
        }
    }
}
