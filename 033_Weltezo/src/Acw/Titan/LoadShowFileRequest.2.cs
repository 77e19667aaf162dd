/*
 * Message contract for loading a show file: parts, load type and client id go as headers, and the
 * file streams as the body.
 */
using System.IO;
using System.ServiceModel;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Acw.Titan
{
    [MessageContract]
    public class LoadShowFileRequest
    {
        [MessageHeader]
        public AcwShowParts Parts;

        [MessageHeader]
        public AcwTitanShowFileType LoadType;

        [MessageHeader]
        public AcwClientId ClientId;

        [MessageBodyMember]
        public Stream FileContents;
    }
}
