using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Class that models the responsibilities of SetList information.
    /// </summary>
    [DataContractAttribute()]
    public class AcwSetListInformation : AcwTitanEntityInformation , IExtensibleDataObject
    {
        /// <summary>
        /// Deserialization skips this constructor, so either list is null when a payload omits it.
        /// </summary>
        public AcwSetListInformation()
        {
            TrackList = new List<int> ();
            Macros = new List<int>();
        }

        /// <summary>
        /// This is not a data member; it reads and writes Legend and holds no value of its own.
        /// </summary>
        public string Name
        {
            get => base.Legend;
            set => base.Legend = value;
        }

        /// <summary>
        /// Represents the internal list of SetList tracks.
        /// </summary>
        [DataMemberAttribute()]
        public List<int> TrackList { get; set; }

        /// <summary>
        /// Represents the list of macro Ids.
        /// </summary>
        [DataMemberAttribute()]
        public List<int> Macros { get; set; }
    }
}
