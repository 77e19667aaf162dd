using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Upload;

namespace Weltezo.Titan.Controllers.Media
{
	/// <summary>
	/// A helper class for managing the status of photos and video upload status.
	/// </summary>
	public class MediaUploadHelper
	{
		/// <summary>
		/// The size for the file withholding buffer. (512kb)
		/// </summary>
		const int fileBufferSize = 524288;

		/// <summary>
		/// From the given set of files, extract the new ones and add them to the list
		/// of files yet to be uploaded.
		/// </summary>
		/// <param name="files">The files to add to the currently uploading</param>
		public void AddFilesToUpload(IEnumerable<string> files)
		{
			lock (uploadingFilesLock)
			{
				if (UploadData.FileUploadStatuses == null)
				{
					UploadData.FileUploadStatuses = new Dictionary<string, AcwUploadStatus>();
				}

				foreach (var f in files)
				{
					// Paths already known are skipped, so adding a file twice neither queues it
					// again nor inflates the total. Paths are matched as exact strings.
					if (!UploadData.FileUploadStatuses.ContainsKey(f))
					{
						var fileInfo = new FileInfo(f);
						// The size is captured once, here. FileInfo.Length throws if the file does
						// not exist.
						fileSizes[f] = fileInfo.Length;
						UploadData.FileUploadStatuses[f] = AcwUploadStatus.WaitingToUpload;
						uploadingFiles.Add(f);
					}
				}

				// Every file goes to every destination, so the total is the sum of sizes times the
				// server count. For example, three 10 MB files and 4 servers give 120 MB. The
				// total is recomputed from all known sizes on each call. It counts every entry in
				// the server map.
				UploadData.TotalUploadSize = (ulong)fileSizes.Values.Sum() * (ulong)destinationCount;
			}
		}


		/// <summary>
		/// Return the next file path to be uploaded. If there are no more files
		/// to uploaded, will return <c>false</c>.
		/// 
		/// Also handles incrementing the index.
		/// </summary>
		/// <param name="file">The file path to the file for uploading.</param>
		/// <returns><c>true</c> if a file path has been found, otherwise, <c>false</c>.</returns>
		public bool GetNextFileToUpload(out string file)
		{
			lock (uploadingFilesLock)
			{
				// Starts from -1, so the first call yields index 0. The index advances only on
				// calls that return true.
				++currentUploadIndex;
				file = string.Empty;

				if (currentUploadIndex < uploadingFiles.Count)
				{
					currentUploadingFile = uploadingFiles[currentUploadIndex];
					UploadData.CurrentFilename = Path.GetFileName(currentUploadingFile);

					UploadData.CurrentUploadSize = (ulong)fileSizes[currentUploadingFile];
					UploadData.FileUploadStatuses[currentUploadingFile] = AcwUploadStatus.InProgress;

					file = currentUploadingFile;

					return true;
				}

				--currentUploadIndex;
				return false;
			} // lock
		}


		/// <summary>
		/// Update the status of the current file being uploaded.
		/// </summary>
		/// <param name="status">The new status.</param>
		public void UpdateCurrentFileUploadStatus(AcwUploadStatus status)
		{
			lock (uploadingFilesLock)
			{
				// Meant to follow a GetNextFileToUpload call that returned true, so that
				// currentUploadingFile names a queued file.
				UploadData.FileUploadStatuses[currentUploadingFile] = status;
			}
		}


		/// <summary>
		/// Reset all the server statuses to <see cref="AcwUploadStatus.WaitingToUpload"/>
		/// </summary>
		public void ResetAllServerUploadStatuses()
		{
			foreach (var serverStatus in UploadData.ServerUploadStatuses)
			{
				serverStatus.Value.Status = AcwUploadStatus.WaitingToUpload;
			}
		}


