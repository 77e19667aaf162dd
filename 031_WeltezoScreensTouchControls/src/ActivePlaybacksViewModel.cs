/*
 * Keeps an observable list of view models for live handles, built from a PlaybackController and
 * kept in step with its events. Activation adds an item. Deactivation, deletion by playback id,
 * and a non-move release reported by the HandleController each remove one. A handle reset or a
 * newly assigned PlaybackController rebuilds the whole list from GetAllLivePlaybackHandles. Every
 * event handler posts its work through the Dispatcher given to the constructor, so event-driven
 * changes happen on that dispatcher's thread. Items are disposed when removed, when the list is
 * rebuilt, and when this view model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{
    public class ActivePlaybacksViewModel : ViewModelBase
    {

        public enum SortOrder 
        {
            OldestFirst,
            NewestFirst,
            LegendAlphabetically,
            KeyboardSearchTerm,
            ByPageAndGroup,
            ReturnedFromTitan
        }


        /// <summary>
        /// The collection exists from the start, so AddItem and the removal methods can enumerate
        /// it before any controller is set. Order starts as ReturnedFromTitan, and items stay in
        /// the order they were added.
        /// </summary>
        public ActivePlaybacksViewModel(Dispatcher dispatcher)
            : base()
        {
            this.ActivePlaybacks = new ObservableCollection<ActivePlaybackOrFixtureHandleViewModel>();

            this.Order = SortOrder.ReturnedFromTitan;

            this.Dispatcher = dispatcher;
        }

        private HandleController handles;
        public HandleController Handles
        {
            get
            {
                return handles;
            }
            // Moves the HandlesReset and HandleReleased subscriptions to the new controller. This
            // does not rebuild the list; items already created were given the earlier controller.
            set
            {
                if (handles != value)
                {
                    if (handles != null)
                    {
                        handles.HandlesReset -= OnHandlesReset;
                        handles.HandleReleased -= handles_HandleReleased;
                    }

                    handles = value;

                    if (handles != null)
                    {
                        handles.HandlesReset += OnHandlesReset;
                        handles.HandleReleased += handles_HandleReleased;
                    }
                }
            }
        }

        private IconController iconsController;
        public IconController Icons
        {
            get
            {
                return iconsController;
            }
            // Read only when an item is created, so a new controller reaches existing entries only
            // after the list is rebuilt.
            set
            {
                if (iconsController != value)
                {
                    iconsController = value;
                }
            }
        }

        private ItemHandleHandler removeDelegate = null;

        /// <summary>
        /// Creates one delegate for RemoveItem on first use and reuses it for later releases.
        /// </summary>
        private ItemHandleHandler RemoveDelegate
        {
            get
            {
                return removeDelegate ?? (removeDelegate = new ItemHandleHandler(this.RemoveItem));
            }
        }

        void handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // A release that is part of a move keeps the item; any other release removes it on the
            // dispatcher thread.
            if (!e.IsMove)
            {
                this.Dispatcher.BeginInvoke(this.RemoveDelegate, e.Handle); 
            }
        }

        private PlaybackController playbacks;
        public PlaybackController Playbacks
        {
            get { return playbacks; }
            // After the three subscriptions move, the list is rebuilt asynchronously. Once the
            // dispatcher runs UpdateActivePlaybacks, the list holds the new controller's live
            // handles, or is empty when the controller was set to null.
            set
            {
                if (playbacks != value)
                {
                    // Disconnect from old ones
                    if (playbacks != null)
                    {
                        playbacks.PlaybackActivated -= OnPlaybacksFired;
                        playbacks.PlaybackDeactivated -= OnPlaybacksKilled;
                        playbacks.PlaybackDeleted -= playbacks_PlaybackDeleted;
                    }

                    playbacks = value;

                    // Connect to new Playbacks
                    if (playbacks != null)
                    {
                        playbacks.PlaybackActivated += OnPlaybacksFired;
                        playbacks.PlaybackDeactivated += OnPlaybacksKilled;
                        playbacks.PlaybackDeleted += playbacks_PlaybackDeleted;
                    }


                    Dispatcher.BeginInvoke(new VoidHandler(UpdateActivePlaybacks));
                }
            }
        }

        void playbacks_PlaybackDeleted(object sender, EventArgs<int> e)
        {
            // Deleted playbacks are matched by PlaybackId, not by handle.
            Dispatcher.BeginInvoke(new Action<int>(RemoveItem), e.Data);
        }

        public ObservableCollection<ActivePlaybackOrFixtureHandleViewModel> ActivePlaybacks
        {
            get
            {
                return activePlaybacks;
            }
            // Replacing the collection raises change notification. OnDispose uses this to drop the
            // list, after which RemoveItem(Handle) and UpdateActivePlaybacks return without doing
            // anything.
            set
            {
                activePlaybacks = value;
                base.OnPropertyChanged("ActivePlaybacks");
            }
        }


        public Dispatcher Dispatcher
        {
            get;
            protected set;
        }

        private bool displayHalo = true;
        public bool DisplayHalo
        {
            get
            {
                return displayHalo;
            }
            // Applies the new setting to every existing item, and AddItem reads the same flag so
            // later items match. true maps to HandleHaloView.Custom and false to None.
            set
            {
                if (displayHalo != value)
                {
                    displayHalo = value;

                    foreach (ActivePlaybackOrFixtureHandleViewModel vmPlayback in ActivePlaybacks)
                    {
                        vmPlayback.ShowHalo = (displayHalo ? HandleHaloView.Custom : HandleHaloView.None);
                    }
                }
            }
        }

        private void OnPlaybacksFired(object sender, PlaybackHandleEventArgs e)
        {
            // The HandleHandler cast gives BeginInvoke a concrete delegate type for the AddItem
            // method group.
            Dispatcher.BeginInvoke((HandleHandler)AddItem, (Handle)e.PlaybackHandle);
        }

        private void OnHandlesReset(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new VoidHandler(UpdateActivePlaybacks));
        }

        private void OnPlaybacksKilled(object sender, PlaybackHandleEventArgs e)
        {
            // The HandleHandler cast binds the RemoveItem(Handle) overload, not the int or
            // view-model overloads.
            Dispatcher.BeginInvoke((HandleHandler)RemoveItem, (Handle)e.PlaybackHandle);
        }

        /// <summary>
        /// Items are disposed before the list is dropped. The controllers are then set to null so
        /// their setters remove every handler. Setting Playbacks posts an UpdateActivePlaybacks,
        /// which later finds ActivePlaybacks null and does nothing. When ActivePlaybacks is already
        /// null, nothing here is released.
        /// </summary>
        protected override void OnDispose()
        {
            if (ActivePlaybacks != null)
            {
                foreach (ActivePlaybackOrFixtureHandleViewModel handleViewModel in ActivePlaybacks)
                {
                    handleViewModel.Dispose();
                }

                ActivePlaybacks = null;
                this.Playbacks = null;
                this.Handles = null;
                this.Icons = null;

            }

            base.OnDispose();
        }


        public delegate void HandleHandler(Handle handle);
 
        public SortOrder Order { get; set; }
        private ObservableCollection<ActivePlaybackOrFixtureHandleViewModel> activePlaybacks = null;

        /// <summary>
        /// A handle already listed (compared with ==) is ignored, so a repeated activation or a
        /// rebuild leaves one entry per handle.
        /// </summary>
        public void AddItem(Handle handle)
        {
            bool playbackFound = false;

            // Check for Existing Playback
            foreach (ActivePlaybackOrFixtureHandleViewModel playbackToCheck in ActivePlaybacks)
            {
                if (playbackToCheck.Handle == handle)
                {
                    playbackFound = true;
                    break;
                }
            }

            if (!playbackFound)
            {
                // Each new item gets the current Handles and Icons controllers and the halo
                // setting as they are at the time of adding.
                ActivePlaybacks.Add(new ActivePlaybackOrFixtureHandleViewModel(handle,this.Handles,this.Icons) {ShowHalo = (this.DisplayHalo?HandleHaloView.Custom:HandleHaloView.None) });
                OnPropertyChanged("ActivePlaybacks");
            }
        }


        /// <summary>
        /// Removes at most the first item whose Handle == the given handle. The break right after
        /// the removal ends the foreach before it would move on over the changed collection. An
        /// unknown handle leaves the list unchanged.
        /// </summary>
        public void RemoveItem(Handle handle)
        {
            ActivePlaybackOrFixtureHandleViewModel playbackToRemove = null;

            if (ActivePlaybacks == null)
            {
                return;
            }

            // Check for Existing Playback
            foreach (ActivePlaybackOrFixtureHandleViewModel playbackToCheck in ActivePlaybacks)
            {
                if (playbackToCheck.Handle == handle)
                {
                    playbackToRemove = playbackToCheck;
                }

                if (playbackToRemove != null)
                {
                    RemoveItem(playbackToRemove);
                    break;
                }
            }
        }

        /// <summary>
        /// Works like the Handle overload but only matches PlaybackHandle items by PlaybackId;
        /// other handle kinds are passed over.
        /// </summary>
        public void RemoveItem(int playbackId)
        {
            ActivePlaybackOrFixtureHandleViewModel playbackToRemove = null;

            // Check for Existing Playback
            foreach (ActivePlaybackOrFixtureHandleViewModel playbackToCheck in ActivePlaybacks)
            {
                if (playbackToCheck.Handle is PlaybackHandle && ((PlaybackHandle)playbackToCheck.Handle).PlaybackId == playbackId)
                {
                    playbackToRemove = playbackToCheck;
                }

                if (playbackToRemove != null)
                {
                    RemoveItem(playbackToRemove);
                    break;
                }
            }
        }

        /// <summary>
        /// The item leaves the list before it is disposed, so the bound list never shows a disposed
        /// entry.
        /// </summary>
        private void RemoveItem(ActivePlaybackOrFixtureHandleViewModel toRemove)
        {
            ActivePlaybacks.Remove(toRemove);
            toRemove.Dispose();
            OnPropertyChanged("ActivePlaybacks");
        }

        /// <summary>
        /// Old entries are disposed before Clear so none keep their resources. With no Playbacks
        /// set the list is only emptied.
        /// </summary>
        public void UpdateActivePlaybacks()
        {
            if (ActivePlaybacks != null)
            {
                foreach (ActivePlaybackOrFixtureHandleViewModel handleViewModel in ActivePlaybacks)
                {
                    handleViewModel.Dispose();
                }
                ActivePlaybacks.Clear();

                // Get the Current Active
                if (Playbacks != null)
                {
                    // AddItem's duplicate check keeps one entry per handle even if the controller
                    // returns the same handle twice.
                    foreach (PlaybackHandle playback in Playbacks.GetAllLivePlaybackHandles())
                    {
                        AddItem(playback);
                    }
                }

                OnPropertyChanged("ActivePlaybacks");
            }
        }

        public void ChangeSortingOrder(SortOrder newOrder)
        {
            throw new NotImplementedException("Attempted to change order of ActivePlaybacksWindow when this is not yet implemented");
        }

        public void ResizeList(int newSize)
        {
            throw new NotImplementedException("Attempted to resize ActivePlaybacksWindow when this is not yet implemented");
        }
    }

}
