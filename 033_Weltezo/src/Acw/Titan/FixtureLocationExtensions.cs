/*
 * Compares collections of fixture locations by matching Id. Each overload reduces to the
 * dictionary-and-sequence form, which also backs FullComparer's check of nested maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities.EqualityHelper;

namespace Weltezo.Acw.Titan
{
    public static class FixtureLocationExtensions
    {
	    /// <summary>
	    /// Each inner item must exist in outer under its Id and must match under comparer; equal
	    /// counts then stand in for a full match. Example: an inner sequence holding Id 1 twice,
	    /// against an outer map with Ids 1 and 2, returns true.
	    /// </summary>
	    public static bool AreEqual(this IDictionary<int, FixtureLocation> outer, IEnumerable<FixtureLocation> inner, IEqualityComparer<FixtureLocation> comparer)
	    {
		    int count = 0;
		    foreach (var location in inner)
		    {
			    FixtureLocation value;
			    if (!outer.TryGetValue(location.Id, out value))
				    return false;

			    if (!comparer.Equals(value, location))
				    return false;

			    count++;
		    }

		    return count == outer.Count;
	    }
	    public static bool AreEqual(this IDictionary<int, FixtureLocation> outer, IDictionary<int, FixtureLocation> inner, IEqualityComparer<FixtureLocation> comparer)
	    {
		    return AreEqual(outer, inner.Values, comparer);
	    }

        public static bool AreEqual(this IEnumerable<FixtureLocation> outer, IEnumerable<FixtureLocation> inner, IEqualityComparer<FixtureLocation> comparer)
	    {
		    // ToDictionary throws ArgumentException when outer holds a repeated Id.
		    return AreEqual(outer.ToDictionary(loc => loc.Id), inner, comparer);
	    }

    }
}