		/// <summary>
		/// Update the UploadData's members that manage which server we
		/// are currently uploading to, and what the current status of that is.
		/// </summary>
		/// <param name="serverId">The ID of the server we are currently uploading to.</param>
		/// <param name="serverName">The name of the server we are currently uploading to.</param>
		/// <param name="status">The new status.</param>
		public void UpdateCurrentServer(string serverId, string serverName, AcwUploadStatus status)
		{
			UploadData.CurrentServerName = serverName;

			// Throws KeyNotFoundException if serverId was not in the constructor's server map.
			// This method and ResetAllServerUploadStatuses do not take the lock.
			UploadData.ServerUploadStatuses[serverId].Status = status;
		}


		/// <summary>
		/// Reset the file stream back to the start of the file.
		/// </summary>
		public void ResetCurrentFileReader()
		{
			// The caller opens and assigns CurrentFileReader; this class never does. Rewinding
			// lets the same file be read again from its start.
			CurrentFileReader.Seek(0, SeekOrigin.Begin);
		}


		/// <summary>
		/// Read in <see cref="fileBufferSize"/> bytes from the current file into the byte buffer.
		/// </summary>
		/// <returns>The number of bytes actually read into the buffer.</returns>
		public int ReadCurrentFile()
		{
			// Reads at most 512 KB into the shared buffer and returns 0 at end of stream. Each
			// read overwrites the previous contents, so data must be used before the next call.
			return CurrentFileReader.Read(CurrentFileBuffer, 0, fileBufferSize);
		}


		/// <summary>
		/// Increment the total bytes uploaded with a set amount.
		/// </summary>
		/// <param name="bytesUploaded">The amount to increment the progress with.</param>
		public void IncrementUploadedBytes(int bytesUploaded)
		{
			// Nothing here resets CurrentBytesUploaded between servers.
			UploadData.CurrentBytesUploaded += (ulong)bytesUploaded; // Progress for the current server
			UploadData.TotalBytesUploaded += (ulong)bytesUploaded; // Progress for all the servers
		}


		/// <summary>
		/// Construct an object that manages the uploading of photos and videos to the servers.
		/// </summary>
		/// <param name="files">The files that will be uploaded.</param>
		/// <param name="serverMap">A map of the servers that will be uploaded to (id -> name).</param>
		/// <param name="serversToSkip">A set of servers that most not get uploaded to.</param>
		public MediaUploadHelper(IEnumerable<string> files, Dictionary<string, string[]> serverMap, HashSet<string> serversToSkip)
		{
			CurrentFileBuffer = new byte[fileBufferSize];
			UploadData = new MediaUploadData();

			// Must be set before AddFilesToUpload, because the total multiplies by it.
			destinationCount = serverMap.Count;
			AddFilesToUpload(files);
			UploadData.ServersToSkip = serversToSkip;
			// Each server's display name is the first element of its array. An empty array throws
			// here.
			UploadData.ServerUploadStatuses = serverMap.ToDictionary(kvp => kvp.Key, kvp => new UploadStatusNamePair { Name = kvp.Value[0], Status = AcwUploadStatus.WaitingToUpload });
		}


		/// <summary>
		/// Provides an easier accessor for the total number of uploading reply destinations.
		/// </summary>
		private int destinationCount;

		/// <summary>
		/// The index for the current file to be uploaded.
		/// </summary>
		private int currentUploadIndex = -1;

		/// <summary>
		/// The absolute path to the current file to be uploaded.
		/// </summary>
		private string currentUploadingFile = string.Empty;

		/// <summary>
		/// The list of files to upload.
		/// </summary>
		private List<string> uploadingFiles = new List<string>();

		/// <summary>
		/// A map of file name to file size.
		/// </summary>
		private Dictionary<string, long> fileSizes = new Dictionary<string, long>();

		/// <summary>
		/// A lock object specifically for locking access to uploading file structures.
		/// </summary>
		private object uploadingFilesLock = new object();

		/// <summary>
		/// Provides access to the UploadData member. This will be updated regularly with
		/// the status of the uploading reply destinations and files.
		/// </summary>
		public MediaUploadData UploadData { get; private set; }

		/// <summary>
		/// Provider access to the current file's reading stream.
		/// </summary>
		public FileStream CurrentFileReader { get; set; }

		/// <summary>
		/// Provides access to the current file's reading buffer.
		/// </summary>
		public byte[] CurrentFileBuffer { get; private set; }
	}
}
