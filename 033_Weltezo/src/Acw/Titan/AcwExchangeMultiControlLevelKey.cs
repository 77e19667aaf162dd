using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Acw.Titan;
/// <summary>
/// This is a container for collecting up a set of AcwExchangeControlLevel objects.
/// It is immutable, and thread safe as it provides only enumerable and countable
/// interfaces for accessing the underlying data.  This makes it suitable for use
/// as a hash key.
/// </summary>
[DataContract]
public class AcwExchangeMultiControlLevelKey : IReadOnlyList<AcwExchangeControlLevel>
{
	/// <summary>
	/// Levels are sorted by ControlId, so equal sets compare equal whatever order they were given
	/// in. Equals and MatchesControls depend on this order.
	/// </summary>
	public AcwExchangeMultiControlLevelKey(IEnumerable<AcwExchangeControlLevel> levels)
	{
		this.levels = levels.OrderBy(l => l.ControlId).ToArray();
		// The hash is worked out once, which is only correct because the levels can never change
		// afterwards.
		hashcode = Hash();
	}

	public AcwExchangeMultiControlLevelKey(params AcwExchangeControlLevel[] levels)
	{
		this.levels = levels.OrderBy(l => l.ControlId).ToArray();
		hashcode = Hash();
	}

	private int Hash()
	{
		int hash = 0;
		// XOR does not depend on order, and the levels are sorted anyway.
		foreach (var level in levels)
		{
			hash ^= level.GetHashCode();
		}
		return hash;
	}

   [DataMember]
	readonly AcwExchangeControlLevel[] levels;

   /// <summary>
   /// The cached hash is serialised too, because deserialisation does not run the constructor.
   /// </summary>
   [DataMember]
   readonly int hashcode;

	public override int GetHashCode()
	{
		return hashcode;
	}

	public override bool Equals(object obj)
	{
		if (Object.ReferenceEquals(this, obj))
		{
			return true;
		}

		AcwExchangeMultiControlLevelKey ov = obj as AcwExchangeMultiControlLevelKey;
		if (Object.ReferenceEquals(null, ov))
		{
			return false;
		}

		// The lengths are checked first so that the loop below can index both arrays safely.
		if (ov.levels.Length != levels.Length)
		{
			return false;
		}

		for (int i = 0; i < levels.Length; ++i)
		{
			if (!levels[i].Equals(ov.levels[i]))
			{
				return false;
			}
		}

		return true;
	}

	public static bool operator ==(AcwExchangeMultiControlLevelKey a,
			AcwExchangeMultiControlLevelKey b)
	{
		// Two null references count as equal, and a single null counts as not equal.
		if (Object.ReferenceEquals(a, null) && Object.ReferenceEquals(b, null))
		{
			return true;
		}

		if (Object.ReferenceEquals(a, null) || Object.ReferenceEquals(b, null))
		{
			return false;
		}

		return a.Equals(b);
	}

	public static bool operator !=(AcwExchangeMultiControlLevelKey a,
			AcwExchangeMultiControlLevelKey b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		return "[ " + string.Join(", ", (IEnumerable<AcwExchangeControlLevel>)levels) + " ]";
	}

	#region IReadOnlyList<AcwExchangeControlLevel> implementation

	/// <summary>
	/// Gets the control level at the specified index.
	/// </summary>
	/// <value>The levels innards.</value>
	public AcwExchangeControlLevel this [int index]
	{
		get
		{
			return levels[index];
		}
	}

	/// <summary>
	/// Gets the number of control levels encapsulated by this structure.
	/// </summary>
	/// <value>The cltrl level count.</value>
	public int Count
	{
		get { return levels.Length; }
	}

	/// <summary>
	/// Returns an enumerator that iterates through the collection.
	/// </summary>
	/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
	public IEnumerator<AcwExchangeControlLevel> GetEnumerator()
	{
		return ((IEnumerable<AcwExchangeControlLevel>)levels).GetEnumerator();
	}

	#endregion

	#region IEnumerable implementation

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return levels.GetEnumerator();
	}

	#endregion

	/// <summary>
	/// controlIds must already be sorted in ascending order to line up with levels. Duplicate
	/// control ids in levels are compared one by one.
	/// </summary>
	internal bool MatchesControls(IList<int> controlIds)
	{
		if (levels.Length != controlIds.Count)
		{
			return false;
		}

		for (int i = 0; i < levels.Length; ++i)
		{
			if (levels[i].ControlId != controlIds[i])
			{
				return false;
			}
		}

		return true;
	}
}
