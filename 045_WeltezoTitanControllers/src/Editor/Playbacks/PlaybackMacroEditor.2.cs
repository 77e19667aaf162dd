/*
 * Menu provider that links and unlinks user macros on the context cue of a playback cue selection.
 * A target handle property, set directly or from an id, keeps a display name in step through a
 * change handler. AddLink and RemoveLink accept either macro handle kind, change the cue library
 * under a fresh session token, and then set StartNew on the cue selection. MacroMenuItemList
 * builds menu entries from the macro ids linked to the context cue.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Acw.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    [MenuProvider("Playbacks.Editor.Macros")]
    public class PlaybackMacroEditor : CueEditorItem
    {
        /// <summary>
        /// Resolves macro id strings into macro handles for the linking actions and the menu list.
        /// </summary>
        UserMacroController macroController;

        /// <summary>
        /// Menu-visible target handle; changing it fires MacroTargetHandle_ValueChanged, which
        /// updates Target.Name.
        /// </summary>
        [MenuProperty("Target.Handle")]
        private readonly MenuProperty<Handle> targetHandle = new MenuProperty<Handle>(null);

        [MenuProperty("Target.Name")]
        private readonly MenuProperty<string> targetName = new MenuProperty<string>(string.Empty);

        public PlaybackMacroEditor(FixtureController fixtures, PlaybackController playbacks, UserMacroController macros,
            CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection)
            : base(fixtures, playbacks, selection)
        {
            // This cue selection is separate from the fixture selection passed to the base class
            // and supplies the context cue for every action.
            this.CueSelectionEditor = cueSelection;
            macroController = macros;
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        protected PlaybackCueSelectionEditor CueSelectionEditor { get; set; }

        protected PlaybackCueHandle ContextCueHandle
        {
            // Can be null; MacroMenuItemList checks for that, the link actions read its ids
            // directly.
            get { return CueSelectionEditor.CueSelection.ContextHandle; }
        }


        public Handle MacroTargetHandle
        {
            get { return targetHandle.Value; }
            set { targetHandle.Value = value; }
        }

        [MenuPropertyChanged("Target.Handle")]
        void MacroTargetHandle_ValueChanged(object sender, EventArgs e)
        {
            Handle handle = MacroTargetHandle;
            // A null handle yields an empty name, so the name never refers to a cleared target.
            this.MacroTargetName = handle == null ? "" : handle.Description;
        }

        public string MacroTargetName
        {
            get { return targetName.Value; }
            set { targetName.Value = value; }
        }

        [MenuAction("SetTargetHandle", typeof(StringHandler))]
        public void SetTargetHandle(string targetId)
        {
            // The lookup result is stored as returned; when it is null the change handler empties
            // the name.
            MacroTargetHandle = macroController.GetMacroHandleFromId(targetId);
        }

        [MenuAction("AddLinkFromId", "Add Macro")]
        public void AddLinkFromId(string macroId)
        {
            var handle = this.macroController.GetMacroHandleFromId(macroId);
            // Unlike SetTargetHandle, an unknown id is reported as an error rather than stored.
            if (handle == null) { throw new ObvolinMenuException(string.Format("A macro with id {0} could not be found.", macroId)); }
            AddLink(handle);
        }

        [MenuAction("AddLink", "Add Macro")]
        public void AddLink(Handle handle)
        {
            // Handles of other types are ignored without error, but StartNew is still set below.
            if (handle is MacroHandle || handle is MacroLibraryHandle)
            {
                // A library handle carries the macro id itself; a macro handle holds it in its
                // Info.
                string macroId = (handle is MacroLibraryHandle) ? ((MacroLibraryHandle)handle).MacroId : ((MacroHandle)handle).Info.MacroId;

                var cue = this.CueLibrary.GetPlaybackCue(ContextCueHandle.PlaybackId, ContextCueHandle.CueId);
                // Duplicate links are refused; the check reads the cue from the library, not from
                // the handle's cached info.
                if (cue.MacroLinks.Contains(macroId))
                {
                    throw new ObvolinMenuErrorReportException(string.Format("The cue is already linked to macro {0}.", handle.Legend));
                }

                this.CueLibrary.AddMacroLink(this.Session.CreateToken(), ContextCueHandle.PlaybackId, ContextCueHandle.CueId, macroId);
            }
            // Set on every call, whether or not a link was added.
            this.CueSelectionEditor.CueSelection.StartNew = true;
        }

        [MenuAction("RemoveLink", "Remove Macro")]
        public void RemoveLink(Handle handle)
        {
            if (handle is MacroHandle || handle is MacroLibraryHandle)
            {
                string macroId = (handle is MacroLibraryHandle) ? ((MacroLibraryHandle)handle).MacroId : ((MacroHandle)handle).Info.MacroId;
                // No presence check here, unlike AddLink.
                this.CueLibrary.RemoveMacroLink(this.Session.CreateToken(), ContextCueHandle.PlaybackId, ContextCueHandle.CueId, macroId);
            }
            this.CueSelectionEditor.CueSelection.StartNew = true;
        }

        [MenuAction("MacroMenuItemList", typeof(MenuItemsHandler))]
        public List<MenuItem> MacroMenuItemList()
        {
            List<MenuItem> list = new List<MenuItem>();

            // Returns an empty list when there is no context cue, its info or its cue information.
            if (ContextCueHandle != null)
            {
                PlaybackCueStateInfo info = ContextCueHandle.Info;
                if (info != null)
                {
                    PlaybackCueInformation cueInfo = info.Cue;
                    if (cueInfo != null)
                    {
                        foreach (string macroId in cueInfo.MacroLinks)
                        {
                            Handle handle = this.macroController.GetMacroHandleFromId(macroId);
                            // Linked ids that resolve to neither macro handle kind are left out of
                            // the list.
                            if (handle is MacroHandle || handle is MacroLibraryHandle)
                            {
                                // The macro id is the item key; the legend serves as both
                                // displayed texts.
                                list.Add(new MenuItem(macroId, handle.Legend, handle.Legend));
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Virtual, so a subclass can supply another cue library for the add and remove calls.
        /// </summary>
        public virtual ICueLibrary CueLibrary
        {
            get { return Playbacks.TitanCueLibrary; }
        }
    }
}
