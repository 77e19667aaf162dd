/*
 * Represents a stepped playback handle for a cue list. It can be built from a group name and page,
 * from a HandleGroup, or from a saved XML node, and every constructor forwards to the base class.
 * The handle narrows the base state info to CueListStateInfo, adds "CueList" to the base handle
 * path and reports "cueListHandle" for XML.
 */
using System.Xml;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class CueListHandle : SteppedPlaybackHandle
    {
        private const string handleName = "CueList";
		public const string XmlNodeName = "cueListHandle";
        
        protected CueListHandle()
        {
        }

        /// <summary>
        /// Create a cue list handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        /// <param name="cueId"></param>
        public CueListHandle(string group, int page, int index, int cueId)
            : base(group, page, index, cueId)
        {
        }

		/// <summary>
		/// Create a cue list handle
		/// </summary>
		/// <param name="group"></param>
		/// <param name="index"></param>
		/// <param name="cueId"></param>
		public CueListHandle(HandleGroup group, int index, int cueId)
			: base(group, index, cueId)
		{
		}

        /// <summary>
        /// Passes the controller and node to the base constructor unchanged, so all XML reading
        /// happens there.
        /// </summary>
        public CueListHandle(HandleController handleController, System.Xml.XmlNode node)
            : base(handleController, node)
        {
        }

        /// <summary>
        /// Returns a CueListHandle so that a matching handle created at another group, page, index
        /// or cue stays a cue list handle.
        /// </summary>
        public override PlaybackHandle NewMatchingPlaybackHandle(
            string group,
            int page,
            int index,
            int cueId)
        {
            return new CueListHandle(group, page, index, cueId);
        }

        /// <summary>
        /// The as cast yields null when the base Info holds a different state info type, so callers
        /// must check for null.
        /// </summary>
        public CueListStateInfo Info
        {
            get
            {
                return base.Info as CueListStateInfo;
            }
        }
        public override string HandleName
        {
            get
            {
                return handleName;
            }
        }

        /// <summary>
        /// Adds a dot and then the handle name, so a base path P becomes P.CueList.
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
				return CueListHandle.XmlNodeName;
            }
        }
    }
}
