using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	/// <summary>
	/// Interface for an autoload editor for cues
	/// </summary>
	[MenuProvider("Playbacks.Editor.Autoload")]
	public class AutoloadEditor : CueEditorItem 
	{

		/// <summary>
		/// Definition for the method for changing the target of a playback
		/// </summary>
		/// <param name="sourcePlayback">source playback</param>
		/// <param name="sourcePlaybackCueNumber">source playback cue number</param>
		/// <param name="targetPlayback">target playback</param>
		public delegate void SteppedPlaybackTargetHandleHandler(Handle sourcePlayback, float sourcePlaybackCueNumber, Handle targetPlayback);

		/// <summary>
		/// Definition for the method for setting autoload details on a playback
		/// </summary>
		/// <param name="targetPlayback">target playback (to action)</param>
		/// <param name="action">action type</param>
		/// <param name="targetCueNumber">target cue number</param>
		public delegate void SteppedPlaybackTargetHandleAutoloadHandler(Handle targetPlayback, AutoloadInformation.AutoloadAction action, float targetCueNumber);

		/// <summary>
		/// Definition for the method for getting autoload menuitems on a playback
		/// </summary>
		/// <param name="handle">the source playback</param>
		/// <param name="cueNumber">the target cue number</param>
		/// <returns>A list of menu items covering the autoloads</returns>
		public delegate List<MenuItem> SteppedPlaybackRelatedMenuItemsListHandler(Handle handle, float cueNumber);
	
		/// <summary>
		/// triggers a refresh of autoloads (should be setting loads of autoloads at once, so we'll tidy up)
		/// </summary>
		private bool refreshingAutoloads;

		[MenuProperty("Target.Handle", false)] private readonly MenuProperty<PlaybackHandle> targetHandle = new MenuProperty<PlaybackHandle>(null);
		[MenuProperty("Target.Name", false)] private readonly MenuProperty<string> targetName = new MenuProperty<string>(string.Empty);
		[MenuProperty("Target.Type", false)] private readonly MenuProperty<AutoloadInformation.AutoloadAction> autoloadTargetType = new MenuProperty<AutoloadInformation.AutoloadAction>(0);
		/// <summary>
		/// Defaults to 1, the same value GetAutoloadTargetCueNumber falls back to when a goto cue
		/// cannot be resolved.
		/// </summary>
		[MenuProperty("Target.CueNumber", false)] private readonly MenuProperty<float> targetCueNumbner = new MenuProperty<float>(1);

		/// <summary>
		/// Creates a new instance of the Autoload Editor
		/// </summary>
		public AutoloadEditor(FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection)
			: base(fixtures, playbacks, selection)
		{
			CueSelectionEditor = cueSelection;
			RegisterInterfaces();
		}

		/// <summary>
		/// Property for the playback cue selection
		/// </summary>
		protected PlaybackCueSelectionEditor CueSelectionEditor
		{
			get; set;
		}

		/// <summary>
		/// Gets the playback cue handle being edited
		/// </summary>
		protected PlaybackCueHandle ContextCueHandle
		{
			get
			{
				return CueSelectionEditor.CueSelection.ContextHandle;
			}
		}

		#region ICueEditor Implementation

		/// <summary>
		/// Registers with the menu system
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		#endregion

		/// <summary>
		/// Refreshes the properties when required
		/// </summary>
		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Target handle property for the autoload type
		/// </summary>
		public PlaybackHandle AutoloadTargetHandle
		{
			get
			{
				return targetHandle.Value;
			}
			set
			{
				targetHandle.Value = value;
			}
		}

		/// <summary>
		/// Event to trigger refresh of the target property
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[MenuPropertyChanged("Target.Handle")]
		private void AutoloadTargetHandle_ValueChanged(object sender, EventArgs e)
		{
			var handle = AutoloadTargetHandle;

			// A null target gives an empty name rather than null.
			AutoloadTargetName = handle == null ? "" : handle.Description;
		}

		/// <summary>
		/// The name of the target
		/// </summary>
		public string AutoloadTargetName
		{
			get { return targetName.Value; }
			set { targetName.Value = value; }
		}

		/// <summary>
		/// The target autoload type
		/// </summary>
		public AutoloadInformation.AutoloadAction AutoloadTargetType
		{
			get { return autoloadTargetType.Value; }
			set { autoloadTargetType.Value = value; }
		}

		/// <summary>
		/// The target cue number (for step goes)
		/// </summary>
		public float AutoloadTargetCueNumber
		{
			get { return targetCueNumbner.Value; }
			set { targetCueNumbner.Value = value; }
		}

		/// <summary>
		/// Caches refreshing an autoload source
		/// </summary>
		protected bool RefreshingAutoloads
		{
			get { return refreshingAutoloads; }
			set { refreshingAutoloads = value; }
		}

		/// <summary>
		/// Checks we're not refreshing
		/// </summary>
		/// <returns></returns>
		[MenuAction("NotRefreshing", typeof(TestHandler))]
		public bool NotRefreshingAutoloads()
		{
			return !RefreshingAutoloads;
		}

		/// <summary>
		/// Sets the playback selection to the autoloads
		/// </summary>
		[MenuAction("SetPlaybackSelection", typeof(VoidHandler))]
		public void SetPlaybackSelectionToAutoload()
		{
			// While this is set, NotRefreshingAutoloads reports false. The finally block clears it
			// even if the cue lookup throws.
			RefreshingAutoloads = true;

			try
			{
				// Load up all the target playbacks and add them to the selection
				if (ContextCueHandle != null)
				{
					// Asks for a synchronous update if the cached cue info is stale, so the
					// selection is built from current autoloads.
					var info = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);

					if (info != null)
					{
						var cueInfo = info.Cue;

						if (cueInfo != null)
						{
							// Clear the selection
							Playbacks.ClearSelection();

							// Add the new ones on
							foreach (int playbackId in cueInfo.Autoloads.Keys)
							{
								// Playbacks that no longer resolve are skipped. If there is no
								// context cue or no cue info, the selection is left uncleared.
								var playback = Playbacks.GetPlaybackHandle(playbackId);

								if (playback != null)
								{
									Playbacks.PlaybackSelection.Add(playback);
								}
							}
						}
					}
				}
			}
			finally
			{
				RefreshingAutoloads = false;
			}
		}


		/// <summary>
		/// Clears the autoload selection
		/// </summary>
		[MenuAction("ClearSelection", typeof(VoidHandler))]
		public void AutoloadClearSelection()
		{
			RefreshingAutoloads = true;

			try
			{
				Playbacks.ClearSelection();
			}
			finally
			{
				RefreshingAutoloads = false;
			}
		}

		/// <summary>
		/// Adds playbacks from the currently selected cues
		/// </summary>
		[MenuAction("Add", "Add AutoLoad")]
		public void AddPlaybackAutoload(Handle targetPlayback)
		{
			// Expects a PlaybackHandle. Each selected cue gets an AutoloadInformation built from
			// only the target playback id.
			var handle = targetPlayback as PlaybackHandle;

			// One script token is shared by every cue changed in this call.
			var token = Session.CreateScriptToken();

			foreach (var cue in CueSelectionEditor.CueSelection)
			{
				// Add the Playback to the Cues
				TitanCueLibrary.SetPlaybackAutoload(token, cue.PlaybackId, cue.CueId, new AutoloadInformation(handle.PlaybackId));
			}

			// Make sure the selection is reset for amending
			CueSelectionEditor.CueSelection.StartNew = true;
		}


		/// <summary>
		/// Removes all playbacks from the selected cues
		/// </summary>
		[MenuAction("Remove", "Remove AutoLoad")]
		public void RemovePlaybackAutoload(Handle targetPlayback)
		{
			// Expects a PlaybackHandle. The autoload for that playback is removed from every
			// selected cue under one token.
			var handle = targetPlayback as PlaybackHandle;

			var token = Session.CreateScriptToken();

			foreach (var cue in CueSelectionEditor.CueSelection)
			{
				// Remove the Playback from the Cues
				TitanCueLibrary.RemoveAutoload(token, cue.PlaybackId, cue.CueId, handle.PlaybackId);
			}

			// Make sure the selection is reset for amending
			CueSelectionEditor.CueSelection.StartNew = true;
		}

		/// <summary>
		/// Retrieves the list of existing playbacks
		/// </summary>
		/// <returns></returns>
		[MenuAction("AutoloadMenuItemList", typeof(MenuItemsHandler))]
		public List<MenuItem> AutoloadMenuItemList()
		{
			var list = new List<MenuItem>();

			if (ContextCueHandle != null)
			{
				var info = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);

				if (info != null)
				{
					var cueInfo = info.Cue;

					if (cueInfo != null)
					{
						// Keys are copied and sorted so the menu lists autoloads in ascending
						// playback id order rather than dictionary order.
						var sortedKeys = new List<int>(cueInfo.Autoloads.Keys);

						sortedKeys.Sort();

						foreach (int playbackId in sortedKeys)
						{
							var load = cueInfo.Autoloads[playbackId];

							var title = load.Action.ToString();

							title += "\n";

							var playback = Playbacks.GetPlaybackHandle(load.TargetPlaybackId, true);

							if (playback != null)
							{
								title += playback.Description;

							}
							else
							{
								// An unresolved target is still listed so it can be selected and
								// removed.
								title += "Unknown!";
							}

							if (load.Action == AutoloadInformation.AutoloadAction.Goto)
							{
								title += "\nCue ";
								var cueNumber = GetAutoloadTargetCueNumber(load);

								// Invariant culture keeps a cue number such as 2.5 written with a
								// dot whatever the console locale.
								title += cueNumber.ToString(CultureInfo.InvariantCulture);
							}

							// The item id is the target playback id as text. SetAutoloadEditHandle
							// parses it back with int.TryParse.
							list.Add(new MenuItem(load.TargetPlaybackId.ToString(), title, title));
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Retrieves the cue number from the target cue id
		/// </summary>
		/// <param name="load"></param>
		/// <returns></returns>
		private float GetAutoloadTargetCueNumber(AutoloadInformation load)
		{
			// Falls back to cue 1 when GotoCueId is zero or negative, or the cue is not found in
			// the target playback.
			var cueNumber = 1.0f;

			if (load.GotoCueId > 0)
			{
				var cue = TitanCueLibrary.GetPlaybackCue(load.TargetPlaybackId, load.GotoCueId);

				if (cue != null)
				{
					cueNumber = cue.CueNumber;
				}
			}

			return cueNumber;
		}

		/// <summary>
		/// Sets the cue being edited
		/// </summary>
		/// <param name="targetId"></param>
		[MenuAction("SetAutoloadEditHandle", typeof(StringHandler))]
		public void SetAutoloadEditHandle(string targetId)
		{
			int targetPlaybackId;

			// Non-numeric ids are ignored and leave the current target unchanged.
			if (int.TryParse(targetId, out targetPlaybackId))
			{
				var playback = Playbacks.GetPlaybackHandle(targetPlaybackId);

				if (playback != null)
				{
					AutoloadTargetHandle = playback;
				}
				else
				{
					// Keeps the id when the playback cannot be resolved, so the autoload entry can
					// still be edited.
					AutoloadTargetHandle = new UnknownPlaybackHandle(targetPlaybackId);
				}
			}
		}

		/// <summary>
		/// Refreshes the autoload target type and number from the target options
		/// </summary>
		/// <param name="targetPlayback"></param>
		[MenuAction("SetTargetType", typeof(ItemHandleHandler))]
		public void SetTargetTypeAndNumber(Handle targetPlayback)
		{
			RefreshingAutoloads = true;

			try
			{
				var handle = targetPlayback as PlaybackHandle;
				if (ContextCueHandle != null && handle != null)
				{
					var info = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);

					if (info != null)
					{
						var cueInfo = info.Cue;

						AutoloadInformation load;

						// If the cue has no autoload for this playback, the type and cue number
						// keep their previous values.
						if (cueInfo != null && cueInfo.Autoloads.TryGetValue(handle.PlaybackId, out load))
						{
							AutoloadTargetType = load.Action;
							AutoloadTargetCueNumber = GetAutoloadTargetCueNumber(load);
						}
					}
				}
			}
			finally
			{
				RefreshingAutoloads = false;
			}
		}

		/// <summary>
		/// Sets the source playback cue's autoload settings
		/// </summary>
		/// <param name="targetPlayback"></param>
		/// <param name="action"></param>
		/// <param name="targetCueNumber"></param>
		[MenuAction("SetPlaybackAutoload", "Amend Playback Autoload Properties")]
		public void SetPlaybackAutoload(Handle targetPlayback, AutoloadInformation.AutoloadAction action, float targetCueNumber)
		{
			var handle = targetPlayback as PlaybackHandle;

			var token = Session.CreateScriptToken();

			foreach (PlaybackCueHandle selectedCueHandle in CueSelectionEditor.CueSelection)
			{
				// A new AutoloadInformation is built for each selected cue, so no two cues are
				// given the same object.
				var load = new AutoloadInformation();
				load.TargetPlaybackId = handle.PlaybackId;
				load.Action = action;

				if (action == AutoloadInformation.AutoloadAction.Goto)
				{
					var steppedHandle = handle.Info as SteppedPlaybackStateInfo;

					// See if there;s a cue to load
					PlaybackCueInformation targetCue;

					// The cue number is only matched exactly in a stepped playback's map.
					// Otherwise GotoCueId is left unset, and the menu later shows cue 1.
					if (steppedHandle != null && steppedHandle.CueNumberMap.TryGetValue(targetCueNumber, out targetCue))
					{
						load.GotoCueId = targetCue.Id;
					}
				}

				TitanCueLibrary.SetPlaybackAutoload(token, selectedCueHandle.PlaybackId, selectedCueHandle.CueId, load);
			}

			// Make sure the selection is reset for amending
			CueSelectionEditor.CueSelection.StartNew = true;
		}

		/// <summary>
		/// Steps the target cue number to the next or previous cue of the target playback
		/// </summary>
		/// <param name="reverse"></param>
		[MenuAction("IncrementTargetCueNumber", typeof(BooleanHandler))]
		public void AutoloadIncrementTargetCueNumber(bool reverse)
		{
			// With reverse set this steps to the previous cue number of the target playback.
			var cueNumber = PlaybackController.FindNextCueNumber(AutoloadTargetHandle as SteppedPlaybackHandle, AutoloadTargetCueNumber, reverse);

			AutoloadTargetCueNumber = cueNumber;
		}


		/// <summary>
		/// Virtual so a derived class can supply another cue library. Every write in this editor
		/// goes through it.
		/// </summary>
		protected virtual ICueLibrary TitanCueLibrary
		{
			get { return Playbacks.TitanCueLibrary; }
		}
	}
}
