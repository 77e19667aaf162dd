/*
 * Keeps FixtureExchange wrappers keyed by exchange name information, so exchange data from the
 * server can be added, overwritten and looked up. SetFixtureController should be called before
 * entries are added, because each new wrapper receives the controller that is set at the moment it
 * is created. Lookups work by exact key, by source and destination name, or by destination model.
 */
using Weltezo.Acw.Titan.Entities;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
    using Weltezo.Acw.Titan;

    public class FixtureExchangeCache
    {
        private FixtureController Fixtures;
        /// <summary>
        /// Key matching relies on the equality and hashing of AcwExchangeNameInformation.
        /// </summary>
        private Dictionary<AcwExchangeNameInformation, FixtureExchange> Exchanges = new Dictionary<AcwExchangeNameInformation, FixtureExchange>();

        public FixtureExchangeCache()
        {
        }

        public void SetFixtureController(FixtureController fixController)
        {
            Fixtures = fixController;
        }

        /// <summary>
        /// Null entries in the list are skipped; each remaining entry is stored or replaced through
        /// OverwriteCache.
        /// </summary>
        public void AddToCache(List<AcwFixtureExchangeInformation> exchangeInfo)
        {
            foreach (var info in exchangeInfo)
            {
                if (info != null)
                {
                    OverwriteCache(info, false);
                }
            }
        }

        public void OverwriteCache(AcwFixtureExchangeInformation info, bool obvolinDefault)
        {
            // search for the exchange name in the list of know keys
            FixtureExchange exchange = null;
            // An existing wrapper keeps its current controller and only has its exchange data
            // swapped.
            if (Exchanges.TryGetValue(info.NameInformation, out exchange))
            {
                // replace it if it already exists in the dictionary
                exchange.Exchange = info;
            }
            else
            {
                // if it dosen't exist, create a new exchange and put it in the dictionary
                exchange = new FixtureExchange();
                exchange.Exchange = info;
                exchange.SetFixtureController(Fixtures);
                Exchanges.Add(info.NameInformation, exchange);
            }
        }

        public List<AcwFixtureExchangeInformation> GetExchangesFromDestinationFixture(String destName)
        {
            List<AcwFixtureExchangeInformation> valList = new List<AcwFixtureExchangeInformation>();
            foreach (var item in Exchanges)
            {
                // Compares the destination model without regard to case and returns every match.
                if (String.Equals(item.Key.Destination.Model, destName, StringComparison.OrdinalIgnoreCase))
                {
                    valList.Add(item.Value.Exchange);
                }
            }

            return valList;
        }

        internal FixtureExchange GetExchange(string sourceName, string destinationName)
        {
            // Linear scan that returns the first exchange whose source and destination names both
            // match without regard to case, or null when none match.
            return Exchanges.Values.FirstOrDefault(e => string.Equals(e.NameInformation.SourceName, sourceName, StringComparison.OrdinalIgnoreCase)
                                                     && string.Equals(e.NameInformation.DestinationName, destinationName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Searches the Exchanges for a FixtureExchangeInformation with the corresponding Key.
        /// </summary>
        internal FixtureExchange GetExchange(AcwExchangeNameInformation key)
        {
            FixtureExchange exchange = null;

            // A null key returns null instead of being passed to the dictionary.
            if (key != null && Exchanges.TryGetValue(key, out exchange))
            {
                return exchange;
            }
            return null;
        }

        public void ClearCache()
        {
            // Removes every exchange, but the controller set earlier is kept for entries added
            // afterwards.
            Exchanges.Clear();
        }
    }
}
