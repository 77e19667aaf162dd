using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Upload;

namespace Weltezo.Acw.Titan.Media
{
	/// <summary>
	/// Pairs a display name with an upload status, so per-server entries can carry a readable name.
	/// </summary>
	[DataContract]
	public class UploadStatusNamePair
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public AcwUploadStatus Status { get; set; }
	}

	/// <summary>
	/// Upload progress event payload. Totals cover every file in the batch and the Current values
	/// cover only the file in transfer.
	/// </summary>
	[DataContract]
	public class MediaUploadData : AcwEventData
	{
		// The fixed upload block size in bytes.
		public const int UploadByteAmount = (512 * 1024);

		// The number of upload blocks that can be transferred uninterrupted each second. 
		public const int UploadRate = 125;

		// Total bytes uploaded counts any files that were uploaded which you are finished with. 
		[DataMember]
		public ulong TotalBytesUploaded { get; set; }

		// Total upload size is the size of all the files that are being uploaded.
		[DataMember]
		public ulong TotalUploadSize { get; set; }

		// This gives you the overall upload progress, assuming you've uploaded some files already. It returns this as a fraction. 
		public double OverallUploadProgress
		{
			get
			{
				// Gives NaN when both values are 0 and PositiveInfinity when only the size is 0.
				// For example, 1 MiB of 4 MiB gives 0.25.
				return (double)TotalBytesUploaded / (double)TotalUploadSize;
			}
		}

		// This is the current file upload byte count. This is the amount of data in bytes that you have uploaded for the currently uploaded file. 
		[DataMember]
		public ulong CurrentBytesUploaded { get; set; }

		// This is the current file upload size.
		[DataMember]
		public ulong CurrentUploadSize { get; set; }

		// This is the current file upload progress, the fraction you've already uploaded for this file. 
		public double CurrentUploadProgress
		{
			get
			{
				// Has the same zero-size behaviour as the overall progress. For example, 262144 of
				// 524288 bytes gives 0.5.
				return (double)CurrentBytesUploaded / (double)CurrentUploadSize;
			}
		}

		// This is the current file being uploaded.
		[DataMember]
		public string CurrentFilename { get; set; }

		// This is the current server being uploaded to.
		[DataMember]
		public string CurrentServerName { get; set; }

		[DataMember]
		public Dictionary<string, AcwUploadStatus> FileUploadStatuses { get; set; }

		[DataMember]
		public Dictionary<string, UploadStatusNamePair> ServerUploadStatuses { get; set; }

		[DataMember]
		public HashSet<string> ServersToSkip { get; set; }

		/// <summary>
		/// The collections are copied so the clone can change without touching this instance. A
		/// null collection makes the copy throw ArgumentNullException.
		/// </summary>
		public MediaUploadData Clone()
		{
			return new MediaUploadData() 
			{
				TotalBytesUploaded = TotalBytesUploaded,
				TotalUploadSize = TotalUploadSize,
				CurrentBytesUploaded = CurrentBytesUploaded,
				CurrentUploadSize = CurrentUploadSize,
				CurrentFilename = CurrentFilename,
				CurrentServerName = CurrentServerName,
				FileUploadStatuses = new Dictionary<string, AcwUploadStatus>(FileUploadStatuses),
				ServerUploadStatuses = new Dictionary<string, UploadStatusNamePair>(ServerUploadStatuses),
				ServersToSkip = new HashSet<string>(ServersToSkip)
			};
		}

		public override object BuildKey()
		{
			// The status dictionary adds only its type name to the key, not its contents. So the
			// key in practice changes only with the file and server names.
			return CurrentFilename + CurrentServerName + ServerUploadStatuses?.ToString();
		}
	}
}
