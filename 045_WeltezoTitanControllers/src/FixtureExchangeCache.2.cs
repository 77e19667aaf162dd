using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Online;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Used to store collection of converted show exchange data
    /// </summary>
    /// <remarks>
    /// Intended to be placed into a cache and updated as the show exchange is modified, 
    /// rather than queried every time it is needed.
    /// </remarks>
    public class FixtureExchangeCache
    {
        public FixtureExchangeCache()
            : base()
        {
        }

        /// <summary>
        /// Keyed by the exchange's name information, so there is at most one cached exchange per
        /// key.
        /// </summary>
        private Dictionary<AcwExchangeNameInformation, FixtureExchange> Exchanges
            = new Dictionary<AcwExchangeNameInformation, FixtureExchange>();

        private FixtureController Fixtures;

        public void SetFixtureController(FixtureController fixController)
        {
            Fixtures = fixController;
        }

        public void AddToCache(List<AcwFixtureExchangeInformation> exchangeInfo)
        {
            foreach (AcwFixtureExchangeInformation exch in exchangeInfo)
            {
                if (exch != null)
                {
                    // Null entries are skipped. Existing keys are replaced in place, not
                    // duplicated.
                    OverwriteCache(exch, false);
                }
            }
        }

        public void OverwriteCache(AcwFixtureExchangeInformation info, bool obvolinDefault)
        {
            FixtureExchange cachedExchange = null;
            // On a hit only the wrapped data is swapped, so anyone holding the FixtureExchange
            // sees the update. obvolinDefault is not read here.
            if (Exchanges.TryGetValue(info.NameInformation, out cachedExchange))
            {
                // update existing 
                cachedExchange.Exchange = info;
            }
            else
            {
                // not in cache so add it.
                cachedExchange = new FixtureExchange();
                cachedExchange.Exchange = info;
                // Set the controller before new exchanges are cached. Exchanges added earlier keep
                // the controller that was set when they were added.
                cachedExchange.SetFixtureController(Fixtures);
                Exchanges.Add(info.NameInformation, cachedExchange);
            }

        }

        public List<AcwFixtureExchangeInformation> GetExchangesFromDestinationFixture(string destName)
        {
            List<AcwFixtureExchangeInformation> result = new List<AcwFixtureExchangeInformation>();

            foreach (KeyValuePair<AcwExchangeNameInformation, FixtureExchange> entry in Exchanges)
            {
                // Model names are compared ignoring case.
                if(string.Equals(entry.Key.Destination.Model, destName, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(entry.Value.Exchange);
                }
            }

            return result;
        }

        internal FixtureExchange GetExchange(string sourceName, string destinationName)
        {
            // This is a linear search ignoring case. It returns the first match in dictionary
            // order, or null.
            return Exchanges.Values.FirstOrDefault((e) => string.Equals(e.NameInformation.SourceName, sourceName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.NameInformation.DestinationName, destinationName, StringComparison.OrdinalIgnoreCase));
        }

        internal FixtureExchange GetExchange(AcwExchangeNameInformation key)
        {
            FixtureExchange result = null;

            // A null key returns null rather than throwing from TryGetValue.
            if (key != null && Exchanges.TryGetValue(key, out result))
            {
                return result;
            }

            return null;
        }

        public void ClearCache()
        {
            Exchanges.Clear();
        }
    }
}
