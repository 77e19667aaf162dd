/*
 * Presents a Titan surface in the settings view by copying its state info into bindable properties
 * whenever OnInfoUpdated runs: identity, colour, name, item type, canvas resolution, layer render
 * order, layer view models and output assignment text. Each setter raises a change notification
 * only when the new value differs, so a refresh with unchanged data sends no notifications. Layer
 * view models are held in Layers, matched to the info's layer handles through SyncModels, and
 * disposed along with this view model.
 */
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsSurfaceViewModel : SynergySettingsSurfaceViewModelBase
    {
        /// <summary>
        /// Stays empty until the first update that finds non-null surface info.
        /// </summary>
        private string canvasResolutionString = string.Empty;
        private TitanSurfaceDefaultResolutions resolutionType;
        public TitanSurfaceDefaultResolutions ResolutionType
        {
            get => resolutionType;
            set
            {
                if (resolutionType != value)
                {
                    resolutionType = value;
                    OnPropertyChanged(nameof(ResolutionType));
                }
            }
        }

        private int canvasResolutionWidth;
        public int CanvasResolutionWidth
        {
            get => canvasResolutionWidth;
            set
            {
                if (canvasResolutionWidth != value)
                {
                    canvasResolutionWidth = value;
                    OnPropertyChanged(nameof(CanvasResolutionWidth));
                }
            }
        }

        private int canvasResolutionHeight;
        public int CanvasResolutionHeight
        {
            get => canvasResolutionHeight;
            set
            {
                if (canvasResolutionHeight != value)
                {
                    canvasResolutionHeight = value;
                    OnPropertyChanged(nameof(CanvasResolutionHeight));
                }
            }
        }

        public string CanvasResolutionString
        {
            get => canvasResolutionString;
            set
            {
                if (canvasResolutionString != value)
                {
                    canvasResolutionString = value;
                    OnPropertyChanged(nameof(CanvasResolutionString));
                }
            }
        }

        private bool layerRenderOrder = true;
        public bool LayerRenderOrder
        {
            get => layerRenderOrder;
            set
            {
                if (layerRenderOrder != value)
                {
                    layerRenderOrder = value;
                    OnPropertyChanged(nameof(LayerRenderOrder));
                }
            }
        }

        /// <summary>
        /// This view model owns the layer view models in this collection; OnDispose disposes and
        /// clears them.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SynergySettingsSurfaceLayerViewModel> layers
            = new System.Collections.ObjectModel.ObservableCollection<SynergySettingsSurfaceLayerViewModel>();
        public System.Collections.ObjectModel.ObservableCollection<SynergySettingsSurfaceLayerViewModel> Layers
        {
            get => layers;
            set
            {
                if (layers != value)
                {
                    layers = value;
                    OnPropertyChanged(nameof(Layers));
                }
            }
        }

        protected override void OnDispose()
        {
            // The layer view models are disposed before the base cleanup runs.
            Layers.DisposeAndClear();
            base.OnDispose();
        }

        /// <summary>
        /// The as cast yields null when ItemHandle is unset or is another kind of handle, and
        /// SurfaceInfo then becomes null through the null-conditional access.
        /// </summary>
        public TitanSurfaceHandle SurfaceHandle => ItemHandle as TitanSurfaceHandle;

        public TitanSurfaceStateInfo SurfaceInfo => SurfaceHandle?.Info;

        protected override void OnInfoUpdated()
        {
            // With no surface info, every copied property keeps its previous value, but the
            // selection state is still refreshed below.
            if (SurfaceInfo != null)
            {
                Id = SurfaceInfo.TitanId;
                Colour = SurfaceHandle.GetHaloColour(HandleHaloView.Auto).ToWpfColour();
                Name = SurfaceHandle.Description;
                ItemType = SurfaceInfo.ItemType;

                ResolutionType = SurfaceInfo.CanvasResolution.GetDefaultSurfaceResolution();
                CanvasResolutionWidth = SurfaceInfo.CanvasResolution.Width;
                CanvasResolutionHeight = SurfaceInfo.CanvasResolution.Height;
                // Built from the properties just set, so it always matches them; a width of 1920
                // and a height of 1080 give "1920x1080".
                CanvasResolutionString = $"{CanvasResolutionWidth}x{CanvasResolutionHeight}";

                LayerRenderOrder = SurfaceInfo.LayerRenderOrder;

                // For each pair that SyncModels supplies, the callback points the layer view model
                // at its layer handle.
                Layers.SyncModels(SurfaceInfo.Layers, (layerHandle, layerModel) =>
                {
                    layerModel.ItemHandle = layerHandle;
                });
                
                // Short-circuit evaluation stops Item2 from being read when Assignment is null; a
                // null or empty assignment clears the display text.
                if ((SurfaceInfo.Assignment == null) || (SurfaceInfo.Assignment.Item2.Count == 0))
                {
                    OutputAssignmentDisplay = string.Empty;
                }
                else
                {
                    // Output indices are stored zero-based and shown one-based, so outputs {0, 2}
                    // display as "(1, 3)".
                    OutputAssignmentDisplay = $"({string.Join(", ", SurfaceInfo.Assignment.Item2.Select(i => i + 1))})";
                }
            }

            // Runs on every update, even when the surface info is null.
            UpdateSelectionState();
        }
    }
}
