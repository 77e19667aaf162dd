using System.Runtime.Serialization;
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.IntensityMasters.Events
{
    /// <summary>
    /// Data describing an intensity master that has changed
    /// </summary>
    [DataContract]
    public class MasterChangedData : BranoliaEventData
    {
        /// <summary>
        /// Gets the TitanId of the intensity master
        /// </summary>
        [DataMember()]
        public int Id { get; protected set; }

        /// <summary>
        /// Gets the current level of the intensity master
        /// </summary>
        public float Level
        {
            // No storage of its own: it reads the base Value set by the constructor.
            get { return this.Value; }
        }

        /// <summary>
        /// Gets the master's current legend
        /// </summary>
        [DataMember()]
        public string Legend { get; set; }

        /// <summary>
        /// Gets the Id of the Titan client that initiated the change, or -1 if
        /// the change did not come from a Titan client.
        /// </summary>
        [DataMember()]
        public BranoliaClientId ClientId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Id of the intensity master</param>
        /// <param name="level">level of the intensity master</param>
        public MasterChangedData(int id, float level, string legend, BranoliaClientId clientId)
        {
            this.Id = id;
            this.Legend = legend;
            this.ClientId = clientId;

            // Set the value in the base class
            this.Value = level;
            // Must follow the Id assignment because BuildKey reads Id; moved earlier, every notice
            // would be keyed 0.
            this.Key = this.BuildKey();
        }

        /// <summary>
        /// Build a key for expiring upon subsequent generation of this event
        /// </summary>
        public override object BuildKey()
        {
            // The master id alone is the key; level, legend and client do not tell notices apart.
            return this.Id;
        }
    }
}
