/*
 * Keeps a native capture view's camera and a CaptureCameraPosition object in step, in both
 * directions. CreateView opens the view and must run first, because every call into the view is
 * skipped or fails while the handle is Null. Edits to the position's properties come in through
 * position_PropertyChanged and reach the view either as incremental pan, zoom and rotate commands
 * or as an absolute position and focus. After an incremental command, the camera is read back from
 * the view and written into the position object with Owner credentials, which that handler
 * ignores. Dispose closes the view and clears the handle so CreateView can open a new one.
 */
using Weltezo.Acw;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using static Capture.Component;
using System;
using System.Runtime.InteropServices;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public class CaptureCamera
    {
        /// <summary>
        /// Project that owns the view; its handle is used to open the view and to bracket position
        /// edits with begin and end modify calls.
        /// </summary>
        private CaptureProject project = null;

        private CCViewCameraResizingMode resizingMode;

        private CaptureCameraPosition position = null;

        /// <summary>
        /// When true, Rotate turns the camera around its focus; when false, it turns the focus
        /// around the camera.
        /// </summary>
        private bool orbitCamera = false;

        /// <summary>
        /// Longest wait for the lock on the position object before a Move or Rotate is dropped and
        /// logged, set here to 100 milliseconds.
        /// </summary>
        private TimeSpan threadTimeout = new TimeSpan(0, 0, 0, 0, 100);

        private bool live = true;

        private AcwColour selectionColour = AcwColour.Empty;

        public CaptureCamera()
        {
        }

        /// <summary>
        /// Opening a second view on the same instance throws, so call Dispose before reusing it.
        /// Initialise needs the handle, so it must run after ViewOpen.
        /// </summary>
        public void CreateView(CaptureProject parent, IntPtr hostWindowHandle)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                throw new ObjectDisposedException("Capture Camera Already with something");
            }
            this.project = parent;
            this.CCHandle = CaptureDomain.ViewOpen(this.project.CCHandle, hostWindowHandle);
            Initialise();
        }

        /// <summary>
        /// GetLive first copies the view's live flag into the field, and the setter pushes it back
        /// only if it differs. If the view reports false, the flag is then forced back to true. The
        /// selection colour is pushed to the view on each call.
        /// </summary>
        void Initialise()
        {
            this.GetLive();
            if (!this.Live)
            {
                this.Live = true;
            }
            this.SelectionColour = CaptureColours.InProgrammer;
        }

        protected CCViewHandle CCHandle { get; set; }


        /// <summary>
        /// Asks the view for its window each time and pairs it with this object, so the object
        /// stays alive while the handle is used.
        /// </summary>
        public HandleRef WindowHandle
        {
            get
            {
                return new HandleRef(this, CaptureDomain.ViewGetWindowHandle(CCHandle));
            }
        }

        public bool Live
        {
            get
            {
                return this.live;
            }
            set
            {
                // Setting the value the field already holds sends nothing to the view.
                if (this.live != value)
                {
                    this.live = value;
                    this.SetLive(value);
                }
            }
        }

        public int FrameRate
        {
            get
            {
                // The view's rate is cast to int, so any fraction is truncated; without an open
                // view this throws instead of returning a default.
                if (CCHandle != CCViewHandle.Null)
                {
                    return (int)CaptureDomain.ViewGetFrameRate(CCHandle);
                }
                throw new NullReferenceException("Capture Component View Handle does not exist, frame rate not available.");
            }

        }

        public AcwColour SelectionColour
        {
            get
            {
                return this.selectionColour;
            }
            set
            {
                // Unlike Live, this always re-sends the colour to the view, even when it is
                // unchanged.
                this.selectionColour = value;
                this.SetSelectionColour(value);
            }
        }

        public CCViewCameraResizingMode ResizingMode
        {
            get
            {
                return this.resizingMode;
            }
            set
            {
                this.resizingMode = value;
                this.SetResizingMode(value);
            }
        }

        public CaptureCameraPosition Position
        {
            get
            {
                return this.position;
            }
            set
            {
                // Assigning the instance already held does nothing. The four handlers move from
                // the old object to the new one so stale events no longer reach this camera. A
                // non-null position is pushed to the view before listeners hear of the change.
                if (this.position != value)
                {
                    if (this.position != null)
                    {
                        this.position.PropertyChanged -= new EventHandler<ActionParameterChangedEventArgs>(this.position_PropertyChanged);
                        this.position.PositionChanged -= new EventHandler(this.position_PositionChanged);
                        this.position.StartPositionChanged -= new EventHandler(this.position_StartPositionChanged);
                        this.position.EndPositionChanged -= new EventHandler(this.position_EndPositionChanged);
                    }
                    this.position = value;
                    if (this.position != null)
                    {
                        this.position.PropertyChanged += new EventHandler<ActionParameterChangedEventArgs>(this.position_PropertyChanged);
                        this.position.PositionChanged += new EventHandler(this.position_PositionChanged);
                        this.position.StartPositionChanged += new EventHandler(this.position_StartPositionChanged);
                        this.position.EndPositionChanged += new EventHandler(this.position_EndPositionChanged);
                        this.UpdatePositionInCapture();
                    }
                    this.RaisePositionChanged();
                }
            }
        }

        public event EventHandler PositionChanged;

        void RaisePositionChanged()
        {
            if (this.PositionChanged != null)
            {
                this.PositionChanged(this, EventArgs.Empty);
            }
        }

        public bool OrbitCamera
        {
            get
            {
                return this.orbitCamera;
            }
            set
            {
                this.orbitCamera = value;
            }
        }

        /// <summary>
        /// Changes authored as Owner are skipped because this class writes them itself. The Empty
        /// author means a relative nudge, so only new minus old goes to the view. Any other author
        /// is treated as an absolute edit, so the related properties are recomputed and the whole
        /// camera is sent. NewValue and OldValue are unboxed as double, so other value types throw
        /// InvalidCastException.
        /// </summary>
        private void position_PropertyChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs actionParameterChangedEventArgs = e as ActionParameterChangedEventArgs;
            if (actionParameterChangedEventArgs != null && actionParameterChangedEventArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                double delta = 0.0;
                string propertyId = actionParameterChangedEventArgs.PropertyId;
                switch (propertyId)
                {
                    case "PositionX":
                    case "PositionY":
					case "Zoom":
						// For example, PositionX going from 2.0 to 2.5 gives a delta of 0.5, which
						// Move sends as a pan of -0.5.
						delta = (double)actionParameterChangedEventArgs.NewValue - (double)actionParameterChangedEventArgs.OldValue;
						if (actionParameterChangedEventArgs.Author == MenuPropertyAuthorCredentials.Empty)
						{
							Move(actionParameterChangedEventArgs.PropertyId, Convert.ToSingle(delta));
						}
						else
						{
							switch (actionParameterChangedEventArgs.PropertyId)
							{
								case "PositionX":
									// An absolute PositionX or PositionY edit shifts the focus by
									// the same delta, written as Owner so this handler ignores it.
									Position.FocusXProperty.SetValue(Position.FocusX + delta, MenuPropertyAuthorCredentials.Owner);
									break;
								case "PositionY":
									Position.FocusYProperty.SetValue(Position.FocusY + delta, MenuPropertyAuthorCredentials.Owner);
									break;
								case "Zoom":
									CCCoordinate position;
									CCCoordinate focus;
									// Keeps the view's current pan and tilt and places the camera
									// at distance Zoom from the focus along that direction.
									CaptureDomain.ViewGetCameraPositionAndFocus(CCHandle, out position, out focus);

									double pan;
									double tilt;

									ComponentExtension.CameraPositionAndFocusToPanAndTilt(position, focus, out pan, out tilt);

									
									// Rebuilds the camera position from the view's focus, the
									// view's pan and tilt, and Zoom used as the distance.
									ComponentExtension.CameraFocusPanTiltAndDistanceToPosition(focus, pan, tilt, Position.Zoom, out position);
									Position.PositionXProperty.SetValue((double)position.x, MenuPropertyAuthorCredentials.Owner);
									Position.PositionYProperty.SetValue((double)position.y, MenuPropertyAuthorCredentials.Owner);
									Position.PositionZProperty.SetValue((double)position.z, MenuPropertyAuthorCredentials.Owner);
									break;
							}
							this.UpdatePositionInCapture();
						}
                        break;
					case "OrientationX":
					case "OrientationY":
						delta = (double)actionParameterChangedEventArgs.NewValue - (double)actionParameterChangedEventArgs.OldValue;
						if (actionParameterChangedEventArgs.Author == MenuPropertyAuthorCredentials.Empty)
						{
							Rotate(actionParameterChangedEventArgs.PropertyId, Convert.ToSingle(delta));
						}
						else
						{
							// Keeps the distance from the stored position and focus and places the
							// camera around the view's focus using the negated orientation angles.
							// This negation mirrors the one in UpdatePostionFocusAndOrientation,
							// which stores pan as OrientationX times -1.
							double distance = Position.DistanceFromPositionAndFocus();

							CCCoordinate position;
							CCCoordinate focus;

							CaptureDomain.ViewGetCameraPositionAndFocus(CCHandle, out position, out focus);
							ComponentExtension.CameraFocusPanTiltAndDistanceToPosition(focus, Position.OrientationX * -1, Position.OrientationY * -1, distance, out position);

							Position.PositionXProperty.SetValue((double)position.x, MenuPropertyAuthorCredentials.Owner);
							Position.PositionYProperty.SetValue((double)position.y, MenuPropertyAuthorCredentials.Owner);
							Position.PositionZProperty.SetValue((double)position.z, MenuPropertyAuthorCredentials.Owner);

							this.UpdatePositionInCapture();
						}
						break;
				}
            }
        }

        /// <summary>
        /// A wholesale position change is both announced and sent to the view as absolute
        /// coordinates.
        /// </summary>
        private void position_PositionChanged(object sender, EventArgs e)
        {
            this.RaisePositionChanged();
            this.UpdatePositionInCapture();
        }

        /// <summary>
        /// Start and end events become the project's begin and end modify calls, so the two events
        /// must come in pairs. Both are ignored before CreateView has set a project.
        /// </summary>
        private void position_StartPositionChanged(object sender, EventArgs e)
        {
            if (this.project != null)
            {
                CaptureDomain.ProjectBeginModify(this.project.CCHandle);
            }
        }

        private void position_EndPositionChanged(object sender, EventArgs e)
        {
            if (this.project != null)
            {
                CaptureDomain.ProjectEndModify(this.project.CCHandle);
            }
        }

        /// <summary>
        /// Assigning through the Live property, rather than the field, also writes the value back
        /// to the view when it differs.
        /// </summary>
        private void GetLive()
        {
            if (CCHandle != CCViewHandle.Null)
            {
                this.Live = CaptureDomain.ViewGetLive(CCHandle);
            }
        }

        private void SetLive(bool live)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                CaptureDomain.ViewSetLive(CCHandle, live);
            }
        }

        private void SetSelectionColour(AcwColour newColour)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                // Each channel is scaled from the colour's components, with alpha left out. For
                // example, R = 0.5 gives 127.5, which Convert.ToByte rounds to 128. A product
                // outside 0 to 255 throws OverflowException.
                CCColour selectionColour = new CCColour();
                selectionColour.r = Convert.ToByte(255 * newColour.R);
                selectionColour.g = Convert.ToByte(255 * newColour.G);
                selectionColour.b = Convert.ToByte(255 * newColour.B);

                CaptureDomain.SetSelectionColour(CCHandle, selectionColour);
            }
        }

        private void SetResizingMode(CCViewCameraResizingMode resizingMode)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                CaptureDomain.ViewSetCameraResizingMode(CCHandle, resizingMode);
            }
        }

        /// <summary>
        /// Sets the rendering parameters and the diagnostics flag in one call. All of them are
        /// ignored while no view is open.
        /// </summary>
        public void SetLiveParameters(float hueClamp, float bloomAmount, bool automaticExposure, float exposureAdjustment, float fillLighting, float ambientLighting, bool showDiagnostics)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                CaptureDomain.ViewSetLiveParameters(CCHandle, hueClamp, bloomAmount, automaticExposure, exposureAdjustment, fillLighting, ambientLighting);
                CaptureDomain.ViewSetShowDiagnostics(CCHandle, showDiagnostics);
            }
        }

        /// <summary>
        /// Holds the position's monitor for up to threadTimeout, and Monitor.Exit runs only when
        /// TryEnter succeeded. Errors and timeouts are logged and not rethrown, so a failed nudge
        /// is lost without notice to the caller.
        /// </summary>
        private void Move(string propertyId, float increment)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                if (System.Threading.Monitor.TryEnter(this.position, this.threadTimeout))
                {
                    try
                    {
                        switch (propertyId)
                        {
                            case "PositionX":
                                // PositionX increments are negated before panning, while PositionY
                                // increments are passed unchanged.
                                CaptureDomain.ViewPanorateCamera(CCHandle, increment*-1, 0);
                                break;
                            case "PositionY":
                                CaptureDomain.ViewPanorateCamera(CCHandle, 0, increment);
                                break;
							case "Zoom":
								CaptureDomain.ViewZoomCameraToFocus(CCHandle, increment);
								break;
                        }
                        // Reads the camera back after the view has applied the command, so the
                        // properties reflect what the view actually did.
                        this.UpdatePostionFocusAndOrientation();
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(this.position);
                    }

                }
                else
                {
                    ExceptionManager.LogException(new TimeoutException("There was a timeout trying to send a command to the capture component"), System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        private void Rotate(string propertyId, float increment)
        {
            if (CCHandle != CCViewHandle.Null)
            {
                if (System.Threading.Monitor.TryEnter(this.position, this.threadTimeout))
				{
					try
					{
						float pan = 0f;
						float tilt = 0f;

						// Only one axis is non-zero per call, because each property change carries
						// a single delta.
						switch (propertyId)
						{
							case "OrientationX":
								pan = increment;
								break;
							case "OrientationY":
								tilt = increment;
								break;
						}

						if (OrbitCamera)
							CaptureDomain.ViewRotateCameraAroundFocus(CCHandle, pan, tilt);
						else
							CaptureDomain.ViewRotateFocusAroundCamera(CCHandle, pan, tilt);

						// Runs under the same lock as the rotate command, so
						// UpdatePositionInCapture cannot push older values between the command and
						// the read-back.
						this.UpdatePostionFocusAndOrientation();

						
					}
					catch (Exception exception)
					{
						ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
					}
					finally
					{
						System.Threading.Monitor.Exit(this.position);
					}
				}
				else
				{
					ExceptionManager.LogException(new TimeoutException("There was a timeout trying to send a command to the capture component"), System.Diagnostics.TraceEventType.Error);
				}
			}
        }

        /// <summary>
        /// Copies the view's camera into the position object with Owner credentials, so
        /// position_PropertyChanged skips these writes. Zoom becomes the position-to-focus
        /// distance, and pan is stored negated as OrientationX.
        /// </summary>
        private void UpdatePostionFocusAndOrientation()
        {
            CCCoordinate position;
            CCCoordinate focus;

            CaptureDomain.ViewGetCameraPositionAndFocus(CCHandle, out position, out focus);

            Position.PositionXProperty.SetValue((double)position.x, MenuPropertyAuthorCredentials.Owner);
            Position.PositionYProperty.SetValue((double)position.y, MenuPropertyAuthorCredentials.Owner);
            Position.PositionZProperty.SetValue((double)position.z, MenuPropertyAuthorCredentials.Owner);

            Position.FocusXProperty.SetValue((double)focus.x, MenuPropertyAuthorCredentials.Owner);
            Position.FocusYProperty.SetValue((double)focus.y, MenuPropertyAuthorCredentials.Owner);
            Position.FocusZProperty.SetValue((double)focus.z, MenuPropertyAuthorCredentials.Owner);

			Position.ZoomProperty.SetValue(Position.DistanceFromPositionAndFocus(), MenuPropertyAuthorCredentials.Owner);

			double pan;
            double tilt;
			ComponentExtension.CameraPositionAndFocusToPanAndTilt(position, focus, out pan, out tilt);

			Position.OrientationXProperty.SetValue((pan * -1), MenuPropertyAuthorCredentials.Owner);
			Position.OrientationYProperty.SetValue(tilt, MenuPropertyAuthorCredentials.Owner);

            this.RaisePositionChanged();
        }

        /// <summary>
        /// Pushes absolute coordinates, narrowed from double to float, while holding the position's
        /// lock. Move and Rotate take the same lock, so the pushed values are not mixed with their
        /// read-backs. It needs a non-null Position whenever a view is open.
        /// </summary>
        public void UpdatePositionInCapture()
        {
            if (CCHandle != CCViewHandle.Null)
            {
                lock (this.position)
                {
                    CCCoordinate position = new CCCoordinate();
                    position.x = Convert.ToSingle(this.Position.PositionX);
                    position.y = Convert.ToSingle(this.Position.PositionY);
                    position.z = Convert.ToSingle(this.Position.PositionZ);

                    CCCoordinate focus = new CCCoordinate();
                    focus.x = Convert.ToSingle(this.Position.FocusX);
                    focus.y = Convert.ToSingle(this.Position.FocusY);
                    focus.z = Convert.ToSingle(this.Position.FocusZ);

                    CaptureDomain.ViewSetCameraPositionAndFocus(CCHandle, position, focus);
                }
            }
        }

        /// <summary>
        /// Disposing twice, or before CreateView, throws. Resetting the handle to Null makes the
        /// later guarded calls no-ops and lets CreateView run again.
        /// </summary>
        public void Dispose()
        {
            if (CCHandle == CCViewHandle.Null)
            {
                throw new ObjectDisposedException("Capture Camera Dispose error");
            }

            CaptureDomain.ViewClose(CCHandle);
            CCHandle = CCViewHandle.Null;
        }
    }
}
