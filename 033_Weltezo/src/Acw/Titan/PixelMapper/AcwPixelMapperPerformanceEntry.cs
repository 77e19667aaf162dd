/*
 * One pixel-mapper timing sample: when it was taken and how long the cycle, work, render and
 * update phases took.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.PixelMapper
{
	[DataContract]
	public class AcwPixelMapperPerformanceEntry
	{
		[DataMember]
		public TimeSpan TimeStamp { get; set; }
		[DataMember]
		public TimeSpan CycleTime { get; set; }
		[DataMember]
		public TimeSpan WorkTime { get; set; }
		[DataMember]
		public TimeSpan RenderTime { get; set; }
		[DataMember]
		public TimeSpan UpdateTime { get; set; }
	}
}
