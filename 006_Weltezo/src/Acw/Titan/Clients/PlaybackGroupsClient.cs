/*
 * Exposes the playback-group service as a session client. Every member forwards its arguments
 * unchanged to the channel held by the base class and returns whatever the channel returns, with
 * no validation, caching or state of its own. Because nothing is caught, any exception from the
 * channel reaches the caller directly. Members that create, edit or delete groups or assign user
 * numbers take an AcwTransactionToken, while the Get and Does lookups take none.
 */
namespace Weltezo.Acw.Titan.Clients {
    using Weltezo.Acw.Titan.Clients;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.Generic;
    
    
    /// <summary>
    /// Same callback settings as the events client, although this class derives from the non-duplex
    /// session base.
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PlaybackGroupsClient : Weltezo.Acw.AcwSessionClientBase<IPlaybackGroups>, IPlaybackGroups, IAcwUserNumber {
        
        /// <summary>
        /// Stores the binding and endpoint in base-class properties; the parameterless constructor
        /// below sets neither.
        /// </summary>
        public PlaybackGroupsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public PlaybackGroupsClient() {
        }
        
        /// <summary>
        /// Returns the int produced by the service for the new group. The playbackIds sequence is
        /// handed to the channel as is and is not materialized or checked for duplicates here.
        /// </summary>
        public virtual int CreatePlaybackGroup(AcwTransactionToken token, AcwUserNumber userNumber, string legend, System.Collections.Generic.IEnumerable<int> playbackIds) {
            return base.Channel.CreatePlaybackGroup(token, userNumber, legend, playbackIds);
        }
        
        /// <summary>
        /// The merge flag is forwarded unchanged; this client applies neither merging nor replacing
        /// itself.
        /// </summary>
        public virtual void MergeOrReplacePlaybackGroup(AcwTransactionToken token, int playbackGroupId, string legend, System.Collections.Generic.IEnumerable<int> playbackIds, bool merge) {
            base.Channel.MergeOrReplacePlaybackGroup(token, playbackGroupId, legend, playbackIds, merge);
        }
        
        public virtual void DeletePlaybackGroup(AcwTransactionToken token, int playbackGroupId) {
            base.Channel.DeletePlaybackGroup(token, playbackGroupId);
        }
        
        /// <summary>
        /// Add, Remove and Set share one signature and differ only in which channel operation they
        /// invoke, so swapping one call for another changes the effect without any compile error.
        /// </summary>
        public virtual void AddPlaybacksToGroup(AcwTransactionToken token, int playbackGroupId, System.Collections.Generic.IEnumerable<int> playbackIds) {
            base.Channel.AddPlaybacksToGroup(token, playbackGroupId, playbackIds);
        }
        
        public virtual void RemovePlaybacksFromGroup(AcwTransactionToken token, int playbackGroupId, System.Collections.Generic.IEnumerable<int> playbackIds) {
            base.Channel.RemovePlaybacksFromGroup(token, playbackGroupId, playbackIds);
        }
        
        public virtual void SetPlaybacksInPlaybackGroup(AcwTransactionToken token, int playbackGroupId, System.Collections.Generic.IEnumerable<int> playbackIds) {
            base.Channel.SetPlaybacksInPlaybackGroup(token, playbackGroupId, playbackIds);
        }
        
        /// <summary>
        /// Lookups take no transaction token and return the channel's result unchanged; repeated
        /// calls each go to the service.
        /// </summary>
        public virtual Weltezo.Acw.Titan.PlaybackGroupInformation GetPlaybackGroupInformation(int playbackGroupId) {
            return base.Channel.GetPlaybackGroupInformation(playbackGroupId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.PlaybackGroupInformation> GetAllPlaybackGroups() {
            return base.Channel.GetAllPlaybackGroups();
        }
        
        public virtual bool DoesPlaybackGroupExist(int playbackGroupId) {
            return base.Channel.DoesPlaybackGroupExist(playbackGroupId);
        }
        
        /// <summary>
        /// The value is a TitanProperty typed by PlaybackGroupProperties and is passed on as a
        /// single object.
        /// </summary>
        public virtual void SetPlaybackGroupPropertyValue(AcwTransactionToken token, int playbackGroupId, Weltezo.Acw.Titan.TitanProperty<Weltezo.Acw.Titan.PlaybackGroupProperties> value) {
            base.Channel.SetPlaybackGroupPropertyValue(token, playbackGroupId, value);
        }
        
        /// <summary>
        /// Takes no transaction token, unlike the group edits above; clientId is forwarded as
        /// given.
        /// </summary>
        public virtual void UpdateUserReleaseSettings(bool releaseToHome, AcwRecordMask releaseMask, AcwTimeSpan releaseTime, AcwClientId clientId) {
            base.Channel.UpdateUserReleaseSettings(releaseToHome, releaseMask, releaseTime, clientId);
        }
        
        public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber) {
            return base.Channel.GetTitanIdFromUserNumber(userNumber);
        }
        
        public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber) {
            base.Channel.SetUserNumber(token, titanId, userNumber);
        }
        
        /// <summary>
        /// Bulk form of SetUserNumber: the dictionary maps each id to its user number and all
        /// entries go to the service in one call under one token.
        /// </summary>
        public virtual void SetUserNumbers(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, AcwUserNumber> idToUserNumber) {
            base.Channel.SetUserNumbers(token, idToUserNumber);
        }
        
        /// <summary>
        /// start is passed by reference, so whatever the channel writes back into it is visible to
        /// the caller after return and can be passed straight into a following call. The ids,
        /// idsToIgnore and first arguments are forwarded unchanged.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, System.Collections.Generic.HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first) {
            return base.Channel.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }
        
        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber) {
            return base.Channel.DoesUserNumberExist(userNumber);
        }
        
        /// <summary>
        /// Both start and searchup are forwarded unchanged; the search itself happens in the
        /// service, not here.
        /// </summary>
        public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup) {
            return base.Channel.GetNextFreeUserNumber(start, searchup);
        }
    }
}
