using System;
using System.Collections.Generic;
using System.Drawing;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State for a media surface, filled from the server's TitanSurfaceInformation by the surface
    /// controller. A TitanId of 0 marks an item that has not been filled yet.
    /// </summary>
    public class TitanSurfaceStateInfo : StateInfo
    {
        private readonly List<FixtureHandle> layers = new List<FixtureHandle>();

        public int TitanId { get; set; }

        public string Name { get; set; }

        public TitanSurfaceItemType ItemType { get; set; }

        public AcwUserNumber UserNumber { get; set; }

        public AcwColour Halo { get; set; }

        public Size CanvasResolution { get; set; }

        public bool LayerRenderOrder { get; set; }

        public bool IsFixturePositionOverlayActive { get; set; }

        /// <summary>
        /// The server device the surface is assigned to and its outputs; null when it is not
        /// assigned.
        /// </summary>
        public Tuple<string, List<int>> Assignment { get; set; }

        /// <summary>
        /// The handles of the surface's layers (layers are fixtures), in the server's order.
        /// </summary>
        public List<FixtureHandle> Layers
        {
            get { return layers; }
        }
    }
}
