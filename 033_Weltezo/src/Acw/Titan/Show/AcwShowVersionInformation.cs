using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// One saved version of a show: a file named "Show [Tag] [Id].ext" (tag and id optional), where
    /// .d4b is a binary show, .shw an XML show, .d4z a zipped XML show and .c2p a visualiser export.
    /// </summary>
    [DataContract]
    public class AcwShowVersionInformation
    {
        private static readonly Regex FileNamePattern = new Regex(@"^(?<name>.*?)(?: \[(?<tag>[^\]]*)\])?(?: \[(?<id>\d+)\])?$");

        [DataMember]
        public string ShowName { get; set; }

        [DataMember]
        public string Tag { get; set; }

        /// <summary>The number a quick save carries (0 when the name has none).</summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public AcwTitanShowFileType FileType { get; set; }

        [DataMember]
        public AcwPathDeviceKey PathDevice { get; set; }

        /// <summary>
        /// Reads a version from its file's path; false when the extension is not a show file's.
        /// The time stamp is the file's last write time when the file is on this machine.
        /// </summary>
        public static bool TryParse(AcwPathDeviceKey pathDevice, out AcwShowVersionInformation version)
        {
            version = null;
            if (pathDevice == null || string.IsNullOrEmpty(pathDevice.Path))
            {
                return false;
            }

            AcwTitanShowFileType fileType;
            switch (Path.GetExtension(pathDevice.Path).ToLowerInvariant())
            {
                case ".d4b":
                    fileType = AcwTitanShowFileType.Binary;
                    break;
                case ".shw":
                case ".d4z":
                    fileType = AcwTitanShowFileType.XML;
                    break;
                case ".c2p":
                    fileType = AcwTitanShowFileType.c2p;
                    break;
                default:
                    return false;
            }

            var match = FileNamePattern.Match(Path.GetFileNameWithoutExtension(pathDevice.Path));
            version = new AcwShowVersionInformation
            {
                ShowName = match.Groups["name"].Value,
                Tag = match.Groups["tag"].Value,
                Id = match.Groups["id"].Success ? int.Parse(match.Groups["id"].Value) : 0,
                FileType = fileType,
                PathDevice = pathDevice,
                TimeStamp = File.Exists(pathDevice.Path) ? File.GetLastWriteTime(pathDevice.Path) : DateTime.MinValue
            };
            return true;
        }
    }
}
