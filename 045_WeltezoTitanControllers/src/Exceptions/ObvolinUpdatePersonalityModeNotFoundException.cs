using System.ServiceModel;

using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Thrown when we try to update a personality for a mode that no longer exists in the personality.
    /// </summary>
    public class ObvolinUpdatePersonalityModeNotFoundException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance to the specified exception message.
        /// </summary>
        /// <param name="message">The message.</param>
        public ObvolinUpdatePersonalityModeNotFoundException(string message, params object[] args)
            : base(string.Format(message, args))
        { }

        /// <summary>
        /// Initialises a new instance with the specified server exception.
        /// </summary>
        /// <param name="innerException">The server exception.</param>
        public ObvolinUpdatePersonalityModeNotFoundException(FaultException<TitanModeNotFoundException> innerException)
            : base(innerException.Message, innerException)
        {
            // The fault detail is copied field by field into Data, so handlers can read the
            // manufacturer, model and mode keys without the WCF fault type. A null Detail throws
            // here.
            this.Data["ManufacturerName"] = innerException.Detail.ManufacturerName;
            this.Data["ModeId"] = innerException.Detail.ModeId;
            this.Data["ModelId"] = innerException.Detail.ModelId;
            this.Data["ModelName"] = innerException.Detail.ModelName;
            this.Data["ModeName"] = innerException.Detail.ModeName;
        }
    }
}
