using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan.Users
{
    /// <summary>
    /// A console user; PropertySectionId names the show section that holds the user's settings.
    /// </summary>
    [DataContract]
    public class AcwUserInformation : AcwTitanEntityInformation
    {
        [DataMember]
        public string PropertySectionId { get; set; }
    }
}
