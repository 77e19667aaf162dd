/*
 * Specific-range mapping that links one source level to one destination level on named functions.
 * Both ranges start at -1, both names start empty, and the mapping type is set at construction.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Function mappings specific to specific fixed pt in range.
/// </summary>
[DataContract]
public class AcwSpecificRangeFunctionMapping : AcwFunctionMappingBase
{
    public AcwSpecificRangeFunctionMapping()
    {
        MappingType     = AcwExchangeMappingType.SpecificRangeMappingType;
        DestRange       = -1.0f;
        SourceRange     = -1.0f;
        SourceName      = string.Empty;
        DestName        = string.Empty;
    }

	[DataMember]
    public float DestRange
    { get; set; }

	[DataMember]
    public string SourceName
    { get; set; }

	[DataMember]
    public float SourceRange
    { get; set; }

	[DataMember]
    public string DestName
    { get; set; }

}
