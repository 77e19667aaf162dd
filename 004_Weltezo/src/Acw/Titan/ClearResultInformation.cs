/*
 * Reports the result of a clear: which fixtures were left empty and whether any data was removed.
 * The setters are private, so values come only from the constructor; a default instance has null
 * EmptyFixtures and false ClearedAnyData.
 */
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public struct ClearResultInformation
    {
        public ClearResultInformation(IEnumerable<int> emptyFixtures, bool clearedAnyData)
        {
            EmptyFixtures = emptyFixtures;
            ClearedAnyData = clearedAnyData;
        }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> EmptyFixtures { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public bool ClearedAnyData { get; private set; }
    }
}
