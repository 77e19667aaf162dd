using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Collections.Generic;
using Weltezo.Branolia.Titan;
using Weltezo.Branolia;

namespace Weltezo.Branolia.Titan.Clients
{
    /// <summary>
    /// WCF client proxy for the palette library; also exposes user numbering and a keep-alive ping
    /// through the same channel.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PaletteLibraryClient : BranoliaSessionClientBase<IPaletteLibrary>, IPaletteLibrary, IBranoliaUserNumber, IBranoliaServiceKeepAlive
    {
        public PaletteLibraryClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }


        public PaletteLibraryClient()
        { }


        #region IPaletteLibrary Members

        /// <summary>
        /// Each read of this property makes a service call and returns a fresh list, so cache it
        /// rather than reading it in a loop.
        /// </summary>
        public virtual System.Collections.Generic.List<PaletteInformation> Palettes { get { return base.Channel.Palettes; } }
        
        public virtual System.Collections.Generic.List<int> GetPaletteIds() { return base.Channel.GetPaletteIds(); }

        public virtual PaletteInformation GetPalette(int PaletteId) { return base.Channel.GetPalette(PaletteId); }
        
        public virtual void IncludePalette(BranoliaTransactionToken token, BranoliaProgrammerIdPair programmerIds, int PaletteId, List<BranoliaFixtureLocation> Fixtures, BranoliaClientId clientId) { base.Channel.IncludePalette(token, programmerIds, PaletteId, Fixtures, clientId); }
        
        /// <summary>
        /// Ordered apply spreads the palette across the given fixtures and groups using
        /// selectionPattern and FixtureOverlap, timed by paletteTime and masterTime.
        /// </summary>
        public virtual void ApplyPaletteOrdered(BranoliaProgrammerIdPair programmerIds, int PaletteId, System.Collections.Generic.List<BranoliaFixtureLocation> Fixtures, System.Collections.Generic.List<int> groups, SelectionPattern selectionPattern, BranoliaTimeSpan paletteTime, BranoliaTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, BranoliaClientId clientId, BranoliaOutputStream stream) { base.Channel.ApplyPaletteOrdered(programmerIds, PaletteId, Fixtures, groups, selectionPattern, paletteTime, masterTime, FixtureOverlap, fireFlags, clientId, stream); }
        
        /// <summary>
        /// Note the argument order differs from ApplyPaletteOrdered: stream comes before clientId
        /// here and in ApplyQuickPaletteToFixtures.
        /// </summary>
        public virtual void ApplyQuickPalette(BranoliaProgrammerIdPair programmerIds, int PaletteId, BranoliaTimeSpan paletteTime, BranoliaTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, BranoliaOutputStream stream, BranoliaClientId clientId) { base.Channel.ApplyQuickPalette(programmerIds, PaletteId, paletteTime, masterTime, FixtureOverlap, fireFlags, stream, clientId); }
        
        public virtual void ApplyQuickPaletteToFixtures(BranoliaProgrammerIdPair programmerIds, int PaletteId, List<int> fixtures, BranoliaTimeSpan paletteTime, BranoliaTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, BranoliaOutputStream stream, BranoliaClientId clientId) { base.Channel.ApplyQuickPaletteToFixtures(programmerIds, PaletteId, fixtures, paletteTime, masterTime, FixtureOverlap, fireFlags, stream, clientId); }

        /// <summary>
        /// Returns the id of the new palette; the three record masks select what is recorded,
        /// forced and aliased.
        /// </summary>
        public virtual int CreatePalette(BranoliaTransactionToken token, BranoliaPaletteMode paletteMode, BranoliaProgrammerIdPair programmerIds, BranoliaRecordMask mask,
            BranoliaRecordMask forceRecordGroups, BranoliaRecordMask aliasControlsGroups, bool recordPaletteReferences, bool autoUpdatePalettePlaybacks)
        {
            return base.Channel.CreatePalette(token,
                paletteMode,
                programmerIds,
                mask,
                forceRecordGroups,
                aliasControlsGroups,
                recordPaletteReferences,
                autoUpdatePalettePlaybacks);
        }

