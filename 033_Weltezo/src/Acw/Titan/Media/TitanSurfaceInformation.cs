using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan.Media
{
    /// <summary>
    /// Surface settings sent as a data contract; the base type supplies the shared entity fields.
    /// </summary>
    [DataContract]
    public class TitanSurfaceInformation : AcwTitanEntityInformation
    {
        [DataMember]
        public TitanSurfaceType SurfaceType { get; set; }

        /// <summary>
        /// List order is kept as sent; null if the sender left the member out.
        /// </summary>
        [DataMember]
        public List<int> Layers { get; set; }
        
        [DataMember]
        public string AssignedServerDeviceId { get; set; }

        /// <summary>
        /// The outputs from a Pixel Mapper (e.g. Watchout) that the surface is rendering to.
        /// </summary>
        [DataMember]
        public List<int> AssignedOutputs { get; set; }

        /// <summary>
        /// The resolution of the virtual canvas being used within the server application (e.g. Watchout).
        /// </summary>
        [DataMember]
        public System.Drawing.Size CanvasResolution { get; set; }

        /// <summary>
        /// Toggles the use of proper layer-render ordering.
        /// If false, it may use AI file ordering.
        /// </summary>
        [DataMember]
        public bool LayerRenderOrder { get; set; }

        [DataMember]
        public bool IsFixturePositionOverlayActive { get; set; }
    }
}
