/*
 * Streamed upload message carrying the file name as a header and the contents as the only body
 * member.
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

        [MessageBodyMember( Order = 1 )]
        public Stream fileContents;
    }
}
