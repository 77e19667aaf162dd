/*
 * Names the kinds of surface change, serialized as data-contract enum members.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Ai
{
	[DataContract]
	public enum AcwSurfaceChangeType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		Created = 1,
		[EnumMember]
		PropertyChanged = 2,
		[EnumMember]
		Deleted = 3
	}
}
