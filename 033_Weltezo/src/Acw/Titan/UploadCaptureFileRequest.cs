/*
 * Streamed upload message: a transaction token in the header and the file contents as the single
 * body member.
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
        
        [MessageBodyMember( Order = 1 )]
        public Stream FileContents;
    }
}
