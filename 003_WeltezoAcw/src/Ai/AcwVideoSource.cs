/*
 * Describes a video source by id, device name, stream name and IP address string, plus a list type
 * for sets of them; both classes carry the same type converter attribute.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Ai
{
	[DataContract]
	[TypeConverter(typeof(AcwVideoSourceConverter))]
	public class AcwVideoSource
	{
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string DeviceName { get; set; }

		[DataMember]
		public string StreamName { get; set; }

		/// <summary>
		/// Kept as a plain string; nothing here parses or checks it.
		/// </summary>
		[DataMember]
		public string IPAddress { get; set; }
    }

	[TypeConverter(typeof(AcwVideoSourceConverter))]
	public class AcwVideoSourceList : List<AcwVideoSource>
	{
		public AcwVideoSourceList() : base() { }
		/// <summary>
		/// Copies the given sequence into a new list, so a null source throws.
		/// </summary>
		public AcwVideoSourceList(IEnumerable<AcwVideoSource> source) : base(source) { }
	}
}
