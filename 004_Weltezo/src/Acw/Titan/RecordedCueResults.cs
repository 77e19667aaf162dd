using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Aggregated results of the fixtures and cues from recording.
    /// </summary>
    [DataContract()]
    public class RecordedCueResults : IMergable<RecordedCueResults>
    {
        /// <summary>
        /// Sets start empty; Merge then turns them into lazy unions.
        /// </summary>
        public RecordedCueResults()
        {
            RecordedFixtures = new HashSet<int>();
            CuesContainingPalette = new HashSet<int>();
        }

        /// <summary>
        /// Union is deferred and drops duplicates, so merging {1,2} with {2,3} yields 1,2,3 once
        /// enumerated. Each merge wraps the last, so long merge chains build deep query chains
        /// until enumerated.
        /// </summary>
        public void Merge(RecordedCueResults source)
        {
            // Only the source is null checked; a null set on this instance makes Union throw.
            if (source.RecordedFixtures != null)
            {
                RecordedFixtures = RecordedFixtures.Union(source.RecordedFixtures);
            }

            if (source.CuesContainingPalette != null)
            {
                CuesContainingPalette = CuesContainingPalette.Union(source.CuesContainingPalette);
            }
        }

        /// <summary>
        /// Gets or sets the resolved fixtures which were recorded.
        /// </summary>
        /// <value>The recorded fixtures.</value>
        [DataMember()]
        public IEnumerable<int> RecordedFixtures { get; set; }

        /// <summary>
        /// Gets or sets the resolved cues which contained a palette.
        /// </summary>
        /// <value>The cues containing palette.</value>
        [DataMember()]
        public IEnumerable<int> CuesContainingPalette { get; set; }
    }
}
