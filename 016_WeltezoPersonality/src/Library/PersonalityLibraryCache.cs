/*
 * Holds the serializable snapshot of the search index and its thumbnail library, which the search
 * writes to and reads from XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Weltezo.Personality.FixtureResources;
using System.Runtime.Serialization;

namespace Weltezo.Personality.Library
{
    [KnownType( typeof( PersonalityLibraryIndex ) )]
    [KnownType( typeof( PersonalityLibraryIndex.Mode ) )]
    [KnownType( typeof( FixtureResourceLibrary<Swatch> ) )]
    [KnownType( typeof( Swatch ) )]
    [Serializable]
    public class PersonalityLibraryCache
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor in order to deserialize.
        /// </summary>
        public PersonalityLibraryCache( )
        {
        }

        /// <summary>
        /// Copies the sequence into a new list, so later changes to the index dictionary do not
        /// alter this snapshot.
        /// </summary>
        public PersonalityLibraryCache( IEnumerable<PersonalityLibraryIndex> collection )
        {
            this.PersonalityLibrary = new List<PersonalityLibraryIndex>( collection );
        }

        public List<PersonalityLibraryIndex> PersonalityLibrary
        {
            get;
            set;
        }

        public FixtureResourceLibrary<Swatch> ThumbnailLibrary
        {
            get;
            set;
        }
    }
}
