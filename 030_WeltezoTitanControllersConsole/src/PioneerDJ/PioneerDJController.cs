/*
 * Mirrors networked DJ player state for the console menus. It keeps a cache of player-state items
 * keyed by player id, an on/off map per player and the last system status, and it sends
 * deck-to-master bindings, the master player and BPM-trigger settings to the command client.
 * Setting Session hooks connect and disconnect. On connect it fetches the command client and an
 * events client whose handlers cover player-data, play-head and status events. Player-data events
 * create or refresh cache items, play-head events only move CurrentTime, and status events run
 * SetSystemStatus, which can raise BoundCDJError. InitialiseShow clears the cache and refills it,
 * so nothing loads there unless the session is already connected.
 */
using Weltezo.Acw;
using Weltezo.Acw.Citp;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PioneerDJ.Events;
using Weltezo.Keyboard;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Weltezo.Titan.Controllers.Console.PioneerDJ
{
    [MenuProvider("PioneerDJ")]
    public class PioneerDJController : InfoController<int>
    {
        /// <summary>
        /// Players 1 to 4 start as off. SetSystemStatus only updates keys already in this map, so
        /// status for any other id is ignored.
        /// </summary>
        public Dictionary<int, bool> PlayerStates { get; set; } = new Dictionary<int, bool> { { 1, false }, { 2, false }, { 3, false }, { 4, false } };
        /// <summary>
        /// Id 0 is the master deck slot, which SetSystemStatus looks up in CDJs when the master
        /// player's state changes.
        /// </summary>
        const int MasterDeckId = 0;

        ITitanSession session;
        /// <summary>
        /// This is the command client. It is null until OnSessionConnected and is set back to null
        /// on disconnect, which makes TitanPioneerDJClient return null.
        /// </summary>
        TitanClientAdaptor<IPioneerDJ, INullInterface> pioneerDJ;
        /// <summary>
        /// Assigned only through PioneerDJEventsClient, so the callback handlers move with it.
        /// </summary>
        TitanClientAdaptor<IPioneerDJEvents, INotifyPioneerDJEventsEvents> titanPioneerDJEventsClient;
        Dictionary<int, PioneerDJPlayerStateInfo> cdjs;

        /// <summary>
        /// Menu-exposed flag raised when a deck with a master binding goes offline. It stays set
        /// until ClearWarning or InitialiseShow resets it.
        /// </summary>
        [MenuPropertyAttribute("BoundCDJError", false)]
        readonly MenuProperty<bool> bouundCDJErrorProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Session is assigned first so the connection handlers are attached before the cache is
        /// created and the interfaces are registered.
        /// </summary>
        public PioneerDJController(ITitanSession session) : base(true)
        {
            Session = session;
            // This is a static assignment, so the adaptor reaches whichever controller was
            // constructed most recently.
            Titan.Controllers.Console.Triggers.DJTapStimulusAdaptor.DJTapController = this;
            CDJs = new Dictionary<int, PioneerDJPlayerStateInfo>();
            RegisterInterfaces();
        }
        #region Menus
        #region Registration

        /// <summary>
        /// Registers the property, event and provider names that menus use to find this controller.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("PioneerDJ.Controller", this);
            Provider.RegisterEvent("PioneerDJ.PlayerUpdated");
            Provider.RegisterProvider(this);
        }

        #endregion

        public override void InitialiseShow()
        {
            // Clearing first stops decks that have vanished from lingering. If the client is not
            // connected, FillPlayersFromTitan returns at once and the cache stays empty until
            // player events arrive.
            CDJs.Clear();       
            BoundCDJError = false;
            FillPlayersFromTitan();
            base.InitialiseShow();
        }

        #region Master binding
        [MenuActionAttribute("BindDeckToMaster", "Bind Deck to Speed Master")]
        public void BindDeckToMaster(int deckId, AcwMaster master)
        {
            TitanPioneerDJClient.BindDJTapToMaster(session.CreateToken("Bind Deck to Speed Master"), deckId, master);
        }

        [MenuActionAttribute("UnBindDeckFromMaster", "UnBind Deck from Speed Master")]
        public void UnBindDeckFromMaster(int deckId)
        {
            TitanPioneerDJClient.UnBindDJTapFromMaster(session.CreateToken("UnBind Deck from Speed Master"), deckId);
        }

        /// <summary>
        /// Written only by SetSystemStatus, so it reflects the last reported status. Sending a new
        /// value does not change it locally.
        /// </summary>
        public bool BPMTriggersEnabled { get; set; }

        [MenuActionAttribute("SetBPMTriggersEnabled", "Sets if the BPM triggers are enabled")]
        public void SetBPMTriggersEnabled(bool enabled)
        {
            TitanPioneerDJClient.SetBPMTriggersEnabled(session.CreateToken("Toggle Pioneer BPM Triggers"), enabled);
        }

        [MenuActionAttribute("ToggleBPMTriggersEnabled", "Sets if the BPM triggers are enabled")]
        public void ToggleBPMTriggersEnabled()
        {
            // Flips the last reported value. For example, if the last status said true, this sends
            // false.
            SetBPMTriggersEnabled(!BPMTriggersEnabled);
        }

        /// <summary>
        /// Written from status before SetSystemStatus checks player changes against it.
        /// </summary>
        public int MasterPlayerId { get; set; }

        [MenuActionAttribute("SetMasterPlayer", "Sets the master player")]
        public void SetMasterPlayer(int playerId)
        {
            TitanPioneerDJClient.SetMasterPlayer(playerId);
        }


        #endregion



        #endregion
        #region Titan Connection

        /// <summary>
        /// The setter moves the connect and disconnect handlers from the old session to the new
        /// one. It also passes the new session to each child controller that implements
        /// ITitanController.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return session;
            }
            set
            {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }
                session = value;
                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }
                foreach (var controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }


        /// <summary>
        /// Returns null whenever no session is connected; FillPlayersFromTitan checks for this.
        /// </summary>
        public virtual IPioneerDJ TitanPioneerDJClient
        {
            get
            {
                return pioneerDJ != null ? pioneerDJ.Client : null;
            }
        }

        #endregion
        #region Titan Events

        /// <summary>
        /// Each connect fetches a fresh command client and builds an events client. The first
        /// lambda sets EventFrequency and subscribes player-update, play-head and status events for
        /// this session's client id with an allow-all filter. The second lambda unsubscribes
        /// everything for that id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            pioneerDJ = this.Session.GetClient<IPioneerDJ>();
            PioneerDJEventsClient = this.Session.GetClient<IPioneerDJEvents, INotifyPioneerDJEventsEvents>(
                   new Action<IPioneerDJEvents>(c =>
                   {

                       c.EventFrequency = 1;
                       c.Subscribe(PioneerDJEvents.PlayerUpdate, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                       c.Subscribe(PioneerDJEvents.PlayHead, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                       c.Subscribe(PioneerDJEvents.Status, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);                       
                   }),
                   new Action<IPioneerDJEvents>(c =>
                   {
                       c.UnSubscribeAll(this.Session.ClientId.ClientId); })
                   );
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            pioneerDJ = null;
        }

        /// <summary>
        /// Swaps the three callback handlers from the old adaptor to the new one. Assigning the
        /// same adaptor again does nothing, so handlers are not attached twice to one adaptor.
        /// </summary>
        protected TitanClientAdaptor<IPioneerDJEvents, INotifyPioneerDJEventsEvents> PioneerDJEventsClient
        {
            get
            {
                return titanPioneerDJEventsClient;
            }
            set
            {
                if (titanPioneerDJEventsClient != value)
                {
                    if (titanPioneerDJEventsClient != null)
                    {
                        titanPioneerDJEventsClient.CallbackEvents.PlayerDataChanged -= this.PioneerCallbackEvent_PlayerDataChanged;
                        titanPioneerDJEventsClient.CallbackEvents.PlayHeadChanged -= PioneerCallbackEvent_PlayHeadChanged;
                        titanPioneerDJEventsClient.CallbackEvents.StatusChanged -= PioneerCallbackEvent_StatusChanged;
                    }
                    titanPioneerDJEventsClient = value;
                    if (titanPioneerDJEventsClient != null)
                    {
                        titanPioneerDJEventsClient.CallbackEvents.PlayerDataChanged += PioneerCallbackEvent_PlayerDataChanged;
                        titanPioneerDJEventsClient.CallbackEvents.PlayHeadChanged += PioneerCallbackEvent_PlayHeadChanged;
                        titanPioneerDJEventsClient.CallbackEvents.StatusChanged += PioneerCallbackEvent_StatusChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Raised after any deck data change: a play-head move, an item refresh or a full fill.
        /// </summary>
        public event EventHandler PlayerUpdated;
        public event EventHandler StatusUpdated;

        protected virtual void RaiseStatusUpdated()
        {
            StatusUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null event args, player data or item list is skipped. Each changed item refreshes its
        /// player by id, so an id seen for the first time gets a new cache entry.
        /// </summary>
        void PioneerCallbackEvent_PlayerDataChanged(object sender, PlayerDataChangedEventArgs e)
        {
            if (e != null)
            {
                if (e.PlayerData != null)
                {
                    if (e.PlayerData.Items != null)
                    {
                        foreach (var change in e.PlayerData.Items)
                        {
                             UpdatePlayer(change.Id);
                        }
                    }
                   
                }
            }

        }
        /// <summary>
        /// Creates the cache item if it is missing, requesting big and small waveforms, then starts
        /// an asynchronous refresh of that item.
        /// </summary>
        private void UpdatePlayer(int id)
        {
            this.EnsureItemExists(id, GetInfoOptions.GetBigWaveforms | GetInfoOptions.GetSmallWaveforms);
            this.UpdateInfoItemAsync(id);   
        }

        /// <summary>
        /// Only cached players are updated: for an unknown id the pattern match fails and the
        /// change is dropped. PlayerUpdated fires once per matching change, so a batch of three
        /// raises it three times.
        /// </summary>
        void PioneerCallbackEvent_PlayHeadChanged(object sender, PlayHeadChangedEventArgs e)
        {
            foreach (var change in e.PlayHeadData)
            {
                StateInfo stateInfo;
                this.TryGetInfoItem(change.Id,out stateInfo);
                if (stateInfo is PioneerDJPlayerStateInfo info)                
                {
                    info.CurrentTime = change.CurrentTime;                 
                    PlayerUpdated?.Invoke(this, new EventArgs());
                    info.OnUpdated();
                }
            }          
        }
        /// <summary>
        /// Entries are applied in order, so the last one decides the health, master and trigger
        /// values.
        /// </summary>
        void PioneerCallbackEvent_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            foreach (var change in e.StatusData)
            {
                SetSystemStatus(change);
            }
        }

        /// <summary>
        /// Copies the scalar status, then records each tracked player whose state differs and
        /// checks whether that change strands a master binding. RaiseStatusUpdated runs even when
        /// nothing changed. This method only ever sets BoundCDJError; it never clears it.
        /// </summary>
        public void SetSystemStatus(PioneerDJStatusData statusData)
        {
            Healthy = statusData.Healthy;
            // Set before the loop so the master check below uses the master id from this same
            // status.
            MasterPlayerId = statusData.MasterPlayerId;
            BPMTriggersEnabled = statusData.BPMTriggersEnabled;
            foreach (KeyValuePair<int, bool> change in statusData.PlayerStates)
            {
                if (PlayerStates.ContainsKey(change.Key) && change.Value != PlayerStates[change.Key])
                {
                    var changed = false;
                    if (change.Value != PlayerStates[change.Key])
                    {
                        PlayerStates[change.Key] = change.Value;
                        changed = true;
                    }
                    if (changed)
                    {
                        if (CDJs.ContainsKey(change.Key))
                        {
                            // Only a change to off counts. A bound deck coming back on leaves the
                            // flag as it is.
                            if (CDJs[change.Key].HasMasterBinding && !change.Value)
                            {
                                this.BoundCDJError = true;
                            }
                        }
                        // For example, with MasterPlayerId 2 and CDJs[0].HasMasterBinding true,
                        // player 2 going from true to false sets the error.
                        if (change.Key == this.MasterPlayerId)
                        {
                            if (CDJs.ContainsKey(0))
                            {
                                if (CDJs[0].HasMasterBinding && !change.Value)
                                {
                                    this.BoundCDJError = true;
                                }
                            }
                        }
                    }
                }


            }
            RaiseStatusUpdated();
        }

        #endregion
        #region CDJ Connection 
        /// <summary>
        /// Applies the current status, then creates a cache item for each reported player and
        /// records it in CDJs. PlayerUpdated fires once at the end, even when the list is empty.
        /// </summary>
        public void FillPlayersFromTitan()
        {
            if (this.TitanPioneerDJClient == null)
            {
                return;
            }

            SetSystemStatus(this.TitanPioneerDJClient.GetSystemStatus());

            var players = this.TitanPioneerDJClient.GetAllCDJsWithWaveforms();

            foreach (var player in players)
            {
                this.EnsureItemExists(player.Id, GetInfoOptions.GetBigWaveforms | GetInfoOptions.GetSmallWaveforms);

                var stateInfo = this.GetInfoItem(player.Id);
                var result = stateInfo as PioneerDJPlayerStateInfo;

                if (result != null)
                {
                    CDJs[player.Id] = result;
                }
            }
            PlayerUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Supplies new cache items. Returning the player-state type is what lets the as-casts in
        /// this class succeed.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new PioneerDJPlayerStateInfo();
        }

        /// <summary>
        /// Copies the remote deck record onto the cached item, with TrackName going to TrackTitle
        /// and TrackLength to TotalTime. CurrentTime is left alone because play-head events own it.
        /// Items of any other type are left unchanged.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            PioneerDJPlayerStateInfo djState = info as PioneerDJPlayerStateInfo;

            if (djState != null)
            {
                var infoFromRemote = TitanPioneerDJClient.GetCDJWithWaveform(id);
                //We've set it to download waveforms on startup, as we're busy connecting anyway, and it's probably easier bundling into one call
                djState.Artist = infoFromRemote.Artist;
                djState.BPM = infoFromRemote.BPM;
                djState.TrackTitle = infoFromRemote.TrackName;
                djState.SmallWaveform = infoFromRemote.SmallWaveformData;
                djState.BigWaveform = infoFromRemote.BigWaveformData;
                djState.TotalTime = infoFromRemote.TrackLength;
                djState.SyncMaster = infoFromRemote.SyncMaster;
                djState.DeckState = infoFromRemote.DeckState;
                djState.BeatData = infoFromRemote.BeatData;
                djState.HasMasterBinding = infoFromRemote.HasMasterBinding;
                CDJs[id] = djState;

                PlayerUpdated?.Invoke(this, new EventArgs());


            }
        }
        #endregion

        #region Xml Outputting


        /// <summary>
        /// Element name for this controller's XML output.
        /// </summary>
        public override string XmlNodeName => "djTap";

        #endregion

        /// <summary>
        /// Maps player id to cached state. It is filled by FillPlayersFromTitan and
        /// UpdateInfoItemMarshalled and cleared by InitialiseShow.
        /// </summary>
        public Dictionary<int, PioneerDJPlayerStateInfo> CDJs { get => cdjs; set => cdjs = value; }
        public bool Healthy { get; set; }

        #region Bound CDJ Warning

        /// <summary>
        /// Menu action that resets the flag raised by SetSystemStatus.
        /// </summary>
        [MenuActionAttribute("ClearWarning", "Clear warning of lost CDJ")]
        public void ClearWarning()
        {
            BoundCDJError = false;
        }


        /// <summary>
        /// Reads and writes through the menu-exposed property rather than a plain field.
        /// </summary>
        public bool BoundCDJError
        {
            get
            {
                return this.bouundCDJErrorProperty.Value;
            }
            set
            {
                this.bouundCDJErrorProperty.Value = value;
            }
        }
        #endregion
    }
}
