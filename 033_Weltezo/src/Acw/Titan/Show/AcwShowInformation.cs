using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// A show file the console knows of, named as it is shown to the user, with the directory it
    /// is saved in and its saved versions.
    /// </summary>
    [DataContract]
    public class AcwShowInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public AcwPathDeviceKey ShowDirectory { get; set; }

        [DataMember]
        public List<AcwShowVersionInformation> Versions { get; set; } = new List<AcwShowVersionInformation>();

        /// <summary>The most recently saved version; null when there is none.</summary>
        public AcwShowVersionInformation LatestVersion
        {
            get { return VersionsInReverseDateOrder.FirstOrDefault(); }
        }

        public IEnumerable<AcwShowVersionInformation> VersionsInReverseDateOrder
        {
            get { return Versions.OrderByDescending(v => v.TimeStamp); }
        }

        /// <summary>
        /// Adds the version to the show of its name, adding the show (in the version's directory)
        /// when it is not there yet.
        /// </summary>
        public static void AddVersionToShows(AcwShowVersionInformation version, Dictionary<string, AcwShowInformation> shows)
        {
            AcwShowInformation show;
            if (!shows.TryGetValue(version.ShowName, out show))
            {
                show = new AcwShowInformation
                {
                    Name = version.ShowName,
                    ShowDirectory = new AcwPathDeviceKey(Path.GetDirectoryName(version.PathDevice.Path), version.PathDevice.DeviceId)
                };
                shows.Add(version.ShowName, show);
            }
            show.Versions.Add(version);
        }

        /// <summary>
        /// Adds every show file found in the directory (and, with AllDirectories, below it) to the
        /// shows; a directory that does not exist adds nothing.
        /// </summary>
        public static void DiscoverShows(string directory, SearchOption searchOption, string deviceId, Dictionary<string, AcwShowInformation> shows)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            foreach (var file in Directory.EnumerateFiles(directory, "*", searchOption))
            {
                AcwShowVersionInformation version;
                if (AcwShowVersionInformation.TryParse(new AcwPathDeviceKey(file, deviceId), out version))
                {
                    AddVersionToShows(version, shows);
                }
            }
        }

        /// <summary>
        /// The next quick save number in the directory: one more than the highest one there, or 1.
        /// </summary>
        public static int FindNextFreeId(AcwPathDeviceKey directory)
        {
            var shows = new Dictionary<string, AcwShowInformation>();
            DiscoverShows(directory.Path, SearchOption.TopDirectoryOnly, directory.DeviceId, shows);
            return shows.Values.SelectMany(s => s.Versions).Select(v => v.Id).DefaultIfEmpty(0).Max() + 1;
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
