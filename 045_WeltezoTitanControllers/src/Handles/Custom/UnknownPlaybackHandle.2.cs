/*
 * Placeholder playback handle for a playback id whose kind is unknown. It always sits in the
 * "Unassigned" group at page 0, index 0. The path gains ".Unknown Playback", and it saves under
 * its own "unknownPlaybackHandle" node name.
 */
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class UnknownPlaybackHandle : PlaybackHandle
    {
        private const string handleName = "Unknown Playback";
        public new const string XmlNodeName = "unknownPlaybackHandle";

        protected UnknownPlaybackHandle()
        {
        }

        public UnknownPlaybackHandle(int playbackId)
            : base("Unassigned", 0, 0, playbackId)
        {
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        /// <summary>
        /// Only cueId is used. The returned handle lands in "Unassigned" at page 0, index 0,
        /// whatever group, page and index are passed.
        /// </summary>
        public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
        {
            return new UnknownPlaybackHandle(cueId);
        }
    }
}
