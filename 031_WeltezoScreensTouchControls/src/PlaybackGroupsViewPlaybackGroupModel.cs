/*
 * Presents a playback group as a handle view model whose child collection mirrors the group's
 * playbacks, with an optional extra drop handle at the end. When the base class reports an info
 * update, FillProperties is queued on the dispatcher; it copies the Titan id and rebuilds the
 * children through SyncHandleModels, which ShowDropHandle also calls whenever it flips. Each child
 * is built by playback type and given this model's icon controller, halo setting and handle.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Weltezo.Acw.Ai;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;


namespace Weltezo.Screens.Touch.Controls
{
    public class PlaybackGroupsViewPlaybackGroupModel : HandleViewModel
    {
        public const string PlaybackGroupsViewSelection = "PlaybackGroupsViewSelection";
        private readonly Dispatcher Dispatcher;
        private ObservableCollection<HandleViewModel> playbackHandleViewModels = new ObservableCollection<HandleViewModel>();
        public ObservableCollection<HandleViewModel> PlaybackHandleViewModels
        {
            get
            {
                return playbackHandleViewModels;
            }
            set
            {
                if (playbackHandleViewModels != value)
                {
                    playbackHandleViewModels = value;
                    OnPropertyChanged("PlaybackHandleViewModels");
                }
            }
        }

        /// <summary>
        /// Captures the dispatcher of the constructing thread and sets SelectionId to the
        /// PlaybackGroupsViewSelection key.
        /// </summary>
        public PlaybackGroupsViewPlaybackGroupModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            SelectionId = PlaybackGroupsViewSelection;
        }

        /// <summary>
        /// Runs the base dispose first, then disposes every child model and empties the collection.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            PlaybackHandleViewModels.DisposeAndClear();
        }

        private bool showDropHandle;
        public bool ShowDropHandle
        {
            get
            {
                return showDropHandle;
            }
            set
            {
                if (showDropHandle != value)
                {
                    showDropHandle = value;
                    SyncHandleModels();
                }
            }
        }

        /// <summary>
        /// One drop handle serves for the life of the model, so toggling ShowDropHandle appends the
        /// same instance each time.
        /// </summary>
        private DropHandle dropHandle = new DropHandle("Unassigned", 0, 0);

        /// <summary>
        /// Null when Info is absent or of another type; FillProperties then returns before touching
        /// the Titan id or the children.
        /// </summary>
        private PlaybackGroupStateInfo PlaybackGroupInfo => Info as PlaybackGroupStateInfo;

        private void FillProperties()
        {
            if (PlaybackGroupInfo == null)
            {
                return;
            }

            TitanId = PlaybackGroupInfo.TitanId;
            SyncHandleModels();
        }

        private void SyncHandleModels()
        {
            // Supplies a key for each handle and for each existing model, a factory per key, and
            // an update for each pair; a Cue playback keys as Cue and gets a CueHandleViewModel,
            // while a handle that is not a PlaybackHandle, or lacks playback info, keys as Unknown
            // and gets a plain HandleViewModel.
            PlaybackHandleViewModels.SyncModels(
                ShowDropHandle
                    ? PlaybackGroupInfo.Playbacks.Cast<Handle>().Append(dropHandle)
                    : PlaybackGroupInfo.Playbacks,
                handle => (handle as PlaybackHandle)?.Info?.PlaybackInfo?.Type ?? AcwPlaybackType.Unknown,
                model => (model as PlaybackHandleViewModel)?.Handle?.Info?.PlaybackInfo?.Type ??
                         AcwPlaybackType.Unknown,
                playbackType =>
                    playbackType switch
                    {
                        AcwPlaybackType.Cue => new CueHandleViewModel(),
                        AcwPlaybackType.Chase => new ChaseHandleViewModel(),
                        AcwPlaybackType.CueList => new CueListHandleViewModel(),
                        _ => new HandleViewModel()
                    },
                (handle, model) =>
                {
                    model.IconController = IconController;
                    model.ShowHalo = ShowHalo;
                    model.Handle = handle;
                });
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            // FillProperties is queued rather than called, so the children change on the
            // dispatcher's thread after the base update has finished.
            dispatcher.BeginInvoke(new Action(FillProperties));
        }
    }
}
