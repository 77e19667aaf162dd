using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Derives from TitanNotFoundException and carries the missing swatch id. The parameterless
    /// constructor leaves SwatchId at 0 until it is set.
    /// </summary>
    [DataContract]
    public class TitanSwatchNotFoundException : TitanNotFoundException
    {
        int swatchId;

        public TitanSwatchNotFoundException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TitanSwatchNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="swatchId">The swatch ID that could not be found.</param>
        public TitanSwatchNotFoundException(string message, int swatchId) : base(message)
        {
            SwatchId = swatchId;
        }

        [DataMember]
        public int SwatchId
        {
            get { return swatchId; }
            set { swatchId = value; }
        }
    }
}
