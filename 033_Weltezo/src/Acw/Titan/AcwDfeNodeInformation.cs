/*
 * A serialisable snapshot of a processing node: its load, owner, claim state and slot count, plus
 * how many media outputs and surfaces it has, which outputs are reserved, and whether NDI previews
 * are automatic. Instances can be built empty, from generic device information, or as a copy of
 * another node.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Information about a specific AcwDfeNode.
    /// </summary>
    [DataContract]
    public class AcwDfeNodeInformation : AcwTitanNetDeviceInformation
    {
        #region Public Constructors

        public AcwDfeNodeInformation()
        {
        }

        /// <summary>
        /// Only the inherited device fields come from source; every node-specific property keeps
        /// its default, and ReservedMediaOutputs stays an empty list.
        /// </summary>
        public AcwDfeNodeInformation(AcwTitanNetDeviceInformation source)
            : base(source)
        {
        }

        /// <summary>
        /// Copies every node property after the base copy; a null source returns early with node
        /// fields at defaults.
        /// </summary>
        public AcwDfeNodeInformation(AcwDfeNodeInformation source)
            : base(source)
        {
            if (source == null)
                return;

            this.IsClaimed = source.IsClaimed;
            this.Owner = source.Owner;
            this.ProcessingSlots = source.ProcessingSlots;

            this.Utilisation = source.Utilisation;

            this.MediaOutputCount = source.MediaOutputCount;
            // This assigns the list reference rather than cloning it, so both objects share one
            // List and a change made through either shows in the other.
            this.ReservedMediaOutputs = source.ReservedMediaOutputs;

            this.SurfaceCount = source.SurfaceCount;
            this.AutoNdiPreviews = source.AutoNdiPreviews;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public float Utilisation { get; set; }

        [DataMember]
        public string Owner { get; set; }

        [DataMember]
        public bool IsClaimed { get; set; }

        [DataMember]
        public int ProcessingSlots { get; set; }

        [DataMember]
        public int MediaOutputCount { get; set; }

        #endregion

        /// <summary>
        /// A constructed node starts with an empty list; the setter accepts any list, null
        /// included, and replaces it wholesale.
        /// </summary>
        private List<int> reservedMediaOutputs = new List<int>();

        [DataMember]
        public List<int> ReservedMediaOutputs
        {
            get { return reservedMediaOutputs; }
            set { reservedMediaOutputs = value; }
        }

        [DataMember]
        public int SurfaceCount { get; set; }

        [DataMember]
        public bool AutoNdiPreviews { get; set; }
    }
}
