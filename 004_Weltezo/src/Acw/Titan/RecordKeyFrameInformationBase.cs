/*
 * Holds the starting data of a keyframe record that is handed to fixtures. It is also the shared
 * base of the keyframe record classes, whose constructors pass an existing instance to the copy
 * constructor and then add their own fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Structure used to pass the initial recording information to fixtures.
	/// </summary>
	[DataContract()]
	public class RecordKeyFrameInformationBase
	{
		/// <summary>
		/// The shape id comes first and the keyframe id second; both are int, so swapped arguments
		/// still compile and go unnoticed.
		/// </summary>
		public RecordKeyFrameInformationBase(int keyFrameShapeId, int keyFrameId, AcwProgrammerIdPair shapeProgrammer, AcwPlaybackIdPair keyFrameCue, float startPoint, Dictionary<int, float> changedStartPoints, AcwPlaybackType playbackType, TimeSpan timestamp)
		{
			KeyFrameId = keyFrameId;
			KeyFrameShapeId = keyFrameShapeId;
			ShapeProgrammer = shapeProgrammer;
			KeyFrameCue = keyFrameCue;
			StartPoint = startPoint;
			ChangedStartPoints = changedStartPoints;
			PlaybackType = playbackType;
			Timestamp = timestamp;
		}

		/// <summary>
		/// Shallow copy: ChangedStartPoints ends up as the same dictionary in both objects, so
		/// edits made through one show in the other.
		/// </summary>
		public RecordKeyFrameInformationBase(RecordKeyFrameInformationBase baseInfo)
		{
			KeyFrameId = baseInfo.KeyFrameId;
			KeyFrameShapeId = baseInfo.KeyFrameShapeId;
			ShapeProgrammer = baseInfo.ShapeProgrammer;
			KeyFrameCue = baseInfo.KeyFrameCue;
			StartPoint = baseInfo.StartPoint;
			ChangedStartPoints = baseInfo.ChangedStartPoints;
			PlaybackType = baseInfo.PlaybackType;
			Timestamp = baseInfo.Timestamp;
		}

		[DataMember()]
		public int KeyFrameShapeId { get; set; }

		[DataMember()]
		public int KeyFrameId { get; set; }

		[DataMember()]
		public AcwProgrammerIdPair ShapeProgrammer { get; set; }

		[DataMember()]
		public AcwPlaybackIdPair KeyFrameCue { get; set; }

		[DataMember()]
		public float StartPoint { get; set; }

		[DataMember()]
		public Dictionary<int, float> ChangedStartPoints { get; set; }

		[DataMember()]
		public AcwPlaybackType PlaybackType { get; set; }

		[DataMember()]
		public TimeSpan Timestamp { get; set; }
	}
}
