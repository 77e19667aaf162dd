using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Handles
{
    /// <summary>
    /// Paging state for a handle group. PageLegend maps page index to legend, may skip pages, and
    /// is null if not sent.
    /// </summary>
    [DataContract()]
    public class AcwHandleGroupInformation
    {
        /// <summary>
        /// Gets or sets the identifier for AcwHandle group
        /// </summary>
        [DataMember()]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the current page index
        /// </summary>
        [DataMember()]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Gets or sets the legend of associated page indices
        /// </summary>
        [DataMember()]
        public Dictionary<int, string> PageLegend { get; set; }
    }
}
