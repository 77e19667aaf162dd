/*
 * Keeps an in-memory index of personality files, keyed by file path, plus a thumbnail library
 * shared by every entry, and answers fixture and mode queries from it. An index pass calls
 * StartIndex, then IndexFile once for each file found, then EndIndex, passing the same session
 * object to each. StartIndex loads the index if needed and marks every known path as a possible
 * orphan. IndexFile re-reads only new or changed files and clears their orphan mark, and EndIndex
 * drops any path never seen. When PersistIndexCache is set, the index and thumbnails are read from
 * and written to an XML file in user- and assembly-scoped isolated storage.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality.Library
{
    public class BasicPersonalitySearch : IPersonalityLibraryFilter
    {
        /// <summary>
        /// Maps each indexed file path to its entry; it is null until LoadCache runs and again
        /// after ClearCache, so queries need a prior StartIndex or LoadCache.
        /// </summary>
        private Dictionary<string, PersonalityLibraryIndex> searchIndex;
        /// <summary>
        /// Thumbnails shared by every entry; LoadCache replaces this library as a whole.
        /// </summary>
        private FixtureResourceLibrary<Swatch> thumbnailLibrary;

        public BasicPersonalitySearch( bool persistIndexCache )
        {
            PersistIndexCache = persistIndexCache;
        }

        /// <summary>
        /// Per-pass state that StartIndex hands out as an opaque context and that IndexFile and
        /// EndIndex cast back.
        /// </summary>
        protected class IndexSession
        {
            /// <summary>
            /// Paths known at the start of the pass that have not been seen yet; whatever remains
            /// at EndIndex is removed from the index.
            /// </summary>
            public HashSet<string> OrphanedFiles { get; set; }
            /// <summary>
            /// Set when any entry was rebuilt or removed, so that EndIndex writes the cache only
            /// when something changed.
            /// </summary>
            public bool ReSaveCache { get; set; }
        }

        /// <summary>
        /// Fixed at construction; when false, LoadCache starts empty and EndIndex never writes,
        /// though SaveCache still does.
        /// </summary>
        public bool PersistIndexCache
        {
            get;
            protected set;
        }

        public object StartIndex( )
        {
            // Loading only on first use keeps entries across passes, so unchanged files are not
            // re-read.
            if( searchIndex == null )
            {
                LoadCache( );
            }

            // The key set is copied into the HashSet, so removing orphan marks does not touch the
            // index itself.
            return new IndexSession
            {
                OrphanedFiles = new HashSet<string>( searchIndex.Keys )
            };
        }

        public void IndexFile( object context, string file, string tag )
        {
            IndexSession session = ( IndexSession ) context;

            PersonalityLibraryIndex data;
            // A file is re-read when it is new or when its last-write time differs from the stored
            // one. Because the default string forms are compared, differences finer than whole
            // seconds do not count as a change.
            if( !searchIndex.TryGetValue( file, out data ) || File.GetLastWriteTimeUtc( file ).ToString( ) != data.Modified.ToString( ) )
            {
                // This is set before loading, so even a file that fails to parse causes the cache
                // to be saved.
                session.ReSaveCache = true;

                try
                {
                    Fixture currentFixture = new Fixture( );
                    currentFixture.Load( file );

                    int totalPaletteCount = 0;

                    foreach( PaletteGroup group in currentFixture.Palettes )
                    {
                        totalPaletteCount += group.Count;
                    }

                    // The fixture's own binding is kept when its resource is already in the shared
                    // library; otherwise the two branches below build a new binding from
                    // thumbnailLibrary and the original.
                    FixtureResourceBinding<Swatch> thumbnail = currentFixture.Thumbnail;

                    // resource has no thumb
                    if( currentFixture.Thumbnail.Resource == null )
                    {
                        thumbnail = new FixtureResourceBinding<Swatch>( thumbnailLibrary, currentFixture.Thumbnail );
                    }
                    // resource does not exist in library
                    else if( thumbnailLibrary.GetResource( currentFixture.Thumbnail.Resource.Id ) == null )
                    {
                        thumbnail = new FixtureResourceBinding<Swatch>( thumbnailLibrary, currentFixture.Thumbnail );
                    }

                    // Model is the fixture name with the path tag appended, and the += also writes
                    // that value back to the loaded fixture's Name; a null tag leaves the name
                    // unchanged.
                    data = new PersonalityLibraryIndex
                               {
                                   Path =  file,
                                   Manufacturer =  currentFixture.Company,
                                   Model =  currentFixture.Name += tag,
                                   Thumbnail =  thumbnail,
                                   Modified =  File.GetLastWriteTimeUtc( file ),
                                   ManufacturerId =  currentFixture.RDMDeviceInfo.Manufacturer,
                                   ModelId =  currentFixture.RDMDeviceInfo.Model,
                                   AtlaBaseModelId =  currentFixture.AtlaBaseDevice.TypeID,
                                   PaletteCount =  totalPaletteCount
                               };

                    foreach( Mode mode in currentFixture.Modes )
                    {
                        int modeStart, modeEnd;
                        // Only the end of the mode's channel range is kept, stored as DmxRange.
                        mode.GetChannelRange( out modeStart, out modeEnd );

                        var newMode = new PersonalityLibraryIndex.Mode( data )
                                          {
                                              Name =  mode.Name,
                                              ChannelCount =  mode.Channels,
                                              DmxRange =  modeEnd,
                                              AtlaBaseModeId = mode.AtlaBaseMode.ModeID,
                                              Hidden = mode.Hidden
                                          };

                        data.Modes.Add( newMode );
                    }


                    // Assigning by key means a re-read file overwrites its old entry rather than
                    // adding a second one.
                    searchIndex[file] = data;
                }
                catch( XmlException )
                {
                }
                catch( PersonalityException )
                {
                }
                catch( System.InvalidOperationException )
                {
                }
            }

            // This runs whether or not parsing succeeded, so a file that fails to load keeps any
            // older entry and is not treated as orphaned.
            session.OrphanedFiles.Remove( file );
        }

        public void EndIndex( object context )
        {
            IndexSession session = ( IndexSession ) context;

            // destroy all the orphaned files
            foreach( string orphan in session.OrphanedFiles )
            {
                searchIndex.Remove( orphan );
            }

            // save the cache with the orphaned files removed
            if( session.OrphanedFiles.Any( ) )
            {
                // Removing any orphan changes the index, so the cache must be rewritten.
                session.ReSaveCache = true;
            }

            // save on indexing operation completion
            if( PersistIndexCache && session.ReSaveCache )
            {
                // GetCache snapshots the current entries and the thumbnail library for
                // serialization.
                SaveLibraryCache( GetCache( ) );
            }
        }

        public PersonalityLibraryIndex GetFixture( string manufacturer, string model )
        {
            // Returns the first entry whose manufacturer and model equal the arguments, ignoring
            // case, or null when none match; among several matches, the dictionary's enumeration
            // order decides which is returned.
            return searchIndex.Values.FirstOrDefault( item => item.Manufacturer.ToLowerInvariant( ) == manufacturer.ToLowerInvariant( ) && item.Model.ToLowerInvariant( ) == model.ToLowerInvariant( ) );
        }

        public IEnumerable<PersonalityLibraryIndex> GetRdmFixtures( int manufacturerId, int modelId )
        {
            // Matches on the numeric RDM ids recorded from each fixture's device info.
            return searchIndex.Values.Where( item => item.ManufacturerId == manufacturerId && item.ModelId == modelId );
        }

        public IEnumerable<PersonalityLibraryIndex> GetAllFixtures( )
        {
            // Returns a view of the live dictionary values, not a copy.
            return searchIndex.Values;
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( string query )
        {
            // Matches a substring in either field using string.Contains, which is ordinal and
            // case-sensitive, unlike GetFixture.
            return searchIndex.Values.Where( item => item.Manufacturer.Contains( query ) || item.Model.Contains( query ) );
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( string manufacturer, string model )
        {
            // Both substrings must match; an empty string matches every entry.
            return searchIndex.Values.Where( item => item.Manufacturer.Contains( manufacturer ) && item.Model.Contains( model ) );
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( System.Guid atlaBaseModelId )
        {
            return searchIndex.Values.Where( item => item.AtlaBaseModelId == atlaBaseModelId );
        }

        public IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode( System.Guid atlaBaseModelId, System.Guid atlaBaseModeId )
        {
            // Modes from every fixture sharing the model id are merged into one list, and the
            // results are built immediately rather than lazily.
            var results = new List<PersonalityLibraryIndex.Mode>( );

            foreach( PersonalityLibraryIndex fixture in this.FindFixture( atlaBaseModelId ) )
            {
                results.AddRange( fixture.Modes.Where( item => item.AtlaBaseModeId == atlaBaseModeId ) );
            }

            return results;
        }

        public IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode( string manufacturer, string model, int channelCount )
        {
            // For example, a channel count of 16 returns each 16-channel mode of every fixture
            // whose manufacturer and model contain the given text.
            var results = new List<PersonalityLibraryIndex.Mode>( );

            foreach( PersonalityLibraryIndex fixture in this.FindFixture( manufacturer, model ) )
            {
                results.AddRange( fixture.Modes.Where( item => item.ChannelCount == channelCount ) );
            }

            return results;
        }

        public Swatch GetThumbnail( string id )
        {
            // Looks up the resource in whichever library LoadCache last set.
            return thumbnailLibrary.GetResource( id );
        }

        public virtual void SaveCache( )
        {
            // Writes the cache regardless of PersistIndexCache.
            this.SaveLibraryCache( this.GetCache( ) );
        }

        public virtual void LoadCache( )
        {
            // Both stores are reset first, so a missing or unreadable cache leaves an empty index
            // and an empty thumbnail library.
            searchIndex = new Dictionary<string, PersonalityLibraryIndex>( );
            thumbnailLibrary = new FixtureResourceLibrary<Swatch>( );

            if( PersistIndexCache )
            {
                PersonalityLibraryCache cache = LoadLibraryCache( );

                if( cache != null )
                {
                    foreach( PersonalityLibraryIndex data in cache.PersonalityLibrary )
                    {
                        // Dictionary.Add throws if the cache holds the same path twice.
                        searchIndex.Add( data.Path, data );
                    }

                    // The cached thumbnail library replaces the empty one created above.
                    thumbnailLibrary = cache.ThumbnailLibrary;
                }
            }
        }

        protected PersonalityLibraryCache GetCache( )
        {
            // The list is a copy of the current values, but the entries themselves and the
            // thumbnail library are shared, not copied.
            return new PersonalityLibraryCache( searchIndex.Values ) { ThumbnailLibrary = thumbnailLibrary };
        }

        protected virtual void SaveLibraryCache( PersonalityLibraryCache cache )
        {
            // Opens the user- and assembly-scoped store, the same one that LoadLibraryCache and
            // ClearCache open.
            IsolatedStorageFile store = IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null );
            // FileMode.Create overwrites any earlier cache file.
            using( IsolatedStorageFileStream stream = new IsolatedStorageFileStream( "PersonalityLibraryCache.xml", FileMode.Create, store ) )
            {
                XmlSerializer serializer = new XmlSerializer( typeof(PersonalityLibraryCache));
                serializer.Serialize( stream, cache );
            }
        }

        protected virtual PersonalityLibraryCache LoadLibraryCache( )
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null );

            if( store.FileExists( "PersonalityLibraryCache.xml" ) )
            {
                using( IsolatedStorageFileStream stream = new IsolatedStorageFileStream( "PersonalityLibraryCache.xml", FileMode.Open, store ) )
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer( typeof(PersonalityLibraryCache));
                        // XmlSerializer reports malformed content as InvalidOperationException, so
                        // both catches turn a bad file into a null result, just as a missing file
                        // gives null.
                        return ( PersonalityLibraryCache ) serializer.Deserialize( stream );
                    }
                    catch( XmlException ) { }
                    catch( System.InvalidOperationException ) { }
                }
            }

            return null;
        }

        public void ClearCache( )
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetStore( IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null );
            if( store.FileExists( "PersonalityLibraryCache.xml" ) )
            {
                store.DeleteFile( "PersonalityLibraryCache.xml" );
            }

            // Setting the index to null makes the next StartIndex reload, which then finds no
            // cache file and starts empty; the thumbnail library stays in place until that reload.
            searchIndex = null;
        }
    }
}
