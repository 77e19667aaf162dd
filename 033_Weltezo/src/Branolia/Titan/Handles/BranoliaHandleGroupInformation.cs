using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Branolia.Ai.Metadata;

namespace Weltezo.Branolia.Titan.Handles
{
    /// <summary>
    /// Paging state for a handle group. PageLegend maps page index to legend, may skip pages, and
    /// is null if not sent.
    /// </summary>
    [DataContract()]
    public class BranoliaHandleGroupInformation
    {
        /// <summary>
        /// Gets or sets the identifier for BranoliaHandle group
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
