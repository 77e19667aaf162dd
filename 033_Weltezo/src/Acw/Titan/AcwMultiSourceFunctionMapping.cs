/*
 * Multi-source mapping that ties a fixed point, given as a set of source control levels, to a
 * single destination level. DestRange starts at -1.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Specific multiple source mapping.
/// </summary>
[DataContract]
public class AcwMultiSourceFunctionMapping : AcwFunctionMappingBase
{
    public AcwMultiSourceFunctionMapping()
    {
        MappingType     = AcwExchangeMappingType.MultiSourceMappingType;
        DestRange       = -1.0f;
    }

	[DataMember]
    public float DestRange
    { get; set; }

	[DataMember]
    public AcwExchangeMultiControlLevelKey SourceValues
    { get; set; }

}
