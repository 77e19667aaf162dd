/*
 * Message contract streaming file contents as the body, with the file name as a header.
 */
using System.IO;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    [MessageContract]
    public class UploadFileRequest
    {
        [MessageHeader]
        public string fileName;

        [MessageBodyMember]
        public Stream fileContents;
    }
}
