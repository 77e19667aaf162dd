/*
 * Handle for a playback view filter, whose filter id is the store id held by the base handle. Its
 * description is the filter's legend, read through the typed PlaybackViewFilterStateInfo, and is
 * empty when the info or the filter is missing. Its name, path segment and XML node name are fixed
 * strings.
 */
using System;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.ToString;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PlaybackViewFilterHandle : GenericEntityHandle
    {
        private const string handleName = "PlaybackViewFilter";
        public const string XmlNodeName = "PlaybackViewFilterHandle";

        protected PlaybackViewFilterHandle()
        {
        }

        public PlaybackViewFilterHandle(int filterId)
            : base(filterId)
        {
        }

        public PlaybackViewFilterHandle(int filterId, String group, int page, int index)
            : base(filterId, group, page, index)
        {
        }

        public override string GetDescription(bool shortLegend)
        {
            string description = string.Empty;
            if (Info != null)
            {
                PlaybackViewFilter filter = Info.Info as PlaybackViewFilter;
                if (filter != null)
                {
                    description = filter.Legend;
                }
            }
            return description;
        }

        /// <summary>
        /// Hides the base Info with a typed view; it is null when the base info is another type.
        /// </summary>
        public Info.PlaybackViewFilterStateInfo Info
        {
            get { return base.Info as PlaybackViewFilterStateInfo; }
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        /// <summary>
        /// The fixed name is appended to the base path, for example base path "A" gives
        /// "A.PlaybackViewFilter".
        /// </summary>
        protected override string BuildHandlePath()
        {
            return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public Int32 FilterId
        {
            get { return this.TitanId; }
        }
    }
}
