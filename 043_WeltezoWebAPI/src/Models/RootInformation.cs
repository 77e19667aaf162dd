using System;
using System.Runtime.Serialization;

namespace Weltezo.WebAPI.Models
{
    /// <summary>
    /// The answer to the service root: links to the resources the Web API offers.
    /// </summary>
    [DataContract]
    public class RootInformation
    {
        [DataMember(Name = "handles")]
        public Uri Handles { get; set; }
    }
}
