using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Wrapper around a generic entity. TitanId, Legend, IconId, Halo and UserNumber give direct
    /// access beside the wrapped Data.
    /// </summary>
    public interface IAcwGenericEntityWrapper
    {
        /// <summary>
        /// The data that this object represents
        /// </summary>
        AcwGenericEntity Data { get; set; }

        /// <summary>
        /// Record TitanID of this entity, for easy access.
        /// </summary>
        int TitanId { get; set; }

        /// <summary>
        /// The Legend (display text) of the entity, for easy access.
        /// </summary>
        string Legend { get; set; } 

        /// <summary>
        /// The Icon ID for this entity, for easy access.
        /// </summary>
        int IconId { get; set; }

        /// <summary>
        /// The fixture primary colour for this gdtf entity
        /// </summary>
        AcwColour Halo { get; set; }

        /// <summary>
        /// The user number for this wrapper.
        /// </summary>
        AcwUserNumber UserNumber { get; set; }

        /// <summary>
        /// Loads an ACW property into the object.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void LoadProperty(string key, object value);
    }
}
