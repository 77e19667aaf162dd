using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality.Library
{
    /// <summary>
    /// What the library knows of one personality file without loading it again: its names, ids,
    /// thumbnail and modes. Stored in the library cache by the XmlSerializer.
    /// </summary>
    [Serializable]
    public class PersonalityLibraryIndex
    {
        private readonly ModeCollection modes;

        public PersonalityLibraryIndex()
        {
            modes = new ModeCollection(this);
        }

        public string Path { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public FixtureResourceBinding<Swatch> Thumbnail { get; set; }

        /// <summary>
        /// The file's last write time (UTC) when it was indexed.
        /// </summary>
        public DateTime Modified { get; set; }

        public int ManufacturerId { get; set; }

        public int ModelId { get; set; }

        public Guid AtlaBaseModelId { get; set; }

        public int PaletteCount { get; set; }

        public Collection<Mode> Modes
        {
            get { return modes; }
        }

        /// <summary>
        /// Links each mode added to its personality, also when the cache is read back.
        /// </summary>
        [Serializable]
        private class ModeCollection : Collection<Mode>
        {
            private readonly PersonalityLibraryIndex fixture;

            public ModeCollection(PersonalityLibraryIndex fixture)
            {
                this.fixture = fixture;
            }

            protected override void InsertItem(int index, Mode item)
            {
                item.Fixture = fixture;
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// One mode of an indexed personality.
        /// </summary>
        [Serializable]
        public class Mode
        {
            /// <summary>
            /// Used by the XmlSerializer that stores the library cache.
            /// </summary>
            public Mode() { }

            public Mode(PersonalityLibraryIndex fixture)
            {
                Fixture = fixture;
            }

            /// <summary>
            /// The personality the mode belongs to.
            /// </summary>
            [XmlIgnore]
            public PersonalityLibraryIndex Fixture { get; set; }

            public string Name { get; set; }

            public int ChannelCount { get; set; }

            /// <summary>
            /// The highest DMX channel offset the mode uses.
            /// </summary>
            public int DmxRange { get; set; }

            public Guid AtlaBaseModeId { get; set; }

            public bool Hidden { get; set; }
        }
    }
}
