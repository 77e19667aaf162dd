/*
 * Shows one fixture's shape parameters and selection state in the touch UI. Assigning
 * ShapeFixtureInfo refreshes the name and user number from the attached FixtureHandle, then pushes
 * speed, size, tempo, phase and offset into the base view model, converting some values on the
 * way. Assigning Handle moves the info-client registration and the SelectedChanged subscription
 * from the old handle to the new one. Selection events raised on another thread are replayed on
 * the dispatcher captured at construction.
 */
namespace Weltezo.Screens.Touch.Controls.ShapeView
{
    using System;
    using System.Windows.Threading;

    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Handles.Custom;

    using ViewModelExtensions = Weltezo.General.WpfControlLibrary.ViewModelExtensions;

    public class ShapeFixtureViewModel : ShapeViewModelBase
    {
        /// <summary>
        /// The dispatcher of the thread that constructed this object; handle events arriving on any
        /// other thread are queued to it.
        /// </summary>
        private readonly Dispatcher Dispatcher;

        /// <summary>
        /// Built once here, so each cross-thread selection event can queue the same delegate
        /// instead of allocating a new one.
        /// </summary>
        private VoidHandler SelectedChangedHandler;

        private ShapeFixtureInformation shapeFixtureInfo;

        private FixtureHandle handle;

        private bool selected;

        public ShapeFixtureViewModel()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
            this.SelectedChangedHandler = this.OnSelectedChanged;
        }

        public ShapeFixtureInformation ShapeFixtureInfo
        {
            get
            {
                return this.shapeFixtureInfo;
            }

            set
            {
                // Only a different reference triggers Update; assigning the same object again
                // refreshes nothing.
                if (value != this.shapeFixtureInfo)
                {
                    this.shapeFixtureInfo = value;
                    this.Update();
                }
            }
        }

        protected virtual void OnInfoUpdated()
        {
            var info = this.ShapeFixtureInfo;

            if (info != null)
            {
                this.Off = info.Off;

                var speed = info.Speed;
                var size = info.Size;

                // A positive speed is replaced by 60 divided by it, so 30 becomes 2; zero or
                // negative speeds pass through unchanged. SetTempo below still receives the raw,
                // unconverted speed.
                if (speed > 0)
                {
                    speed = info.Speed != 0 ? (60 / info.Speed) : 0;
                }

                // Positive sizes are scaled by 100, so 2 is shown as 200; zero or negative sizes
                // are left as they are.
                if (size > 0)
                {
                    size = size * 100;
                }

                this.SetTempo(info.Speed);
                this.SetSpeed(speed);
                this.SetSize(size);
                this.SetFixturePhase(info.Phase, info.Spread);
                this.SetPhaseOffset(info.PhaseOffset);
            }
            else
            {
                // Without info, Off is cleared and -1 is passed for every value.
                this.Off = false;

                this.SetTempo(-1);
                this.SetSpeed(-1);
                this.SetSize(-1);
                this.SetFixturePhase(-1, -1);
                this.SetPhaseOffset(-1);
            }
        }

        public void Update()
        {
            // Name and user number are refreshed only while a handle is attached, but the shape
            // values are refreshed either way.
            if (this.Handle != null)
            {
                this.Name = this.Handle.GetDescription(false);
                this.UserNumber = this.Handle.UserNumber.ToString();
            }

            this.OnInfoUpdated();
        }

        protected override void OnDispose()
        {
            // Going through the Handle setter unregisters this view model as an info client and
            // removes the SelectedChanged subscription before base cleanup runs.
            this.Handle = null;

            base.OnDispose();
        }

        public FixtureHandle Handle
        {
            get
            {
                return this.handle;
            }

            set
            {
                // The old handle is released before the field changes and the new one is
                // registered afterwards. Selection state is then recomputed so it never reflects
                // the previous handle. This setter does not call Update, so Name and UserNumber
                // change only on the next Update.
                if (this.handle != value)
                {
                    if (this.handle != null)
                    {
                        this.handle.DeRegisterInfoClient(this);
                        this.handle.SelectedChanged -= this.handle_SelectedChanged;
                    }

                    this.handle = value;

                    if (this.handle != null)
                    {
                        this.handle.RegisterInfoClient(this);
                        this.handle.SelectedChanged += this.handle_SelectedChanged;
                    }
                    
                    this.OnSelectedChanged();
                }
            }
        }

        private void handle_SelectedChanged(object sender, EventArgs e)
        {
            // On the owning thread the state is updated at once; otherwise the cached delegate is
            // queued without waiting for it to run.
            if (this.Dispatcher.CheckAccess())
            {
                this.OnSelectedChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(this.SelectedChangedHandler);
            }
        }

        protected virtual void OnSelectedChanged()
        {
            // Highlighting takes precedence: a highlighted handle is always shown as not selected.
            // With no handle, both flags are false.
            if (this.Handle != null)
            {
                this.Highlighted = this.Handle.Highlighted;

                if (!this.Highlighted)
                {
                    this.Selected = this.Handle.Selected;
                }
                else
                {
                    this.Selected = false;
                }
            }
            else
            {
                this.Selected = false;
                this.Highlighted = false;
            }
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (this.selected != value)
                {
                    this.selected = value;

                    this.OnPropertyChanged("Selected");
                }
            }
        }
    }

}
