/*
 * Keeps a selection of playback handles for playback group editing and exposes set, toggle,
 * group-select and clear actions to the menu system. Selection changes are forwarded as
 * SelectedPlaybacksChanged only while LiveEditPlaybackGroup is on and no bulk operation is
 * running. SelectAllPlaybacksInGroup and Clear raise a guard flag around their work, so changes
 * they make are not forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    [MenuProvider("PlaybackGroups.Selection")]
    public class PlaybackGroupSelectionEditor : EditorItem
    {
        protected PlaybackGroupController PlaybackGroups { get; set; }
        protected PlaybackController Playbacks { get; set; }
        public HandleSelection<PlaybackHandle> PlaybackSelection { get; set; }

        public HistoryController History { get; set; }

        [MenuProperty("LiveEditPlaybackGroup", false, MenuAPIVisibility.PrivateAPI)]
        private readonly MenuProperty<bool> liveEditPlaybackGroupProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Assigned in the constructor before RegisterInterfaces, which registers the provider
        /// under this namespace.
        /// </summary>
        private string rootNamespace = string.Empty;
        /// <summary>
        /// Guard flag checked by PlaybackSelection_Changed. Both methods that set it reset it in a
        /// finally block, so an exception cannot leave forwarding switched off.
        /// </summary>
        private bool BlockSelectionChanged = false;

        public PlaybackGroupSelectionEditor(string rootNamespace, FixtureController fixtures, PlaybackGroupController playbackGroupController, PlaybackController playbackController, HistoryController history) : base(fixtures)
        {
            this.PlaybackGroups = playbackGroupController;
            this.Playbacks = playbackController;
            this.PlaybackSelection = new HandleSelection<PlaybackHandle>();
            this.PlaybackSelection.Changed += this.PlaybackSelection_Changed;

            this.History = history;
            this.rootNamespace = rootNamespace;
            this.RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this, rootNamespace);
        }

        public bool LiveEditPlaybackGroup
        {
            get => this.liveEditPlaybackGroupProperty.Value;
            set => this.liveEditPlaybackGroupProperty.Value = value;
        }

        public event EventHandler<HandleSelectionChangedEventArgs<PlaybackHandle>> SelectedPlaybacksChanged;

        /// <summary>
        /// Toggles a single playback; any other kind of handle is ignored.
        /// </summary>
        [MenuAction("SelectPlayback")]
        public void SelectPlayback(Handle handle)
        {
            if (handle is PlaybackHandle playbackHandle)
            {
                this.PlaybackSelection.Toggle(playbackHandle);
            }
        }

        /// <summary>
        /// Replaces the selection with the playback handles in the list; other handle types are
        /// removed by the as cast and the null check.
        /// </summary>
        [MenuAction("SelectPlaybacks")]
        public void SelectPlaybacks(IEnumerable<Handle> handles)
        {
            this.PlaybackSelection.Set(handles.Select(h => (h as PlaybackHandle)).Where(p => (p != null)));
        }

        [MenuAction("TogglePlaybacks")]
        public void TogglePlaybacks(IEnumerable<Handle> handles)
        {
            this.PlaybackSelection.Toggle(handles.Select(h => (h as PlaybackHandle)).Where(p => (p != null)));
        }

        /// <summary>
        /// A group with playbacks sets StartNew before adding them, and an empty group clears the
        /// selection. Handles that are not playback groups, or groups with null info, leave the
        /// selection unchanged.
        /// </summary>
        [MenuAction("SelectAllPlaybacksInGroup")]
        public void SelectAllPlaybacksInGroup(Handle handle)
        {
            try
            {
                this.BlockSelectionChanged = true;

                PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
                if (playbackGroupHandle != null)
                {
                    PlaybackGroupStateInfo groupInfo = playbackGroupHandle.Info;
                    if (groupInfo != null)
                    {
                        if (groupInfo.Playbacks.Count > 0)
                        {
                            this.PlaybackSelection.StartNew = true;
                            this.PlaybackSelection.Add(groupInfo.Playbacks, false);
                        }
                        else
                        {
                            this.PlaybackSelection.Clear();
                        }
                    }
                }
            }
            finally
            {
                this.BlockSelectionChanged = false;
            }
        }

        /// <summary>
        /// Returns a copy made by ToList, so later selection changes do not alter the returned
        /// list.
        /// </summary>
        public IEnumerable<PlaybackHandle> GetSelectedPlaybacks()
        {
            return this.PlaybackSelection.ToList();
        }

        [MenuAction("Clear", "Clear Selected Playbacks")]
        public void Clear()
        {
            try
            {
                this.BlockSelectionChanged = true;
                this.PlaybackSelection.Clear();
            }
            finally
            {
                this.BlockSelectionChanged = false;
            }
        }

        private void PlaybackSelection_Changed(object sender, EventArgs args)
        {
            // Example: with LiveEditPlaybackGroup off, a SelectPlayback toggle still changes the
            // selection but raises no SelectedPlaybacksChanged.
            if (this.BlockSelectionChanged || !this.LiveEditPlaybackGroup)
            {
                return;
            }


            if (this.SelectedPlaybacksChanged != null)
            {
                // The sender is passed on unchanged. Args that are not
                // HandleSelectionChangedEventArgs<PlaybackHandle> arrive as null.
                this.SelectedPlaybacksChanged(sender, args as HandleSelectionChangedEventArgs<PlaybackHandle>);
     
            }
        }
    }
}
