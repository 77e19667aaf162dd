/*
 * Keeps the capture settings' camera list and camera-position list in step with two controllers.
 * Assigning CaptureController, or changing SelectedCamera, syncs one CaptureCameraViewModel per
 * controller camera and makes CurrentCamera the model marked selected. Assigning
 * CameraPositionsController subscribes to its PositionsChanged event and rebuilds CameraPositions
 * from its non-preset positions plus the shared drop handle. Syncs triggered by SelectedCamera,
 * DisplayHalo or PositionsChanged are queued on the dispatcher captured at construction, so they
 * run after the triggering call returns. The remaining flags only store a value and raise change
 * notification.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Threading;
    using Weltezo.General.Utilities;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
    using Weltezo.Titan.Controllers.Handles;

    /// <summary>
    /// View model for the cameras portion of the capture settings
    /// </summary>
    public class CaptureCamerasControlViewModel : ViewModelBase
    {
        private ObservableCollection<CaptureCameraViewModel> cameras = new ObservableCollection<CaptureCameraViewModel>();
        /// <summary>
        /// Starts as an empty model. After a sync it becomes the selected camera's model from
        /// Cameras, or null when no model is selected.
        /// </summary>
        private CaptureCameraViewModel currentCamera = new CaptureCameraViewModel();
        private ObservableCollection<CaptureCameraPositionViewModel> cameraPositions = new ObservableCollection<CaptureCameraPositionViewModel>();

        /// <summary>
        /// A static handle with id -1, shared by every instance; each position sync appends it
        /// after the real positions.
        /// </summary>
        public static CaptureCameraPositionHandle DropCameraPostion = new CaptureCameraPositionHandle(-1);

        private Dispatcher Dispatcher { get; set; }

        public CaptureCamerasControlViewModel()
        {
            // Captured so that the deferred syncs run on the thread that created this model.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public CaptureVisualiserController CaptureController
        {
            get
            {
                return captureController;
            }

            set
            {
                if (captureController != value)
                {
                    captureController = value;
                    // Runs synchronously here, unlike the deferred sync from SelectedCamera; a
                    // null controller leaves Cameras as they are.
                    SyncCameras();
                }
            }
        }

        #region View Settings

        private CaptureVisualiserController captureController;

        private bool displayHalo;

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
                    // The resync is deferred to the dispatcher, and it reapplies ShowHalo to every
                    // position model. Custom is used when halos are on, None otherwise.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                               {
                                                                   SyncCameraPositions();
                                                               }));
                }
            }
        }

        /// <summary>
        /// All the cameras available
        /// </summary>
        public ObservableCollection<CaptureCameraViewModel> Cameras
        {
            get
            {
                return cameras;
            }

            set
            {
                if (cameras != value)
                {
                    cameras = value;
                    OnPropertyChanged("Cameras");
                }
            }
        }

        public CaptureCameraViewModel CurrentCamera
        {
            get
            {
                return this.currentCamera;
            }

            set
            {
                if (this.currentCamera != value)
                {
                    this.currentCamera = value;                    
                    OnPropertyChanged("CurrentCamera");
                }
            }
        }

        public AvailableCameras SelectedCamera
        {
            get
            {
                return selectedCamera;
            }

            set
            {
                if (selectedCamera != value)
                {
                    selectedCamera = value;
                    OnPropertyChanged("SelectedCamera");
                    // Deferred, so the SelectedCamera notification is raised first and Cameras and
                    // CurrentCamera follow once the dispatcher runs the sync.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                               {
                                                                   SyncCameras();
                                                               }));
                }
            }
        }

        private AvailableCameras selectedCamera;

        public void SyncCameras()
        {
            if (CaptureController != null)
            {
                // Each model that SyncModels pairs with a controller camera entry receives that
                // entry and the current SelectedCamera through SyncData.
                Cameras.SyncModels(CaptureController.Cameras, (info, model) =>
                                                                 {
                                                                     model.SyncData(info, SelectedCamera);
                                                                 });

                // Becomes null when no model is marked selected.
                this.CurrentCamera = Cameras.FirstOrDefault(info => info.IsSelected);
            }
        }

        private CaptureCameraPositionsController cameraPositionsController;

        public CaptureCameraPositionsController CameraPositionsController
        {
            get
            {
                return this.cameraPositionsController;
            }

            set
            {
                if (this.cameraPositionsController != value)
                {
                    // The handler is moved from the old controller to the new one; setting null,
                    // as OnDispose does, only unhooks it.
                    if (this.cameraPositionsController != null)
                    {
                        this.cameraPositionsController.PositionsChanged -= OnCameraPositionsChanged;
                    }

                    this.cameraPositionsController = value;

                    if (this.cameraPositionsController != null)
                    {
                        this.cameraPositionsController.PositionsChanged += OnCameraPositionsChanged;
                    }

                    // With a null controller the sync does nothing, so the existing
                    // CameraPositions stay.
                    SyncCameraPositions();
                }
            }
        }

        public ObservableCollection<CaptureCameraPositionViewModel> CameraPositions
        {
            get
            {
                return this.cameraPositions;
            }

            set
            {
                if (this.cameraPositions != value)
                {
                    this.cameraPositions = value;
                    OnPropertyChanged("CameraPositions");
                }
            }
        }

        private void OnCameraPositionsChanged(object sender, EventArgs e)
        {
            // Queued on the captured dispatcher so that the bound collection changes on its thread
            // rather than inside the event raise.
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      SyncCameraPositions();
                                                  }));
        }

        public void SyncCameraPositions()
        {
            if (CameraPositionsController != null)
            {
                // Keeps a handle when its Info or Info.Info is null, or when its preset is None,
                // so positions with any other preset are excluded.
                var positions = CameraPositionsController.GetAllCameraPositions().Where(handle => handle.Info == null ||
                                                                                                 handle.Info.Info == null ||
                                                                                                 (handle.Info.Info != null && handle.Info.Info.Preset == CaptureCameraPresetPosition.None));

                // The drop handle goes last: three matching positions give four models, the fourth
                // bound to id -1.
                CameraPositions.SyncModels(positions.Concat(DropCameraPostion.ToEnumerable()), (handle, model) =>
                                                                        {
                                                                            // Icons, handle and halo mode are reassigned to each
                                                                            // model the sync pairs, so a DisplayHalo change also
                                                                            // reaches models that already exist.
                                                                            model.IconController = CameraPositionsController.Icons;
                                                                            model.Handle = handle;
                                                                            model.ShowHalo = DisplayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                                                                        });
            }

        }

        private bool showDropZones;

        public bool ShowDropZones
        {
            get
            {
                return this.showDropZones;
            }

            set
            {
                if (this.showDropZones != value)
                {
                    this.showDropZones = value;
                    OnPropertyChanged("ShowDropZones");
                }
            }
        }

        private  bool quadViewMode;

        public bool QuadViewMode
        {
            get
            {
                return this.quadViewMode;
            }

            set
            {
                if (this.quadViewMode != value)
                {
                    this.quadViewMode = value;
                    OnPropertyChanged("QuadViewMode");
                }
            }
        }

        /// <summary>
        /// Orbit mode starts on; quad view and drop zones start off.
        /// </summary>
        private bool orbitCameraMode = true;

        public bool OrbitCameraMode
        {
            get
            {
                return this.orbitCameraMode;
            }

            set
            {
                if (this.orbitCameraMode != value)
                {
                    this.orbitCameraMode = value;
                    OnPropertyChanged("OrbitCameraMode");
                }
            }
        }
        #endregion

        protected override void OnDispose()
        {
            try
            {
                //Dispose all the remaining values
                Cameras.DisposeAndClear();
                if (CurrentCamera != null)
                {
                    CurrentCamera.Dispose();
                }
                // Clearing the controller after the positions are disposed only unhooks
                // PositionsChanged, because the setter's sync finds no controller.
                CameraPositions.DisposeAndClear();
                

                //Deregister from the camera positions
                CameraPositionsController = null;
            }
            finally
            {
                // The base cleanup runs even if disposing a child model throws.
                base.OnDispose();
            }
        }
    }
}
