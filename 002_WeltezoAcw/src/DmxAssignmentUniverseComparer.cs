using System.Collections.Generic;

namespace Weltezo.Acw
{
	/// <summary>
	/// Treats assignments on the same output line as equal, whatever their address.
	/// </summary>
	public class DmxAssignmentUniverseComparer : IEqualityComparer<DmxAssignment>
	{
		#region IEqualityComparer<DmxAssignment> Members

		public bool Equals(DmxAssignment x, DmxAssignment y)
		{
			// Compare the object on which line they should be on ignoring address as it iterates through the universe
			return (x.Output == y.Output)
				&& (x.Universe == y.Universe)
				&& (x.IsParked() == y.IsParked());
		}

		public int GetHashCode(DmxAssignment obj)
		{
			// The hash keeps Output in the low bits, a parked flag at bit 11, and the universe
			// from bit 12 upward.
			return ((int)obj.Output) | (obj.IsParked() ? (1 << 11) : 0) | obj.Universe << 12;
		}

		#endregion
	}
}
