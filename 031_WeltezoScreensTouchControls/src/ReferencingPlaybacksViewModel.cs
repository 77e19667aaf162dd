using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Touch.Controls.ShowLibraryDisplay;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// View Model for the playbacks that reference a palette
    /// </summary>
    public class ReferencingPlaybacksViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Halos are shown until the console's DisplayHalo property says otherwise.
        /// </summary>
        private bool displayHalo = true;

        private HandleController handles;
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the Handle Controller.
        /// </summary>
        public HandleController Handles
        {
            get
            {
                return handles;
            }
            set
            {
                // The old controller is unhooked before the new one is hooked, so only one
                // controller feeds HandleReleased. Setting null just detaches it.
                if (this.handles != value)
                {
                    if (this.handles != null)
                    {
                        this.handles.HandleReleased -= this.handles_HandleReleased;
                    }
                    this.handles = value;
                    if (this.handles != null)
                    {
                        this.handles.HandleReleased += this.handles_HandleReleased;
                    }
                }
            }
        }
        private ItemHandleHandler removeDelegate;
        #endregion
        #region Methods
        /// <summary>
        /// Clear the items collect and dispose of each view model.
        /// </summary>
        public void ClearItems()
        {
            this.ReferencingPlaybacks.DisposeAndClear();
        }

        private void handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // A release that is not a move removes that handle's item. The removal is posted
            // because the collection is bound to the UI.
            if (e.IsMove == false)
            {
                // If no move then need to update UI for the released - happens when you move back to original position
                Dispatcher.BeginInvoke(this.RemoveDelegate, e.Handle);
            }
        }

        /// <summary>
        /// Gets the remove delegate
        /// </summary>
        private ItemHandleHandler RemoveDelegate
        {
            get
            {
                // Created once and reused for every BeginInvoke.
                return removeDelegate ?? (removeDelegate = RemoveItem);
            }
        }

        /// <summary>
        /// Gets or sets the PalletteController.
        /// </summary>
        public PaletteController Palettes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PlaybackController.
        /// </summary>
        public PlaybackController Playbacks
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the handles list here as it causes a problem if we set the HandlesToDisplay directly 
        /// as its in the Titan thread.
        /// </summary>
        public List<Handle> HandlesToDisplay
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the referencing playbacks.
        /// </summary>
        public ObservableCollection<HandleViewModel> ReferencingPlaybacks
        {
            get
            {
                return referencingPlaybacks;
            }
            set
            {
                referencingPlaybacks = value;
                OnPropertyChanged("ReferencingPlaybacks");
            }
        }

        /// <summary>
        /// Gets the Icon Controller
        /// </summary>
        public IconController Icons
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the halo
        /// </summary>
        public bool DisplayHalo
        {
            get
            {
                return this.displayHalo;
            }
            set
            {
                if (this.displayHalo != value)
                {
                    this.displayHalo = value;
                    // Pushes the new halo state into items already shown. Items added later get it
                    // through SyncHandles.
                    foreach (HandleViewModel hvm in this.ReferencingPlaybacks)
                    {
                        hvm.ShowHalo = this.displayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                    }
                }
            }
        }
        #endregion Properties
        private ObservableCollection<HandleViewModel> referencingPlaybacks;

        public ReferencingPlaybacksViewModel(Dispatcher dispatcher)
        {
            this.ReferencingPlaybacks = new ObservableCollection<HandleViewModel>();
            this.Dispatcher = dispatcher;
        }

        protected override void OnDispose()
        {
            if (this.ReferencingPlaybacks != null)
            {
                foreach (HandleViewModel view in this.ReferencingPlaybacks)
                {
                    view.Dispose();
                }

                // After disposal the collection is null, and UpdateReferencingPalettes then does
                // nothing.
                this.ReferencingPlaybacks = null;
            }

            this.Palettes = null;
            // Going through the setter also unsubscribes HandleReleased.
            this.Handles = null;
            this.Icons = null;
            this.Playbacks = null;

            base.OnDispose();
        }

        public void RemoveItem(Handle handle)
        {
            foreach (HandleViewModel hvm in ReferencingPlaybacks)
            {
                // Only the first matching item is removed.
                if (hvm != null && hvm.Handle == handle)
                {
                    RemoveItem(hvm);
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the handles from a playback and updates the ReferencingPlaybacks.
        /// </summary>
        public void UpdateReferencingPalettes(PaletteHandle paletteHandle)
        {
            if (this.ReferencingPlaybacks != null)
            {
                if (this.ReferencingPlaybacks.Any())
                {
                    // We need to clear the items on the UI thread as the ContainerHandle...Lock is also taken on the UI thread,
                    // hence we get a deadlock by doing this on the CONSOLE thread
                    // Need to empty before we go and update which is done on the Dispatcher thread
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.ClearItems));
                }

                // Palettes and Playbacks must be set before a refresh. If no ids come back, the
                // list is only cleared and nothing is synced, so the panel ends up empty.
                IEnumerable<AcwPlaybackIdPair> playbackIds = this.Palettes.GetAllReferencingPlaybackCueIds(paletteHandle);
                if (playbackIds != null && playbackIds.Any())
                {
                    List<Handle> handleList = new List<Handle>();
                    // Several cues on one playback collapse to one entry. For example, cue ids on
                    // playbacks 5, 5 and 7 give indexes {5, 7}.
                    HashSet<int> playbackIndexes = new HashSet<int>(playbackIds.Select(p => p.PlaybackId));

                    if (playbackIndexes != null && playbackIndexes.Any())
                    {
                        foreach (int index in playbackIndexes)
                        {
                            // When no playback handle exists, the same index is tried as a
                            // palette.
                            PlaybackHandle playbackhandle = this.Playbacks.GetPlaybackHandle(index, true, true);
                            if (playbackhandle != null)
                            {
                                handleList.Add(playbackhandle);
                            }
                            else
                            {
                                /*
                                 * It might not be a playback handle. Upgrade playbackhandle to 
                                 * a handle such that it can contain both pallete and playback handles
                                 */

                                PaletteHandle palettehandle = this.Palettes.GetPaletteHandle(index);
                                if (palettehandle != null)
                                {
                                    handleList.Add(palettehandle);
                                }
                            }
                        }
                    }

                    // Written on the calling thread and read by SyncHandles on the dispatcher.
                    // Because the clear was posted first, it runs before the sync.
                    this.HandlesToDisplay = handleList;

                    // This invokes to the Dispatcher Thread to run on the UI thread
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.SyncHandles));
                }
            }
        }

        private void RemoveItem(HandleViewModel toRemove)
        {
            this.ReferencingPlaybacks.Remove(toRemove);
            // The item is taken out of the bound collection before it is disposed.
            toRemove.Dispose();
        }

        /// <summary>
        /// Updates the handles to display
        /// </summary>
        public void SyncHandles()
        {
            ShowLibrary.SyncHandles(HandlesToDisplay, ReferencingPlaybacks, this.DisplayHalo, "ProgrammerSelection", ShowLibraryItemsViewMode.ItemsButtons, Icons, handles, null, null);
        }
    }
}
