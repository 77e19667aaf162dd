/*
 * Describes a file on a media server: its full path, the file name derived from that path, its
 * size and last write time, as a COM-visible data contract with extension data.
 */
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System;

namespace Weltezo.Acw.Ai
{
    [DataContract]
    [ComVisible(true)]
    [Guid("CE0D2A25-EA41-4AAB-9CC6-CB2B42E63C92")]
    public class MediaServerFileInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Starts empty, so Filename stays null until Path is set to a different value.
        /// </summary>
        private string path = string.Empty;

        [DataMember]
        public string Path
        {
            get { return path; }
            set
            {
                // Setting the same path again skips recomputing Filename.
                if (path != value)
                {
                    path = value;
                    // Takes the last path segment, e.g. "C:\Media\clip.mov" gives "clip.mov"; a
                    // null path sets Filename to null.
                    Filename = System.IO.Path.GetFileName(path);
                }
            }
        }

        [DataMember]
        public string Filename
        { get; private set; }

        [DataMember]
        public UInt64 FileSize { get; set; }

        [DataMember]
        public DateTime LastWriteTime { get; set; }

        #region IExtensibleDataObject Members
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }

            set
            {
                extensionDataField = value;
            }
        }
        #endregion
    }
}
