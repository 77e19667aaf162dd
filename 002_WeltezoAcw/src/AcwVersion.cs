/*
 * Data contract carrying a package identifier, its version and notes for exchange over WCF service
 * calls.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Weltezo.Acw
{
    [DataContract]
    public class AcwVersion
    {
        [DataMember]
        public string PackageId { get; set; }
        [DataMember]
        public Version Version { get; set; }
        [DataMember]
        public string Notes { get; set; }
    }
}
