using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A server that backs up the show of another: its server information plus when it last
    /// took a full copy of that show.
    /// </summary>
    [DataContract]
    public class AcwTitanNetBackupServerInformation : AcwTitanNetServerInformation
    {
        [DataMember]
        public DateTime LastFullSyncTime { get; set; }
    }
}
