/*
 * Represents an ordered selection of fixtures as a list of FixtureLocation entries. Each entry
 * pairs a fixture id with an X position that serves as its order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures
{
    [DataContract]
    public class FixtureSelection : IExtensibleDataObject
    {
        public FixtureSelection()
        {
            Fixtures = new List<FixtureLocation>();
        }

        /// <summary>
        /// Numbers the ids by their place in the sequence, so ids 12, 7 and 30 get XPosition 0, 1
        /// and 2. Duplicate ids are kept as separate entries.
        /// </summary>
        public FixtureSelection( IEnumerable<int> fixtureIds )
        {
            Fixtures = new List<FixtureLocation>();
            int order = 0;
            foreach (var id in fixtureIds)
            {
                Fixtures.Add( new FixtureLocation() { Id = id, XPosition = (float)order } );
                ++order;
            }
        }

        public FixtureSelection(IEnumerable<FixtureLocation> order)
        {
            Fixtures = new List<FixtureLocation>( order );
        }

        [DataMember]
        public List<FixtureLocation> Fixtures { get; set; }

        /// <summary>
        /// Enumerable.Max throws InvalidOperationException on an empty sequence, so this requires
        /// at least one fixture.
        /// </summary>
        public float MaxOrder
        {
            get { return Fixtures.Select( ( l ) => { return l.XPosition; } ).Max(); }
        }

        public void Add(int fixtureId, int order)
        {
            Fixtures.Add( new FixtureLocation() { Id = fixtureId, XPosition = (float)order } );
        }

        /// <summary>
        /// A lazy projection over Fixtures, so each enumeration reflects any fixtures added since.
        /// </summary>
        public IEnumerable<int> FixtureIds
        {
            get
            {
                return Fixtures.Select( f => f.Id );
            }
        }


        #region IExtensibleDataObject Members
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion
    }
}
