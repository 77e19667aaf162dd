/*
 * Base view model for one fixture on a touch screen. Assigning Handle registers for fixture info
 * and selection events, and FixtureInfo drives the displayed name, number, halo and programmer
 * mask text. FillControls keeps a dictionary of per-control view models, keyed by control id, in
 * step with the fixture's controls. Events raised off the UI thread are marshalled onto the
 * dispatcher captured at construction. Display options and effect availability are pushed down
 * into the control view models, and subclasses choose the control view model type through
 * CreateControlViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
namespace Weltezo.Screens.Touch.Controls {
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;

    public abstract class FixtureViewModelBase : ViewModelBase {

        /// <summary>
        /// Stored as VoidHandler because Dispatcher.BeginInvoke takes a Delegate, and a method
        /// group does not convert to Delegate directly.
        /// </summary>
        private VoidHandler SelectedChangedHandler;
        private VoidHandler FixtureInfoUpdatedHandler;
        private FixtureHandle handle;
        private FixtureStateInfo fixtureInfo;

        protected const string DefaultText = "-";

        /// <summary>
        /// Taken from Dispatcher.CurrentDispatcher in the constructor, so the view model should be
        /// created on the UI thread that the event handlers marshal to.
        /// </summary>
        protected Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Entries are added on demand and are removed only on disposal; controls that vanish from
        /// the fixture are reset rather than removed.
        /// </summary>
        public Dictionary<int, ControlViewModelBase> Controls { get; private set; }

        public FixtureViewModelBase() {
            Dispatcher = Dispatcher.CurrentDispatcher;
            SelectedChangedHandler = OnSelectedChanged;
            FixtureInfoUpdatedHandler = OnFixtureInfoUpdated;
            Controls = new Dictionary<int, ControlViewModelBase>();
        }

        public FixtureHandle Handle {
            get { return this.handle; }
            // Order matters here. The old handle is deregistered and unhooked before the new one
            // is stored. Assigning FixtureInfo refreshes the properties and runs FillControls, and
            // IsSelected is synced last. A null value clears FixtureInfo, which resets every
            // non-virtual control view model.
            set {
                if (this.handle != value) {
                    if (this.handle != null) {
                        DeregisterInfoClient(this.handle);
                        // A new delegate over the same target and method compares equal, so this
                        // removes the subscription added below.
                        this.handle.SelectedChanged -= new EventHandler(handle_SelectedChanged);
                    }

                    this.handle = value;

                    if(this.handle != null) {
                        RegisterInfoClient(this.handle);
                        FixtureInfo = this.handle.Info;
                        this.handle.SelectedChanged += new EventHandler(handle_SelectedChanged);
                    } else {
                        FixtureInfo = null;
                    }

                    OnSelectedChanged();
                }
            }
        }

        protected virtual void RegisterInfoClient(FixtureHandle handle) {
            handle.RegisterInfoClient(this);
        }

        protected virtual void DeregisterInfoClient(FixtureHandle handle) {
            handle.DeRegisterInfoClient(this);
        }

        /// <summary>
        /// On the dispatcher thread this runs OnSelectedChanged at once. From any other thread the
        /// call is queued asynchronously, so IsSelected updates later.
        /// </summary>
        private void handle_SelectedChanged(object sender, EventArgs e) {
            if (Dispatcher.CheckAccess()) {
                OnSelectedChanged();
            } else {
                Dispatcher.BeginInvoke(SelectedChangedHandler);
            }
        }

        protected virtual void OnSelectedChanged() {
            if (Handle != null) { 
                IsSelected = Handle.Selected;
            } else {
                IsSelected = false;
            }
        }

        public FixtureStateInfo FixtureInfo {
            get { return fixtureInfo; }
            // Moves the SelfUpdated subscription from the old info object to the new one, so a
            // replaced object stops pushing updates, and then refreshes.
            protected set {
                if(fixtureInfo != value) {
                    if(fixtureInfo != null) {
                        fixtureInfo.SelfUpdated -= fixtureInfo_SelfUpdated;
                    }

                    fixtureInfo = value;

                    if (fixtureInfo != null) {
                        fixtureInfo.SelfUpdated += fixtureInfo_SelfUpdated;
                    }

                    OnFixtureInfoChanged();
                }
            }
        }

        void fixtureInfo_SelfUpdated(object sender, EventArgs e) {
            if(Dispatcher.CheckAccess()) {
                OnFixtureInfoUpdated();
            } else {
                Dispatcher.BeginInvoke(FixtureInfoUpdatedHandler);
            }
        }

        /// <summary>
        /// A new info object needs both the scalar properties refreshed and the control view models
        /// refilled. SelfUpdated refreshes only the former.
        /// </summary>
        protected virtual void OnFixtureInfoChanged() {
            OnFixtureInfoUpdated();
            FillControls();
        }

        protected virtual void OnFixtureInfoUpdated() {
            // With no fixture information nothing is overwritten, so the previous name, number and
            // halo stay on display.
            FixtureInformation fr = FixtureInfo == null ? null : FixtureInfo.FixtureInfo;
            if (fr != null) {
                Id = fr.Id;
                Name = Handle.GetDescription(true);
                UserNumber = FormatNumber(fr.UserNumber);
                Halo = handle.GetHaloColour(HandleHaloView.Auto).ToWpfColour();
                // The programmer mask text is shown only when the fixture is selected or is in the
                // context programmer; otherwise it is blanked. Setting AttributeGroupInProgrammer
                // formats the mask into Ipcgbes.
                if (!Handle.Selected && !fr.IsInContextProgrammer) {
                    Ipcgbes = String.Empty;
                } else {
                    AttributeGroupInProgrammer = FixtureInfo.AttributeGroupInProgrammer;
                }
            }
        }

        /// <summary>
        /// Every held id starts as a candidate for being missing. Each control the fixture reports
        /// is created if needed, updated, and struck off unless its view model then reports
        /// HideControl. Leftover ids that are not Virtual are reset with null info, which also
        /// clears EffectAvailable, but they stay in the dictionary. Example: with ids 1, 2 and 3
        /// held and the fixture reporting 1 and 3, id 2 is reset.
        /// </summary>
        protected void FillControls() {
            lock (Controls) {
                HashSet<int> notMissing = new HashSet<int>(Controls.Keys);
                if(FixtureInfo != null) {
                    foreach (IControlStateInfo control in GetFixtureControls()) {
                        // A control without ControlInfo has no id to key on, so it is skipped.
                        if (control.ControlInfo != null) {
                            int controlId = control.ControlInfo.Id;

                            ControlViewModelBase cvm;
                            if (!Controls.TryGetValue(controlId, out cvm)) {
                                cvm = CreateControlViewModel();
                                Controls[controlId] = cvm;
                            }

                            SetControlViewModelProperties(cvm, control);

                            if (!cvm.HideControl) {
                                notMissing.Remove(controlId);
                            }
                        }
                    }
                }

                foreach (int missingId in notMissing) {
                    if (!Controls[missingId].Virtual) {
                        SetControlViewModelProperties(Controls[missingId], null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the properties on a ControlViewModel that require access to the FixtureViewModel before use.
        /// </summary>
        protected virtual void SetControlViewModelProperties(ControlViewModelBase controlModel, IControlStateInfo controlInfo) {
            controlModel.IconController = IconController;
            controlModel.ShapeController = ShapeController;
            controlModel.ControlInfo = controlInfo;
            // With null info this is false; otherwise the id must be in the set from
            // SetEffectControls.
            controlModel.EffectAvailable = controlInfo != null && controlsWithEffects.Contains(controlModel.Id);
            // This reads DisplayOption, so SetControlDisplayOptions needs to have run before the
            // first control is filled.
            TransferDisplayProperties(controlModel);
            
        }

        protected virtual IEnumerable<IControlStateInfo> GetFixtureControls() {
            if (FixtureInfo.Controls != null) {
                // Copies the controls into an array, so the caller iterates a snapshot rather than
                // the live collection.
                return FixtureInfo.Controls.ToArray();
            } else {
                return Enumerable.Empty<IControlStateInfo>();
            }
        }

        /// <summary>
        /// Creates and stores the view model if the id is unknown, so a caller can hold it before
        /// FillControls supplies its info.
        /// </summary>
        public ControlViewModelBase GetControl(int id) {
            ControlViewModelBase cvm;
            if (!Controls.TryGetValue(id, out cvm)) {
                cvm = CreateControlViewModel();
                Controls[id] = cvm;
            }
            return cvm;
        }

        protected abstract ControlViewModelBase CreateControlViewModel();

        private string FormatNumber(AcwUserNumber number) {
            // Negative user numbers display as DefaultText: -1 gives "-", and 12 gives "12".
            return number < (AcwUserNumber)0 ? DefaultText : number.ToString();
        }

        private string name = string.Empty;
        public string Name {
            get { return name; }
            set {
                if (name != value) {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private Color halo = Colors.DimGray;
        public Color Halo {
            get { return halo; }
            set {
                if (halo != value) {
                    halo = value;
                    OnPropertyChanged("Halo");
                }
            }
        }

        private int id;
        public int Id {
            get { return id; }
            set {
                if (id != value) {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        private string userNumber = string.Empty;
        public string UserNumber {
            get { return userNumber; }
            set {
                if (userNumber != value) {
                    userNumber = value;
                    OnPropertyChanged("UserNumber");
                }
            }
        }

        private string order = string.Empty;
        public string Order {
            get => order;
            set {
                if (value != order) {
                    order = value;
                    OnPropertyChanged(nameof(Order));
                }
            }
        }

        private AcwFixtureLocation fixtureOrder;
        public AcwFixtureLocation FixtureOrder {
            get { return fixtureOrder; }
            set {
                if(value != fixtureOrder) {
                    fixtureOrder = value;
                    // X and Y are shown one-based, and the Y part is added only when Y rounds
                    // above zero. For example, X 2 and Y 0 give "3", X 2 and Y 1 give "3.2", and a
                    // null location gives an empty string.
                    Order = fixtureOrder == null ? string.Empty : (Math.Round((double)fixtureOrder.YPosition) <= 0 ? $"{(int)fixtureOrder.XPosition + 1}" : $"{(int)fixtureOrder.XPosition + 1}.{(int)fixtureOrder.YPosition + 1}");
                    OnPropertyChanged(nameof(FixtureOrder));
                }
            }
        }

        private AcwRecordMask attributeGroupInPorgammer;
        /// <summary>
        /// Has no change check and reformats the mask into Ipcgbes on every set; Ipcgbes does its
        /// own change check.
        /// </summary>
        private AcwRecordMask AttributeGroupInProgrammer {
            get { return attributeGroupInPorgammer; }
            set { 
                attributeGroupInPorgammer = value; 
                Ipcgbes = Titan.Controllers.IpcgbesMask.FormatAttributeMaskToText(attributeGroupInPorgammer);
            }
        }

        private string ipcgbes = string.Empty;
        public string Ipcgbes {
            get { return ipcgbes; }
            set {
                if (ipcgbes != value) {
                    ipcgbes = value;
                    OnPropertyChanged("Ipcgbes");
                }
            }
        }

        private bool isSelected;
        public bool IsSelected {
            get { return isSelected; }
            set {
                if (isSelected != value) {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool isPreviewSelected;
        public bool IsPreviewSelected {
            get { return isPreviewSelected; }
            set {
                if (isPreviewSelected != value) {
                    isPreviewSelected = value;
                    OnPropertyChanged("IsPreviewSelected");
                }
            }
        }

        protected ChannelGridDisplayOptions DisplayOption { get; set; }

        public virtual void SetControlDisplayOptions(ChannelGridDisplayOptions viewProperties) {
            DisplayOption = viewProperties;

            // Pushes the new options into each existing control view model. Ones created later get
            // them through SetControlViewModelProperties.
            foreach(ControlViewModelBase controlVM in Controls.Values) {
                TransferDisplayProperties(controlVM);
            }
        }

        protected virtual void TransferDisplayProperties(ControlViewModelBase controlModel) {
            controlModel.DisplayStyle = DisplayOption.Style;
            controlModel.DelayTimeActive = DisplayOption.DelayTimeActive;
            controlModel.ViewPaletteOption = DisplayOption.ViewPalettes;
            controlModel.NumberStyle = DisplayOption.NumberStyle;
            controlModel.TimeCodeDisplayMode = DisplayOption.TimeCodeDisplayMode;
        }

        public IconController IconController { get; set; }

        public ShapeController ShapeController { get; set; }

        private bool timeCodeDisplayMode;
        public bool TimeCodeDisplayMode {
            get => timeCodeDisplayMode;
            set {
                if (timeCodeDisplayMode != value) {
                    timeCodeDisplayMode = value;
                    // Any change refreshes as if a new info object had arrived, updating the
                    // fixture properties and refilling the controls.
                    OnFixtureInfoChanged();
                }
            }
        }

        private HashSet<int> controlsWithEffects = new HashSet<int>();

        internal void SetEffectControls(HashSet<int> controlsWithEffects) {
            // Keeps a reference to the caller's set rather than a copy, so ClearEffectControls
            // below also empties that set.
            this.controlsWithEffects = controlsWithEffects;
            foreach(ControlViewModelBase control in Controls.Values) {
                control.EffectAvailable = controlsWithEffects.Contains(control.Id);
            }
        }

        internal void ClearEffectControls() {
            foreach (ControlViewModelBase control in Controls.Values) {
                control.EffectAvailable = false;
            }

            controlsWithEffects.Clear();
        }

        /// <summary>
        /// Returns a new dictionary filled under the lock, so callers can enumerate it while
        /// Controls changes. Only controls with both a handle and info are included. A control
        /// whose inner ControlInfo is null passes any filter; otherwise its Group must share a bit
        /// with the filter, so group 4 passes filter 6 but not filter 1.
        /// </summary>
        public IEnumerable<KeyValuePair<int, ControlViewModelBase>> GetControlsInGroup(AcwRecordMask selectedAttributeFilter) {
            Dictionary<int, ControlViewModelBase> controls = new Dictionary<int, ControlViewModelBase>();
            lock (Controls) {
                foreach (KeyValuePair<int, ControlViewModelBase> kvp in Controls) {
                    if (kvp.Value.ControlHandle != null && kvp.Value.ControlInfo != null) {
                        if (kvp.Value.ControlInfo.ControlInfo == null || (selectedAttributeFilter & kvp.Value.ControlInfo.ControlInfo.Group) != 0) {
                            controls.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            return controls;
        }

        protected override void OnDispose() {
            try {
                // Clearing Handle deregisters from the handle, unhooks its events and drops
                // FixtureInfo before the control view models are disposed. The finally block lets
                // base disposal run even if this throws.
                Handle = null;
                foreach (ControlViewModelBase cvmb in Controls.Values) {
                    cvmb.Dispose();
                }
                Controls.Clear();
            } finally {
                base.OnDispose();
            }
        }
    }
}
