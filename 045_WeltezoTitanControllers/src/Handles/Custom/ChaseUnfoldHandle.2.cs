/*
 * Represents a playback step handle for an unfolded chase cue. Instances can be created from a
 * group name and page or from a HandleGroup, and both pass straight to the base constructor. The
 * handle narrows the base state info to UnfoldedChaseStepStateInfo, adds "UnfoldChaseCue" to the
 * base handle path and reports "unfoldHandle" as its XML node name.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ChaseUnfoldHandle : UnfoldedPlaybackStepHandle, IUnfoldHandle
    {
        private const string handleName = "UnfoldChaseCue";
		public const string XmlNodeName = "unfoldHandle";
        
        /// <summary>
        /// Protected parameterless constructor lets derived types create an instance without a
        /// group, page, index or cue ID.
        /// </summary>
        protected ChaseUnfoldHandle()
        {
        }

        /// <summary>
        /// Create an unfold handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        /// <param name="cueId"></param>
        public ChaseUnfoldHandle(string group, int page, int index, int cueId)
            : base(group, page, index, cueId)
        {
        }

		/// <summary>
		/// Create an unfold handle
		/// </summary>
		/// <param name="group"></param>
		/// <param name="index"></param>
		/// <param name="cueId"></param>
		public ChaseUnfoldHandle(HandleGroup group, int index, int cueId)
			: base(group, index, cueId)
		{
		}

        /// <summary>
        /// The as cast returns null rather than throwing when the base Info is not an
        /// UnfoldedChaseStepStateInfo.
        /// </summary>
        public UnfoldedChaseStepStateInfo Info
        {
            get
            {
                return base.Info as UnfoldedChaseStepStateInfo;
            }
        }

        /// <summary>
        /// Returns a ChaseUnfoldHandle rather than a plain playback handle, so a handle made to
        /// match this one at a new location keeps the chase-unfold type.
        /// </summary>
        public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
        {
            return new ChaseUnfoldHandle(group, page, index, cueId);
        }

        public override string HandleName
        {
            get
            {
                return handleName;
            }
        }

        /// <summary>
        /// Appends the handle name after a dot, so a base path P becomes P.UnfoldChaseCue.
        /// </summary>
        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        // IXMLNode members

        public override string VirtualXmlNodeName
        {
            get
            {
				return ChaseUnfoldHandle.XmlNodeName;
            }
        }
    }
}