        /// <summary>
        /// overwrite and paletteMode follow the masks here, a different order from CreatePalette,
        /// so positional arguments must not be copied across.
        /// </summary>
        public virtual void UpdatePalette(BranoliaTransactionToken token, BranoliaProgrammerIdPair programmerIds, int paletteId, BranoliaRecordMask mask,
            BranoliaRecordMask forceRecordGroups, BranoliaRecordMask aliasControlsGroups, bool overwrite, BranoliaPaletteMode paletteMode, bool autoUpdatePalettePlaybacks)
        {
            base.Channel.UpdatePalette(token,
                programmerIds,
                paletteId,
                mask,
                forceRecordGroups,
                aliasControlsGroups,
                overwrite,
                paletteMode,
                autoUpdatePalettePlaybacks);
        }

        public virtual System.Collections.Generic.List<PresetPaletteInformation> CreateOrMergePresetPalettes(BranoliaTransactionToken token, 
                System.Collections.Generic.List<int> fixtureIds, BranoliaClientId clientId) 
                { return base.Channel.CreateOrMergePresetPalettes(token, fixtureIds, clientId); }

        public virtual void SetPresetPaletteInformation(BranoliaTransactionToken token, 
                    int paletteId, string paletteGroup, int presetId) 
                { base.Channel.SetPresetPaletteInformation(token, paletteId, paletteGroup, presetId); }

        public virtual PaletteInformation GetPaletteFromUserNumber(BranoliaUserNumber userNumber) { return base.Channel.GetPaletteFromUserNumber(userNumber); }

        public virtual System.Collections.Generic.List<BranoliaFixtureLocation> GetPaletteFixtures(int paletteId, BranoliaPaletteMode fixtureTypes) { return base.Channel.GetPaletteFixtures(paletteId, fixtureTypes); }
        
        public virtual System.Collections.Generic.List<int> GetSharedFixtureTypes(int paletteId) { return base.Channel.GetSharedFixtureTypes(paletteId); }
        
        /// <summary>
        /// Result is keyed by palette id, each holding the playback and cue pairs that use it;
        /// paletteFilter limits which palettes are looked up.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<BranoliaPlaybackIdPair>> GetPlaybackCuesUsingPalettes(System.Collections.Generic.IEnumerable<int> paletteFilter) { return base.Channel.GetPlaybackCuesUsingPalettes(paletteFilter); }
        

        #endregion // Members

        #region IBranoliaUserNumber Members

        public virtual int GetTitanIdFromUserNumber(BranoliaUserNumber userNumber) { return ((IBranoliaUserNumber)base.Channel).GetTitanIdFromUserNumber(userNumber); }

        public virtual void SetUserNumber(BranoliaTransactionToken token, int titanId, BranoliaUserNumber userNumber) { ((IBranoliaUserNumber)base.Channel).SetUserNumber(token, titanId, userNumber); }

        public virtual void SetUserNumbers(BranoliaTransactionToken token, Dictionary<int, BranoliaUserNumber> idToUserNumber) { ((IBranoliaUserNumber)base.Channel).SetUserNumbers(token, idToUserNumber); }

        public virtual Dictionary<int, BranoliaUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref BranoliaUserNumber start, bool first) { return ((IBranoliaUserNumber)base.Channel).GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first); }

        public virtual bool DoesUserNumberExist(BranoliaUserNumber userNumber) { return ((IBranoliaUserNumber)base.Channel).DoesUserNumberExist(userNumber); }

        public virtual BranoliaUserNumber GetNextFreeUserNumber(BranoliaUserNumber start, bool searchup) { return ((IBranoliaUserNumber)base.Channel).GetNextFreeUserNumber(start, searchup); }

        #endregion // IBranoliaUserNumber Members

        #region IBranoliaServiceKeepAlive Members

        /// <summary>
        /// Keep-alive call through the IBranoliaServiceKeepAlive view of the channel; a false result
        /// or a fault means the session should be treated as lost.
        /// </summary>
        public virtual bool Ping()
        {
            return ((IBranoliaServiceKeepAlive)base.Channel).Ping();
        }

        #endregion // IBranoliaServiceKeepAlive Members
    }
}
