using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Holds a summary of all fixed points which make up a set of control levels for example
/// setting Control 1 to 50% and Control 4 to 45% gives the fixed point representation:
/// 1@50% 4@45% - this object can map that to a list of cues which would be played to
/// create the required look, it can also be used to create a list of swatch cue colours.
/// </summary>
[DataContract]
public class AcwExchangeFixedPointsSummary : IEnumerable<KeyValuePair<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences>>
{
	/// <summary>
	/// The map is keyed by value, so two separately built keys with the same levels share one
	/// entry.
	/// </summary>
	[DataMember]
	Dictionary<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences> map = new Dictionary<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences>();

	/// <summary>
	/// The swatch colour is only set when a key is first added; later calls never replace it, even
	/// if they pass a different colour.
	/// </summary>
	public void AddCue(AcwExchangeMultiControlLevelKey controlLevels, int cueId, AcwColour swatchColour = null)
	{
		AcwExchangeControlLevelCueReferences cueReferences;
		if (!map.TryGetValue(controlLevels, out cueReferences))
		{
			cueReferences = new AcwExchangeControlLevelCueReferences { Swatch = swatchColour };
			map[controlLevels] = cueReferences;
		}
		cueReferences.Add(cueId);
	}

	/// <summary>
	/// A key not yet in the map gets an empty set with no swatch. Adding the same cue ids again
	/// changes nothing.
	/// </summary>
	public void AddCues(AcwExchangeMultiControlLevelKey controlLevels, IEnumerable<int> cueIds)
	{
		AcwExchangeControlLevelCueReferences cueReferences;
		if (!map.TryGetValue(controlLevels, out cueReferences))
		{
			cueReferences = new AcwExchangeControlLevelCueReferences();
			map[controlLevels] = cueReferences;
		}
		cueReferences.UnionWith(cueIds);
	}

	/// <summary>
	/// Only the cue ids are merged. The source's swatch colours are not copied, even for new keys.
	/// </summary>
	public void Merge(AcwExchangeFixedPointsSummary source)
	{
		foreach (var kvp in source)
		{
			AddCues(kvp.Key, kvp.Value);
		}
	}

	/// <summary>
	/// Returns an enumerator that iterates through the collection.
	/// </summary>
	/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
	public IEnumerator<KeyValuePair<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences>> GetEnumerator()
	{
		return ((IEnumerable<KeyValuePair<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences>>)map).GetEnumerator();
	}


	#region IEnumerable implementation

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return ((System.Collections.IEnumerable)map).GetEnumerator();
	}

	#endregion

	#region AcwExchangeMultiControlLevelKey collection

	/// <summary>
	/// Gets the number of fixed points in this collection.
	/// </summary>
	/// <value>The count of fixed points.</value>
	public int Count
	{
		get { return map.Count; }
	}

	/// <summary>
	/// Gets all the fixed point references which are present for the specified set of controls.
	/// This will only return fixed points which define exactly the specified controls.
	/// </summary>
	/// <remarks>
	/// If this object has the fixed points 1@50%, 2@45%, 2@50% and 1@50% 2@50% then
	/// getting (1, 2) will return only 1@50% 2@50%.
	/// </remarks>
	/// <returns>The fixed point references.</returns>
	/// <param name="controlIds">Control identifiers.</param>
	public IEnumerable<KeyValuePair<AcwExchangeMultiControlLevelKey, AcwExchangeControlLevelCueReferences>> GetControlReferences(IEnumerable<int> controlIds)
	{
		// The ids are sorted to match the key order that MatchesControls depends on. For example,
		// (2, 1) becomes [1, 2].
		var sortedIds = controlIds.OrderBy(i => i).ToList();
		foreach (var pair in map)
		{
			if (pair.Key.MatchesControls(sortedIds))
			{
				yield return pair;
			}
		}
	}
	#endregion
}
