/*
 * Data contract for a new-show request. WipeOptions holds the show parts it covers, NewShowType
 * holds the kind of new show, and Show holds the show information. WipeOptions uses an explicit
 * backing field while the other two are auto-properties, but all three serialize the same way.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Acw.Titan.Show
{
    [DataContract]
    public class NewShowInformation : IExtensibleDataObject
    {
        AcwShowParts wipeOptions;

        [DataMember]
        public AcwShowParts WipeOptions
        {
            get { return wipeOptions; } 
            set { wipeOptions = value; } 
        }

        [DataMember]
        public AcwNewShowType NewShowType
        {
            get;
            set;
        }

        [DataMember]
        public AcwShowInformation Show 
        { 
            get; set; 
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
