/*
 * Wraps one capture camera for display. SyncData copies the camera's key and its CaptureCamera
 * object, and records whether that key matches the selected camera. Setting the camera object
 * moves the PositionChanged subscription from the old object to the new one and refreshes
 * CameraPosition as text. Later position events are queued onto the dispatcher captured at
 * construction. Disposing clears the camera object so that the handler is detached.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Titan.Controllers.Console.CaptureVisualiser;

    public class CaptureCameraViewModel : ViewModelBase
    {
        private AvailableCameras id;
        private string cameraPosition;
        private bool isSelected;
        private CaptureCamera info;

        private Dispatcher Dispatcher { get; set; }

        public CaptureCameraViewModel()
        {
            // Captured at construction so that position events are handled on the thread that
            // created this model.
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void SyncData(KeyValuePair<AvailableCameras, CaptureCamera> info, AvailableCameras selectedCamera)
        {
            Id = info.Key;
            Info = info.Value;
            // Only the entry whose key equals selectedCamera is marked selected; with
            // selectedCamera X, only the model synced from key X gets true.
            IsSelected = Id == selectedCamera;
        }

        public AvailableCameras Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        public string CameraPosition
        {
            get
            {
                return this.cameraPosition;
            }

            set
            {
                if (this.cameraPosition != value)
                {
                    this.cameraPosition = value;
                    OnPropertyChanged("CameraPosition");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private CaptureCamera Info
        {
            get
            {
                return this.info;
            }

            set
            {
                // When the new value compares equal to the current one, nothing is resubscribed or
                // refreshed.
                if (this.info != value)
                {
                    if (this.info != null)
                    {
                        // The old camera is unhooked first so it stops calling into this model.
                        this.info.PositionChanged -= info_PositionChanged;
                    }
                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.PositionChanged += info_PositionChanged;
                    }

                    // Refreshed at once, because a new camera may already have a position that no
                    // event will report.
                    OnPostionUpdated();
                }
            }
        }

        private void info_PositionChanged(object sender, EventArgs e)
        {
            // Asynchronous: CameraPosition changes when the dispatcher processes the call, not
            // before this handler returns.
            Dispatcher.BeginInvoke(new Action(this.OnPostionUpdated));
        }

        private void OnPostionUpdated()
        {
            if (Info != null)
            {
                // A camera with no Position shows an empty string rather than null.
                CameraPosition = Info.Position != null ? Info.Position.ToString() : string.Empty;
            }
            else
            {
                CameraPosition = string.Empty;
            }
        }

        protected override void OnDispose()
        {
            try
            {
                // Going through the setter detaches PositionChanged and resets CameraPosition to
                // empty.
                Info = null;
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
