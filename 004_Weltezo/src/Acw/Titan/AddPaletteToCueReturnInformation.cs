/*
 * Collects the outcome of adding a palette to a cue, and lets partial outcomes be combined through
 * IMergable. The constructor starts every collection empty, so Merge can be called at once.
 */
using Weltezo.Acw;
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class AddPaletteToCueReturnInformation
        : IMergable<AddPaletteToCueReturnInformation>
    {
        public AddPaletteToCueReturnInformation()
        {
            Fixtures = new HashSet<int>();
            CellsAppliedTo = new Dictionary<int, List<int>>();
            NewShapeFixtures = new Dictionary<int, List<int>>();
        }

        /// <summary>
        /// Fixtures is a set, so repeated ids collapse. Both dictionaries use Add, which throws
        /// ArgumentException if the source holds a key this result already has, and their List
        /// values are shared with the source rather than copied.
        /// </summary>
        public void Merge(AddPaletteToCueReturnInformation source)
        {
            this.Fixtures.UnionWith(source.Fixtures);
            foreach (KeyValuePair<int, List<int>> kv in source.CellsAppliedTo)
            {
                CellsAppliedTo.Add(kv.Key, kv.Value);
            }

            foreach (KeyValuePair<int, List<int>> kv in source.NewShapeFixtures)
            {
                NewShapeFixtures.Add(kv.Key, kv.Value);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public HashSet<int> Fixtures { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, List<int>> CellsAppliedTo { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, List<int>> NewShapeFixtures { get; set; }
    }
}
