/*
 * Keeps one fixture's position, angle, selection state and per-cell sub-view-models in step with
 * two sources: a layout location record and a live fixture handle. Assigning Location copies its
 * coordinates and scale and re-derives each cell's rotated position, while assigning Handle
 * rebuilds the Cells list from the fixture's cell info and mirrors its selection flags. Cell
 * property changes and handle selection events may arrive on any thread and are replayed on the
 * dispatcher that created the view model. Fixtures must be set before Handle, because rebuilding
 * cells looks each cell up through it.
 */
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public class FixtureViewModel : ViewModelBase
    {
        AcwFixtureLocation location;
        FixtureHandle fixtureHandle;

        double x;
        double y;
        double angle;

        bool selected;
        PreviewState previewSelectState;

        Point dragOffset;
        /// <summary>
        /// Captured once in the constructor; the event handlers below compare against it to decide
        /// whether to run inline or queue the work.
        /// </summary>
        private Dispatcher Dispatcher { get; set; }

        public FixtureViewModel()
            : base()
        {
            // CurrentDispatcher belongs to the constructing thread, so marshalled updates always
            // run on whichever thread created this instance.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public AcwFixtureLocation Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                    // Only a different reference triggers a refresh, so re-assigning the same
                    // location object after mutating it does not re-read its values.
                    SetValues();
                }
            }
        }

        /// <summary>
        /// Null is ignored, which lets OnDispose clear Location without touching the last shown
        /// position or cells.
        /// </summary>
        private void SetValues()
        {
            if (Location != null)
            {
                X = location.XPosition;
                Y = location.YPosition;
                Angle = location.Angle;
                SubLocationScale = location.SubLocationScale;
                // Called explicitly because the setters above skip their own recalculation when
                // the angle and scale are unchanged.
                CalculateCellLocations();
            }
        }

        public FixtureHandle Handle
        {
            get { return fixtureHandle; }
            set
            {
                if (fixtureHandle != value)
                {
                    // The old handle is unhooked first so it no longer pushes selection changes
                    // into this view model once replaced or cleared.
                    if (fixtureHandle != null)
                        fixtureHandle.SelectedChanged -= fixtureHandle_SelectedChanged;
                    fixtureHandle = value;
                    if (fixtureHandle != null)
                        fixtureHandle.SelectedChanged += fixtureHandle_SelectedChanged;
                    // Cells are rebuilt before selection is read, so a null handle trims and
                    // disposes every cell.
                    UpdateCells();
                    UpdateSelected();
                }
            }
        }

        public FixtureController Fixtures { get; set; }

        private float subLocationScale = 1.0f;

        /// <summary>
        /// Reuses CellViewModel instances by index and disposes any surplus, so bindings keep the
        /// same objects when the cell count stays the same.
        /// </summary>
        private void UpdateCells()
        {
            int i = 0;
            if (Handle != null)
            {
                var info = Handle.Info;
                var finfo = info == null ? null : info.FixtureInfo;
                if (finfo != null)
                {
                    if (finfo.Cells.Count > 0)
                    {
                        int topId = 0;
                        int bottomId = 0;
                        // Top and bottom are only worked out for more than two cells; with two or
                        // fewer both ids stay 0.
                        if (finfo.Cells.Count > 2)
                        {
                            var locs = finfo.Cells.Values.Select(cell => new AcwFixtureLocation(cell.Id, cell.XPosition, cell.YPosition)).ToList();
                            // After sorting with XandYYComparer, the first entry gives the top
                            // cell and the last gives the bottom cell.
                            locs.Sort(AcwFixtureLocation.XandYYComparer.Instance);
                            topId = locs.First().Id;
                            bottomId = locs.Last().Id;
                        }
                        foreach (var cell in finfo.Cells.Values)
                        {
                            var newLocation = new AcwFixtureLocation(cell.Id, cell.XPosition, cell.YPosition) { Angle = cell.Angle };
                            // Positions are scaled here, so a cell at (2, 1) with SubLocationScale
                            // 0.5 is placed at (1, 0.5).
                            newLocation.XPosition *= SubLocationScale;
                            newLocation.YPosition *= SubLocationScale;
                            if (i >= Cells.Count)
                            {
                                Cells.Add(new CellViewModel());
                                Cells[i].PropertyChanged += FixtureViewModel_PropertyChanged;
                            }
                            Cells[i].Location = newLocation;
                            // Each cell gets its own handle from Fixtures, which must already be
                            // set or this throws.
                            Cells[i].Handle = Fixtures.GetFixtureHandle(cell.Id);
                        
                            Cells[i].IsTopCell = cell.Id == topId;
                            Cells[i].IsBottomCell = cell.Id == bottomId;    

                            i++;
                        }
                    }
                    else
                    {
                        // A fixture without cells still gets one cell at the origin, driven by the
                        // fixture's own handle so it can still be drawn and selected.
                        if (i >= Cells.Count)
                        {
                            Cells.Add(new CellViewModel());
                        }
                        var cellViewModel = Cells[i];
                        cellViewModel.Location = new AcwFixtureLocation() { XPosition = 0, YPosition = 0 };
                        cellViewModel.RotatedLocation = cellViewModel.Location;
                        cellViewModel.Handle = Handle;
                        cellViewModel.IsTopCell = false;
                        cellViewModel.IsBottomCell = false;
                        i++;
                    }
                }
            }

            // Removes from the end so the indices of the cells that are kept stay valid.
            while (Cells.Count > i)
            {
                Cells[Cells.Count - 1].PropertyChanged -= FixtureViewModel_PropertyChanged;
                Cells[Cells.Count - 1].Dispose();
                Cells.RemoveAt(Cells.Count - 1);
            }
            CalculateCellLocations();
            OnPropertyChanged("Cells");
        }

        /// <summary>
        /// Relays a cell's change as "Cells.&lt;name&gt;" on the owning dispatcher thread, so a
        /// cell "Selected" change is raised here as "Cells.Selected".
        /// </summary>
        private void FixtureViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnCellPropertyChanged(e);
                return;
            }
            // BeginInvoke queues the call and returns at once, so the relayed notification runs
            // later than the change that caused it.
            Dispatcher.BeginInvoke(new PropertyChangeHandler(OnCellPropertyChanged), e);

        }

        private delegate void PropertyChangeHandler(System.ComponentModel.PropertyChangedEventArgs e);

        private void OnCellPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Cells." + e.PropertyName);
        }

        void fixtureHandle_SelectedChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateSelected();
                return;
            }
            Dispatcher.BeginInvoke(new VoidHandler(UpdateSelected));

        }

        private void UpdateSelected()
        {
            if (Handle != null)
            {
                Selected = Handle.Selected;
                PreviewSelect = Handle.PreviewSelected;
            }
        }

        public double X
        {
            get { return x; }
            set
            {
                if (x != value)
                {
                    x = value;
                    OnPropertyChanged("X");
                }
            }
        }
        public double Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        public double Angle
        {
            get { return angle; }
            set
            {
                if (angle != value)
                {
                    angle = value;
                    // Cell positions are re-derived before Angle is announced, so listeners see
                    // updated cells.
                    CalculateCellLocations();
                    OnPropertyChanged("Angle");
                }
            }
        }

        public float SubLocationScale
        {
            get { return subLocationScale; }
            set
            {
                if (subLocationScale != value)
                {
                    subLocationScale = value;
                    // A scale change rebuilds every cell, because both the cell locations and the
                    // sub-locations are multiplied by it.
                    UpdateCells();
                }
            }
        }

        /// <summary>
        /// Cells whose fixture id has no entry in SubLocations keep their previous RotatedLocation.
        /// </summary>
        private void CalculateCellLocations()
        {
            if (Location != null && Location.SubLocations != null)
            {
                foreach (var cell in Cells)
                {
                    if (cell != null && cell.Handle != null)
                    {
                        AcwFixtureLocation subLoc = null;
                        if (Location.SubLocations.TryGetValue(cell.Handle.FixtureId, out subLoc))
                        {
                            var newLocation = new AcwFixtureLocation(subLoc);
                            newLocation.XPosition *= SubLocationScale;
                            // The copy is scaled rather than the stored sub-location, so repeated
                            // calls never compound: (4, 2) at scale 0.5 always gives (2, 1).
                            newLocation.YPosition *= SubLocationScale;

                            cell.RotatedLocation = newLocation;
                        }
                    }
                }
            }
        }

        List<CellViewModel> cells = new List<CellViewModel>();

        public List<CellViewModel> Cells
        {
            get { return cells; }
            set
            {
                if (cells != value)
                {
                    cells = value;
                    OnPropertyChanged("Cells");
                }
            }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }



        public PreviewState PreviewSelect
        {
            get { return previewSelectState; }
            set
            {
                if (previewSelectState != value)
                {
                    previewSelectState = value;
                    OnPropertyChanged("PreviewSelect");
                }
            }
        }



        public Point DragOffset
        {
            get { return dragOffset; }
            set
            {
                if (dragOffset != value)
                {
                    dragOffset = value;
                    OnPropertyChanged("DragOffset");
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing Handle unhooks the selection event and disposes every cell through
            // UpdateCells.
            Handle = null;
            Location = null;
        }

        /// <summary>
        /// Moves the fixture and then raises OrderChanged, which GridViewModel relays with this
        /// model as sender.
        /// </summary>
        internal void SetOrder(double x, double y)
        {
            X = x;
            Y = y;
            OnOrderChanged();

        }

        public event EventHandler OrderChanged;
        public void OnOrderChanged()
        {
            if (OrderChanged != null)
            {
                OrderChanged(this, EventArgs.Empty);
            }
        }
    }
}
