/*
 * Gives callers a typed proxy for the set list service and turns the service's change
 * notifications into .NET events. Every ISetList method passes its arguments unchanged to
 * base.Channel and returns the service's answer, so each call is a remote round trip with no local
 * caching or checks. In the other direction, the service calls the explicit ISetListStatus
 * methods, which put the id and change kind into a new args object and raise SetListUpdated or
 * TrackUpdated. Because callbacks use ConcurrencyMode.Multiple with no synchronization context,
 * handlers can run on several service threads at once.
 */
namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Carries only the set list id and the kind of change; call GetSetList to get the new state.
    /// </summary>
    public class SetListUpdatedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Copied unchanged from the callback argument with no range check, so a zero or negative
        /// id arrives exactly as the service sent it.
        /// </summary>
        private int setListId;
        
        private SetListTrackChangeType changeType;

        /// <summary>
        /// Writable so the callback can fill it in. The same args object goes to every handler
        /// attached to the event, so a value one handler sets here is seen by the handlers after
        /// it.
        /// </summary>
        public virtual int SetListId
        {
            get
            {
                return this.setListId;
            }
            set
            {
                this.setListId = value;
            }
        }

        public virtual SetListTrackChangeType ChangeType
        {
            get
            {
                return this.changeType;
            }
            set
            {
                this.changeType = value;
            }
        }
    }
    
    /// <summary>
    /// Carries only the track id and the kind of change; call GetTrack to get the new state.
    /// </summary>
    public class TrackUpdatedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Filled from the trackId callback argument with no check.
        /// </summary>
        private int trackId;
        
        private SetListTrackChangeType changeType;

        /// <summary>
        /// As with SetListUpdatedEventArgs, one instance is shared by all handlers of a single
        /// TrackUpdated raise.
        /// </summary>
        public virtual int TrackId
        {
            get
            {
                return this.trackId;
            }
            set
            {
                this.trackId = value;
            }
        }

        public virtual SetListTrackChangeType ChangeType
        {
            get
            {
                return this.changeType;
            }
            set
            {
                this.changeType = value;
            }
        }
    }
    
    /// <summary>
    /// ConcurrencyMode.Multiple with UseSynchronizationContext=false lets the service deliver
    /// callbacks on its own threads, several at a time. Handlers must therefore be thread-safe and
    /// must marshal to a UI thread themselves. DebuggerStepThrough makes the debugger step over
    /// these wrappers.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class SetListClient : Acw.AcwSessionDuplexClientBase<ISetList>, ISetList, ISetListStatusEvents, ISetListStatus
    {
        /// <summary>
        /// Raised from the ISetListStatus.SetListUpdated callback, not from any method a caller
        /// invokes on this client.
        /// </summary>
        public event System.EventHandler<Weltezo.Acw.Titan.Clients.SetListUpdatedEventArgs> SetListUpdated;
        
        public event System.EventHandler<Weltezo.Acw.Titan.Clients.TrackUpdatedEventArgs> TrackUpdated;
        
        /// <summary>
        /// Only stores the binding and endpoint; every method below reaches the service through
        /// base.Channel, which is built from them.
        /// </summary>
        public SetListClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Leaves the binding and endpoint unset, so they must be provided before the first call
        /// that touches base.Channel.
        /// </summary>
        public SetListClient() : 
                base()
        {
        }

        /// <summary>
        /// Methods that change data take a transaction token and the service decides whether it is
        /// valid; read methods take none.
        /// </summary>
        public virtual AcwSetListInformation Create(AcwTransactionToken token, string setListName)
        {
            return base.Channel.Create(token, setListName);
        }

        public virtual bool SetListExists(int setListId)
        {
            // Lets a caller check an id before asking for its details with GetSetList. The two are
            // separate round trips, so the set list can change in between.
            return base.Channel.SetListExists(setListId);
        }

        public virtual AcwSetListInformation GetSetList(int setListId)
        {
            return base.Channel.GetSetList(setListId);
        }

        public virtual void DeleteSetList(AcwTransactionToken token, int setListId)
        {
            base.Channel.DeleteSetList(token, setListId);
        }

        public virtual void SetSetListName(AcwTransactionToken token, int setListId, string legend)
        {
            base.Channel.SetSetListName(token, setListId, legend);
        }

        public virtual void SetSetListHalo(AcwTransactionToken token, int setListId, Acw.AcwColour halo)
        {
            base.Channel.SetSetListHalo(token, setListId, halo);
        }

        /// <summary>
        /// Pairs with GetSetList: reading every set list takes this call plus one GetSetList per
        /// id, for example 1 + 5 round trips for five set lists.
        /// </summary>
        public virtual System.Collections.Generic.List<int> GetSetListIds()
        {
            return base.Channel.GetSetListIds();
        }

        public virtual bool TrackExists(int trackId)
        {
            return base.Channel.TrackExists(trackId);
        }

        public virtual AcwTrackInformation GetTrack(int trackId)
        {
            return base.Channel.GetTrack(trackId);
        }

        /// <summary>
        /// Returns the id of the new track from the service.
        /// </summary>
        public virtual int AddTrack(AcwTransactionToken token, int setListId, string trackName, int page)
        {
            return base.Channel.AddTrack(token, setListId, trackName, page);
        }

        public virtual bool DeleteTrack(AcwTransactionToken token, int trackId)
        {
            // Unlike DeleteSetList, which returns nothing, this passes back the service's bool
            // result, so callers should check it.
            return base.Channel.DeleteTrack(token, trackId);
        }

        /// <summary>
        /// CopyTrack and MoveTrack take the same arguments; the option decides where the tracks go
        /// relative to destinationTrackId.
        /// </summary>
        public virtual bool CopyTrack(AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, AcwSetListMoveOptions option)
        {
            return base.Channel.CopyTrack(token, sourceSetListId, sourceTrackIds, destinationSetListId, destinationTrackId, option);
        }

        public virtual AcwTrackInformation GetTrackFromSetList(int setListId, int trackId)
        {
            // Needs both ids, whereas GetTrack looks a track up by its id alone.
            return base.Channel.GetTrackFromSetList(setListId, trackId);
        }

        public virtual System.Collections.Generic.List<AcwTrackInformation> GetTracks(int setListId)
        {
            return base.Channel.GetTracks(setListId);
        }

        public virtual bool MoveTrack(AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, AcwSetListMoveOptions option)
        {
            // Sends exactly the same arguments as CopyTrack; only the service operation called
            // differs.
            return base.Channel.MoveTrack(token, sourceSetListId, sourceTrackIds, destinationSetListId, destinationTrackId, option);
        }

        public virtual bool AddNote(AcwTransactionToken token, int trackId, string strNote)
        {
            return base.Channel.AddNote(token, trackId, strNote);
        }

        public virtual bool RemoveNotes(AcwTransactionToken token, int trackId)
        {
            // Takes no note argument, so this client has no call for removing a single note from
            // the list GetNotes returns.
            return base.Channel.RemoveNotes(token, trackId);
        }

        public virtual System.Collections.Generic.List<string> GetNotes(int trackId)
        {
            return base.Channel.GetNotes(trackId);
        }

        public virtual bool UpdateTrackName(AcwTransactionToken token, int trackId, string strTrackName)
        {
            return base.Channel.UpdateTrackName(token, trackId, strTrackName);
        }

        public virtual bool UpdateTrackHalo(AcwTransactionToken token, int trackId, Acw.AcwColour halo)
        {
            return base.Channel.UpdateTrackHalo(token, trackId, halo);
        }

        public virtual bool RecordSnapshot(AcwTransactionToken token, int trackId, int workspaceId, int pageId, System.Collections.Generic.List<int> macroIds)
        {
            // macroIds is not checked here and goes to the service as given.
            return base.Channel.RecordSnapshot(token, trackId, workspaceId, pageId, macroIds);
        }

        public virtual bool AddMacros(AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds)
        {
            return base.Channel.AddMacros(token, trackId, macroIds);
        }

        public virtual bool RemoveMacros(AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds)
        {
            return base.Channel.RemoveMacros(token, trackId, macroIds);
        }

        public virtual bool AddWorkspace(AcwTransactionToken token, int trackId, int workspace)
        {
            return base.Channel.AddWorkspace(token, trackId, workspace);
        }

        public virtual bool RemoveWorkspace(AcwTransactionToken token, int trackId)
        {
            // Takes only the track id, while AddWorkspace also takes the workspace number.
            return base.Channel.RemoveWorkspace(token, trackId);
        }

        public virtual bool MoveTrackProperty(AcwTransactionToken token, int sourceTrackId, int destinationTrackId, System.Collections.Generic.List<int> propertyId)
        {
            // Passes both track ids and the property id list straight through; the service decides
            // which properties move.
            return base.Channel.MoveTrackProperty(token, sourceTrackId, destinationTrackId, propertyId);
        }
        
        /// <summary>
        /// Parking needs the set list id, but unparking needs only the track id.
        /// </summary>
        public virtual bool ParkTrack(AcwTransactionToken token, int setListId, int trackId)
        {
            return base.Channel.ParkTrack(token, setListId, trackId);
        }
        
        public virtual bool UnParkTrack(AcwTransactionToken token, int trackId)
        {
            return base.Channel.UnParkTrack(token, trackId);
        }

        public virtual void AddDefaultMacros(AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds)
        {
            // Default macros are set per set list rather than per track. This call returns
            // nothing, so the caller cannot tell from it whether anything changed.
            base.Channel.AddDefaultMacros(token, setListId, macroIds);
        }

        public virtual void RemoveDefaultMacros(AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds)
        {
            base.Channel.RemoveDefaultMacros(token, setListId, macroIds);
        }

        /// <summary>
        /// SetListUpdated and TrackUpdated are only raised after the service has taken this
        /// registration; use the same id to unregister.
        /// </summary>
        public virtual void RegisterSetListNotification(string notificationId)
        {
            base.Channel.RegisterSetListNotification(notificationId);
        }

        public virtual void UnRegisterSetListNotification(string notificationId)
        {
            base.Channel.UnRegisterSetListNotification(notificationId);
        }

        /// <summary>
        /// Explicit implementation: the service calls this, while subscribers use the
        /// SetListUpdated event of the same name.
        /// </summary>
        void ISetListStatus.SetListUpdated(int setListId, SetListTrackChangeType changeType)
        {
            try
            {
                // With no subscriber the notification is dropped. An exception from a handler goes
                // to RaiseUnhandledException so it does not reach the service.
                if ((this.SetListUpdated != null))
                {
                    // A new args object is built for each callback, so two callbacks running at
                    // the same time never share or overwrite each other's args.
                    SetListUpdatedEventArgs e = new SetListUpdatedEventArgs();
                    e.SetListId = setListId;
                    e.ChangeType = changeType;
                    // The event field is read again here. If the last handler is removed on
                    // another thread after the null check, this call throws
                    // NullReferenceException, and the catch below hands it to
                    // RaiseUnhandledException.
                    this.SetListUpdated(this, e);
                }
            }
            catch (System.Exception exception)
            {
                this.RaiseUnhandledException(exception);
            }
        }

        /// <summary>
        /// Explicit implementation so this callback does not clash with the TrackUpdated event.
        /// </summary>
        void ISetListStatus.TrackUpdated(int trackId, SetListTrackChangeType changeType)
        {
            try
            {
                // With no subscriber the notification is dropped. An exception from a handler goes
                // to RaiseUnhandledException.
                if ((this.TrackUpdated != null))
                {
                    // Built fresh for each callback, as in SetListUpdated, so concurrent track
                    // callbacks keep separate args.
                    TrackUpdatedEventArgs e = new TrackUpdatedEventArgs();
                    e.TrackId = trackId;
                    e.ChangeType = changeType;
                    // This is the same second read of the event field as in SetListUpdated, with
                    // the same race on handler removal.
                    this.TrackUpdated(this, e);
                }
            }
            catch (System.Exception exception)
            {
                this.RaiseUnhandledException(exception);
            }
        }
    }
}
