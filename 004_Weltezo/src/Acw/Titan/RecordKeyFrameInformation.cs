using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Class to hold information for keyframe recording.
	/// </summary>
	[DataContract()]
	public class RecordKeyFrameInformation : RecordKeyFrameInformationBase
	{
		/// <summary>
		/// Base fields are copied from baseInfo; recordInfo is kept by reference.
		/// </summary>
		public RecordKeyFrameInformation(RecordKeyFrameInformationBase baseInfo, RecordInformation recordInfo) : base(baseInfo)
		{
			RecordInfo = recordInfo;
		}

		/// <summary>
		/// User requested information for this record operation.
		/// </summary>
		[DataMember()]
		public RecordInformation RecordInfo { get; set; }
	}
}
