/*
 * Scans registered directories for personality files and passes them to a pluggable filter, which
 * indexes them and answers queries. Every query and cache method simply forwards to that filter.
 * ScanPaths drives one full index pass, calling StartIndex, then IndexFile for each file, then
 * EndIndex, all with a single context object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality.Library
{
    public class PersonalityLibrary
    {
        private IPersonalityLibraryFilter filter;

        /// <summary>
        /// The default filter keeps its index in memory only, with no cache persistence.
        /// </summary>
        public PersonalityLibrary()
            : this(new BasicPersonalitySearch(false))
        {
        }

        /// <summary>
        /// Maps each directory to the tag appended to the model names of fixtures found there; a
        /// path added twice keeps only its latest tag.
        /// </summary>
        private Dictionary<string, string> searchPaths = new Dictionary<string, string>();

        public PersonalityLibrary( IPersonalityLibraryFilter filter )
        {
            this.filter = filter;
        }

        public void AddSearchPath( string path, string tag = null )
        {
            this.searchPaths[path] = tag;
        }

        public void ScanPaths( )
        {
            object context;
            // Throwing here, before StartIndex, means an empty path set cannot run a pass that
            // would mark every indexed file as orphaned.
            if( this.searchPaths.Count == 0 )
            {
                throw new InvalidOperationException( "No search paths have been specified!" );
            }

            context = this.filter.StartIndex();

            // for files in each location
            foreach( var libraryPath in this.searchPaths )
            {
                // if the driectory exists
                if( Directory.Exists( libraryPath.Key ) )
                {
                    // foreach files found
                    foreach( string file in Directory.GetFiles( libraryPath.Key, "*.d4" ) )
                    {
                        // index the file
                        this.filter.IndexFile( context, file, libraryPath.Value );
                    }
                }
            }

            // EndIndex must follow the scan with the same context to remove orphans and save the
            // cache.
            this.filter.EndIndex(context);
        }

        public PersonalityLibraryIndex GetFixture( string manufacturer, string model )
        {
            return this.filter.GetFixture( manufacturer, model );
        }

        public IEnumerable<PersonalityLibraryIndex> GetRdmFixtures( int manufacturerId, int modelId )
        {
            return this.filter.GetRdmFixtures( manufacturerId, modelId );
        }

        public IEnumerable<PersonalityLibraryIndex> GetAllFixtures( )
        {
            return this.filter.GetAllFixtures( );
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( string query )
        {
            return this.filter.FindFixture( query );
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( string manufacturer, string model )
        {
            return this.filter.FindFixture( manufacturer, model );
        }

        public IEnumerable<PersonalityLibraryIndex> FindFixture( System.Guid atlaBaseModelId )
        {
            return this.filter.FindFixture( atlaBaseModelId );
        }

        public IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode( System.Guid atlaBaseModelId, System.Guid atlaBaseModeId )
        {
            return this.filter.FindFixtureMode( atlaBaseModelId, atlaBaseModeId );
        }

        public IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode( string manufacturer, string model, int channelCount )
        {
            return this.filter.FindFixtureMode( manufacturer, model, channelCount );
        }

        public Swatch GetThumbnail( string resourceId )
        {
            return this.filter.GetThumbnail( resourceId );
        }

        public void SaveCache( )
        {
            this.filter.SaveCache( );
        }

        public void ClearCache( )
        {
            this.filter.ClearCache( );
        }
    }
}
