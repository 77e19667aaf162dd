using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PhysicalInformation.Events
{
    /// <summary>
    /// Data describing a Physical element (track, dimmer, etc.) that has changed.
    /// This can provide information on what about the element changed, such as
    /// it's level or it's active flag
    /// </summary>
    [DataContract]
    public class PhysicalChangedData : AcwEventData
    {

        /// <summary>
        /// Default constructor needed for DataContract when
        /// serializing this class 
        /// </summary>
        public PhysicalChangedData()
        {
        }

        /// <summary>
        /// Constructor that allows setting the values for this object
        /// </summary>
        /// <param name="elementId">the Id within Titan of the element (physical dimmer) that changed</param>
        /// <param name="elementType">the type of element that changed (dimmer)</param>
        /// <param name="clientId">the client Id of a Titan client that initiated the change, or -1 if
        /// the change did not come from a Titan client.</param>
        public PhysicalChangedData(int elementId, string elementType, AcwClientId clientId)
        {
            // PropertyId is left null here, so unless a caller sets it, this notice is keyed as
            // not being tied to one property.
            this.Id = elementId;
            this.Type = elementType;
            this.ClientId = clientId;
        }

        /// <summary>
        /// Build a key for expiring upon subsequent generation of this event
        /// </summary>
        public override object BuildKey()
        {
            // Notices with equal Id, Type and PropertyId share a key, so a newer one for the same
            // element property expires the older. Null PropertyId values compare equal, so
            // property-less notices for one element share a key too.
            return new Tuple<int, string, string>(this.Id, this.Type, this.PropertyId);
        }

        /// <summary>
        /// Id of the physical element within Titan, such as a Dimmer number
        /// </summary>
        [DataMember()]
        public int Id { get; set; }

        /// <summary>
        /// Type name of the physical element (i.e. TitanPhysicalTrack, TitanPhysicalDimmer)
        /// </summary>
        [DataMember()]
        public string Type { get; set; }

        /// <summary>
        /// Returns the property name of the physical element that changed, or
        /// null if this event is not property specific.
        /// </summary>
        [DataMember()]
        public string PropertyId { get; set; }

        /// <summary>
        /// Gets the Id of the Titan client that initiated the change, or -1 if
        /// the change did not come from a Titan client.
        /// </summary>
        [DataMember()]
        public AcwClientId ClientId { get; set; }

    }
}
