using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Maps each exchange to its fixed point summary. Merging works per exchange, so summaries
    /// under the same key are combined rather than replaced.
    /// </summary>
    [DataContract]
    public class AcwExchangesFixedPoints : IMergable<AcwExchangesFixedPoints>, IEnumerable<KeyValuePair<AcwExchangeNameInformation, AcwExchangeFixedPointsSummary>>
    {
        [DataMember]
        private Dictionary<AcwExchangeNameInformation, AcwExchangeFixedPointsSummary> exchanges = new Dictionary<AcwExchangeNameInformation, AcwExchangeFixedPointsSummary>();

        /// <summary>
        /// Adds a cue setting control level and swatch colours to an exchange fixed point summary.
        /// </summary>
        public void AddExchangeCueValues(AcwExchangeNameInformation key, AcwExchangeMultiControlLevelKey controlLevels, int cueId, AcwColour swatchColour = null)
        {
            // The summary is created on first use, so a cue for an exchange not seen before is
            // never dropped.
            var summary = GetExchangeSummary(key);
            summary.AddCue(controlLevels, cueId, swatchColour);
        }

        /// <summary>
        /// Gets the fixed point summary for an exchange. If the exchange doesn't have one,
        /// a new summary is created and added to the collection.
        /// </summary>
        public AcwExchangeFixedPointsSummary GetExchangeSummary(AcwExchangeNameInformation key)
        {
            AcwExchangeFixedPointsSummary summary;
            // Even a plain lookup adds an empty entry for an unknown key, so reading through this
            // method can grow the collection.
            if (!exchanges.TryGetValue(key, out summary)) {
                summary = new AcwExchangeFixedPointsSummary();
                exchanges[key] = summary;
            }
            return summary;
        }

        /// <summary>
        /// Merges one fixed point points summaries with this one.
        /// </summary>
        public void MergeExchange(AcwExchangeNameInformation key, AcwExchangeFixedPointsSummary mergyThing)
        {
            AcwExchangeFixedPointsSummary summary;
            // A missing key gets a new empty summary, and the incoming one is merged into it; the
            // caller's summary object is not stored.
            if (!exchanges.TryGetValue(key, out summary)) {
                summary = new AcwExchangeFixedPointsSummary();
                exchanges[key] = summary;
            }
            summary.Merge(mergyThing);
        }

        /// <summary>
        /// Merges this fixed points summary with another one.
        /// </summary>
        public void Merge(AcwExchangesFixedPoints source)
        {
            foreach(var pair in source) {
                MergeExchange(pair.Key, pair.Value);
            }
        }

        public IEnumerator<KeyValuePair<AcwExchangeNameInformation, AcwExchangeFixedPointsSummary>> GetEnumerator()
        {
            // The dictionary's struct enumerator is boxed into the generic interface it
            // implements.
            return (IEnumerator<KeyValuePair<AcwExchangeNameInformation, AcwExchangeFixedPointsSummary>>) exchanges.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return exchanges.GetEnumerator();
        }
    }
}
