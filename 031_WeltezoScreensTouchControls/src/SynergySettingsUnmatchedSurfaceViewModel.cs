/*
 * Presents a surface described by AiSurfaceInformation that has no Titan surface handle. Assigning
 * a different Info object re-runs OnInfoUpdated, which copies the index, name, layer count, item
 * type and connected outputs into bindable properties. The colour is set only through
 * UpdateColour.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Weltezo.Acw.Ai;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class SynergySettingsUnmatchedSurfaceViewModel : SynergySettingsSurfaceViewModelBase
    {
        /// <summary>
        /// A grey with an alpha of 179 out of 255, so the colour is partly transparent.
        /// </summary>
        private readonly Color DefaultUnmatchedSurfaceColour = Color.FromArgb(179, 128, 128, 128);

        private AiSurfaceInformation info;
        /// <summary>
        /// Both counters start at -1 until an Info object has been applied.
        /// </summary>
        private int surfaceIndex = -1;
        private int layerCount = -1;

        public int SurfaceIndex
        {
            get => surfaceIndex;
            set
            {
                if (surfaceIndex != value)
                {
                    surfaceIndex = value;
                    OnPropertyChanged(nameof(SurfaceIndex));
                }
            }
        }

        public int LayerCount
        {
            get => layerCount;
            set
            {
                if (layerCount != value)
                {
                    layerCount = value;
                    OnPropertyChanged(nameof(LayerCount));
                }
            }
        }

        protected override void OnDispose()
        {
            // Clearing Info goes through the setter, which calls OnInfoUpdated; with a null Info
            // that call leaves every property unchanged.
            Info = null;
            base.OnDispose();
        }

        public AiSurfaceInformation Info
        {
            get => info;
            set
            {
                // A reference comparison, so assigning the same object again does not refresh the
                // properties.
                if (info != value)
                {
                    info = value;

                    OnInfoUpdated();
                }
            }
        }

        protected override void OnInfoUpdated()
        {
            if (Info != null)
            {
                SurfaceIndex = Info.SurfaceIndex;

                var name = Info.Name;

                // An unnamed surface is labelled by its index, so index 3 becomes "Fixture 3".
                if (string.IsNullOrEmpty(name))
                {
                    name = $"Fixture {SurfaceIndex}";
                }

                Name = name;
                LayerCount = Info.Layers.Count;
                ItemType = Info.SurfaceType.ToTitanSurfaceItemType();

                if (Info.ConnectedOutputs.Count == 0)
                {
                    OutputAssignmentDisplay = string.Empty;
                }
                else
                {
                    // Connected outputs are shown one-based, so outputs {1, 4} display as "(2,
                    // 5)".
                    OutputAssignmentDisplay = $"({string.Join(", ", Info.ConnectedOutputs.Select(i => i + 1))})";
                }
            }
        }

        /// <summary>
        /// The body is empty, so calling this on an unmatched surface changes nothing.
        /// </summary>
        public override void UpdateSelectionState()
        {
        }

        /// <summary>
        /// Passing true applies the translucent grey and passing false makes the surface fully
        /// transparent.
        /// </summary>
        public void UpdateColour(bool showUnmatched)
        {
            Colour = showUnmatched
                ? DefaultUnmatchedSurfaceColour
                : Colors.Transparent;
        }
    }
}
