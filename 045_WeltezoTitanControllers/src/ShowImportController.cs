/*
 * Catalogues show files for import, presents their fixtures, playbacks, palettes, groups, users
 * and key profiles as import handles, and copies chosen items into the running show through the
 * show client. ProcessShowInformation uploads the file if it is on another device, asks the show
 * client to catalogue it, stores the result in showImportInfo and builds import handles from it;
 * the handle attribute methods then read legends, icons, halos and user numbers back from that
 * catalogue. Copy, Move and Link only queue handles in HandlesToImport, and TransferHandles or
 * QuickImport later pass queued handles to ImportItems, then release and reclaim each new handle
 * at its target slot. Fixture mappings between an imported show and the current one live in each
 * catalogue's FixtureMappings, can also be sent to the show client, and are copied onto the
 * fixture import handles. The show and streaming clients exist only while the session is
 * connected, so each call to them needs a live connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Users;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Users;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{

    /// <summary>
    /// Registers the controller with the menu framework under the provider name "ShowImport". Menu
    /// properties and actions on this class are reached through that name, and RegisterInterfaces
    /// adds the "ShowImport.*" property and event names.
    /// </summary>
    [MenuProvider("ShowImport")]
    public class ShowImportController : Controller, ITitanController, IDisposable, IHandleFunctionProvider
	{
		/// <summary>
		/// Current session; the Session setter moves the Connected and Disconnected subscriptions
		/// from the old session to the new one.
		/// </summary>
		private ITitanSession session;
		/// <summary>
		/// Set on connect and cleared on disconnect, so TitanShow is null whenever the session is
		/// not connected.
		/// </summary>
		private TitanClientAdaptor<IShow, INullInterface> showClient;
		/// <summary>
		/// Backing field of the Handles property. It is used for vacancy checks, release and claim
		/// during imports, and as the Controller of every import handle this class creates.
		/// </summary>
		private HandleController handleController;
		
		public PlaybackController Playbacks { get; set; }
		public FixtureController Fixtures { get; set; }
		public PaletteController Palettes { get; set; }
		public GroupController Groups { get; set; }
		public Users.UserController Users { get; set; }
		public ProfileController Profiles { get; set; }
		public TitanEngineController TitanEngine { get; set; }

		#region Menu Properties Definitions

        /// <summary>
        /// True while an import or catalogue request runs; each method that sets it resets it in a
        /// finally block, so the flag clears even when the import throws.
        /// </summary>
        [MenuProperty("ImportInProgress", false)]
		private readonly MenuProperty<bool> importInProgress = new MenuProperty<bool>(false);

		#endregion

		/// <summary>
		/// Queue of handles waiting to be imported, each with the slot index it should land on.
		/// Copy, Move and Link add to it; TransferHandles empties it after a successful pass;
		/// QuickImport clears it first and refills it from its own argument.
		/// </summary>
		private List<HandleAndDestinationIndex> HandlesToImport = new List<HandleAndDestinationIndex>();

        /// <summary>
        /// Catalogue of every imported show, keyed by show id. Nearly every lookup in this class
        /// starts here, and an id that is missing makes those lookups return null, zero or an empty
        /// value.
        /// </summary>
        private Dictionary<AcwShowId, AcwShowImportInformation> showImportInfo = new Dictionary<AcwShowId, AcwShowImportInformation>();

		/// <summary>
		/// Stores the sibling controllers and claims every import handle type for this controller.
		/// The parameter named Handles hides the property of the same name, so the registration
		/// calls below go to the argument directly, after the property has been set from it.
		/// </summary>
		public ShowImportController( 
            HandleController Handles,
            PlaybackController playbacks,
            FixtureController fixtures, 
            GroupController groups, 
            Users.UserController users,
            PaletteController palettes,
            ProfileController profiles,
            TitanEngineController titanEngine)
		{
            this.Playbacks = playbacks;
			this.Fixtures = fixtures;
            this.Palettes = palettes;
			this.Groups = groups;
			this.Users = users;
            this.Profiles = profiles;
			this.Handles = Handles;
            this.TitanEngine = titanEngine;

			// Makes this controller the action and attribute provider for the six import handle
			// kinds, so copy, move, link, legend, icon and halo requests for them are routed to
			// the methods below.
			Handles.RegisterHandleActionsController(typeof(ImportPlaybackHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportPaletteHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportFixtureHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportGroupHandle), this);
            Handles.RegisterHandleActionsController(typeof(ImportUserHandle), this);
            Handles.RegisterHandleActionsController(typeof(ImportKeyProfileHandle), this);

			// Runs last so the menu provider, property and event names are registered only once
			// the dependencies above are in place.
			RegisterInterfaces();
		}
		
		#region ITitanController Members

		/// <summary>
		/// Passing a new session also passes it on to every child controller that is an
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
				// Unhooks from the previous session before the field is replaced, so a session
				// that has been swapped out can no longer call OnSessionConnected or
				// OnSessionDisconnected.
				if (session != null)
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}

				session = value;

				if (session != null)
				{
					session.Connected += this.OnSessionConnected;
					session.Disconnected += this.OnSessionDisconnected;
				}

				// Passes the same session, including null, to each child that is an
				// ITitanController, so children connect and disconnect with this controller.
				foreach (Controller controller in childControllers)
				{
					if (controller is ITitanController)
					{
						((ITitanController)controller).Session = value;
					}
				}
			}
		}
		#endregion

        /// <summary>
        /// Show client interface, or null when no client adaptor is held because the session is not
        /// connected. Virtual so a subclass can supply another show client.
        /// </summary>
        protected virtual IShow TitanShow
        {
            get
            {
                return showClient?.Client;
            }
        }

        /// <summary>
        /// Fetches the show and file streaming clients once the connection is up; until this runs,
        /// TitanShow and FileStreaming are null.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            showClient = Session.GetClient<IShow>();
		    FileStreamingClient = Session.GetClient<IStreaming>();
        }

        /// <summary>
        /// Streaming client used only to upload a show file that lives on another device; null
        /// while disconnected.
        /// </summary>
        private IStreaming FileStreaming => FileStreamingClient?.Client;

        private TitanClientAdaptor<IStreaming, INullInterface> FileStreamingClient { get; set; }

        /// <summary>
        /// Drops both client adaptors so later calls cannot reach a session that has gone away.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            showClient = null;
		    FileStreamingClient = null;
        }

        /// <summary>
        /// Builds a state-info object for an import handle by looking up its item in the catalogue
        /// of its show. Non-import handles, handles with a null show id and import handles of any
        /// other kind return null. Fixture handles also carry the manufacturer and model found from
        /// the fixture's model id.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
		{
            if (handle is IImportHandle)
            {
                AcwShowId showId = ((IImportHandle)handle).ShowId;
                if (showId != null)
                {
                    if (handle is ImportFixtureHandle)
                    {
                        int itemId = ((ImportFixtureHandle)handle).FixtureId;
                        AcwFixtureModelModeInformation modelModeInfo = null;
                        FixtureInformation info = this.GetFixtureInfo(showId, itemId, out modelModeInfo);

                        return new FixtureStateInfo
                        {
                            FixtureInfo = info,
                            FixtureModelModeInfo = new FixtureModelModeStateInfo { Info = modelModeInfo }
                        };
                    }
                    else if (handle is ImportPlaybackHandle)
                    {
                        int itemId = ((ImportPlaybackHandle)handle).PlaybackId;
                        PlaybackInformation info = this.GetPlaybackInfo(showId, itemId);
                        return new ImportPlaybackStateInfo { PlaybackInfo = info };

                    }
                    else if (handle is ImportGroupHandle)
                    {
                        int itemId = ((ImportGroupHandle)handle).GroupId;
                        GroupInformation info = this.GetGroupInfo(showId, itemId);

                        return new GroupStateInfo { GroupInfo = info };
                    }
                    else if (handle is ImportPaletteHandle)
                    {
                        int itemId = ((ImportPaletteHandle)handle).PaletteId;
                        PaletteInformation info = this.GetPaletteInfo(showId, itemId);

                        return new PaletteStateInfo { PaletteInfo = info };
                    }
                    else if (handle is ImportUserHandle)
                    {
                        int itemId = ((ImportUserHandle)handle).UserId;
                        AcwUserInformation info = this.GetUserInfo(showId, itemId);

                        return new UserStateInfo { Info = info };
                    }
                    else if (handle is ImportKeyProfileHandle)
                    {
                        int itemId = ((ImportKeyProfileHandle)handle).TitanId;
                        KeyProfile info = this.GetProfileInfo(showId, itemId);

                        return new KeyProfileStateInfo { Info = info };
                    }
                }
            }
            return null;
		}

        /// <summary>
        /// Finds a catalogued fixture by show id and fixture id, returning null when the show or
        /// the fixture is not in the catalogue.
        /// </summary>
        private FixtureInformation GetFixtureInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                FixtureInformation info = null;
                if (showInfo.Fixtures.TryGetValue(itemId, out info))
                {
                    return info;
                }                
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the two-argument overload, but also builds a model-mode info from the
        /// catalogue's fixture model whose ModelId matches the fixture's. Only Model and
        /// Manufacturer are copied into it. Both outputs are null when the fixture is not found.
        /// </summary>
        private FixtureInformation GetFixtureInfo(AcwShowId showId, int itemId, out AcwFixtureModelModeInformation modelModeInfo)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                FixtureInformation info = null;
                if (showInfo.Fixtures.TryGetValue(itemId, out info))
                {
                    // First throws if the catalogue holds no model with the fixture's model id, so
                    // every catalogued fixture needs its model in FixtureModels.
                    AcwFixtureModelInformation model = showInfo.FixtureModels.Where(f => f.ModelId == info.FixtureModelModeId.ModelId).First();
                    modelModeInfo = new AcwFixtureModelModeInformation { Model = model.Model, Manufacturer = model.Manufacturer };
                    return info;
                }
            }

            modelModeInfo = null;
            return null;
        }

        /// <summary>
        /// Returns the catalogued model entry for a fixture's model id, or null when the show or
        /// fixture is unknown; First throws if the fixture's model is not listed.
        /// </summary>
        private AcwFixtureModelInformation GetFixtureModelInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            FixtureInformation fixture;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo) && showInfo.Fixtures.TryGetValue(itemId, out fixture))
            {
                return showInfo.FixtureModels.Where(f => f.ModelId == fixture.FixtureModelModeId.ModelId).First();
            }

            return null;
        }

        /// <summary>
        /// Finds a catalogued playback by show id and playback id, or null when either is missing.
        /// The group, palette and user lookups below follow the same pattern against their own
        /// catalogue dictionaries.
        /// </summary>
        private PlaybackInformation GetPlaybackInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                PlaybackInformation info = null;
                if (showInfo.Playbacks.TryGetValue(itemId, out info))
                {
                    return info;
                }
            }
            return null;
        }

        private GroupInformation GetGroupInfo(AcwShowId showId , int itemId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                GroupInformation info = null;
                if (showInfo.Groups.TryGetValue(itemId, out info))
                {
                    return info;
                }
            }
            return null;
        }

        private PaletteInformation GetPaletteInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                PaletteInformation info = null;
                if (showInfo.Palettes.TryGetValue(itemId, out info))
                {
                    return info;
                }
            }
            return null;
        }

        private AcwUserInformation GetUserInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                AcwUserInformation info = null;
                if (showInfo.Users.TryGetValue(itemId, out info))
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps a catalogued key profile in a new KeyProfile on each call. The catalogue's
        /// GenericEntities is indexed with "Profiles" directly, so the show's catalogue must have
        /// that entry for the lookup to succeed.
        /// </summary>
        private KeyProfile GetProfileInfo(AcwShowId showId, int itemId)
        {
            AcwShowImportInformation showInfo;
            AcwGenericEntity profile;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo) && showInfo.GenericEntities["Profiles"].TryGetValue(itemId, out profile))
            {
                return new KeyProfile(profile);
            }
            return null;
        }

        /// <summary>
        /// GetInfo builds its result from the catalogue on each call, so no per-client state is
        /// kept and registering or deregistering a client changes nothing.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// Produces the display text for an import handle, falling back to a fixed word for its
        /// kind when the item is not in the catalogue, and "Imported Item" for any other handle.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
		{
            if (handle is ImportFixtureHandle)
            {
                ImportFixtureHandle importFixtureHandle = (ImportFixtureHandle)handle;
                int itemId = importFixtureHandle.FixtureId;
                FixtureInformation fixtureInfo = GetFixtureInfo(importFixtureHandle.ShowId, itemId);
                AcwFixtureModelInformation ftypeInfo = GetFixtureModelInfo(importFixtureHandle.ShowId, itemId);

                if (fixtureInfo != null)
                {
                    string legend = GetFixtureDisplayLegend(shortDescription, fixtureInfo, ftypeInfo);
                    if (string.IsNullOrEmpty(legend))
                    {
                        legend = ftypeInfo.Manufacturer + ftypeInfo.Model;
                    }

                    return legend;
                }

                return "Fixture";
            }
            else if (handle is ImportPlaybackHandle)
            {
                ImportPlaybackHandle importPlaybackHandle = (ImportPlaybackHandle)handle;
                int itemId = importPlaybackHandle.PlaybackId;
                PlaybackInformation info = GetPlaybackInfo(importPlaybackHandle.ShowId, itemId);

                // An unnamed playback is described by its type and user number, for example an
                // unnamed cue list becomes "Cue List " followed by its user number. An unnamed
                // playback of any other type falls through to "Playback".
                if (info != null)
                {
                    if (string.IsNullOrEmpty(info.Name))
                    {
                        if (info.Type == AcwPlaybackType.Chase)
                        {
                            return string.Format("Chase {0}", info.UserNumber);
                        }
                        else if (info.Type == AcwPlaybackType.Cue)
                        {
                            return string.Format("Cue {0}", info.UserNumber);
                        }
                        else if (info.Type == AcwPlaybackType.CueList)
                        {
                            return string.Format("Cue List {0}", info.UserNumber);
                        }
                    }
                    else
                    {
                        return info.Name;
                    }
                }

                return "Playback";
            }
            else if ( handle is ImportPaletteHandle )
            {
                ImportPaletteHandle importPaletteHandle = (ImportPaletteHandle)handle;
                int itemId = importPaletteHandle.PaletteId;
                PaletteInformation info = GetPaletteInfo(importPaletteHandle.ShowId, itemId);

                if (info != null)
                {
                    // A palette with an empty name reads "Palette"; a group, by contrast, returns
                    // its Name even if that is empty.
                    if (string.IsNullOrEmpty(info.Name))
                    {
                        return "Palette";
                    }
                    else
                    {
                        return info.Name;
                    }


                }

                return "Palette";
            }
            else if (handle is ImportGroupHandle)
            {
                ImportGroupHandle importGroupHandle = (ImportGroupHandle)handle;
                int itemId = importGroupHandle.GroupId;
                GroupInformation info = GetGroupInfo(importGroupHandle.ShowId, itemId);
                if (info != null)
                {
                    return info.Name;                    
                }
                return "Group";
            }
            else if (handle is ImportUserHandle)
            {
                ImportUserHandle importUserHandle = (ImportUserHandle)handle;
                int itemId = importUserHandle.UserId;
                AcwUserInformation info = GetUserInfo(importUserHandle.ShowId, itemId);
                if (info != null)
                {
                    return info.Legend;
                }
                return "User";
            }
            else if (handle is ImportKeyProfileHandle)
            {
                ImportKeyProfileHandle importProfileHandle = (ImportKeyProfileHandle)handle;
                int itemId = importProfileHandle.TitanId;
                KeyProfile info = GetProfileInfo(importProfileHandle.ShowId, itemId);
                if (info != null)
                {
                    return info.Legend;
                }
                return "KeyProfile";
            }
			
			return "Imported Item";
		}

        /// <summary>
        /// Chooses the fixture's own legend, or "Manufacturer Model" with a space when the legend
        /// is empty. The short form is that text alone; the long form wraps it, so a fixture with
        /// no legend, manufacturer M, model X and user number 3 reads "Fixture M X 3".
        /// </summary>
        private string GetFixtureDisplayLegend(bool shortDescription, FixtureInformation fixtureInfo, AcwFixtureModelInformation fixtureTypeInfo)
        {
            string legend = fixtureInfo.Legend;
            
            if ( string.IsNullOrEmpty ( legend ) )
            {
                legend = fixtureTypeInfo.Manufacturer + " " + fixtureTypeInfo.Model;
            }

            if (shortDescription)
            {
                return legend;
            }
            else
            {
                return string.Format("Fixture {0} {1}", legend, fixtureInfo.UserNumber);
            }            
        }
		
		#region ITitanHandleActionsController Members

        /// <summary>
        /// Only queues the source handles with the destination indexes their entries already hold;
        /// nothing is imported until TransferHandles runs. The token, destination group, page and
        /// legend flag are not used here.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
            HandlesToImport.AddRange(srcHandles);
        }

        /// <summary>
        /// Queues the handle with the requested destination index; the destination group, page and
        /// swap flag are left for TransferHandles, which takes its group from its own argument.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
            HandlesToImport.Add ( new HandleAndDestinationIndex { Handle = srcHandle, DestinationIndex = destIndex } );            
		}

        /// <summary>
        /// Link is treated exactly like Move: the handle is queued with the given index and
        /// imported later by TransferHandles.
        /// </summary>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            HandlesToImport.Add(new HandleAndDestinationIndex { Handle = srcHandle, DestinationIndex = destIndex });
        }

        #endregion
		
		/// <summary>
		/// Signature used by the MenuAction attribute on MoveSelection.
		/// </summary>
		private delegate void MoveSelectionHandler(string group, int index);

        /// <summary>
        /// Raised after a newly catalogued show has been stored, given import handles and made the
        /// selected show.
        /// </summary>
        public event EventHandler OnNewShowImported;
        
		#region ITitanImportHandleActionsController Members
		
		/// Imports the handles into a group, preserving locking and split instructions.
		///
		[MenuAction ("TransferHandles", "Import")]
		public void TransferHandles(string group, int index)
		{
			// One script token is shared by every import, release and claim in this call. It is
			// created even when the queue is empty, in which case nothing else happens.
			AcwTransactionToken token = Session.CreateScriptToken(null, false);

            if ( HandlesToImport.Count > 0 )
            {
                // Only the requested index on the group's current page is checked for vacancy; if
                // it is taken the whole transfer is refused with a menu error before any import
                // starts.
                if ( handleController.Vacant ( group, handleController.Group ( group ).Page, index ) )
                {
                    // Set before importing so menus can show progress; the finally block clears it
                    // and fires ImportItem_Finished whether the import succeeds or throws.
                    ImportInProgress = true;
                    try
                    {
                        // 1. create the sequence of handles
                        
                        foreach (HandleAndDestinationIndex queued in HandlesToImport.OrderBy(entry => entry.Handle, new HandleLocationAndContentComparer()))
                        {
                        // Each queued entry is imported in its own ImportItems call, so each call
                        // has one show id, and every handle it creates can be given that entry's
                        // destination index. Entries are taken in the order set by
                        // HandleLocationAndContentComparer.
                        List<Handle> newHandles = ImportItems(token, new List<Handle> { queued.Handle });
                        
                        // 2. for each handle, set group and index: assume group and index are valid
                        for (int i = 0; i < newHandles.Count; i++)
                        {
                            Handle handle = newHandles[i];
                            if (handle != null)
                            {
                                // Release runs before Group, Page and Index change and Claim runs
                                // after, so each call is given the location it is meant to act on:
                                // the old slot for release, the target slot for claim.
                                try
                                {
                                    // 3.1 release the handle
                                    handleController.ReleaseHandle(token, handle);
                                    // 3.2 set the relocation values
                                    handle.Group = group;
                                    handle.Page = handleController.Group(group).Page;
                                    // Each created handle takes the destination index of the queue
                                    // entry it was imported from.
                                    handle.Index = queued.DestinationIndex;
                                    // 3.3 relocate the handle
                                    handleController.ClaimHandle(token, handle);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one handle is logged and the loop carries on
                                    // with the rest, so one bad relocation does not stop the
                                    // batch.
                                    ExceptionManager.LogException(ex, TraceEventType.Error);
                                }
                            }
                        }
                        }

                        // Reached only when every ImportItems call returns; if one throws, the
                        // queue is kept and the exception propagates after the finally block runs.
                        HandlesToImport.Clear();
                    }
                    finally
                    {
                        ImportInProgress = false;
                        Provider.BeginFireEvent("ShowImport.ImportItem_Finished");
                    }
                }
                else
                {
                    throw new ObvolinMenuErrorReportException("Unable to import item. Handle is in use!");
                }
            }
            
		}
        
        /// Quickly Imports the handles into a group, preserving locking and split instructions.
        ///
        [MenuAction("QuickImport", "Import")]
        public void QuickImport(List<Handle> handles)
        {
            // Replaces whatever Copy, Move or Link had queued with the given handles, each keeping
            // its own current index as its destination.
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            HandlesToImport.Clear();
            foreach (Handle handle in handles)
            {
                HandlesToImport.Add(new HandleAndDestinationIndex { Handle = handle, DestinationIndex = handle.Index });
            }

            if (HandlesToImport.Count > 0)
            {
                // Unlike TransferHandles, all handles go through one ImportItems call, which takes
                // the show id of the first handle and uses it for all of them.
                ImportInProgress = true;
                try
                {
                    // 1. create the sequence of handles
                    List<Handle> newHandles = ImportItems(token, HandlesToImport.Select(handle => handle.Handle).OrderBy(handle => handle, new HandleLocationAndContentComparer()));

                    // 2. for each handle, set group and index: assume group and index are valid
                    for (int i = 0; i < newHandles.Count; i++)
                    {
                        Handle handle = newHandles[i];
                        if (handle != null)
                        {
                            try
                            {
                                // Each new handle is placed in the next free slot of its own
                                // default group rather than in a location chosen by the caller.
                                string newGroup = handle.DefaultAssignGroup;
                                // A handle whose default group is the empty string is left where
                                // the import placed it.
                                if (newGroup == string.Empty)
                                {
                                    continue;
                                }

                                // The free slot is read before the handle is released, so the
                                // release does not change which slot is chosen.
                                HandleReference next = handleController.Group(newGroup).NextFreeHandle();

                                // 3.1 release the handle
                                handleController.ReleaseHandle(token, handle);
                                // 3.2 set the relocation values
                                handle.Group = newGroup;
                                handle.Page = next.Page;
                                handle.Index = next.Index;
                                // 3.3 relocate the handle
                                handleController.ClaimHandle(token, handle);
                            }
                            catch (Exception ex)
                            {
                                // As in TransferHandles, a failed relocation is logged and the
                                // remaining handles are still processed.
                                ExceptionManager.LogException(ex, TraceEventType.Error);
                            }
                        }
                    }

                    // Clears the queue built at the start of the call; if ImportItems throws, this
                    // line is skipped and the queue still holds those handles.
                    HandlesToImport.Clear();
                }
                finally
                {
                    ImportInProgress = false;
                    Provider.BeginFireEvent("ShowImport.ImportItem_Finished");
                }
            }
        }

        /// <summary>
        /// Answers whether an import handle may be dropped into a group by asking whether the
        /// matching real handle type is allowed there. User and key profile import handles, and any
        /// other handle, are never allowed.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            if (handle is ImportFixtureHandle)
            {
                return handleController.IsAllowedGroup<FixtureHandle>(group);
            }
            else if (handle is ImportPlaybackHandle)
            {
                return handleController.IsAllowedGroup<PlaybackHandle>(group);
            }
            else if (handle is ImportPaletteHandle)
            {
                return handleController.IsAllowedGroup<PaletteHandle>(group);
            }
            else if (handle is ImportGroupHandle)
            {
                return handleController.IsAllowedGroup<GroupHandle>(group);
            }

            return false;
        }

        #endregion
		
		#region ITitanHandleAttributeController Members
        
        /// <summary>
        /// Import handles carry no notes, so an empty string is returned for all of them.
        /// </summary>
        public string GetNotes(Handle handle)
		{
            return string.Empty;
		}

        /// <summary>
        /// Returns the catalogue legend for fixture import handles with a show id; every other
        /// handle, and a fixture handle without a show id, gets an empty string.
        /// </summary>
        public string GetLegend(Handle handle)
		{
            if (handle is ImportFixtureHandle)
            {
                ImportFixtureHandle importFixtureHandle = (ImportFixtureHandle)handle;
                AcwShowId showId = importFixtureHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importFixtureHandle.FixtureId;
                    FixtureInformation info = GetFixtureInfo(showId, itemId);
                    return info.Legend;
                }
            }
            return string.Empty;
		}

        /// <summary>
        /// Reads the icon id from the catalogue for fixture, playback, palette and group import
        /// handles; anything else, or a handle without a show id, returns 0.
        /// </summary>
        public int GetIconId(Handle handle)
		{
            if (handle is ImportFixtureHandle)
            {
                ImportFixtureHandle importFixtureHandle = (ImportFixtureHandle)handle;
                AcwShowId showId = importFixtureHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importFixtureHandle.FixtureId;
                    FixtureInformation info = GetFixtureInfo(showId, itemId);
                    return info.IconId;

                }
            }
            else if (handle is ImportPlaybackHandle)
            {
                ImportPlaybackHandle importPlaybackHandle = (ImportPlaybackHandle)handle;
                AcwShowId showId = importPlaybackHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importPlaybackHandle.PlaybackId;
                    PlaybackInformation info = GetPlaybackInfo(showId, itemId);
                    return info.IconId;

                }
            }
            else if (handle is ImportPaletteHandle)
            {
                ImportPaletteHandle importPaletteHandle = (ImportPaletteHandle)handle;
                AcwShowId showId = importPaletteHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importPaletteHandle.PaletteId;
                    PaletteInformation info = GetPaletteInfo(showId, itemId);
                    return info.IconId;

                }
            }
            else if (handle is ImportGroupHandle)
            {
                ImportGroupHandle importGroupHandle = (ImportGroupHandle)handle;
                AcwShowId showId = importGroupHandle.ShowId;
                if ( showId != null )
                {
                    int itemId = importGroupHandle.GroupId;
                    GroupInformation info = GetGroupInfo(showId, itemId);
                    return info.IconId;
                    
                }
            }
            return 0;
		}

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
        }

        /// <summary>
        /// A halo colour is given only for the Custom halo view; any other view, a handle without a
        /// show id, and a non-import handle all return AcwColour.Empty.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
            if (haloView == HandleHaloView.Custom)
            {
                if (handle is ImportFixtureHandle)
                {
                    ImportFixtureHandle importFixtureHandle = (ImportFixtureHandle)handle;
                    AcwShowId showId = importFixtureHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importFixtureHandle.FixtureId;
                        FixtureInformation info = GetFixtureInfo(showId, itemId);
                        return info.Halo;
                    }
                }
                else if (handle is ImportPlaybackHandle)
                {
                    ImportPlaybackHandle importPlaybackHandle = (ImportPlaybackHandle)handle;
                    AcwShowId showId = importPlaybackHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importPlaybackHandle.PlaybackId;
                        PlaybackInformation info = GetPlaybackInfo(showId, itemId);
                        return info.Halo;
                    }
                }
                else if (handle is ImportPaletteHandle)
                {
                    ImportPaletteHandle importPaletteHandle = (ImportPaletteHandle)handle;
                    AcwShowId showId = importPaletteHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importPaletteHandle.PaletteId;
                        PaletteInformation info = GetPaletteInfo(showId, itemId);
                        return info.Halo;
                    }
                }
                else if (handle is ImportGroupHandle)
                {
                    ImportGroupHandle importGroupHandle = (ImportGroupHandle)handle;
                    AcwShowId showId = importGroupHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importGroupHandle.GroupId;
                        GroupInformation info = GetGroupInfo(showId, itemId);
                        return info.Halo;
                    }
                }
                else if (handle is ImportUserHandle)
                {
                    ImportUserHandle importUserHandle = (ImportUserHandle)handle;
                    AcwShowId showId = importUserHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importUserHandle.UserId;
                        AcwUserInformation info = GetUserInfo(showId, itemId);
                        return info.Halo;
                    }
                }
                else if (handle is ImportKeyProfileHandle)
                {
                    ImportKeyProfileHandle importProfileHandle = (ImportKeyProfileHandle)handle;
                    AcwShowId showId = importProfileHandle.ShowId;
                    if (showId != null)
                    {
                        int itemId = importProfileHandle.TitanId;
                        KeyProfile info = GetProfileInfo(showId, itemId);
                        return info.Halo;
                    }
                }
            }

            return AcwColour.Empty;
        }


        /// <summary>
        /// Reads the catalogue user number for fixture, playback, palette and group import handles,
        /// and AcwUserNumber.Empty otherwise. User and key profile import handles are not covered
        /// here.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            if (handle is ImportFixtureHandle)
            {
                ImportFixtureHandle importFixtureHandle = (ImportFixtureHandle)handle;
                AcwShowId showId = importFixtureHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importFixtureHandle.FixtureId;
                    FixtureInformation info = GetFixtureInfo(showId, itemId);
                    return info.UserNumber;
                }
            }
            else if (handle is ImportPlaybackHandle)
            {
                ImportPlaybackHandle importPlaybackHandle = (ImportPlaybackHandle)handle;
                AcwShowId showId = importPlaybackHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importPlaybackHandle.PlaybackId;
                    PlaybackInformation info = GetPlaybackInfo(showId, itemId);
                    return info.UserNumber;

                }
            }
            else if (handle is ImportPaletteHandle)
            {
                ImportPaletteHandle importPaletteHandle = (ImportPaletteHandle)handle;
                AcwShowId showId = importPaletteHandle.ShowId;
                if (showId != null)
                {
                    int itemId = importPaletteHandle.PaletteId;
                    PaletteInformation info = GetPaletteInfo(showId, itemId);
                    return info.UserNumber;

                }
            }
            else if (handle is ImportGroupHandle)
            {
                ImportGroupHandle importGroupHandle = (ImportGroupHandle)handle;
                AcwShowId showId = importGroupHandle.ShowId;
                if ( showId != null )
                {
                    int itemId = importGroupHandle.GroupId;
                    GroupInformation info = GetGroupInfo(showId, itemId);
                    return info.UserNumber;
                    
                }
            }

            return AcwUserNumber.Empty;
        }

        /// <summary>
        /// Returns the catalogue for a show, or null when the id is null or the show has not been
        /// catalogued.
        /// </summary>
        public AcwShowImportInformation GetShowImportInformation(AcwShowId showId)
        {
            AcwShowImportInformation showInfo;
            if (showId != null && this.showImportInfo.TryGetValue(showId, out showInfo))
            {
                return showInfo;
            }            
            return null;
        }

        /// <summary>
        /// Import handles can never have their user number set (CanSetUserNumber is false), so
        /// every number is reported as free.
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return true;
        }

        public bool CanSetUserNumber => false;

	    /// <summary>
	    /// Quick-assign is not offered for import handles; the result is always empty.
	    /// </summary>
	    public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
	    {
	        return Enumerable.Empty<Handle>();
	    }
        #endregion

		#region Not implemented handle actions

		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			throw new NotImplementedException();		
		}

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
			throw new NotImplementedException();
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			throw new NotImplementedException();
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			throw new NotImplementedException();
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			throw new NotImplementedException();
		}

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			throw new NotImplementedException();
		}

		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles,
			Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			throw new NotImplementedException();
		}

		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			throw new NotImplementedException();
		}

		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles,
		                                                                     IEnumerable<Handle> handlesToIgnore,
		                                                                     ref AcwUserNumber start, bool first)
		{
			throw new NotImplementedException();
		}

		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			throw new NotImplementedException();
		}

		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			throw new NotImplementedException();
		}

		public Handle GetHandleFromId(int id)
		{
			throw new NotImplementedException();
		}

		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region ITitanController Members

        /// <summary>
        /// Registers the menu names used by this controller. The two event names must match the
        /// strings passed to BeginFireEvent in the import methods, or those events will not be
        /// delivered.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            
            //* Register with the menus framework as a property provider.
            //*
            Provider.RegisterProperty("ShowImport.Controller", this);
            Provider.RegisterEvent("ShowImport.ImportItem_Finished");
			Provider.RegisterEvent("ShowImport.ImportProfile_Finished");
        }

        public override string XmlNodeName => "showImportController";

        /// <summary>
        /// Puts the selection back on the current show and empties the show catalogue, the import
        /// handle, user and profile caches and the selected item. FixtureModels and the
        /// HandlesToImport queue are left as they are.
        /// </summary>
        public override void Reset()
        {
            SelectedShow = CurrentShow;
            ShowImportInfo.Clear();
            ImportedShowHandles.Clear();
            ImportedShowUsers.Clear();
            ImportedShowProfiles.Clear();
            SelectedItemId = 0;
            SelectedItemShowId = null;
            base.Reset();
        }

	    #endregion
        #region Properties
        #region Controllers/Connections
        /// <summary>
        /// Handle controller used for imports. Assigning the value it already holds does nothing.
        /// </summary>
        public HandleController Handles
        {
            get
            {
                return handleController;
            }

            set
            {
                if (handleController != value)
                {
                    handleController = value;
                }
            }
        }

        #endregion

        #region Import Controller Properties

        /// <summary>
        /// Wraps the importInProgress menu property, so the value changes through the menu
        /// framework's property object.
        /// </summary>
        public bool ImportInProgress
        {
            get { return importInProgress.Value; }
            set { importInProgress.Value = value; }
        }

        /// <summary>
        /// Returns the live catalogue dictionary, not a copy, so changes made by callers affect
        /// every lookup in this class.
        /// </summary>
        public Dictionary<AcwShowId, AcwShowImportInformation> ShowImportInfo
        {
            get { return showImportInfo; }
        }

        /// <summary>
        /// Selection ids given to the two HandleSelection fields below.
        /// </summary>
        public const string ShowLibrarySelectionId = "ShowLibrarySelection";
        public const string FixtureMappingSelectionId = "FixtureMappingSelection";

        /// <summary>
        /// User import handles per show, filled by CreateImportHandles. They are kept apart from
        /// ImportedShowHandles and are never sorted.
        /// </summary>
        public Dictionary<AcwShowId, List<ImportUserHandle>> ImportedShowUsers
        {
            get { return importedShowUsers; }
        }

        private Dictionary<AcwShowId, List<ImportUserHandle>> importedShowUsers = new Dictionary<AcwShowId, List<ImportUserHandle>>();

        /// <summary>
        /// Key profile import handles per show. ImportUser checks this to decide whether profiles
        /// must be imported before the user.
        /// </summary>
        public Dictionary<AcwShowId, List<ImportKeyProfileHandle>> ImportedShowProfiles
        {
            get { return importedShowProfiles; }
        }
        
        private Dictionary<AcwShowId, List<ImportKeyProfileHandle>> importedShowProfiles = new Dictionary<AcwShowId, List<ImportKeyProfileHandle>>();

        /// <summary>
        /// Show of the item chosen in the menus; ImportUser and ImportProfile do nothing while it
        /// is null.
        /// </summary>
        public AcwShowId SelectedItemShowId { get; set; }

        [MenuProperty("SelectedItemLegend", false)]
        private readonly MenuProperty<string> selectedItemLegend = new MenuProperty<string>(string.Empty);
        public string SelectedItemLegend
        {
            get { return selectedItemLegend.Value; }
            set { selectedItemLegend.Value = value; }
        }

        /// <summary>
        /// Defaults to true, so ImportUser also imports profiles unless the menus turn this off.
        /// </summary>
        [MenuProperty("ImportProfilesWithUser", false)]
        private readonly MenuProperty<bool> importProfilesWithUser = new MenuProperty<bool>(true);

        public bool ImportProfilesWithUser
        {
            get { return importProfilesWithUser.Value; }
            set { importProfilesWithUser.Value = value; }
        }

        /// <summary>
        /// Catalogue id of the chosen user or profile. ImportUser accepts 0 and above,
        /// ImportProfile needs more than 0.
        /// </summary>
        public int SelectedItemId { get; set; }

        /// <summary>
        /// Imports the selected user from the selected show, either over the current user or as a
        /// new user. Profiles may be imported first. Each call to the show client blocks until its
        /// task completes, and any failure is logged and reported as a menu error.
        /// </summary>
        [MenuAction("ImportUser", "Import User")]
        public void ImportUser(bool asNew)
        {
            if (SelectedItemShowId != null && (SelectedItemId >= 0 ))
            {
                Task<IEnumerable<int>> importUsersTask = null;
                Task<Dictionary<int, int>> importProfilesTask = null;
                try
                {
                    ImportInProgress = true;
                    
                    // Profiles are imported only when the option is on and the selected show has
                    // at least one key profile import handle; the ids sent are those of every
                    // profile in the selected show's catalogue.
                    if ( ImportProfilesWithUser )
                    {
                        if (ImportedShowProfiles.ContainsKey(SelectedItemShowId) && ImportedShowProfiles[SelectedItemShowId].Any() )
                        {
                            importProfilesTask = TitanShow.ImportGenericEntitiesAsync(
                                Session.CreateToken(), 
                                "Profiles",
                                this.SelectedShow.GenericEntities["Profiles"].Values
                                    .Select(entity => entity.Id)
                                    .ToList(), 
                                SelectedItemShowId
                                );
                            Task.WaitAll(new Task[] { importProfilesTask });
                        }
                    }

                    // -1 is sent when asNew is set; otherwise the selected user is mapped onto the
                    // current user's id.
                    int userId = -1;
                    if ( !asNew )
                    {
                        userId = this.Users.CurrentUserId;
                    }

                    // The source user id maps to the target id from above; the last argument
                    // passes the profile option on to the user import as well.
                    importUsersTask = TitanShow.ImportUsersAsync(
                        Session.CreateToken(), 
                        new Dictionary<int, int> { { this.SelectedItemId, userId } },
                        SelectedItemShowId,
                        ImportProfilesWithUser
                        );
                    
                    Task.WaitAll(new Task[] { importUsersTask });

                    // Each returned id is looked up through Users.GetHandleFromId; the returned
                    // handles are not kept here.
                    foreach (int id in importUsersTask.Result)
                    {
                        Users.GetHandleFromId(id);
                    }

                    // For a new user, the first id returned becomes the current user; if nothing
                    // was returned the current user is left unchanged.
                    if (asNew && importUsersTask.Result.Any())
                    {
                        Users.CurrentUserId = importUsersTask.Result.First();
                    }

                
                }
                catch (Exception ex)
                {
                    // The original exception is only logged; the caller gets a generic menu error.
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    throw new ObvolinMenuErrorReportException("Failed to import user.");
                }
                finally
                {
                    // Runs on success and failure: clears the progress flag, disposes whichever
                    // tasks were started and fires ImportItem_Finished.
                    ImportInProgress = false;

                    if (importProfilesTask != null)
                    {
                        importProfilesTask.Dispose();
                    }

                    if (importUsersTask != null)
                    {
                        importUsersTask.Dispose();
                    }

                    Provider.BeginFireEvent("ShowImport.ImportItem_Finished");
                }
            }
        }

		/// <summary>
		/// Imports one key profile from the selected show and reports the new id through the
		/// ImportProfile_Finished event.
		/// </summary>
		[MenuAction("ImportProfile", "Import Profile")]
		public void ImportProfile()
		{
			// Needs a show and a profile id above 0; otherwise nothing happens and no event fires.
			if (SelectedItemShowId != null && (SelectedItemId > 0))
			{
				Task<Dictionary<int, int>> importProfilesTask = null;
				int newId = 0;
				try
				{
					ImportInProgress = true;

					importProfilesTask = TitanShow.ImportGenericEntitiesAsync(
						Session.CreateToken(),
						"Profiles",
						new List<int> { this.SelectedItemId },
						SelectedItemShowId
						);

					Task.WaitAll(new Task[] { importProfilesTask });

					// newId stays 0 when the result map is empty; otherwise it is the first new id
					// in the map.
					if (importProfilesTask.Result.Any())
					{
						newId = importProfilesTask.Result.Values.FirstOrDefault();
					}

				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
					throw new ObvolinMenuErrorReportException("Failed to import keyprofile.");
				}
				finally
				{
					ImportInProgress = false;

					if (importProfilesTask != null)
					{
						importProfilesTask.Dispose();
					}

					// Fires on failure too: a failed or empty import gives profileId 0 and
					// importedProfile false, while a new id of 42 gives profileId 42 and
					// importedProfile true.
					Provider.BeginFireEvent("ShowImport.ImportProfile_Finished", new ActionParameter("profileId", newId), new ActionParameter("importedProfile", (newId > 0)));
				}
			}
		}


        /// <summary>
        /// Menu entry point for cataloguing a show file. The work is handed to BeginInvoke rather
        /// than run inline.
        /// </summary>
        [MenuAction("ImportShowInfo", null)]
        public void ImportShowInformation(AcwPathDeviceKey path)
        {
            BeginInvoke(new Action(delegate
            {
                ProcessShowInformation(path);
            }));
        }

        /// <summary>
        /// Catalogues one show file and builds its import handles. Files on another device are
        /// uploaded first. A path that is already catalogued is skipped. Any failure is logged and
        /// reported as "Failed to import show", and the progress flag is cleared in finally.
        /// </summary>
        protected void ProcessShowInformation(AcwPathDeviceKey path)
        {
            ImportInProgress = true;
            try
            {
                AcwShowSectionRoles role = Session.Role;
                string showFilePath = path.Path;

                // Uploading is needed only for these three roles and only when the file's device
                // differs from the engine's own device id; in every other case the path is passed
                // to the show client as it is.
                if ((role == AcwShowSectionRoles.Controller ||
                     role == AcwShowSectionRoles.Backup ||
                     role == AcwShowSectionRoles.Remote) &&
                    path.DeviceId != ((AcwTitanNetDeviceInformation)TitanEngine.DeviceInfo).Id)
                {
                    // The show is on another device... so send the file straight to Titan            
                    using (FileStream fileStream = System.IO.File.OpenRead(path.Path))
                    {
                        // The first thing we do is get the session storage location
                        string directory = TitanShow.GetTempDirectory();

                        // The open file stream is the upload body, so the upload must finish
                        // inside this using block, before the stream is closed.
                        UploadFileRequest uploadRequest = new UploadFileRequest();

                        // send the file stream as the upload contents
                        uploadRequest.fileContents = fileStream;

                        // set up the return parameters
                        string fileName = "ShowToImport" + (path.DeviceId + "|" + path.Path).GetHashCode().ToString("X8") + Path.GetExtension(showFilePath);
                        // For example, a show path ending in ".show" is sent as "ShowToImport",
                        // a code for its device and path, then ".show", inside Titan's temporary
                        // directory.
                        uploadRequest.fileName = directory + fileName;

                        // After the upload the uploaded copy's path replaces the local path, so
                        // the catalogue request and the duplicate check below use the uploaded
                        // copy.
                        FileStreaming.SendShowToImport(uploadRequest);
                        showFilePath = uploadRequest.fileName;
                    }
                }

                // Shows are told apart by path here, so asking for the same path twice returns
                // without a second catalogue request or event.
                if (!showImportInfo.Any(info => info.Value.ShowPath == showFilePath))
                {
                    // Records the catalogue request in the lifecycle log at warning level, with
                    // the show path as data.
                    var backupLog = new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.TitanSessionActive,
                        "Request Titan to import show info");
                    backupLog.Data["ShowName"] = showFilePath;
                    ExceptionManager.Manager.RecordException(backupLog, TraceEventType.Warning);

                    // A null result means nothing is stored and no event fires.
                    AcwShowImportInformation info = TitanShow.CatalogueShow(showFilePath);
                    
                    if (info != null)
                    {
                        // The catalogue must be stored before CreateImportHandles runs, because
                        // the fixture mapping refresh inside it reads ShowImportInfo for this show
                        // id. Dictionary.Add throws if the show id is already present, which ends
                        // in the catch below.
                        showImportInfo.Add(info.ShowId, info);
                        CreateImportHandles(info);

                        // Builds the shared model table across all catalogued shows; when two
                        // shows list the same ModelId, the first one stored is kept.
                        foreach (AcwFixtureModelInformation fix in info.FixtureModels)
                        {
                            if (!FixtureModels.ContainsKey(fix.ModelId))
                            {
                                FixtureModels.Add(fix.ModelId, fix);
                            }
                        }

                        // The new show becomes the selection (which also sets the show name and
                        // DeleteValid) before listeners are told a show was imported.
                        SelectedShow = info;
                        if (OnNewShowImported != null)
                        {
                            OnNewShowImported(this, EventArgs.Empty);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                throw new ObvolinMenuErrorReportException("Failed to import show");
            }
            finally
            {
                ImportInProgress = false;
            }
        }

        /// <summary>
        /// Imports the given import handles into the current show and returns the handles created
        /// for them. The show id of the first handle is used for the whole batch. Each handle is
        /// turned into a catalogue id, sent to the show client in batches by kind, and each
        /// positive returned id is turned into a handle by the matching sibling controller. Any
        /// failure while talking to the show client is logged and rethrown as a menu error.
        /// </summary>
        private List<Handle> ImportItems(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            List<Handle> newHandles = new List<Handle>();
            List<int> fixtureIds = new List<int>();
            List<int> playbackIds = new List<int>();
            List<int> paletteIds = new List<int>();
            List<int> groupIds = new List<int>();
            // A null show id returns an empty list without contacting the show client.
            AcwShowId showId = ((IImportHandle)handles.FirstOrDefault()).ShowId;
            if (showId == null)
            {
                return newHandles;
            }
            
            foreach (Handle handle in handles)
            {
                if (handle is ImportFixtureHandle)
                {
                    int itemId = ((ImportFixtureHandle)handle).FixtureId;
                    FixtureInformation info = GetFixtureInfo(showId, itemId);
                    fixtureIds.Add(info.Id);
                    // Clears the fixture controller's model cache once for each fixture handle in
                    // the batch.
                    Fixtures.ClearFixtureModelsCache();
                }
                else if (handle is ImportPlaybackHandle)
                {
                    int itemId = ((ImportPlaybackHandle)handle).PlaybackId;
                    AcwShowImportInformation info;
                    if (showImportInfo.TryGetValue(showId, out info))
                    {
                        PlaybackInformation pbInfo = null;
                        if (info.Playbacks.TryGetValue(itemId, out pbInfo))
                        {
                            playbackIds.Add(pbInfo.Id);
                        }
                    }
                }
                else if (handle is ImportPaletteHandle)
                {
                    int itemId = ((ImportPaletteHandle)handle).PaletteId;
                    AcwShowImportInformation info;
                    if (showImportInfo.TryGetValue(showId, out info))
                    {
                        PaletteInformation pbInfo = null;
                        if (info.Palettes.TryGetValue(itemId, out pbInfo))
                        {
                            paletteIds.Add(pbInfo.Id);
                        }
                    }
                }
                else if (handle is ImportGroupHandle)
                {
                    int itemId = ((ImportGroupHandle)handle).GroupId;
                    AcwShowImportInformation info;
                    if (showImportInfo.TryGetValue(showId, out info))
                    {
                        GroupInformation pbInfo = null;
                        if (info.Groups.TryGetValue(itemId, out pbInfo))
                        {
                            groupIds.Add(pbInfo.Id);
                        }
                    }
                }
            }

            // Fixtures, groups, palettes and playbacks are imported in that order, so the returned
            // list holds new handles in that order by kind, whatever order the input had.
            try
            {
                // do all our Titan ops here
                if (fixtureIds.Count != 0)
                {
                    var importTask = TitanShow.ImportFixtures(token, fixtureIds, showId);
                    importTask.Wait(ShowController.LoadShowTimeout);
                    // The fixture result maps each catalogue fixture id to the id of the new
                    // fixture in the current show.
                    Dictionary<int, int> result = importTask.Result;
                    if (result != null)
                    {
                        // Ids of 0 or below are not turned into handles.
                        foreach (int itemId in result.Values)
                        {
                            if (itemId > 0)
                            {
                                newHandles.Add(Fixtures.GetHandleFromId(itemId));
                            }
                        }

                        // Records each imported fixture as mapped to its new copy, locally only,
                        // so the import handles show it as mapped. For example a result of {7: 55}
                        // adds 55 to fixture 7's mapping list.
                        AddFixtureMappings(showId, result, false);
                    }
                }

                if (groupIds.Count != 0)
                {
                    var importTask = TitanShow.ImportGroups(token, groupIds, showId);
                    importTask.Wait(ShowController.LoadShowTimeout);
                    IEnumerable<int> ids = importTask.Result;
                    if (ids != null)
                    {
                        foreach (int itemId in ids)
                        {
                            if (itemId > 0)
                            {
                                newHandles.Add(Groups.GetHandleFromId(itemId));
                            }
                        }
                    }
                }

                if (paletteIds.Count != 0)
                {
                    var importTask = TitanShow.ImportPalettes(token, paletteIds, showId);
                    importTask.Wait(ShowController.LoadShowTimeout);
                    IEnumerable<int> ids = importTask.Result;
                    if (ids != null)
                    {
                        foreach (int itemId in ids)
                        {
                            if (itemId > 0)
                            {
                                newHandles.Add(Palettes.GetHandleFromId(itemId));
                            }
                        }
                    }
                }

                if (playbackIds.Count != 0)
                {
                    var importTask = TitanShow.ImportPlaybacks(token, playbackIds, showId);
                    importTask.Wait(ShowController.LoadShowTimeout);
                    IEnumerable<int> ids = importTask.Result;
                    if (ids != null)
                    {
                        foreach (int itemId in ids)
                        {
                            if (itemId > 0)
                            {
                                newHandles.Add(Playbacks.GetHandleFromId(itemId));
                            }
                        }
                    }
                }
                return newHandles;
            }
            catch (Exception ex)
            {
                // Log the detail, then report a generic menu error to the caller.
                ExceptionManager.LogException(ex, TraceEventType.Error);
                throw new ObvolinMenuErrorReportException("Failed to import items");
            }
            
        }
        
        #region Current Show
        
        [MenuProperty("CurrentlySelectedShow", false)]
        private readonly MenuProperty<string> currentlySelectedShow = new MenuProperty<string>(string.Empty);
        public string CurrentlySelectedShow
        {
            get { return currentlySelectedShow.Value; }
            set { currentlySelectedShow.Value = value; }
        }
        
        #endregion

        #endregion

        #region Show Import Data

        /// <summary>
        /// Fixture, playback, palette and group import handles per show, sorted with HandleComparer
        /// once a show's handles are built.
        /// </summary>
        private Dictionary<AcwShowId, List<Handle>> importedShowHandles = new Dictionary<AcwShowId, List<Handle>>();

        public Dictionary<AcwShowId, List<Handle>> ImportedShowHandles
        {
            get { return importedShowHandles; }
        }

        /// <summary>
        /// Creates one import handle per catalogued fixture, playback, palette, group, user and key
        /// profile. The first four kinds go into ImportedShowHandles; users and profiles go into
        /// their own per-show lists.
        /// </summary>
        private void CreateImportHandles(AcwShowImportInformation info)
        {
            foreach (FixtureInformation fixInfo in info.Fixtures.Values)
            {
                AcwHandleLocation handleLocation;
                ImportFixtureHandle fixHandle = null;
                // An item with a stored handle location keeps its group, page and index; any other
                // item goes to "Unassigned" page 0, index 0.
                if (info.Handles.TryGetValue(fixInfo.Id, out handleLocation))
                {
                    fixHandle = new ImportFixtureHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index, fixInfo.Id, info.ShowId);                    
                }
                else
                {
                    fixHandle = new ImportFixtureHandle("Unassigned", 0, 0, fixInfo.Id, info.ShowId);
                }

                AddHandle(info.ShowId, fixHandle);
            }

            // Runs once the fixture handles exist, so the mapping state from the catalogue is
            // copied onto them. The other handle kinds have no mapping state and are added
            // afterwards.
            UpdateImportFixturesMappedInfo(info.ShowId);

            foreach (PlaybackInformation playInfo in info.Playbacks.Values)
            {
                AcwHandleLocation handleLocation;
                ImportPlaybackHandle playHandle = null;
                if (info.Handles.TryGetValue(playInfo.Id, out handleLocation))
                {
                    playHandle = new ImportPlaybackHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index, playInfo.Id, info.ShowId);
                }
                else
                {
                    playHandle = new ImportPlaybackHandle("Unassigned", 0, 0, playInfo.Id, info.ShowId);
                }
                AddHandle(info.ShowId, playHandle);
            }

            foreach (PaletteInformation palletInfo in info.Palettes.Values)
            {
                AcwHandleLocation handleLocation;
                ImportPaletteHandle playHandle = null;
                if (info.Handles.TryGetValue(palletInfo.Id, out handleLocation))
                {
                    playHandle = new ImportPaletteHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index, palletInfo.Id, info.ShowId);
                }
                else
                {
                    playHandle = new ImportPaletteHandle("Unassigned", 0, 0, palletInfo.Id, info.ShowId);
                }
                AddHandle(info.ShowId, playHandle);
            }

            foreach (GroupInformation groupInfo in info.Groups.Values)
            {
                AcwHandleLocation handleLocation;
                ImportGroupHandle groupHandle = null;
                if (info.Handles.TryGetValue(groupInfo.Id, out handleLocation))
                {
                    groupHandle = new ImportGroupHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index, groupInfo.Id, info.ShowId);
                }
                else
                {
                    groupHandle = new ImportGroupHandle("Unassigned", 0, 0, groupInfo.Id, info.ShowId);
                }
                AddHandle(info.ShowId, groupHandle);
            }

            // User handles always start in "Unassigned" because no stored location is looked up
            // for them.
            foreach (AcwUserInformation userInfo in info.Users.Values)
            {
                ImportUserHandle userHandle = null;
                userHandle = new ImportUserHandle("Unassigned", 0, 0, userInfo.Id, info.ShowId);

                // Set here because users do not go through AddHandle, which is where the other
                // kinds get their Controller.
                userHandle.Controller = handleController;

                List<ImportUserHandle> cachedHandles;
                    if (!ImportedShowUsers.TryGetValue(info.ShowId, out cachedHandles))
                    {
                        cachedHandles = new List<ImportUserHandle>();
                    }
                cachedHandles.Add(userHandle);
                ImportedShowUsers[info.ShowId] = cachedHandles;

            }

            // Of all the generic entity types in the catalogue, only "Profiles" produces handles.
            foreach (var entityType in info.GenericEntities)
            {
                if (entityType.Key == "Profiles")
                {
                    foreach (var entity in info.GenericEntities["Profiles"].Values)
                    {

                        ImportKeyProfileHandle profileHandle = null;
                        profileHandle = new ImportKeyProfileHandle("Unassigned", 0, 0, entity.Id, info.ShowId);

                        profileHandle.Controller = handleController;

                        List<ImportKeyProfileHandle> cachedHandles;
                        if (!ImportedShowProfiles.TryGetValue(info.ShowId, out cachedHandles))
                        {
                            cachedHandles = new List<ImportKeyProfileHandle>();
                        }
                        cachedHandles.Add(profileHandle);
                        ImportedShowProfiles[info.ShowId] = cachedHandles;

                    }
                }
            }

            // Sorts only the handles in ImportedShowHandles; the user and profile lists keep
            // catalogue order.
            SortHandles(info.ShowId);
        }

        /// <summary>
        /// Attaches the shared handle controller to the handle and appends it to the show's list,
        /// creating the list the first time a show is seen.
        /// </summary>
        private void AddHandle(Weltezo.Acw.Titan.Show.AcwShowId showId, Handle handle)
        {
            handle.Controller = this.handleController;
            List<Handle> handles;
            if (!this.importedShowHandles.TryGetValue(showId, out handles))
            {
                handles = new List<Handle>();
            }
            handles.Add(handle);
            this.importedShowHandles[showId] = handles;
        }
                
        /// <summary>
        /// Orders a show's import handles with HandleComparer; does nothing for a null or unknown
        /// show id.
        /// </summary>
        private void SortHandles(AcwShowId showId)
        {
            List<Handle> handles;
            if (showId != null && this.importedShowHandles.TryGetValue(showId, out handles))
            {
                handles.Sort(new HandleComparer());      
            }
        }

        /// <summary>
        /// Returns a list of fixture handles for the show
        /// </summary>
        /// <param name="showId"></param>
        /// <returns></returns>
        public List<ImportFixtureHandle> GetShowFixtures(AcwShowId showId)
        {
            // Null means the show is unknown; a known show with no fixtures gives an empty list.
            // Fixtures keep the sorted order of ImportedShowHandles.
            List<ImportFixtureHandle> fixtures = null;
            List<Handle> handles;
            if (showId != null && this.importedShowHandles.TryGetValue(showId, out handles))
            {
                fixtures = new List<ImportFixtureHandle>();
                foreach (Handle handle in handles)
                {
                    if (handle is ImportFixtureHandle)
                    {
                        fixtures.Add((ImportFixtureHandle)handle);
                    }
                }
            }
            return fixtures;
        }

        /// <summary>
        /// Returns a count of the number of fixtures needed in the playback in the import show
        /// </summary>
        /// <param name="showId"></param>
        /// <returns></returns>
        public int GetShowPlaybackFixtureCount(AcwShowId showId, int playbackId)
        {
            // Counts the entries listed for this playback id in PlaybackFixtures; 0 when the show
            // or the playback is not catalogued.
            AcwShowImportInformation info;
            IEnumerable<int> pbFix;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info) &&
                info.PlaybackFixtures.TryGetValue(playbackId, out pbFix))
            {
                return pbFix.Count();
            }
            return 0;
        }

        /// <summary>
        /// Outputs start at zero and stay zero unless both a PlaybackFixtures entry and a palette
        /// exist for this id.
        /// </summary>
        public void GetShowPaletteFixtureInfo(AcwShowId showId, int paletteId, out int fixtureCount, out AcwPaletteMode paletteMode, out AcwRecordMask mask)
        {
            fixtureCount = 0;
            paletteMode = 0;
            mask = 0;

            AcwShowImportInformation info;
            IEnumerable<int> pbFix;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info) &&
                info.PlaybackFixtures.TryGetValue(paletteId, out pbFix))
            {
                PaletteInformation pi = null;
                if (info.Palettes.TryGetValue(paletteId, out pi))
                {
                    paletteMode = pi.PaletteMode;
                    if (paletteMode == AcwPaletteMode.Absolute)
                    {
                        // In Absolute mode the count is one less than the number of entries, never
                        // below zero: 5 entries give 4, 1 or 0 entries give 0. Other modes report
                        // the full count.
                        fixtureCount = pbFix.Count() - 1 < 0 ? 0 : pbFix.Count() - 1;
                    }
                    else
                    {
                        fixtureCount = pbFix.Count();
                    }
                    mask = pi.AttributeGroups;
                }
                
            }
        }

        /// <summary>
        /// Returns the count of the number of fixture in the playbacks that are
        /// already mapped
        /// </summary>
        /// <param name="showId"></param>
        /// <param name="playbackId"></param>
        /// <returns></returns>
        public int GetShowPlaybackFixtureMappedCount(AcwShowId showId, int playbackId)
        {
            // Counts the playback's fixtures that have a key in FixtureMappings, even if that
            // key's list is empty. With fixtures 1, 2 and 3 and mapping keys 1 and 3, the result
            // is 2.
            int count = 0;
            AcwShowImportInformation info;
            IEnumerable<int> pbFix;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info) &&
                info.PlaybackFixtures.TryGetValue(playbackId, out pbFix))
            {
                foreach (int fixId in pbFix)
                {
                    if (info.FixtureMappings != null && info.FixtureMappings.ContainsKey(fixId))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Copies the mapping state of a show's catalogue onto every fixture import handle of that
        /// show, and raises a mapping-changed notification on each one whether or not its state
        /// changed.
        /// </summary>
        public void UpdateImportFixturesMappedInfo(AcwShowId showId)
        {
            if (importedShowHandles.ContainsKey(showId))
            {
                // Fixture import handles are found by their XML node name rather than by type.
                foreach (var fix in importedShowHandles[showId].Where(h => h.VirtualXmlNodeName == "importFixtureHandle"))
                {
                    List<int> userIds;
                    if ( ShowImportInfo[showId].FixtureMappings.TryGetValue(( fix as ImportFixtureHandle ).FixtureId, out userIds) )
                    {
                        // A fixture counts as mapped only when its list is not empty; its mapped
                        // user numbers are those of the current-show fixtures in the list, leaving
                        // out empty user numbers.
                        if (userIds.Any())
                        {
                            (fix as ImportFixtureHandle).IsMapped = true;
                            (fix as ImportFixtureHandle).MappedUserNumbers = 
                                (from id in userIds 
                                    let fixUserNum = Fixtures.GetUserNumberFromFixtureId(id) 
                                    where !fixUserNum.IsEmpty 
                                    select (int)fixUserNum) 
                                    .ToList();
                        }
                        else
                        {
                            (fix as ImportFixtureHandle).IsMapped = false;
                        }
                    }
                    else
                    {
                        (fix as ImportFixtureHandle).IsMapped = false;
                    }
                    (fix as ImportFixtureHandle).RaiseImportMappingChanged();
                }
            }
        }

        /// <summary>
        /// Refreshes the mapping state of a single fixture import handle, found by catalogue
        /// fixture id; nothing happens if the show or the handle is not found.
        /// </summary>
        public void UpdateImportFixtureMappedInfo(AcwShowId showId, int importFixtureId)
        {
            if (importedShowHandles.ContainsKey(showId))
            {
                ImportFixtureHandle fix = importedShowHandles[showId]
                    .Where(h => h.VirtualXmlNodeName == "importFixtureHandle" && (h as ImportFixtureHandle).FixtureId == importFixtureId)
                    .FirstOrDefault() as ImportFixtureHandle;

                if ( fix != null )
                {
                    List<int> userIds;
                    if (ShowImportInfo[showId].FixtureMappings.TryGetValue(fix.FixtureId, out userIds))
                    {
                        if (userIds.Any())
                        {
                            fix.IsMapped = true;
                            fix.MappedUserNumbers = userIds.Select(id => (int)Fixtures.GetUserNumberFromFixtureId(id)).ToList();
                        }
                        else
                        {
                            fix.IsMapped = false;
                        }
                    }
                    else
                    {
                        fix.IsMapped = false;
                    }
                    fix.RaiseImportMappingChanged();
                }
            }
        }

        /// <summary>
        /// Replaces the mapping list for each fixture named in newMappings, keeping fixtures that
        /// are not named. When updateTitan is set the same mappings are also sent to the show
        /// client. All of the show's fixture handles are then refreshed.
        /// </summary>
        public void SetFixtureMapping(AcwShowId showId, Dictionary<int, IEnumerable<int>> newMappings, bool updateTitan)
        {
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings == null)
                {
                    info.FixtureMappings = new Dictionary<int, List<int>>();
                }

                foreach (var pair in newMappings)
                {
                    info.FixtureMappings[pair.Key] = pair.Value.ToList();
                }

                if (updateTitan)
                {
                    TitanShow.SetImportFixtureMapping(info.ShowId, newMappings);
                }

                UpdateImportFixturesMappedInfo(showId);
            }
        }

        /// <summary>
        /// Merges single mappings into the existing lists without adding duplicates. With {5: [20]}
        /// stored, adding {5: 20, 6: 21} gives {5: [20], 6: [21]}. Titan gets only the new pairs
        /// when updateTitan is set.
        /// </summary>
        public void AddFixtureMappings(AcwShowId showId, Dictionary<int, int> newMappingsToAdd, bool updateTitan)
        {
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings == null)
                {
                    info.FixtureMappings = new Dictionary<int, List<int>>();
                }

                foreach (var pair in newMappingsToAdd)
                {
                    if (!info.FixtureMappings.ContainsKey(pair.Key))
                    {
                        info.FixtureMappings.Add(pair.Key, new List<int>());
                    }
                    if (!info.FixtureMappings[pair.Key].Contains(pair.Value))
                    {
                        info.FixtureMappings[pair.Key].Add(pair.Value);
                    }
                }

                if (updateTitan)
                {
                    TitanShow.AddImportFixtureMappings(info.ShowId, newMappingsToAdd);
                }

                UpdateImportFixturesMappedInfo(showId);
            }
        }

        /// <summary>
        /// Removes every mapping of the show and refreshes all its fixture handles; does nothing if
        /// the show has no mapping table yet.
        /// </summary>
        public void ClearFixtureMapping(AcwShowId showId, bool updateTitan)
        {
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings != null)
                {
                    info.FixtureMappings.Clear();

                    if (updateTitan)
                    {
                        TitanShow.ClearAllImportFixtureMappings(showId);
                    }

                    UpdateImportFixturesMappedInfo(showId);
                }
            }
        }

        /// <summary>
        /// Removes one import fixture's mappings, including its key, so it no longer counts in
        /// GetShowPlaybackFixtureMappedCount. Only that fixture's handle is refreshed.
        /// </summary>
        public void ClearFixtureMapping(AcwShowId showId, int fixtureInImportShow, bool updateTitan)
        {
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings != null && info.FixtureMappings.ContainsKey(fixtureInImportShow))
                {
                    info.FixtureMappings[fixtureInImportShow].Clear();
                    info.FixtureMappings.Remove(fixtureInImportShow);

                    if (updateTitan)
                    {
                        TitanShow.ClearImportFixtureMappings(showId, fixtureInImportShow);
                    }

                    UpdateImportFixtureMappedInfo(showId, fixtureInImportShow);
                }
            }
        }

        /// <summary>
        /// Removes a single pair and leaves the key in place, possibly with an empty list; the
        /// handle then shows as not mapped, but the fixture still counts in
        /// GetShowPlaybackFixtureMappedCount.
        /// </summary>
        public void ClearFixtureMapping(AcwShowId showId, int fixtureInImportShow, int fixtureInCurrentShow, bool updateTitan)
        {
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings != null && info.FixtureMappings.ContainsKey(fixtureInImportShow) && info.FixtureMappings[fixtureInImportShow].Contains(fixtureInCurrentShow))
                {
                    info.FixtureMappings[fixtureInImportShow].Remove(fixtureInCurrentShow);

                    if (updateTitan)
                    {
                        TitanShow.ClearImportFixtureMapping(showId, fixtureInImportShow, fixtureInCurrentShow);
                    }

                    UpdateImportFixtureMappedInfo(showId, fixtureInImportShow);
                }
            }
        }

        /// <summary>
        /// Gives the current-show fixture ids mapped to an import fixture; an unknown show or a
        /// show with no mapping table gives an empty list.
        /// </summary>
        public List<int> GetFixtureMapping(AcwShowId showId, int fixtureInImportShow)
        {
            var res = new List<int>();
            AcwShowImportInformation info;
            if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
            {
                if (info.FixtureMappings != null)
                {
                    info.FixtureMappings.TryGetValue(fixtureInImportShow, out res);
                }
            }

            return res;
        }

        /// <summary>
        /// Looks up a fixture model in the table built from all catalogued shows; null if the id is
        /// not there.
        /// </summary>
        public AcwFixtureModelInformation GetFixtureModel(int FixtureTypeId)
        {
            AcwFixtureModelInformation info = null;

            FixtureModels.TryGetValue(FixtureTypeId, out info);

            return info;
        }
        private Dictionary<int, AcwFixtureModelInformation> FixtureModels = new Dictionary<int, AcwFixtureModelInformation>();

        #endregion

        #region Library
        private HandleSelection<Handle> showLibrarySelection = new HandleSelection<Handle>() { SelectionId = ShowLibrarySelectionId };

        public HandleSelection<Handle> ShowLibrarySelection
        {
            get { return showLibrarySelection; }
            set { showLibrarySelection = value; }
        }

        /// <summary>
        /// Moves the show library selection into the given group at the given index, then empties
        /// the selection.
        /// </summary>
        [MenuAction("MoveSelection", typeof(MoveSelectionHandler))]
        public void MoveSelection(string group, int index)
        {
            // Each handle is paired with its position in selection order (0, 1, 2, ...), which
            // Handles.Move is given together with the target group and index.
            Dictionary<Handle, int> handleIndexes = new Dictionary<Handle, int>();
            int i = 0;
            foreach (Handle handle in this.ShowLibrarySelection)
            {
                handleIndexes.Add(handle, i);
                i++;
            }
            this.Handles.Move(handleIndexes, group, index);

            this.ShowLibrarySelection.Clear();
        }
        #endregion
        
        #region Handles

        private HandleSelection<Handle> fixtureMappingSelection = new HandleSelection<Handle>() { SelectionId = FixtureMappingSelectionId }; 
 
        public HandleSelection<Handle> FixtureMappingSelection
        {
            get { return fixtureMappingSelection; }
            set { fixtureMappingSelection = value; }
        }

        /// <summary>
        /// Empties the fixture mapping selection only; the show library selection is left as it is.
        /// </summary>
        [MenuAction("ClearSelection", typeof(VoidHandler))]
        public void ClearSelection()
        {
            this.FixtureMappingSelection.Clear();
        }

        #endregion
        
        #region Delete
        
        /// <summary>
		/// Event that fires when the delete flag is changed.
		/// </summary>
		public event EventHandler<Handles.EventArgs<bool>> OnDeleteFlagChanged;

        [MenuProperty("DeleteFlag", false)]
        private readonly MenuProperty<bool> deleteFlag = new MenuProperty<bool>(false);
        
        /// <summary>
        /// Called through the menu framework when the DeleteFlag property changes, and passes the
        /// new value to OnDeleteFlagChanged listeners.
        /// </summary>
        [MenuPropertyChanged("DeleteFlag")]
        private void DeleteFlagValueChanged(object sender, EventArgs e)
        {
            if (this.OnDeleteFlagChanged != null)
            {
                this.OnDeleteFlagChanged(this, new Handles.EventArgs<bool>(deleteFlag.Value));
            }
        }
        
        /// <summary>
        /// Raised by DeleteImportedShow once a show's data has been removed.
        /// </summary>
        public event EventHandler OnImportedShowDeleted;

        /// <summary>
        /// One static instance shared by every controller, with id "Current". It is the default
        /// selection, the value Reset returns to, and the name that turns DeleteValid off.
        /// </summary>
        public static AcwShowImportInformation CurrentShow
        {
            get { return currentShow; }
        }
        protected static AcwShowImportInformation currentShow;

        /// <summary>
        /// A static constructor runs before any instance field initializer, so selectedShow and
        /// selectedShowName below always see a non-null CurrentShow.
        /// </summary>
        static ShowImportController()
        {
            // Quick and dirty way to get the current show AcwShowImportInformation
            currentShow = new AcwShowImportInformation
            {
                ShowName = "Current Show",
                ShowPath = "Current",
                ShowId = new AcwShowId("Current")
            };
        }
        
        /// <summary>
        /// Removes a show's catalogue and import handles and selects the current show again.
        /// ImportedShowUsers, ImportedShowProfiles, FixtureModels and the queue keep their entries.
        /// </summary>
        [MenuAction("DeleteImportedShow",typeof(ImportHandler))]
        public void DeleteImportedShow(AcwShowImportInformation show)
        {
            showImportInfo.Remove(show.ShowId);
            importedShowHandles.Remove(show.ShowId);
            SelectedShow = CurrentShow;
            if (OnImportedShowDeleted != null)
            {
                OnImportedShowDeleted(this, EventArgs.Empty);
            }
        }
        
        public delegate void HandleListHandler(List<Handle> handles);

        public delegate void ImportHandler(AcwShowImportInformation info);
        
        /// <summary>
        /// Starts on the shared current show, so a new controller has a selection before any show
        /// is catalogued.
        /// </summary>
        [MenuProperty("SelectedShow", false)]
        private readonly MenuProperty<AcwShowImportInformation> selectedShow = new MenuProperty<AcwShowImportInformation>(CurrentShow);
        
        public AcwShowImportInformation SelectedShow
        {
            get { return selectedShow.Value; }
            set
            {
                // Setting the show also sets SelectedShowName, which in turn updates DeleteValid.
                selectedShow.Value = value;
                SelectedShowName = value.ShowName;
            }
        }

        [MenuProperty("DeleteValid", false)]
        private readonly MenuProperty<bool> deleteValid = new MenuProperty<bool>(false);
        
        public bool DeleteValid
        {
            get { return deleteValid.Value; }
            set { deleteValid.Value = value; }
        }

        [MenuProperty("SelectedShowName", false)]
        private readonly MenuProperty<string> selectedShowName = new MenuProperty<string>(CurrentShow.ShowName);
        public string SelectedShowName
        {
            get { return selectedShowName.Value; }
            set
            {
                selectedShowName.Value = value;
                // Delete is turned off whenever the name equals the current show's name, so an
                // imported show named "Current Show" cannot be deleted either.
                DeleteValid = value != CurrentShow.ShowName;
            }
        }

        #endregion

        #region ITitanHandleController Members


        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        #endregion

    }
        #endregion

}
