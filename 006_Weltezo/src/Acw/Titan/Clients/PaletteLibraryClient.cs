/*
 * Relays palette queries, palette recording, palette application, user-number calls and a
 * keep-alive ping to the service channel held by the base class. Each member passes its arguments
 * through unchanged and returns the channel's result. Nothing is cached, so every property read or
 * method call is a separate round trip. User-number and ping calls cast the same channel to
 * IAcwUserNumber or IAcwServiceKeepAlive. The service contract must therefore implement those
 * interfaces as well. Argument order in each forward has to match IPaletteLibrary exactly, because
 * several parameters share a type.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.Titan.Controllers;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Callbacks may run concurrently on multiple threads and are not marshalled to the caller's
    /// synchronization context.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PaletteLibraryClient : AcwSessionClientBase<IPaletteLibrary>, IPaletteLibrary, IAcwUserNumber, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Only stores the binding and endpoint on the base class. No channel is contacted here.
        /// </summary>
        public PaletteLibraryClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }


        public PaletteLibraryClient()
        { }


        #region IPaletteLibrary Members

        /// <summary>
        /// Every get performs a fresh channel call and returns a new list. Callers that read it
        /// more than once should keep the result in a local.
        /// </summary>
        public virtual System.Collections.Generic.List<PaletteInformation> Palettes { get { return base.Channel.Palettes; } }
        
        public virtual System.Collections.Generic.List<int> GetPaletteIds() { return base.Channel.GetPaletteIds(); }

        public virtual PaletteInformation GetPalette(int PaletteId) { return base.Channel.GetPalette(PaletteId); }
        
        /// <summary>
        /// Forwards the token, programmer id pair, palette id, fixture list and client id
        /// unchanged. Any empty or null fixture list goes through as is.
        /// </summary>
        public virtual void IncludePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int PaletteId, List<AcwFixtureLocation> Fixtures, AcwClientId clientId) { base.Channel.IncludePalette(token, programmerIds, PaletteId, Fixtures, clientId); }
        
        /// <summary>
        /// In this method clientId comes before stream, whereas ApplyQuickPalette and
        /// ApplyQuickPaletteToFixtures take stream before clientId. Keep each forward aligned with
        /// its own interface signature when editing.
        /// </summary>
        public virtual void ApplyPaletteOrdered(AcwProgrammerIdPair programmerIds, int PaletteId, System.Collections.Generic.List<AcwFixtureLocation> Fixtures, System.Collections.Generic.List<int> groups, SelectionPattern selectionPattern, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwClientId clientId, AcwOutputStream stream) { base.Channel.ApplyPaletteOrdered(programmerIds, PaletteId, Fixtures, groups, selectionPattern, paletteTime, masterTime, FixtureOverlap, fireFlags, clientId, stream); }
        
        public virtual void ApplyQuickPalette(AcwProgrammerIdPair programmerIds, int PaletteId, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId) { base.Channel.ApplyQuickPalette(programmerIds, PaletteId, paletteTime, masterTime, FixtureOverlap, fireFlags, stream, clientId); }
        
        /// <summary>
        /// Takes fixtures as a list of int ids, unlike ApplyPaletteOrdered, which takes
        /// AcwFixtureLocation values.
        /// </summary>
        public virtual void ApplyQuickPaletteToFixtures(AcwProgrammerIdPair programmerIds, int PaletteId, List<int> fixtures, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId) { base.Channel.ApplyQuickPaletteToFixtures(programmerIds, PaletteId, fixtures, paletteTime, masterTime, FixtureOverlap, fireFlags, stream, clientId); }

        /// <summary>
        /// mask, forceRecordGroups and aliasControlsGroups share the AcwRecordMask type, and
        /// recordPaletteReferences and autoUpdatePalettePlaybacks are both bool. Swapping any two
        /// of them still compiles, so their order must be checked against the interface. The new
        /// palette's int id is returned from the service.
        /// </summary>
        public virtual int CreatePalette(AcwTransactionToken token, AcwPaletteMode paletteMode, AcwProgrammerIdPair programmerIds, AcwRecordMask mask,
            AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, bool autoUpdatePalettePlaybacks)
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
        /// paletteMode sits eighth here but second in CreatePalette. overwrite and
        /// autoUpdatePalettePlaybacks are adjacent bools around it, so reordering mistakes will not
        /// be caught by the compiler.
        /// </summary>
        public virtual void UpdatePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, AcwRecordMask mask,
            AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool overwrite, AcwPaletteMode paletteMode, bool autoUpdatePalettePlaybacks)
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

        /// <summary>
        /// The fixture id list and client id go to the service in one call. The preset palette list
        /// it returns is handed back unchanged.
        /// </summary>
        public virtual System.Collections.Generic.List<PresetPaletteInformation> CreateOrMergePresetPalettes(AcwTransactionToken token, 
                System.Collections.Generic.List<int> fixtureIds, AcwClientId clientId) 
                { return base.Channel.CreateOrMergePresetPalettes(token, fixtureIds, clientId); }

        public virtual void SetPresetPaletteInformation(AcwTransactionToken token, 
                    int paletteId, string paletteGroup, int presetId) 
                { base.Channel.SetPresetPaletteInformation(token, paletteId, paletteGroup, presetId); }

        public virtual PaletteInformation GetPaletteFromUserNumber(AcwUserNumber userNumber) { return base.Channel.GetPaletteFromUserNumber(userNumber); }

        /// <summary>
        /// Passing a different AcwPaletteMode for fixtureTypes can change which fixtures the
        /// service reports. The client applies no filter of its own.
        /// </summary>
        public virtual System.Collections.Generic.List<AcwFixtureLocation> GetPaletteFixtures(int paletteId, AcwPaletteMode fixtureTypes) { return base.Channel.GetPaletteFixtures(paletteId, fixtureTypes); }
        
        public virtual System.Collections.Generic.List<int> GetSharedFixtureTypes(int paletteId) { return base.Channel.GetSharedFixtureTypes(paletteId); }
        
        /// <summary>
        /// The dictionary returned maps int keys to lists of playback id pairs. It is returned
        /// exactly as the service produced it, and paletteFilter is passed unchecked.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<AcwPlaybackIdPair>> GetPlaybackCuesUsingPalettes(System.Collections.Generic.IEnumerable<int> paletteFilter) { return base.Channel.GetPlaybackCuesUsingPalettes(paletteFilter); }
        

        #endregion // Members

        #region IAcwUserNumber Members

        /// <summary>
        /// Each call casts Channel to IAcwUserNumber. If the contract does not implement that
        /// interface, the cast fails at runtime.
        /// </summary>
        public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber) { return ((IAcwUserNumber)base.Channel).GetTitanIdFromUserNumber(userNumber); }

        public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber) { ((IAcwUserNumber)base.Channel).SetUserNumber(token, titanId, userNumber); }

        public virtual void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber) { ((IAcwUserNumber)base.Channel).SetUserNumbers(token, idToUserNumber); }

        /// <summary>
        /// The updated start value written by the service is copied back into the caller's variable
        /// through ref.
        /// </summary>
        public virtual Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first) { return ((IAcwUserNumber)base.Channel).GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first); }

        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber) { return ((IAcwUserNumber)base.Channel).DoesUserNumberExist(userNumber); }

        public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup) { return ((IAcwUserNumber)base.Channel).GetNextFreeUserNumber(start, searchup); }

        #endregion // IAcwUserNumber Members

        #region IAcwServiceKeepAlive Members

        /// <summary>
        /// Keep-alive call through the IAcwServiceKeepAlive view of the channel; a false result
        /// or a fault means the session should be treated as lost.
        /// </summary>
        public virtual bool Ping()
        {
            // Casts the same channel to IAcwServiceKeepAlive on each ping.
            return ((IAcwServiceKeepAlive)base.Channel).Ping();
        }

        #endregion // IAcwServiceKeepAlive Members
    }
}
