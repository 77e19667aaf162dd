/*
 * Message contract streaming a capture file as the body, with a transaction token header.
 */
using System.IO;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    [MessageContract]
    public class UploadCaptureFileRequest
    {
        [MessageHeader]
        public AcwTransactionToken Token;

        [MessageBodyMember]
        public Stream FileContents;
    }
}
