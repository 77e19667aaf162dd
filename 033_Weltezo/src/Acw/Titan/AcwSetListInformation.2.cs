using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Setlist Infomration
    /// </summary>
    [DataContract]
    public class AcwSetListInformation : AcwTitanEntityInformation, IExtensibleDataObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcwSetListInformation"/> class.
        /// </summary>
        public AcwSetListInformation()
        {
            // Both lists start empty so a new set list can have entries added without a null
            // check.
            TrackList = new List<int>();
            Macros = new List<int>();
        }

        /// <value>
        /// The name of the setlist
        /// </value>
        public string Name
        {
            get
            {
               return Legend;
            }
            set
            {
                Legend = value;
            }
        }

        /// <value>
        /// The list of track ids for this setlist.
        /// </value>
        [DataMember]
        public List<int> TrackList { get; set; }

        /// <value>
        /// The list of macros ids to run in this setlist
        /// </value>
        [DataMember]
        public List<int> Macros { get; set; }
    }
}
