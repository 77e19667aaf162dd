// Stand-in for NewTek NDI's Source (an NDI stream on the network, named "MACHINE (STREAM)"),
// which cannot be had here. Written from 031's callers.
namespace NewTek.NDI
{
    public class Source
    {
        public Source(string computerName, string sourceName)
        {
            ComputerName = computerName;
            SourceName = $"{computerName} ({sourceName})";
        }

        public Source(Source previousSource)
        {
            ComputerName = previousSource.ComputerName;
            SourceName = previousSource.SourceName;
        }

        public string ComputerName { get; }

        /// <summary>The full stream name, "MACHINE (STREAM)".</summary>
        public string SourceName { get; }

        public override string ToString() => SourceName;
    }
}
