/*
 * Catalogues other show files through the Titan show client and turns their fixtures, playbacks,
 * palettes, groups, users and key profiles into import handles. It also copies chosen items into
 * the current show. ProcessShowInformation fills showImportInfo and builds per-show handle lists,
 * and GetInfo, GetDescription and the Get* members answer for those handles from that catalogue.
 * Copy, Move and Link only queue handles in HandlesToImport; TransferHandles or QuickImport later
 * pass them to ImportItems, which calls Titan and returns the new current-show handles to be
 * placed. Fixture mappings between an imported show and the current show are kept per show and
 * pushed into each ImportFixtureHandle's mapped state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Users;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Users;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Registered with the menu framework under the provider name "ShowImport"; the MenuAction
	/// methods and MenuProperty fields below are what menus reach.
	/// </summary>
	[MenuProvider("ShowImport")]
	public class ShowImportController : Controller, ITitanController, IDisposable, Handles.IHandleFunctionProvider
	{
		/// <summary>
		/// Selection ids given to the two HandleSelection fields further down, so the show-library
		/// selection and the fixture-mapping selection are told apart.
		/// </summary>
		public const string ShowLibrarySelectionId = "ShowLibrarySelection";
		public const string FixtureMappingSelectionId = "FixtureMappingSelection";

		/// <summary>
		/// Current session; the Session setter moves the Connected and Disconnected subscriptions
		/// from the old session to the new one.
		/// </summary>
		private ITitanSession session;

		/// <summary>
		/// Set when the session connects and cleared on disconnect; TitanShow reads through it, so
		/// every Titan call in this class needs a connected session.
		/// </summary>
		private TitanClientAdaptor<IShow, INullInterface> showClient;
		
		/// <summary>
		/// Backing field of the Handles property; used to release, claim and place handles during
		/// transfers and set as Controller on each import handle.
		/// </summary>
		private HandleController handleController;

		/// <summary>
		/// One queued import: the import handle to bring in and the handle index it should land at
		/// in TransferHandles. QuickImport fills destIndex but places by the group's next free
		/// handle instead.
		/// </summary>
		private struct HandleImport
		{
			public Handle srcHandle;
			public int destIndex;
		}

		public delegate void HandleListHandler(List<Handle> handles);

		/// <summary>
		/// Filled by Copy, Move, Link and QuickImport; emptied after a TransferHandles or
		/// QuickImport that completes, and left as it is when the transfer throws or the target
		/// slot is occupied.
		/// </summary>
		private List<HandleImport> HandlesToImport = new List<HandleImport>();

		public ShowImportController(HandleController Handles, PlaybackController playbacks, FixtureController fixtures, GroupController groups,
			UserController users, PaletteController palettes, ProfileController profiles, TitanEngineController titanEngine)
		{
			Playbacks = playbacks;
			Fixtures = fixtures;
			Palettes = palettes;
			Groups = groups;
			Users = users;
			Profiles = profiles;
			this.Handles = Handles;
			TitanEngine = titanEngine;
			// Routes handle actions for the six import handle types to this controller, which is
			// why the handle action methods below switch on those types.
			Handles.RegisterHandleActionsController(typeof(ImportPlaybackHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportPaletteHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportFixtureHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportGroupHandle), this);
			Handles.RegisterHandleActionsController(typeof(ImportUserHandle), this);
			Handles.RegisterHandleActionsController(typeof (ImportKeyProfileHandle), this);
			// Called last, so the provider, property and events exist once construction finishes.
			RegisterInterfaces();
		}

		public ITitanSession Session
		{
			get { return session; }
			set
			{
				// Detach from the previous session first so its events no longer reach this
				// controller after it is replaced.
				if(session != null)
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}
				session = value;
				if(session != null)
				{
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}
				// Child controllers that take a session get the same one, including null when the
				// session is cleared.
				foreach(Controller controller in childControllers)
				{
					if(controller is ITitanController)
						((ITitanController)controller).Session = value;
				}
			}
		}
		
		/// <summary>
		/// Null until OnSessionConnected has run, and null again after OnSessionDisconnected.
		/// </summary>
		protected virtual IShow TitanShow
		{
			get
			{
				if (showClient != null)
					return showClient.Client;
				return null;
			}
		}

		private IStreaming FileStreaming
		{
			get
			{
				if (FileStreamingClient != null)
					return FileStreamingClient.Client;
				return null;
			}
		}

		private TitanClientAdaptor<IStreaming, INullInterface> FileStreamingClient { get; set; }

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// Both clients are fetched on each connect, replacing any earlier ones.
			showClient = Session.GetClient<IShow>();
			FileStreamingClient = Session.GetClient<IStreaming>();
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			showClient = null;
			FileStreamingClient = null;
		}

		/// <summary>
		/// Obtain the info block of a handle.
		/// </summary>
		/// <param name = "handle">The handle for which info is requested.</param>
		/// <returns>The info block.</returns>
		public StateInfo GetInfo(Handle handle)
		{
			// Only import handles whose ShowId is set get an info block; every other handle, and
			// an import handle whose type matches no branch, yields null.
			if (handle is IImportHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					if (handle is ImportFixtureHandle)
					{
						int itemId = ((ImportFixtureHandle) handle).FixtureId;
						
						AcwFixtureModelModeInformation acwFixtureModelModeInformation;
						// The model-mode block carries only the model name and manufacturer, taken
						// from the show's fixture model entry matched by ModelId.
						FixtureInformation fixtureInfo = GetFixtureInfo(showId, itemId, out acwFixtureModelModeInformation);

						FixtureStateInfo stateInfo = new FixtureStateInfo {FixtureInfo = fixtureInfo, FixtureModelModeInfo = new FixtureModelModeStateInfo {Info = acwFixtureModelModeInformation}};
						return stateInfo;
					}
					if (handle is ImportPlaybackHandle)
					{
						int itemId = ((ImportPlaybackHandle) handle).PlaybackId;
						PlaybackInformation playbackInfo = GetPlaybackInfo(showId, itemId);

						ImportPlaybackStateInfo stateInfo = new ImportPlaybackStateInfo {PlaybackInfo = playbackInfo};
						return stateInfo;
					}
					if (handle is ImportGroupHandle)
					{
						int itemId = ((ImportGroupHandle)handle).GroupId;
						GroupInformation groupInfo = GetGroupInfo(showId, itemId);

						GroupStateInfo stateInfo = new GroupStateInfo { GroupInfo = groupInfo };
						return stateInfo;
					}
					if (handle is ImportPaletteHandle)
					{
						int itemId = ((ImportPaletteHandle)handle).PaletteId;
						PaletteInformation paletteInfo = GetPaletteInfo(showId, itemId);

						PaletteStateInfo stateInfo = new PaletteStateInfo { PaletteInfo = paletteInfo };
						return stateInfo;
					}
					if (handle is ImportUserHandle)
					{
						int itemId = ((ImportUserHandle) handle).UserId;
						AcwUserInformation userInfo = GetUserInfo(showId, itemId);

						UserStateInfo stateInfo = new UserStateInfo {Info = userInfo};
						return stateInfo;
					}
					if (handle is ImportKeyProfileHandle)
					{
						int itemId = ((ImportKeyProfileHandle) handle).TitanId;
						KeyProfile keyProfileInfo = GetProfileInfo(showId, itemId);

						KeyProfileStateInfo stateInfo = new KeyProfileStateInfo { Info = keyProfileInfo };
						return stateInfo;
					}
				}
			}

			return null;
		}

		private FixtureInformation GetFixtureInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			// Returns null when the show id is null, the show was never catalogued, or the show
			// has no fixture with that id.
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				FixtureInformation fixture = null;
				if(showInfo.Fixtures.TryGetValue(itemId, out fixture))
					return fixture;
			}
			return null;
		}

		private FixtureInformation GetFixtureInfo(AcwShowId showId, int itemId, out AcwFixtureModelModeInformation modelModeInfo)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				FixtureInformation fixture;
				if (showInfo.Fixtures.TryGetValue(itemId, out fixture))
				{
					// First needs the show's FixtureModels to hold a model with the fixture's
					// ModelId; with no match it throws InvalidOperationException.
					AcwFixtureModelInformation fixtureModelInfo =
						showInfo.FixtureModels.Where(f => f.ModelId == fixture.FixtureModelModeId.ModelId).First();
					modelModeInfo = new AcwFixtureModelModeInformation
					                	{
					                		Model = fixtureModelInfo.Model,
					                		Manufacturer = fixtureModelInfo.Manufacturer
					                	};
					return fixture;
				}
			}
			// The out value is set on every path, and is null when the fixture was not found.
			modelModeInfo = null;
			return null;
		}

		/// <summary>
		/// Same lookup as the overload above, but returns the whole model entry; GetDescription
		/// uses it for the manufacturer and model name.
		/// </summary>
		private AcwFixtureModelInformation GetFixtureModelInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				FixtureInformation fixture;
				if (showInfo.Fixtures.TryGetValue(itemId, out fixture))
				{
					AcwFixtureModelInformation fixtureModelInfo =
						showInfo.FixtureModels.Where(f => f.ModelId == fixture.FixtureModelModeId.ModelId).First();
					return fixtureModelInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// Playback, group, palette and user lookups follow the same pattern: null for a null or
		/// unknown show id, or for an item id missing from that show's table.
		/// </summary>
		private PlaybackInformation GetPlaybackInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				PlaybackInformation playback = null;
				if (showInfo.Playbacks.TryGetValue(itemId, out playback))
					return playback;
			}
			return null;
		}

		private GroupInformation GetGroupInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				GroupInformation group = null;
				if (showInfo.Groups.TryGetValue(itemId, out group))
					return group;
			}
			return null;
		}

		private PaletteInformation GetPaletteInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				PaletteInformation palette = null;
				if (showInfo.Palettes.TryGetValue(itemId, out palette))
					return palette;
			}
			return null;
		}

		private AcwUserInformation GetUserInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && showImportInfo.TryGetValue(showId, out showInfo))
			{
				AcwUserInformation user = null;
				if (showInfo.Users.TryGetValue(itemId, out user))
					return user;
			}
			return null;
		}

		private KeyProfile GetProfileInfo(AcwShowId showId, int itemId)
		{
			AcwShowImportInformation showInfo;
			AcwGenericEntity profileEntity;
			// Key profiles are read from the show's "Profiles" generic-entity table and wrapped in
			// a new KeyProfile on each call.
			if(showId != null && showImportInfo.TryGetValue(showId,out showInfo) && showInfo.GenericEntities["Profiles"].TryGetValue(itemId, out profileEntity))
			{
				return new KeyProfile(profileEntity);
			}
			return null;
		}

		

		/// <summary>
		/// Register a client for getting info callbacks.
		/// </summary>
		/// <param name = "client">The client.</param>
		/// <param name = "handle">The handle.</param>
		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// Unregister a client from receiving info callbacks.
		/// </summary>
		/// <param name = "client">The client.</param>
		/// <param name = "handle">The handle.</param>
		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// Build a human readable description of the handle.
		/// </summary>
		/// <param name = "handle">The handle.</param>
		/// <param name = "shortDescription">Whether to use the long or the short description.</param>
		/// <returns>The description.</returns>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			// Each import type has its own text. When the item cannot be found the type name is
			// returned, and "Imported Item" covers any other handle.
			if (handle is ImportFixtureHandle)
			{
				var importFixtureHandle = (ImportFixtureHandle)handle;
				int itemId = importFixtureHandle.FixtureId;
				FixtureInformation fixtureInfo = GetFixtureInfo(importFixtureHandle.ShowId, itemId);
				AcwFixtureModelInformation fixtureTypeInfo = GetFixtureModelInfo(importFixtureHandle.ShowId, itemId);
				if (fixtureInfo != null)
				{
					// If the display legend comes back empty, manufacturer and model are joined
					// with no separator.
					string legend = GetFixtureDisplayLegend(shortDescription, fixtureInfo, fixtureTypeInfo);
					if(string.IsNullOrEmpty(legend)) legend = fixtureTypeInfo.Manufacturer + fixtureTypeInfo.Model;
					return legend;
				}
				return "Fixture";
			}
			if (handle is ImportPlaybackHandle)
			{
				var importIngPlaybackHandle = (ImportPlaybackHandle)handle;
				int itemId = importIngPlaybackHandle.PlaybackId;
				PlaybackInformation info = GetPlaybackInfo(importIngPlaybackHandle.ShowId, itemId);
				if (info != null)
				{
					// An unnamed playback is described by type and user number; for example a
					// chase with user number 5 gives "Chase 5". An unnamed playback of any other
					// type falls through to "Playback".
					if (string.IsNullOrEmpty(info.Name))
					{
						if (info.Type == AcwPlaybackType.Chase)
							return string.Format("Chase {0}", info.UserNumber);
						else if (info.Type == AcwPlaybackType.Cue)
							return string.Format("Cue {0}", info.UserNumber);
						else if (info.Type == AcwPlaybackType.CueList)
							return string.Format("Cue List {0}", info.UserNumber);
					}
					else
						return info.Name;
				}
				return "Playback";
			}
			if (handle is ImportPaletteHandle)
			{
				var importPaletteHandle = (ImportPaletteHandle)handle;
				int itemId = importPaletteHandle.PaletteId;
				PaletteInformation info = GetPaletteInfo(importPaletteHandle.ShowId, itemId);
				if (info != null)
				{
					if (string.IsNullOrEmpty(info.Name)) return "Palette";
					else return info.Name;
				}
				return "Palette";
			}
			if (handle is ImportGroupHandle)
			{
				var importGroupHandle = (ImportGroupHandle)handle;
				int itemId = importGroupHandle.GroupId;
				GroupInformation info = GetGroupInfo(importGroupHandle.ShowId, itemId);
				if (info != null)
				{
					// Groups return their name as stored, with no fallback for an empty name.
					return info.Name;
				}
				return "Group";
			}
			if (handle is ImportUserHandle)
			{
				var importUserHandle = (ImportUserHandle)handle;
				int itemId = importUserHandle.UserId;
				AcwUserInformation info = GetUserInfo(importUserHandle.ShowId, itemId);
				if (info != null)
				{
					return info.Legend;
				}
				return "User";
			}
			if (handle is ImportKeyProfileHandle)
			{
				var importKeyProfileHandle = (ImportKeyProfileHandle) handle;
				int itemId = importKeyProfileHandle.TitanId;
				KeyProfile info = GetProfileInfo(importKeyProfileHandle.ShowId, itemId);
				if (info != null)
				{
					return info.Legend;
				}
				return "KeyProfile";
			}
			return "Imported Item";
		}

		/// <summary>
		/// An empty legend is built from manufacturer and model: manufacturer "Maker" and model
		/// "Wash" give "Maker Wash". The long form with user number 12 is then "Fixture Maker Wash
		/// 12".
		/// </summary>
		private string GetFixtureDisplayLegend(bool shortDescription, FixtureInformation fixtureInfo, AcwFixtureModelInformation fixtureTypeInfo)
		{
			string legend = fixtureInfo.Legend;
			if (string.IsNullOrEmpty(legend)) legend = fixtureTypeInfo.Manufacturer + " " + fixtureTypeInfo.Model;
			if (shortDescription) return legend;
			else return string.Format("Fixture {0} {1}", legend, fixtureInfo.UserNumber);
		}

		/// <summary>
		/// Delete a handle
		/// </summary>
		/// <param name = "handle">The Handle</param>
		public void Delete(AcwTransactionToken token, Handle handle)
		{
			throw new NotImplementedException();		
		}

		/// <summary>
		/// Copy a handle to new location
		/// </summary>
		/// <param name = "srcHandle">The source handle</param>
		/// <param name = "destGroup">The destination group</param>
		/// <param name = "destPage">The destination page</param>
		/// <param name = "destIndex">The destination index</param>
		/// <param name = "copyLegend">Determines whether to copy the legend of the source handle as well</param>
		public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex,
			bool copyLegend)
		{
			// Nothing is imported here. Only the source handle and the target index are kept,
			// queued for TransferHandles.
			HandlesToImport.Add(new HandleImport() { srcHandle = srcHandle, destIndex = destIndex });
		}

		/// <summary>
		/// Move a handle to new location
		/// </summary>
		/// <param name = "srcHandle">The source handle</param>
		/// <param name = "destGroup">The destination group</param>
		/// <param name = "destPage">The destination page</param>
		/// <param name = "destIndex">The destination index</param>
		/// <param name = "swapIfRequired">Determines whether to swap handles at the source and destination location</param>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			// Queues the same entry as Copy; the source handle's own location is left as it is.
			HandlesToImport.Add(new HandleImport { srcHandle = srcHandle, destIndex = destIndex });
		}

		/// <summary>
		/// Create a link of a handle to a new location
		/// </summary>
		/// <param name = "srcHandle">The source handle</param>
		/// <param name = "destGroup">The destination group</param>
		/// <param name = "destPage">The destination page</param>
		/// <param name = "destIndex">The destination index</param>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			// Queues the same entry as Copy.
			HandlesToImport.Add(new HandleImport() { srcHandle = srcHandle, destIndex = destIndex });
		}

		/// <summary>
		/// Imports every queued handle and places the results in group, on that group's current
		/// page, at the index each entry was queued with.
		/// </summary>
		[MenuAction("TransferHandles", "Import")]
		public void TransferHandles(string group, int index)
		{
			AcwTransactionToken token = Session.CreateScriptToken(null);
			// With an empty queue nothing happens and no event is fired.
			if (HandlesToImport.Count > 0)
			{
				// Only the one slot at index on the current page is checked for vacancy before the
				// whole queue is processed.
				if (handleController.Vacant(group, handleController.Group(group).Page, index))
				{
					ImportInProgress = true;
					try
					{
						// Entries are ordered by HandleLocationAndContentComparer, copied with
						// ToList and imported one at a time. Each ImportItems call sees one
						// handle, so its results are tied to that entry's destIndex.
						foreach (HandleImport queued in HandlesToImport.OrderBy(hi => hi.srcHandle, new HandleLocationAndContentComparer()).ToList())
						{
						List<Handle> Handles = ImportItems(token, new List<Handle> { queued.srcHandle });

						for (int i = 0; i < Handles.Count; i++)
						{
							var handle = Handles[i];
							if (handle != null)
							{
								try
								{
									// The new handle is released from where the import put it
									// before its location changes, then claimed at the new
									// location. A failure for one handle is logged and the rest
									// continue.
									handleController.ReleaseHandle(token, handle);

									handle.Group = group;
									handle.Page = handleController.Group(group).Page;
									// The destination index is taken from the queue entry the
									// handle was imported from.
									handle.Index = queued.destIndex; ;

									handleController.ClaimHandle(token, handle);
								}
								catch (Exception e)
								{
									ExceptionManager.LogException(e);
								}

							}
						}
						}

						// Reached only when every entry was processed without ImportItems
						// throwing; otherwise the queue keeps its entries.
						HandlesToImport.Clear();
					}
					finally
					{
						ImportInProgress = false;
						// The finished event fires after the flag is reset, on success and on
						// failure alike.
						Provider.BeginFireEvent("ShowImport.ImportItem_Finished");
					}
				}
				else
				{
					throw new ObvolinMenuErrorReportException("Unable to import item. Handle is in use!");
				}
			}
		}

		/// <summary>
		/// Replaces the queue with the given handles and imports them in one ImportItems call, then
		/// places each result at the next free handle of its DefaultAssignGroup.
		/// </summary>
		[MenuAction("QuickImport","Import")]
		public void QuickImport(List<Handle> handles)
		{
			AcwTransactionToken token = Session.CreateScriptToken(null);
			HandlesToImport.Clear();
			foreach(Handle h in handles)
			{
				HandlesToImport.Add(new HandleImport() { srcHandle = h, destIndex = h.Index});
			}
			if (HandlesToImport.Count > 0)
			{
				ImportInProgress = true;
				try
				{
					List<Handle> importedHandles = ImportItems(token, HandlesToImport.Select(handle => handle.srcHandle).OrderBy(h => h, new HandleLocationAndContentComparer()));

					for (int i = 0; i < importedHandles.Count; i++)
					{
						var handle = importedHandles[i];
						if (handle != null)
						{
							try
							{
								string group = handle.DefaultAssignGroup;
								// A handle with an empty DefaultAssignGroup stays where the import
								// placed it.
								if (group == string.Empty) continue;

								var nextFreeHandle = handleController.Group(group).NextFreeHandle();

								handleController.ReleaseHandle(token, handle);

								handle.Group = group;
								handle.Page = nextFreeHandle.Page;
								handle.Index = nextFreeHandle.Index; ;

								handleController.ClaimHandle(token, handle);
							}
							catch (Exception e)
							{
								ExceptionManager.LogException(e);
							}

						}
					}

					// As in TransferHandles, the queue is cleared only when ImportItems returned;
					// the finished event fires either way.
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
		/// Import users and key profiles, and any non-import handle, are never allowed in a group;
		/// the other four types defer to their owning controller.
		/// </summary>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			if (handle is ImportFixtureHandle) return Fixtures.IsAllowedGroup(handle, group);
			if (handle is ImportPlaybackHandle) return Playbacks.IsAllowedGroup(handle, group);
			if (handle is ImportPaletteHandle) return Palettes.IsAllowedGroup(handle, group);
			if (handle is ImportGroupHandle) return Groups.IsAllowedGroup(handle, group);
			return false;
		}

		#region Not implemented handle actions

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
			throw new NotImplementedException();
		}

		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only import fixture handles have a legend here; everything else gets an empty string.
		/// </summary>
		public string GetLegend(Handle handle)
		{
			if (handle is ImportFixtureHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportFixtureHandle)handle).FixtureId;
					FixtureInformation info = GetFixtureInfo(showId, itemId);
					return info.Legend;
				}
			}
			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Icon, halo and user-number getters cover fixture, playback, palette and group imports by
		/// reading the catalogued item. Other handles, or a null ShowId, get the default value.
		/// </summary>
		public int GetIconId(Handle handle)
		{
			if (handle is ImportFixtureHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportFixtureHandle)handle).FixtureId;
					FixtureInformation info = GetFixtureInfo(showId, itemId);
					return info.IconId;
				}
			}
			else if (handle is ImportPlaybackHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportPlaybackHandle)handle).PlaybackId;
					PlaybackInformation info = GetPlaybackInfo(showId, itemId);
					return info.IconId;
				}
			}
			else if (handle is ImportPaletteHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportPaletteHandle)handle).PaletteId;
					PaletteInformation info = GetPaletteInfo(showId, itemId);
					return info.IconId;
				}
			}
			else if (handle is ImportGroupHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportGroupHandle)handle).GroupId;
					GroupInformation info = GetGroupInfo(showId, itemId);
					return info.IconId;
				}
			}
			return 0;
		}

		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
		}

		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			// Only the Custom halo view shows the imported item's own halo, and here user and
			// key-profile imports are covered too; every other view returns AcwColour.Empty.
			if (haloView == HandleHaloView.Custom)
			{
				if (handle is ImportFixtureHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportFixtureHandle)handle).FixtureId;
						FixtureInformation info = GetFixtureInfo(showId, itemId);
						return info.Halo;
					}
				}
				else if (handle is ImportPlaybackHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportPlaybackHandle)handle).PlaybackId;
						PlaybackInformation info = GetPlaybackInfo(showId, itemId);
						return info.Halo;
					}
				}
				else if (handle is ImportPaletteHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportPaletteHandle)handle).PaletteId;
						PaletteInformation info = GetPaletteInfo(showId, itemId);
						return info.Halo;
					}
				}
				else if (handle is ImportGroupHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportGroupHandle)handle).GroupId;
						GroupInformation info = GetGroupInfo(showId, itemId);
						return info.Halo;
					}
				}
				else if(handle is ImportUserHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportUserHandle)handle).UserId;
						AcwUserInformation info = GetUserInfo(showId, itemId);
						return info.Halo;
					}
				}
				else if (handle is ImportKeyProfileHandle)
				{
					AcwShowId showId = ((IImportHandle) handle).ShowId;
					if (showId != null)
					{
						int itemId = ((ImportKeyProfileHandle)handle).TitanId;
						KeyProfile info = GetProfileInfo(showId, itemId);
						return info.Halo;
					}
				}
			}
			return AcwColour.Empty;
		}

		public AcwUserNumber GetUserNumber(Handle handle)
		{
			if (handle is ImportFixtureHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportFixtureHandle)handle).FixtureId;
					FixtureInformation info = GetFixtureInfo(showId, itemId);
					return info.UserNumber;
				}
			}
			else if (handle is ImportPlaybackHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportPlaybackHandle)handle).PlaybackId;
					PlaybackInformation info = GetPlaybackInfo(showId, itemId);
					return info.UserNumber;
				}
			}
			else if (handle is ImportPaletteHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportPaletteHandle)handle).PaletteId;
					PaletteInformation info = GetPaletteInfo(showId, itemId);
					return info.UserNumber;
				}
			}
			else if (handle is ImportGroupHandle)
			{
				AcwShowId showId = ((IImportHandle) handle).ShowId;
				if (showId != null)
				{
					int itemId = ((ImportGroupHandle)handle).GroupId;
					GroupInformation info = GetGroupInfo(showId, itemId);
					return info.UserNumber;
				}
			}
			return AcwUserNumber.Empty;
		}
		#endregion

		#region Model Specific handle information

		/// <summary>
		/// Catalogue of each imported show keyed by show id, filled by ProcessShowInformation and
		/// read by every lookup above. FixtureModels merges models from all shows, and the first
		/// show to supply a model id keeps it.
		/// </summary>
		Dictionary<AcwShowId, AcwShowImportInformation> showImportInfo = new Dictionary<AcwShowId, AcwShowImportInformation>();
		Dictionary<int, AcwFixtureModelInformation> FixtureModels = new Dictionary<int, AcwFixtureModelInformation>();

		/// <summary>
		/// User and key-profile import handles are kept per show, apart from importedShowHandles.
		/// </summary>
		Dictionary<AcwShowId, List<ImportUserHandle>> importedShowUsers = new Dictionary<AcwShowId, List<ImportUserHandle>>();
		Dictionary<AcwShowId, List<ImportKeyProfileHandle>> importedShowProfiles = new Dictionary<AcwShowId, List<ImportKeyProfileHandle>>(); 

		/// <summary>
		/// Returns null for a null or unknown show id.
		/// </summary>
		public AcwShowImportInformation GetShowImportInformation(AcwShowId showId)
		{
			AcwShowImportInformation acwShowImportInformation;
			if (showId != null && showImportInfo.TryGetValue(showId, out acwShowImportInformation))
			{
				return acwShowImportInformation;
			}
			return null;
		}

		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			return true;
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			throw new NotImplementedException();
		}

		public bool CanSetUserNumber
		{
			get { return false; }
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

		#endregion

		#region Remote Controllable Implementations
		/// <summary>
		/// The option to perform actions on objects
		/// </summary>
		public override void RegisterInterfaces()
		{
			// The two events registered here are fired by the import actions: ImportItem_Finished
			// by item and user imports, ImportProfile_Finished by ImportProfile.
			Provider.RegisterProvider(this);
			Provider.RegisterProperty("ShowImport.Controller", this);
			Provider.RegisterEvent("ShowImport.ImportItem_Finished");
			Provider.RegisterEvent("ShowImport.ImportProfile_Finished");
		}

		protected override void RefreshProperties()
		{
			throw new NotImplementedException();
		}

		public override string XmlNodeName
		{
			get { return "showImportController"; }
		}

		public override void Reset()
		{
			// Returns the selection to the current-show placeholder and drops the catalogued show
			// data, handle lists, user and profile lists and the selected item before the base
			// reset.
			SelectedShow = CurrentShow;

			ShowImportInfo.Clear();
			ImportedShowHandles.Clear();

			ImportedShowUsers.Clear();
			ImportedShowProfiles.Clear();

			SelectedItemId = 0;
			SelectedItemShowId = null;

			base.Reset();
		}

		public HandleController Handles
		{
			get { return handleController; }
			set
			{
				// Only the reference is replaced; the handle action registrations made in the
				// constructor stay with the controller passed there.
				if (handleController != value)
				{
					handleController = value;
				}
			}
		}

		public PlaybackController Playbacks { get; set; }
		
		public FixtureController Fixtures { get; set; }
		
		public PaletteController Palettes { get; set; }
		
		public GroupController Groups { get; set; }
		
		public UserController Users { get; set; }
		
		public ProfileController Profiles { get; set; }

		public TitanEngineController TitanEngine { get; set; }

		/// <summary>
		/// Backed by a menu property, so menus can read the flag; each import method sets it for
		/// the length of its work.
		/// </summary>
		public bool ImportInProgress
		{
			get { return importInProgress.Value; }
			set { importInProgress.Value = value; }
		}

		public Dictionary<AcwShowId, AcwShowImportInformation> ShowImportInfo
		{
			get { return showImportInfo; }
		}

		public Dictionary<AcwShowId, List<ImportUserHandle>> ImportedShowUsers
		{
			get { return importedShowUsers; }
		}

		public Dictionary<AcwShowId, List<ImportKeyProfileHandle>> ImportedShowProfiles
		{
			get { return importedShowProfiles; }
		}

		public AcwShowId SelectedItemShowId { get; set; }

		public string SelectedItemLegend
		{
			get { return selectedItemLegend.Value; }
			set { selectedItemLegend.Value = value; }
		}

		public bool ImportProfilesWithUser
		{
			get { return importProfilesWithUser.Value; }
			set { importProfilesWithUser.Value = value; }
		}

		public int SelectedItemId { get; set; }

		/// <summary>
		/// Imports the selected user from SelectedItemShowId, optionally together with key
		/// profiles, blocking on each Titan task in turn.
		/// </summary>
		[MenuAction("ImportUser", "Import User")]
		public void ImportUser(bool asNew)
		{
			// A user id of 0 passes this check, unlike ImportProfile, which requires a positive
			// id.
			if(SelectedItemShowId != null && SelectedItemId >= 0)
			{
				Task<Dictionary<int,int>> profileImportTask = null;
				Task<IEnumerable<int>> importTask = null;
				try
				{
					ImportInProgress = true;

					if(ImportProfilesWithUser)
					{
						// Profiles are imported first only when the setting is on and the source
						// show has at least one profile import handle. All profile ids from
						// SelectedShow's "Profiles" table are then sent.
						if(ImportedShowProfiles.ContainsKey(SelectedItemShowId))
						{
							if(ImportedShowProfiles[SelectedItemShowId].Any())
							{
								//First import profiles
								profileImportTask = TitanShow.ImportGenericEntitiesAsync(Session.CreateToken(null),"Profiles",
									SelectedShow.GenericEntities["Profiles"].Values.Select(e => e.Id).ToList(),SelectedItemShowId);
								Task.WaitAll(profileImportTask);
							}
						}
					}

					// The mapping sent to Titan has one entry, the source user id paired with -1
					// when asNew, otherwise with Users.CurrentUserId. For example, user 4 imported
					// as new sends {4 → -1}.
					int currentUser = -1;
					if(! asNew)
						currentUser = Users.CurrentUserId;
					//Then user
					importTask = TitanShow.ImportUsersAsync(Session.CreateToken(null), new Dictionary<int, int>(){{SelectedItemId,currentUser}},
					                                SelectedItemShowId, ImportProfilesWithUser);
					Task.WaitAll(importTask);
					foreach(int id in importTask.Result)
					{
						Users.GetHandleFromId(id);
					}

					// Only a new user becomes current, taking the first id Titan returned.
					if(asNew && importTask.Result.Any())
					{
						//Switch to the new user
						Users.CurrentUserId = importTask.Result.First();
					}
				}
				catch (Exception e)
				{
					// Any failure, including one inside a task, is logged and reported as a menu
					// error. The finally block still disposes the tasks and fires
					// ImportItem_Finished.
					ExceptionManager.LogException(e);
					throw new ObvolinMenuErrorReportException("Failed to import user.");
				}
				finally
				{
					ImportInProgress = false;
					if(profileImportTask != null)
						profileImportTask.Dispose();
					if(importTask != null)
						importTask.Dispose();
					Provider.BeginFireEvent("ShowImport.ImportItem_Finished");
				}
			}
		}

		[MenuAction("ImportProfile", "Import Profile")]
		public void ImportProfile()
		{
			if(SelectedItemShowId != null && SelectedItemId > 0)
			{
				Task<Dictionary<int, int>> importTask = null;
				// id stays 0 unless Titan returns a mapping, so the event reports importedProfile
				// false on failure or an empty result. For example, a returned mapping {3 → 17}
				// sends profileId 17 and importedProfile true.
				int id = 0;
				try
				{
					ImportInProgress = true;

					importTask = TitanShow.ImportGenericEntitiesAsync(Session.CreateToken(null),"Profiles",
						new List<int>{SelectedItemId}, SelectedItemShowId);
					Task.WaitAll(importTask);
					if(importTask.Result.Any())
					{
						id = importTask.Result.Values.FirstOrDefault();
					}
				}
				catch (Exception e)
				{
					ExceptionManager.LogException(e);
					throw new ObvolinMenuErrorReportException("Failed to import keyprofile.");
				}
				finally
				{
					ImportInProgress = false;
					if(importTask != null)
						importTask.Dispose();
					Provider.BeginFireEvent("ShowImport.ImportProfile_Finished", new ActionParameter("profileId", id), new ActionParameter("importedProfile", id > 0));
				}
			}
		}

		/// <summary>
		/// Delegate type giving the parameter shape of DeleteImportedShow for its MenuAction
		/// attribute.
		/// </summary>
		public delegate void ImportHandler(AcwShowImportInformation info);

		[MenuAction("ImportShowInfo",typeof(ShowController.PathDeviceKeyHandler))]
		public void ImportShowInformation(AcwPathDeviceKey path)
		{
			// Cataloguing is passed to BeginInvoke with the given path.
			BeginInvoke(new Action(()=>ProcessShowInformation(path)));
		}

		protected void ProcessShowInformation(AcwPathDeviceKey path)
		{
			ImportInProgress = true;
			try
			{
				string showFilePath = path.Path;
				// On a backup, primary or secondary section, a file on another device is first
				// uploaded to Titan's temp directory, and the uploaded path is used from then on.
				// For other roles, or a file on this device, the path is used as given.
				switch(Session.Role)
				{
					case AcwShowSectionRoles.BackupSection:
					case AcwShowSectionRoles.Primary:
					case AcwShowSectionRoles.Secondary:
						if(path.DeviceId != TitanEngine.DeviceInfo.Id)
						{
							using(FileStream fileStream = File.OpenRead(path.Path))
							{
								string tempDir = TitanShow.GetTempDirectory();
								UploadFileRequest request = new UploadFileRequest();
								request.fileContents = fileStream;
								// The uploaded file name is derived from the source device and
								// path, so different shows get different temp files.
								string tempFileName = "ShowToImport" + (path.DeviceId + showFilePath).GetHashCode().ToString("X8") + Path.GetExtension(showFilePath);
								request.fileName = tempDir + tempFileName;
								FileStreaming.SendShowToImport(request);
								// From here on showFilePath is the full temp path, so the
								// duplicate check below compares the uploaded path.
								showFilePath = request.fileName;
							}
						}
						break;
				}
				// The same path is never catalogued twice.
				if(!showImportInfo.Any(info => info.Value.ShowPath == showFilePath))
				{
					var lifecyleEntry = new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.RequestTitanShowInfo,
					                                             "Request Titan to import show info")
					                    	{
					                    		Data =
					                    			{
					                    				{"ShowName", showFilePath}
					                    			}
					                    	};
					// Recorded as a Warning-level lifecycle entry naming the path, before the
					// Titan call.
					ExceptionManager.Manager.RecordException(lifecyleEntry, TraceEventType.Warning);
					AcwShowImportInformation showInfo = TitanShow.CatalogueShow(showFilePath);

					// A null catalogue result leaves all state unchanged.
					if(showInfo != null)
					{
						// The show must be in showImportInfo before CreateImportHandles runs,
						// because UpdateImportFixturesMappedInfo inside it reads
						// ShowImportInfo[showId]. Add throws if the show id is already present,
						// and that is reported as a failed import.
						showImportInfo.Add(showInfo.ShowId, showInfo);

						CreateImportHandles(showInfo);

						foreach(AcwFixtureModelInformation fixtureModel in showInfo.FixtureModels)
						{
							if(!FixtureModels.ContainsKey(fixtureModel.ModelId))
								FixtureModels.Add(fixtureModel.ModelId, fixtureModel);
						}

						// The new show becomes the selected one, which also updates
						// SelectedShowName and DeleteValid.
						SelectedShow = showInfo;

						if(OnNewShowImported != null)
						{
							OnNewShowImported(this, EventArgs.Empty);
						}
					}
				}
			}
			catch(Exception e)
			{
				// Every failure is logged and reported as one menu error, and the progress flag is
				// reset in finally.
				ExceptionManager.LogException(e);
				throw new ObvolinMenuErrorReportException("Failed to import show");
			}
			finally
			{
				ImportInProgress = false;
			}
		}

		public event EventHandler OnNewShowImported;

		/// <summary>
		/// Splits the handles by type into source item ids and imports each type in one Titan call.
		/// It returns the handles of the created items in the order fixtures, groups, palettes,
		/// playbacks.
		/// </summary>
		private List<Handle> ImportItems(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			List<Handle> result = new List<Handle>();
			List<int> fixtures = new List<int>();
			List<int> playbacks = new List<int>();
			List<int> palettes = new List<int>();
			List<int> groups = new List<int>();

			// The show id of the first handle is used for every handle in the batch, so all
			// handles are expected to come from one show; a null show id returns an empty list.
			AcwShowId showId = ((IImportHandle)handles.FirstOrDefault()).ShowId;

			if (showId == null) return result;

			foreach (Handle h in handles)
			{
				if (h is ImportFixtureHandle)
				{
					int itemId = ((ImportFixtureHandle)h).FixtureId;
					FixtureInformation info = GetFixtureInfo(showId, itemId);
					fixtures.Add(info.Id);
					
					// The fixture model cache is cleared once for each fixture handle, before any
					// import call is made.
					Fixtures.ClearFixtureModelsCache();
				}
				else if (h is ImportPlaybackHandle)
				{
					int itemId = ((ImportPlaybackHandle)h).PlaybackId;
					AcwShowImportInformation showInfo;
					if (showImportInfo.TryGetValue(showId, out showInfo))
					{
						PlaybackInformation info = null;
						if (showInfo.Playbacks.TryGetValue(itemId, out info))
						{
							playbacks.Add(info.Id);
						}
					}
				}
				else if (h is ImportPaletteHandle)
				{
					int itemId = ((ImportPaletteHandle)h).PaletteId;
					AcwShowImportInformation showInfo;
					if (showImportInfo.TryGetValue(showId, out showInfo))
					{
						PaletteInformation info = null;
						if (showInfo.Palettes.TryGetValue(itemId, out info))
						{
							palettes.Add(info.Id);
						}
					}
				}
				else if (h is ImportGroupHandle)
				{
					int itemId = ((ImportGroupHandle)h).GroupId;
					AcwShowImportInformation showInfo;
					if (showImportInfo.TryGetValue(showId, out showInfo))
					{
						GroupInformation info = null;
						if (showInfo.Groups.TryGetValue(itemId, out info))
						{
							groups.Add(info.Id);
						}
					}
				}
			}

			// Holds only the most recent async result; the finally block disposes that one if it
			// is disposable.
			IAsyncResult asyncResult = null;

			try
			{
				if(fixtures.Count != 0)
				{
					Dictionary<int,int> fixtureMapTable;
					asyncResult = TitanShow.BeginImportFixturesAsync(token, fixtures, showId, null, null);
					fixtureMapTable = TitanShow.EndImportFixturesAsync(asyncResult);
					if(fixtureMapTable != null)
					{
						//These should be in the same order as the import fixture ids, so we can map them.
						foreach(int fixtureId in fixtureMapTable.Values)
						{
							// Ids of 0 or below are skipped, so the result can be shorter than the
							// request.
							if(fixtureId > 0)
								result.Add(Fixtures.GetHandleFromId(fixtureId));
						}
						// The returned source-to-new pairs are added as fixture mappings locally
						// only, which also refreshes the mapped state of the show's fixture
						// handles.
						AddFixtureMappings(showId,fixtureMapTable,false);
					}
				}
				if(groups.Count != 0)
				{
					asyncResult = TitanShow.BeginImportGroupsAsync(token, groups, showId, null, null);
					var groupIds = TitanShow.EndImportGroupsAsync(asyncResult);
					if(groupIds != null)
					{
						foreach(int id in groupIds)
						{
							if(id > 0)
								result.Add(Groups.GetHandleFromId(id));
						}
					}
				}
				if(palettes.Count != 0)
				{
					asyncResult = TitanShow.BeginImportPalettesAsync(token, palettes, showId, null, null);
					var paletteIds = TitanShow.EndImportPalettesAsync(asyncResult);
					if(paletteIds != null)
					{
						foreach(int id in paletteIds)
						{
							if(id > 0)
								result.Add(Palettes.GetHandleFromId(id));
						}
					}
				}
				if(playbacks.Count != 0)
				{
					asyncResult = TitanShow.BeginImportPlaybacksAsync(token, playbacks, showId, null, null);
					var playbackIds = TitanShow.EndImportPlaybacksAsync(asyncResult);
					if(playbackIds != null)
					{
						foreach(int id in playbackIds)
						{
							if(id > 0)
								result.Add(Playbacks.GetHandleFromId(id));
						}
					}
				}
				return result;
			}
			catch (Exception e)
			{
				// Any Titan failure is logged and replaced with a menu error, so callers see
				// ObvolinMenuErrorReportException.
				ExceptionManager.LogException(e);
				throw new ObvolinMenuErrorReportException("Failed to import items");
			}
			finally
			{
				if (asyncResult is IDisposable)
					((IDisposable) asyncResult).Dispose();
			}
		}

		public string CurrentlySelectedShow
		{
			get { return currentlySelectedShow.Value; }
			set { currentlySelectedShow.Value = value; }
		}

		private Dictionary<AcwShowId, List<Handle>> importedShowHandles = new Dictionary<AcwShowId, List<Handle>>();

		public Dictionary<AcwShowId, List<Handle>> ImportedShowHandles
		{
			get { return importedShowHandles; }
		}

		/// <summary>
		/// Each fixture, playback, palette and group gets a handle at the slot recorded in
		/// info.Handles under its id. Items with no recorded slot go to "Unassigned", page 0, index
		/// 0.
		/// </summary>
		private void CreateImportHandles(AcwShowImportInformation info)
		{
			AcwHandleLocation handleLocation;
			foreach (FixtureInformation fixture in info.Fixtures.Values)
			{
				ImportFixtureHandle handle = null;
				if (info.Handles.TryGetValue(fixture.Id, out handleLocation))
				{
					handle = new ImportFixtureHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index,
					                                 fixture.Id, info.ShowId);
				}
				else
				{
					handle = new ImportFixtureHandle("Unassigned", 0, 0, fixture.Id, info.ShowId);
				}
				AddHandle(info.ShowId, handle);
			}
			// Runs after the fixture handles are added and before the others. It touches only
			// fixture handles, setting their IsMapped state from any mappings already in the
			// catalogue.
			UpdateImportFixturesMappedInfo(info.ShowId);
			foreach (PlaybackInformation playback in info.Playbacks.Values)
			{
				ImportPlaybackHandle handle = null;
				if (info.Handles.TryGetValue(playback.Id, out handleLocation))
				{
					handle = new ImportPlaybackHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index,
					                                  playback.Id, info.ShowId);
				}
				else
				{
					handle = new ImportPlaybackHandle("Unassigned", 0, 0, playback.Id, info.ShowId);
				}
				AddHandle(info.ShowId, handle);
			}
			foreach (PaletteInformation palette in info.Palettes.Values)
			{
				ImportPaletteHandle handle = null;
				if (info.Handles.TryGetValue(palette.Id, out handleLocation))
				{
					handle = new ImportPaletteHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index,
					                                 palette.Id, info.ShowId);
				}
				else
				{
					handle = new ImportPaletteHandle("Unassigned", 0, 0, palette.Id, info.ShowId);
				}
				AddHandle(info.ShowId, handle);
			}
			foreach (GroupInformation group in info.Groups.Values)
			{
				ImportGroupHandle handle = null;
				if (info.Handles.TryGetValue(group.Id, out handleLocation))
				{
					handle = new ImportGroupHandle(handleLocation.Group, handleLocation.Page, handleLocation.Index, group.Id,
					                               info.ShowId);
				}
				else
				{
					handle = new ImportGroupHandle("Unassigned", 0, 0, group.Id, info.ShowId);
				}
				AddHandle(info.ShowId, handle);
			}

			// Users and key profiles are always unassigned and kept in their own per-show lists,
			// not in importedShowHandles, so SortHandles and GetShowFixtures never see them.
			foreach(AcwUserInformation user in info.Users.Values)
			{
				ImportUserHandle handle = new ImportUserHandle("Unassigned",0,0,user.Id,info.ShowId);
				handle.Controller = Handles;
				var userList = new List<ImportUserHandle>();
				if(! ImportedShowUsers.TryGetValue(info.ShowId, out userList))
				{
					userList = new List<ImportUserHandle>();
				}
				userList.Add(handle);
				ImportedShowUsers[info.ShowId] = userList;
			}

			// Only the "Profiles" generic-entity type produces handles; other types are skipped.
			foreach(var typeList in info.GenericEntities)
			{
				switch(typeList.Key)
				{
					case "Profiles":
						foreach(AcwGenericEntity ge in info.GenericEntities["Profiles"].Values)
						{
							ImportKeyProfileHandle handle = new ImportKeyProfileHandle("Unassigned",0,0,ge.Id,info.ShowId);
							handle.Controller = Handles;
							var profileList = new List<ImportKeyProfileHandle>();
							if(! ImportedShowProfiles.TryGetValue(info.ShowId, out profileList))
							{
								profileList = new List<ImportKeyProfileHandle>();
							}
							profileList.Add(handle);
							ImportedShowProfiles[info.ShowId] = profileList;
						}
						break;
				}
			}

			// Sorting happens once, after all handles for the show are added.
			SortHandles(info.ShowId);
		}

		private void AddHandle(AcwShowId showId, Handle handle)
		{
			// Sets the handle's controller and appends the handle to the show's list, creating the
			// list on first use.
			handle.Controller = handleController;
			List<Handle> showHandles = null;
			if (importedShowHandles.TryGetValue(showId, out showHandles) == false)
			{
				showHandles = new List<Handle>();
			}
			showHandles.Add(handle);
			importedShowHandles[showId] = showHandles;
		}

		private void SortHandles(AcwShowId showId)
		{
			List<Handle> showHandles;
			if (showId != null && importedShowHandles.TryGetValue(showId, out showHandles))
			{
				// Sorted in place with HandleComparer.
				showHandles.Sort(new HandleComparer());
			}
		}

		/// <summary>
		/// Returns null for a null or unknown show id, and an empty list for a known show with no
		/// fixture handles.
		/// </summary>
		public List<ImportFixtureHandle> GetShowFixtures(AcwShowId showId)
		{
			List<ImportFixtureHandle> result = null;
			List<Handle> importedHandles;
			if (showId != null && importedShowHandles.TryGetValue(showId, out importedHandles))
			{
				result = new List<ImportFixtureHandle>();

				foreach (Handle h in importedHandles)
				{
					if (h is ImportFixtureHandle)
					{
						result.Add((ImportFixtureHandle)h);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Number of fixtures the catalogue records for the playback, or 0 when the show or
		/// playback is unknown.
		/// </summary>
		public int GetShowPlaybackFixtureCount(AcwShowId showId, int playbackId)
		{
			AcwShowImportInformation info;
			IEnumerable<int> fixtures;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
			{
				if (info.PlaybackFixtures.TryGetValue(playbackId, out fixtures))
					return fixtures.Count();
			}
			return 0;
		}

		/// <summary>
		/// All three outputs keep their None and 0 defaults unless the palette has an entry both in
		/// PlaybackFixtures, looked up by the palette id, and in Palettes.
		/// </summary>
		public void GetShowPaletteFixtureInfo(AcwShowId showId, int paletteId, out int fixtureCount, out AcwPaletteMode paletteMode, out AcwRecordMask mask)
		{
			fixtureCount = 0;
			paletteMode = AcwPaletteMode.None;
			mask = AcwRecordMask.None;
			AcwShowImportInformation info;
			IEnumerable<int> fixtures;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
			{
				if (info.PlaybackFixtures.TryGetValue(paletteId, out fixtures))
				{
					PaletteInformation palette = null;
					if (info.Palettes.TryGetValue(paletteId, out palette))
					{
						paletteMode = palette.PaletteMode;
						// For a focus palette one listed fixture is left out of the count, which
						// never goes below 0: 3 listed fixtures give 2, and 0 give 0.
						if (paletteMode == AcwPaletteMode.Focus)
						{
							//Ignore the focus key, in this part
							fixtureCount = fixtures.Count() - 1 < 0 ? 0 : fixtures.Count() - 1;
						}
						else
						{
							fixtureCount = fixtures.Count();
						}
						mask = palette.AttributeGroups;
					}
				}
			}
		}

		/// <summary>
		/// Counts the playback's fixtures that have an entry in FixtureMappings, even an empty one.
		/// For example, fixtures 1, 2 and 3 with mapping keys 1 and 3 give 2.
		/// </summary>
		public int GetShowPlaybackFixtureMappedCount(AcwShowId showId, int playbackId)
		{
			int count = 0;
			AcwShowImportInformation info;
			IEnumerable<int> fixtures;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out info))
			{
				if (info.PlaybackFixtures.TryGetValue(playbackId, out fixtures))
				{
					foreach (int fixtureId in fixtures)
					{
						if (info.FixtureMappings != null && info.FixtureMappings.ContainsKey(fixtureId))
							count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Refreshes every import fixture handle of the show. IsMapped is true only when its
		/// mapping list exists and is non-empty, and MappedUserNumbers then holds the current-show
		/// user numbers of the mapped fixtures.
		/// </summary>
		public void UpdateImportFixturesMappedInfo(AcwShowId showId)
		{
			if (importedShowHandles.ContainsKey(showId))
			{
				// Handles are picked by VirtualXmlNodeName and then cast to ImportFixtureHandle by
				// the foreach.
				foreach (
					ImportFixtureHandle handle in
						ImportedShowHandles[showId].Where(h => h.VirtualXmlNodeName == "importFixtureHandle"))
				{
					List<int> showFixtureIds;
					if (ShowImportInfo[showId].FixtureMappings.TryGetValue(handle.FixtureId, out showFixtureIds))
					{
						if (showFixtureIds.Any())
						{
							handle.IsMapped = true;
							handle.MappedUserNumbers = showFixtureIds.Select(id => (int)Fixtures.GetUserNumberFromFixtureId(id)).ToList();
						}
						else
						{
							handle.IsMapped = false;
						}
					}
					else
					{
						handle.IsMapped = false;
					}
					// The change event is raised for every fixture handle, whether or not its
					// state changed.
					handle.RaiseImportMappingChanged();
				}
			}
		}

		/// <summary>
		/// Does the same refresh as above for the one fixture handle with that import fixture id;
		/// nothing happens if there is none.
		/// </summary>
		public void UpdateImportFixtureMappedInfo(AcwShowId showId, int importFixtureId)
		{
			if (importedShowHandles.ContainsKey(showId))
			{
				List<Handle> handles = ImportedShowHandles[showId];
				var handle =
					handles.Where(h => h.VirtualXmlNodeName == "importFixtureHandle" && (h as ImportFixtureHandle).FixtureId == importFixtureId).
						FirstOrDefault() as ImportFixtureHandle;
				if (handle != null)
				{
					List<int> showFixtureIds;
					if (ShowImportInfo[showId].FixtureMappings.TryGetValue(handle.FixtureId, out showFixtureIds))
					{
						if (showFixtureIds.Any())
						{
							handle.IsMapped = true;
							handle.MappedUserNumbers = showFixtureIds.Select(id => (int)Fixtures.GetUserNumberFromFixtureId(id)).ToList();
						}
						else
						{
							handle.IsMapped = false;
						}
					}
					else
					{
						handle.IsMapped = false;
					}
					handle.RaiseImportMappingChanged();
				}
			}
		}

		/// <summary>
		/// Replaces the mapping lists for the keys given and leaves other keys alone; the lists are
		/// copied with ToList.
		/// </summary>
		public void SetFixtureMapping(AcwShowId showId, Dictionary<int, IEnumerable<int>> newMappings, bool updateTitan)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings == null)
				{
					showInfo.FixtureMappings = new Dictionary<int, List<int>>();
				}
				foreach (var mapping in newMappings)
				{
					showInfo.FixtureMappings[mapping.Key] = mapping.Value.ToList();
				}
				// With updateTitan false only the local catalogue changes, as when ImportItems
				// records mappings Titan has already made.
				if(updateTitan)
				{
					TitanShow.SetImportFixtureMapping(showInfo.ShowId, newMappings);
				}
				UpdateImportFixturesMappedInfo(showId);
			}
		}

		/// <summary>
		/// Merges single pairs into existing lists without duplicates: adding 7→12 where 7 already
		/// maps to [12] leaves [12], while adding 7→15 gives [12, 15].
		/// </summary>
		public void AddFixtureMappings(AcwShowId showId, Dictionary<int, int> newMappingsToAdd, bool updateTitan)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings == null)
				{
					showInfo.FixtureMappings = new Dictionary<int, List<int>>();
				}
				foreach (var mapping in newMappingsToAdd)
				{
					if (!showInfo.FixtureMappings.ContainsKey(mapping.Key))
					{
						showInfo.FixtureMappings.Add(mapping.Key, new List<int>());
					}
					if (!showInfo.FixtureMappings[mapping.Key].Contains(mapping.Value))
					{
						showInfo.FixtureMappings[mapping.Key].Add(mapping.Value);
					}
				}
				if(updateTitan)
				{
					TitanShow.AddImportFixtureMappings(showInfo.ShowId, newMappingsToAdd);
				}
				UpdateImportFixturesMappedInfo(showId);
			}
		}

		/// <summary>
		/// When the show has no mapping table yet, nothing happens, including the Titan call.
		/// </summary>
		public void ClearFixtureMapping(AcwShowId showId, bool updateTitan)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings != null)
				{
					showInfo.FixtureMappings.Clear();
					if(updateTitan)
					{
						TitanShow.ClearAllImportFixtureMappings(showId);
					}
					UpdateImportFixturesMappedInfo(showId);
				}
			}
		}

		/// <summary>
		/// Removes the import fixture's key entirely, so its handle becomes unmapped.
		/// </summary>
		public void ClearFixtureMapping(AcwShowId showId, int fixtureInImportShow, bool updateTitan)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings != null && showInfo.FixtureMappings.ContainsKey(fixtureInImportShow))
				{
					showInfo.FixtureMappings[fixtureInImportShow].Clear();
					showInfo.FixtureMappings.Remove(fixtureInImportShow);
					if(updateTitan)
					{
						TitanShow.ClearImportFixtureMappings(showId, fixtureInImportShow);
					}
					UpdateImportFixtureMappedInfo(showId, fixtureInImportShow);
				}
			}
		}

		/// <summary>
		/// Removes one target from the list but keeps the key; if that empties the list, the
		/// handle's IsMapped turns false.
		/// </summary>
		public void ClearFixtureMapping(AcwShowId showId, int fixtureInImportShow, int fixtureInCurrentShow, bool updateTitan)
		{
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings != null && showInfo.FixtureMappings.ContainsKey(fixtureInImportShow) && showInfo.FixtureMappings[fixtureInImportShow].Contains(fixtureInCurrentShow))
				{
					showInfo.FixtureMappings[fixtureInImportShow].Remove(fixtureInCurrentShow);
					if(updateTitan)
					{
						TitanShow.ClearImportFixtureMapping(showId,fixtureInImportShow,fixtureInCurrentShow);
					}
					UpdateImportFixtureMappedInfo(showId, fixtureInImportShow);
				}
			}
		}

		/// <summary>
		/// An unknown show or a missing mapping table gives a new empty list. When the table exists
		/// but lacks the key, TryGetValue sets mapping to null and null is returned.
		/// </summary>
		public List<int> GetFixtureMapping(AcwShowId showId, int fixtureInImportShow)
		{
			List<int> mapping = new List<int>();
			AcwShowImportInformation showInfo;
			if (showId != null && ShowImportInfo.TryGetValue(showId, out showInfo))
			{
				if (showInfo.FixtureMappings != null)
				{
					showInfo.FixtureMappings.TryGetValue(fixtureInImportShow, out mapping);
				}
			}
			return mapping;
		}

		/// <summary>
		/// Looks the model up in the merged cache filled by ProcessShowInformation; returns null if
		/// no catalogued show supplied it.
		/// </summary>
		public AcwFixtureModelInformation GetFixtureModel(int FixtureTypeId)
		{
			AcwFixtureModelInformation info = null;
			FixtureModels.TryGetValue(FixtureTypeId, out info);
			return info;
		}

		private HandleSelection<Handle> showLibrarySelection = new HandleSelection<Handle>(){SelectionId = ShowLibrarySelectionId};
		
		public HandleSelection<Handle> ShowLibrarySelection
		{
			get { return showLibrarySelection; }
			set { showLibrarySelection = value; }
		}

		private delegate void MoveSelectionHandler(string group, int index);

		[MenuAction("MoveSelection", typeof(MoveSelectionHandler))]
		public void MoveSelection(string group, int index)
		{
			// Each selected handle is paired with its position in the selection (0, 1, 2 and so
			// on) and passed with the target group and index to HandleController.Move. The
			// selection is cleared afterwards.
			Dictionary<Handle, int> handles = new Dictionary<Handle, int>();
			int count = 0;
			foreach (Handle h in ShowLibrarySelection)
			{
				handles.Add(h, count);
				count++;
			}
			this.Handles.Move(handles, group, index);
			ShowLibrarySelection.Clear();
		}

		private HandleSelection<Handle> fixtureMappingSelection = new HandleSelection<Handle>(){SelectionId = FixtureMappingSelectionId};

		public HandleSelection<Handle> FixtureMappingSelection
		{
			get { return fixtureMappingSelection; }
			set { fixtureMappingSelection = value; }
		}

		[MenuAction("ClearSelection",typeof(VoidHandler))]
		public void ClearSelection()
		{
			FixtureMappingSelection.Clear();
		}


		public event EventHandler<EventArgs<bool>> OnDeleteFlagChanged;

		/// <summary>
		/// Menu-bound flags; the attribute names are the ones menus use to read and set them.
		/// </summary>
		[MenuProperty("DeleteFlag")]
		private readonly MenuProperty<bool> deleteFlag = new MenuProperty<bool>(false);
		[MenuProperty("ImportInProgress")]
	    private readonly MenuProperty<bool> importInProgress = new MenuProperty<bool>(false);
		[MenuProperty("ImportProfilesWithUser")]
	    private readonly MenuProperty<bool> importProfilesWithUser = new MenuProperty<bool>(true);

	    /// <summary>
	    /// Runs when DeleteFlag changes and passes the new value to OnDeleteFlagChanged listeners.
	    /// </summary>
	    [MenuPropertyChanged("DeleteFlag")]
		private void DeleteFlagValueChanged(object sender, EventArgs e)
		{
			if(OnDeleteFlagChanged != null)
			{
				OnDeleteFlagChanged(this, new EventArgs<bool>(deleteFlag.Value));
			}
		}

		public event EventHandler OnImportedShowDeleted;

		[MenuAction("DeleteImportedShow", typeof(ImportHandler))]
		public void DeleteImportedShow(AcwShowImportInformation show)
		{
			// Removes the show's catalogue entry and its handle list, then returns the selection
			// to the current show before raising OnImportedShowDeleted.
			ShowImportInfo.Remove(show.ShowId);
			ImportedShowHandles.Remove(show.ShowId);
			SelectedShow = CurrentShow;
			if(OnImportedShowDeleted != null)
			{
				OnImportedShowDeleted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Starts on the shared current-show entry; static fields are initialized before any
		/// instance, so this initializer sees currentShow.
		/// </summary>
		[MenuProperty("SelectedShow")]
		private readonly MenuProperty<AcwShowImportInformation> selectedShow = new MenuProperty<AcwShowImportInformation>(CurrentShow);

		public static AcwShowImportInformation CurrentShow
		{
			get { return currentShow; }
		}
		
		[MenuProperty("CurrentlySelectedShow")]
		private readonly MenuProperty<string> currentlySelectedShow = new MenuProperty<string>(string.Empty);

		/// <summary>
		/// Shared placeholder standing for the current show in the show list. SelectedShowName
		/// compares against its ShowName to decide DeleteValid.
		/// </summary>
		protected static AcwShowImportInformation currentShow = new AcwShowImportInformation()
		                                                    	{
		                                                    		ShowName = "Current Show",
		                                                    		ShowPath = "Current",
		                                                    		ShowId = new AcwShowId("Current")
		                                                    	};

		/// <summary>
		/// Setting the show also sets SelectedShowName, and through it DeleteValid.
		/// </summary>
		public AcwShowImportInformation SelectedShow
		{
			get { return selectedShow.Value; }
			set
			{
				selectedShow.Value = value;
				SelectedShowName = value.ShowName;
			}
		}

		[MenuProperty("DeleteValid")]
		private readonly MenuProperty<bool> deleteValid = new MenuProperty<bool>(false);

		public bool DeleteValid
		{
			get { return deleteValid.Value; }
			set { deleteValid.Value = value; }
		}

		[MenuProperty("SelectedItemLegend")]
		private readonly MenuProperty<string> selectedItemLegend = new MenuProperty<string>(string.Empty);

		[MenuProperty("SelectedShowName")]
		private readonly MenuProperty<string> selectedShowName = new MenuProperty<string>(CurrentShow.ShowName);

		public string SelectedShowName
		{
			get { return selectedShowName.Value; }
			// DeleteValid is false only while the name equals the placeholder's name, "Current
			// Show".
			set
			{
				selectedShowName.Value = value;
				DeleteValid = value != CurrentShow.ShowName;
			}
		}

		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}

		#endregion

	}
}
