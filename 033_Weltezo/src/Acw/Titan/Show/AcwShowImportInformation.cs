/*
 * Extends the basic show import data with the parts of an import: fixture models in a list,
 * fixtures, playbacks, groups, palettes, handles, playback fixture lists, users and graphic ids in
 * integer-keyed dictionaries, and generic entities grouped under a string key. The parameterless
 * constructor starts every collection empty. The constructor that takes basic information leaves
 * them all null. The copy constructor builds new top-level collections holding the same entries as
 * the source.
 */
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Users;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    [DataContract]
    public class AcwShowImportInformation : AcwShowImportBasicInformation
    {
        public AcwShowImportInformation()
        {
            groups = new Dictionary<int, GroupInformation>();
            palettes = new Dictionary<int, PaletteInformation>();
            fixtures = new Dictionary<int, FixtureInformation>();
            PlaybackFixtures = new Dictionary<int, IEnumerable<int>>();
            playbacks = new Dictionary<int, PlaybackInformation>();
            Handles = new Dictionary<int, AcwHandleLocation>();
            users = new Dictionary<int, AcwUserInformation>();
            genericEntities = new Dictionary<string, Dictionary<int, AcwGenericEntity>>();
            fixturemodels = new List<AcwFixtureModelInformation>();
            GraphicIds = new Dictionary<int, int>();
        }

        /// <summary>
        /// All collections here stay null, so callers must assign them or check for null before
        /// use.
        /// </summary>
        public AcwShowImportInformation(AcwShowImportBasicInformation source) : base(source){}

        /// <summary>
        /// Chains to the basic-information constructor first, so every collection starts null. Only
        /// the source collections that are not null get copied, and a null one stays null in the
        /// copy.
        /// </summary>
        public AcwShowImportInformation(AcwShowImportInformation source) : this((AcwShowImportBasicInformation)source)
        {
            if (source.fixturemodels != null) { fixturemodels = new List<AcwFixtureModelInformation>(source.fixturemodels); }
            if (source.fixtures != null) { fixtures = new Dictionary<int, FixtureInformation>(source.fixtures); }
            if (source.playbacks != null) { playbacks = new Dictionary<int, PlaybackInformation>(source.playbacks); }
            if (source.groups != null) { groups = new Dictionary<int, GroupInformation>(source.groups); }
            if (source.palettes != null) { palettes = new Dictionary<int, PaletteInformation>(source.palettes); }
			if (source.Handles != null) { Handles = new Dictionary<int, AcwHandleLocation>(source.Handles); }
            // The IEnumerable values are the same objects as in the source, not copies.
            if (source.PlaybackFixtures != null) { PlaybackFixtures = new Dictionary<int, IEnumerable<int>>(source.PlaybackFixtures); }
            if (source.Users != null) { Users = new Dictionary<int, AcwUserInformation>(source.Users); }
            // Only the outer dictionary is new. Each inner dictionary is the same object as in the
            // source, so an edit to one shows up in both.
            if (source.GenericEntities != null) { GenericEntities = new Dictionary<string, Dictionary<int, AcwGenericEntity>>(source.GenericEntities); }
            if (source.GraphicIds != null) { GraphicIds = new Dictionary<int, int>(source.GraphicIds); }
        }

        private List<AcwFixtureModelInformation> fixturemodels;
        [DataMember]
        public List<AcwFixtureModelInformation> FixtureModels
        {
            get { return fixturemodels; }
            set { fixturemodels = value; }
        }

        private Dictionary<int, FixtureInformation> fixtures;
        [DataMember]
        public Dictionary<int, FixtureInformation> Fixtures
        {
            get { return fixtures; }
            set { fixtures = value; }
        }

        private Dictionary<int, PlaybackInformation> playbacks;
        [DataMember]
        public Dictionary<int, PlaybackInformation> Playbacks
        {
            get { return playbacks; }
            set { playbacks = value; }
        }

        private Dictionary<int, GroupInformation> groups;
        [DataMember]
        public Dictionary<int, GroupInformation> Groups
        {
            get { return groups; }
            set { groups = value; }
        }

        private Dictionary<int, PaletteInformation> palettes;
        [DataMember]
        public Dictionary<int, PaletteInformation> Palettes
        {
            get { return palettes; }
            set { palettes = value; }
        }

        /// <summary>
        /// Handles, PlaybackFixtures and GraphicIds are auto properties rather than field-backed,
        /// but they serialize the same way.
        /// </summary>
        [DataMember]
        public Dictionary<int, AcwHandleLocation> Handles { get; set; }

        [DataMember]
        public Dictionary<int, IEnumerable<int>> PlaybackFixtures { get; set; }

        private Dictionary<int, AcwUserInformation> users;
        [DataMember]
        public Dictionary<int, AcwUserInformation> Users
        {
            get { return users; }
            set { users = value; }
        }

        private Dictionary<string, Dictionary<int, AcwGenericEntity>> genericEntities;
        [DataMember]
        public Dictionary<string, Dictionary<int, AcwGenericEntity>> GenericEntities
        {
            get { return genericEntities; }
            set { genericEntities = value; }
        }
        [DataMember]
        public Dictionary<int, int> GraphicIds { get; set; }
    }
}
