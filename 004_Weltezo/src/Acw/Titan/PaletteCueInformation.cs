using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Information requried to update a cue containing a palette
    /// (Group, EnoPositions, EnoColours)
    /// </summary>
    [DataContract()]
    public class PaletteCueInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Lists start empty so Concat can append without a null check; a deserialized instance
        /// skips this constructor and may hold null lists.
        /// </summary>
        public PaletteCueInformation()
        {
            NormalFixtureIds = new List<int>();
            SharedFixtureIds = new List<int>();
        }

        [DataMember()]
        public int CueId { get; set; }

        [DataMember()]
        public AcwRecordMask AttributeGroups { get; set; }

        [DataMember()]
        public List<int> NormalFixtureIds { get; set; }

        [DataMember()]
        public List<int> SharedFixtureIds { get; set; }

        [DataMember()]
        public int GlobalFixtureId { get; set; }

        /// <summary>
        /// Keeps members from a newer contract version that this class does not know, so they
        /// survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Folds another entry for the same cue into this one: masks are ORed and fixture lists
        /// appended without removing duplicates.
        /// </summary>
        public void Concat(PaletteCueInformation second)
        {
            AttributeGroups |= second.AttributeGroups;
            NormalFixtureIds.AddRange(second.NormalFixtureIds);
            SharedFixtureIds.AddRange(second.SharedFixtureIds);
            // Zero is treated as unset, so the first non-zero global fixture id wins; a later one
            // never overwrites it. Both ids 0 leave it 0.
            if (GlobalFixtureId == 0)
            {
                GlobalFixtureId = second.GlobalFixtureId;
            }
        }
    }

    /// <summary>
    /// Placeholder for a new fixtures patch data.
    /// </summary>
    [DataContract()]
    public class PatchFixtureInformation
    {
        [DataMember()]
        public int FixtureId { get; set; }

        /// <summary>
        /// A new DMX address for this fixture
        /// </summary>
        [DataMember()]
        public DmxAssignment DmxAddress { get; set; }

        /// <summary>
        /// A new Fixture Type id for this fixture
        /// </summary>
        [DataMember()]
        public int TypeId { get; set; }

        /// <summary>
        /// A new Dummy id for this fixture
        /// </summary>
        [DataMember()]
        public int DummyId { get; set; }

        /// <summary>
        /// A new Super fixture id for this fixture
        /// </summary>
        [DataMember()]
        public int SuperFixtureId { get; set; }

        /// <summary>
        /// A new CellId (LOCAL-Personality) for this fixture
        /// </summary>
        [DataMember()]
        public string CellPersonalityId { get; set; }

        /// <summary>
        /// Surface layer key for the checks
        /// </summary>
        [DataMember()]
        public Weltezo.Acw.Ai.SurfaceLayerKey SurfaceLayerKey { get; set; }
    }

    /// <summary>
    /// Information required by the fixture cell to update the
    /// existing fixture.
    /// </summary>
    [DataContract()]
    public class ExchangeFixtureInformation
    {
        [DataMember()]
        public int FixtureId { get; set; }

        /// <summary>
        /// One patch entry per cell of the fixture.
        /// </summary>
        [DataMember()]
        public List<PatchFixtureInformation> CellsPatchInformation { get; set; }

        /// <summary>
        /// Name and key properties for the new Cell we wish to exchange with.
        /// </summary>
        public AcwExchangeNameInformation ExchangeKey { get; set; }
    }

    /// <summary>
    /// Information required by the fixture cell to update the
    /// existing fixture with the information from the exported cell.
    /// </summary>
    [DataContract()]
    public class ImportExchangeFixtureInformation
    {
        [DataMember()]
        public ExchangeFixtureInformation ExchangeFixtureInfo { get; set; }

        [DataMember()]
        public string ExchangeXML { get; set; }

        [DataMember()]
        public IEnumerable<int> CueIds { get; set; }
    }
}
