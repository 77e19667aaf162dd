/*
 * Immutable, data-contract value that pairs a control id and a function id with a level. Equality
 * and hashing compare all three, so instances can be compared and hashed inside multi-level keys.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Holds the setting of a specific control and function
/// </summary>
[DataContract]
public class AcwExchangeControlLevel
{
	[DataMember]
	readonly int controlId;

	[DataMember]
	readonly int functionId;

	[DataMember]
	readonly float range;

	public AcwExchangeControlLevel(int controlId, int functionId, float range)
	{
		this.controlId = controlId;
		this.functionId = functionId;
		// The level is rounded to three decimals so that near-identical inputs compare and hash
		// the same. For example, 0.12345 is stored as 0.123 and 0.50001 as 0.5.
		this.range = (float)Math.Round(range, 3);
	}

	public int ControlId { get { return controlId; } }
	public int FunctionId { get { return functionId; } }
	public float Range { get { return range; } }

	public override int GetHashCode()
	{
		// The function id is shifted 24 bits to keep it apart from small control ids. For example,
		// control 1 and function 2 give 0x02000001, which is then XORed with the range hash.
		return range.GetHashCode() ^ (FunctionId << 24) ^ ControlId;
	}

	public override bool Equals(object obj)
	{
		if (Object.ReferenceEquals(this, obj))
		{
			return true;
		}

		AcwExchangeControlLevel ov = obj as AcwExchangeControlLevel;
		if (Object.ReferenceEquals(null, ov))
		{
			return false;
		}

		return (  ov.ControlId == controlId
			   && ov.FunctionId == functionId
			   && ov.Range == range);
	}

	public override string ToString()
	{
		return string.Format("{0}:{1}@{2}", ControlId, FunctionId, Range);
	}
}
