/*
 * Aggregated pixel-mapper timings: minimum, mean and maximum for each of the cycle, work, render
 * and update phases, stamped with the time they refer to. Each trio pairs with the same-named
 * single field of AcwPixelMapperPerformanceEntry.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.PixelMapper
{
	[DataContract]
	public class PixelMapperPerformanceInformation
	{
		[DataMember]
		public TimeSpan TimeStamp { get; set; }
		[DataMember]
		public TimeSpan MinCycleTime { get; set; }
		[DataMember]
		public TimeSpan MeanCycleTime { get; set; }
		[DataMember]
		public TimeSpan MaxCycleTime { get; set; }
		[DataMember]
		public TimeSpan MinWorkTime { get; set; }
		[DataMember]
		public TimeSpan MeanWorkTime { get; set; }
		[DataMember]
		public TimeSpan MaxWorkTime { get; set; }
		[DataMember]
		public TimeSpan MinRenderTime { get; set; }
		[DataMember]
		public TimeSpan MeanRenderTime { get; set; }
		[DataMember]
		public TimeSpan MaxRenderTime { get; set; }
		[DataMember]
		public TimeSpan MinUpdateTime { get; set; }
		[DataMember]
		public TimeSpan MeanUpdateTime { get; set; }
		[DataMember]
		public TimeSpan MaxUpdateTime { get; set; }
	}
}
