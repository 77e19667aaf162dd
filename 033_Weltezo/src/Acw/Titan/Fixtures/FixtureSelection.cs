/*
 * Ordered, serializable list of fixture locations, where XPosition serves as each fixture's order.
 * A selection can be built from plain ids, copied from existing locations, or extended by
 * appending with an explicit order.
 */
using System;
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
            Fixtures = new List<AcwFixtureLocation>();
        }

        public FixtureSelection(IEnumerable<int> fixtureIds)
        {
            Fixtures = new List<AcwFixtureLocation>();
            // Ids are numbered in enumeration order; for example, ids {12, 5} get positions 0 and
            // 1.
            var order = 0;
            foreach ( var id in fixtureIds ) {
                Fixtures.Add( new AcwFixtureLocation() { Id = id, XPosition = order++ } );
            }
        }

        public FixtureSelection(IEnumerable<AcwFixtureLocation> order)
        {
            // Copies the sequence into a new list, so later changes to the source collection do
            // not affect this selection.
            Fixtures = new List<AcwFixtureLocation>(order);
        }

        [DataMember]
        public List<AcwFixtureLocation> Fixtures { get; set; }

        public float MaxOrder
        {
            get
            {
                // An empty selection returns 0 here, because Max throws on an empty sequence.
                if ( Fixtures.Any() ) {
                    return Fixtures.Select( l => l.XPosition ).Max();
                }
                return 0;
            }
        }
        public void Add( int fixtureId, int order )
        {
            Fixtures.Add( new AcwFixtureLocation() { Id = fixtureId, XPosition = order } );
        }

        public IEnumerable<Int32> FixtureIds
        {
            // This is a deferred query, so it reflects the contents of Fixtures at the time it is
            // enumerated.
            get { return Fixtures.Select( f => f.Id ); }
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
