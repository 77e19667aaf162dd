/*
 * Carries an EDID upload failure message as a serialisable data contract; it does not derive from
 * Exception.
 */
namespace Weltezo.Acw.UsbExpert.Edid
{
    using System.Runtime.Serialization;

    [DataContract]
    public class EdidUploadFailedException 
    {
        public EdidUploadFailedException(string message)
        {
            this.Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }

}
