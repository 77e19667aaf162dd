using System.IO;
using System.ServiceModel;

using Weltezo.Acw.Titan.Show;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Everything except the file data travels in headers, because a streamed body can carry only
    /// the Stream member.
    /// </summary>
    [MessageContract]
    public class LoadShowFileRequest
    {
        [MessageHeader]
        public AcwShowParts Parts;

        [MessageHeader]
        public AcwTitanShowFileType LoadType;

        /// <summary>
        /// Client Id for the view requesting the show file load.
        /// </summary>
        [MessageHeader]
        public AcwClientId ClientId;

        [MessageBodyMember( Order = 1 )]
        public Stream FileContents;
    }
}
