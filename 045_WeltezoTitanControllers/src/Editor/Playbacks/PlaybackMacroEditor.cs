/*
 * Manages macro links on the cue in context of a playback cue selection. It follows the
 * selection's context handle and the context cue's SelfUpdated event, firing "CueInfoUpdate" on
 * either. Menu actions add and remove links through the playback cue library. Another action
 * resolves macro ids for a target handle, whose name is kept in step. A further action lists the
 * linked macros as menu items.
 */
using System;
using System.Collections.Generic;

using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

using Weltezo.Menus;
using Weltezo.Menus.Converters;

using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	[MenuProvider("Playbacks.Editor.Macros")]
	public class PlaybackMacroEditor : CueEditorItem
    {
		private UserMacroController macroController;

		[MenuProperty("Target.Handle")]
		readonly MenuProperty<Handle> targetHandle = new MenuProperty<Handle>(null);

		[MenuProperty("Target.Name")]
		readonly MenuProperty<string> targetName = new MenuProperty<string>(string.Empty);


		public PlaybackMacroEditor(FixtureController fixtures, PlaybackController playbacks, UserMacroController macros, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection)
			: base(fixtures, playbacks, selection)
		{
			this.CueSelectionEditor = cueSelection;
			this.macroController = macros;
			// Registration comes before the subscription and the initial context assignment,
			// because setting the context fires the "CueInfoUpdate" event registered here.
			this.RegisterInterfaces();

			this.CueSelectionEditor.CueSelection.ContextHandleChanged += ContextHandleChanged;
			this.ContextCueHandle = this.CueSelectionEditor.CueSelection.ContextHandle;
		}

		public override void RegisterInterfaces()
		{
			this.Provider.RegisterProvider(this);
			// InfoUpdated fires this event by name.
			this.Provider.RegisterEvent("CueInfoUpdate");
		}

		protected override void RefreshProperties()
		{
		}



		protected PlaybackCueSelectionEditor CueSelectionEditor { get; set; }

		private PlaybackCueHandle contextCueHandle = null;

		protected PlaybackCueHandle ContextCueHandle
		{
			get
			{
				return this.contextCueHandle;
			}
			set
			{
				// Moves the SelfUpdated subscription from the old cue info to the new one.
				// Skipping equal values prevents a double subscription. Handles without Info are
				// not subscribed.
				if ( value != this.contextCueHandle )
				{
					if ( this.contextCueHandle != null && this.contextCueHandle.Info != null )
						this.contextCueHandle.Info.SelfUpdated -= ContextHandleChanged;

					this.contextCueHandle = value;

					if ( this.contextCueHandle != null && this.contextCueHandle.Info != null )
						this.contextCueHandle.Info.SelfUpdated += ContextHandleChanged;

					this.InfoUpdated();
				}
			}
		}
		private void ContextHandleChanged(object sender, EventArgs e)
		{
			// Serves both the selection's ContextHandleChanged and the cue's SelfUpdated. If the
			// context is unchanged the setter does nothing, so the explicit InfoUpdated still
			// fires the event. On a real change the event fires twice.
			this.ContextCueHandle = this.CueSelectionEditor.CueSelection.ContextHandle;

			this.InfoUpdated();
		}

		private void InfoUpdated()
		{
			this.Provider.BeginFireEvent("CueInfoUpdate");
		}





		public Handle MacroTargetHandle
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

		[MenuPropertyChanged("Target.Handle")]
		private void MacroTargetHandle_ValueChanged(object sender, EventArgs e)
		{
			Handle target = MacroTargetHandle;
			// A null target clears the name to an empty string.
			this.MacroTargetName = target == null ? "" : target.Description;
		}

		public string MacroTargetName
		{
			get
			{
				return targetName.Value;
			}
			set
			{
				targetName.Value = value;
			}
		}



		[MenuAction("SetTargetHandle", typeof(StringHandler))]
		public void SetTargetHandle(string targetId)
		{
			// The lookup result, null included, is stored. Its change handler then refreshes
			// MacroTargetName.
			this.MacroTargetHandle = this.macroController.GetMacroHandleFromId(targetId);
		}




		[MenuAction("AddLinkFromId", "Add Macro")]
		public void AddLinkFromId(string macroId)
		{
			Handle handle = this.macroController.GetMacroHandleFromId(macroId);
			if ( handle == null )
				throw new ObvolinMenuException(String.Format("A macro with id {0} could not be found.", macroId));

			this.AddLink(handle);
		}

		[MenuAction("AddLink", "Add Macro")]
		public void AddLink(Handle handle)
		{
			// Library handles carry MacroId directly, while macro handles carry it on Info. Any
			// other handle type links nothing.
			if ( handle is MacroHandle || handle is MacroLibraryHandle )
			{
				string macroId = handle is MacroLibraryHandle ? ((MacroLibraryHandle)handle).MacroId : ((MacroHandle)handle).Info.MacroId;

				// Reads the cue from the library, which requires a non-null ContextCueHandle. A
				// link that already exists raises an error report instead of adding a duplicate.
				if ( this.CueLibrary.GetPlaybackCue(this.ContextCueHandle.PlaybackId, ContextCueHandle.CueId).MacroLinks.Contains(macroId) )
					throw new ObvolinMenuErrorReportException(String.Format("The cue is already linked to macro {0}.", handle.Legend));

				CueLibrary.AddMacroLink(Session.CreateToken(), ContextCueHandle.PlaybackId, ContextCueHandle.CueId, macroId);
			}

			// Set on every path, including handles that are not macros.
			this.CueSelectionEditor.CueSelection.StartNew = true;
		}

		[MenuAction("RemoveLink", "Remove Macro")]
		public void RemoveLink(Handle handle)
		{
			if ( handle is MacroHandle || handle is MacroLibraryHandle )
			{
				string macroId = handle is MacroLibraryHandle ? ((MacroLibraryHandle)handle).MacroId : ((MacroHandle)handle).Info.MacroId;

				// No check runs here that the link exists before it is removed.
				CueLibrary.RemoveMacroLink(Session.CreateToken(), ContextCueHandle.PlaybackId, ContextCueHandle.CueId, macroId);
			}

			this.CueSelectionEditor.CueSelection.StartNew = true;
		}

		[MenuAction("MacroMenuItemList", typeof(MenuItemsHandler))]
		public List<MenuItem> MacroMenuItemList()
		{
			List<MenuItem> menu = new List<MenuItem>();

			// Returns an empty list when there is no context cue or it has no cue info. Links
			// resolving to non-macro handles are skipped. Each item uses the macro id as its id
			// and the legend for both text fields.
			if ( ContextCueHandle != null )
			{
				PlaybackCueStateInfo cueState = ContextCueHandle.Info;
				PlaybackCueInformation cueInfo = cueState?.Cue;

				if ( cueInfo != null )
				{
					foreach ( var macroId in cueInfo.MacroLinks )
					{
						Handle handle = macroController.GetMacroHandleFromId(macroId);
						if ( handle is MacroHandle || handle is MacroLibraryHandle )
							menu.Add(new MenuItem(macroId, handle.Legend, handle.Legend));
					}
				}
			}

			return menu;
		}


		/// <summary>
		/// Virtual, so a subclass can return a different library for the link actions.
		/// </summary>
		public virtual ICueLibrary CueLibrary
		{
			get
			{
				return this.Playbacks.TitanCueLibrary;
			}
		}

	}
}
