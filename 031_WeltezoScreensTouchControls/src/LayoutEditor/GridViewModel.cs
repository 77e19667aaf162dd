/*
 * Keeps the layout grid's size and its list of per-fixture view models in step with a group's
 * state info. Setting Handle swaps the subscribed GroupStateInfo, and each Updated event, replayed
 * on the creating dispatcher thread, copies Width and Height and then matches FixtureModels to the
 * group's fixture locations. Existing fixture models are reused by position, surplus ones are
 * disposed, and a changed count swaps in a new collection. Each fixture model's OrderChanged is
 * relayed as this view model's OrderChanged. Fixtures must be set before a handle with info is
 * assigned.
 */
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Linq;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public class GridViewModel : ViewModelBase
    {
        private GroupHandle handle;

        public FixtureController Fixtures { get; set; }
        private int width = 10;
        private int height = 10;
        private GroupStateInfo groupStateInfo;
        /// <summary>
        /// Kept as one delegate so each queued update does not need a new one.
        /// </summary>
        private VoidHandler UpdateInfoHandler;
        private Dispatcher Dispatcher { get; set; }

        public GridViewModel()
            : base()
        {
            // Updated events from other threads are queued onto this thread.
            Dispatcher = Dispatcher.CurrentDispatcher;
            UpdateInfoHandler = new VoidHandler(UpdateGroupInfo);
        }

        public GroupHandle Handle
        {
            get { return handle; }
            set
            {
                if (handle != value) 
                {
                    handle = value;

                    if (handle != null)
                    {
                        // Going through the Info setter moves the Updated subscription and
                        // refreshes the grid straight away.
                        Info = handle.Info;
                    }
                    else
                    {
                        Info = null;
                    }
                }
            }
        }

        public GroupStateInfo Info
        {
            get { return groupStateInfo; }
            set
            {
                if (groupStateInfo != value)
                {
                    if (groupStateInfo != null)
                    {
                        groupStateInfo.Updated -= groupStateInfo_Updated;
                    }

                    groupStateInfo = value;

                    if (groupStateInfo != null)
                    {
                        groupStateInfo.Updated += groupStateInfo_Updated;
                    }
                    // Runs even when the new info is null, which disposes and clears every fixture
                    // model.
                    UpdateGroupInfo();
                }
            }
        }

        private void groupStateInfo_Updated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateGroupInfo();
                return;
            }
            Dispatcher.BeginInvoke(UpdateInfoHandler);
        }

        private void UpdateGroupInfo()
        {
            if (Info != null)
            {
                Width = Info.GroupInfo.Width;
                Height = Info.GroupInfo.Height;
            }
            // Size is copied first so fixture models are built against the current grid
            // dimensions.
            GroupChanged();
        }

        public int Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        protected override void OnDispose()
        {
            // Nulling the handle before base disposal detaches the info event and disposes all
            // fixture models through GroupChanged.
            Handle = null;
            base.OnDispose();
        }

        /// <summary>
        /// Only this path raises SizeChanged; size changes that arrive through group info raise
        /// property notifications alone.
        /// </summary>
        internal void SetGridSize(int width, int height)
        {
            Width = width;
            Height = height;
            OnSizeChanged();
        }

        public event EventHandler SizeChanged;
        protected void OnSizeChanged()
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, EventArgs.Empty);
            }
        }

        private ObservableNotifiableCollection<FixtureViewModel> fixtureModels = new ObservableNotifiableCollection<FixtureViewModel>();

        public ObservableNotifiableCollection<FixtureViewModel> FixtureModels
        {
            get { return fixtureModels; }
            set
            {
                if (fixtureModels != value)
                {
                    fixtureModels = value;
                    OnPropertyChanged("FixtureModels");
                }
            }
        }

        /// <summary>
        /// Without a handle and info, newModels stays null and i stays 0, so every model is
        /// disposed and the list is cleared.
        /// </summary>
        private void GroupChanged()
        {
             ObservableNotifiableCollection<FixtureViewModel> newModels = null;
            int i = 0;
            if (Handle != null && Info != null)
            {
                
                // A count change builds a fresh collection, so bindings get one FixtureModels
                // change instead of many item changes; an equal count updates in place.
                if (FixtureModels.Count != Info.GroupInfo.FixtureLocations.Count)
                {
                    newModels = new ObservableNotifiableCollection<FixtureViewModel>();

                }
                else
                {
                    newModels = FixtureModels;
                }

                foreach (AcwFixtureLocation location in Info.GroupInfo.FixtureLocations.Values)
                {
                    FixtureViewModel model;

                    // Models are matched by enumeration position in FixtureLocations, and each one
                    // reused is given a new location and handle below.
                    if (i < FixtureModels.Count)
                    {
                        model = FixtureModels[i];
                    }
                    else
                    {
                        model = new FixtureViewModel();
                        model.Fixtures = Fixtures;
                        model.OrderChanged += model_OrderChanged;
                    }
                    model.Location = location;
                    model.Handle = Fixtures.GetFixtureHandle(location.Id);
                    // Reused models are added to the new collection too; when updating in place
                    // they are already in the list.
                    if (FixtureModels != newModels)
                    {
                        newModels.Add(model);
                    }
                    i++;
                }
 
            }
            
            // Going from five locations to three disposes models 3 and 4; they drop out because
            // the new collection holds only the first three.
            while (i < FixtureModels.Count)
            {
                FixtureViewModel model = FixtureModels[i++];
                
                DisposeFixtureModel(model);

            }

            if (FixtureModels != newModels)
            {
                if (newModels != null)
                {
                    FixtureModels = newModels;
                }
                else
                {
                    // With no group, the same collection is emptied in place.
                    FixtureModels.Clear();
                }
            }
        }

        private void DisposeFixtureModel(FixtureViewModel model)
        {
            model.Dispose();

            model.OrderChanged -= model_OrderChanged;
        }

        public event EventHandler OrderChanged;
        public void OnOrderChanged(object sender)
        {
            if (OrderChanged != null)
            {
                OrderChanged(sender, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The original fixture model is passed on as sender so listeners know which fixture moved.
        /// </summary>
        private void model_OrderChanged(object sender, EventArgs e)
        {
            OnOrderChanged(sender);
        }
    }

   
}
