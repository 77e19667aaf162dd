/*
 * Adds cue-copy and palette-to-cue details to the base keyframe record data; the constructor
 * copies the base fields from an existing instance and stores both extra objects by reference.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Class to hold information for quick build keyframe recording.
	/// </summary>
	[DataContract()]
	public class RecordQuickBuildKeyFrameInformation : RecordKeyFrameInformationBase
	{
		public RecordQuickBuildKeyFrameInformation(RecordKeyFrameInformationBase baseInfo, CopyCueInformation copyInfo, AddPaletteToCueInformation paletteInfo) : base(baseInfo)
		{
			CopyInfo = copyInfo;
			PaletteInfo = paletteInfo;
		}

		[DataMember()]
		public CopyCueInformation CopyInfo { get; set; }

		[DataMember()]
		public AddPaletteToCueInformation PaletteInfo { get; set; }
	}
}
