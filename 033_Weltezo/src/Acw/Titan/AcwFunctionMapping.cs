/*
 * Normal-type function mapping. For the source and the destination it records a range minimum and
 * maximum, a flag for whether a range applies, and an inversion flag; it also records a source
 * name. Every property passes straight through to a backing field. Nothing here validates one
 * value against another or links the source side to the destination side.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Basic function level mapping.
/// 
/// Source (function, range min/max, inverted, has range )
/// Dest (function, range min/max, inverted, has range )
/// 
/// </summary>
[DataContract]
public class AcwFunctionMapping : AcwFunctionMappingBase
{
    private string  sourceName      = string.Empty;
    /// <summary>
    /// All four bounds start at -1, and the HasRange flags start at false. The flags are stored
    /// separately from the bounds, so setting a bound does not change its flag.
    /// </summary>
    private float   sourceRangeMin  = -1.0f;
    private float   sourceRangeMax  = -1.0f;
    private bool    sourceHasRange;
    private bool    sourceInverted;
    private float   destRangeMin = -1.0f;
    private float   destRangeMax = -1.0f;
    private bool    destHasRange;
    private bool 	destInverted;


    public AcwFunctionMapping()
    {
        // The constructor sets the mapping type, but the base property can still be changed
        // afterwards.
        MappingType = AcwExchangeMappingType.NormalMappingType;
    }


	[DataMember]
    public string SourceName
    {
        get { return sourceName; }
        // A null name is stored as given; the empty string only comes from the field initializer.
        set { sourceName = value; }
    }
	[DataMember]
    public float SourceRangeMin
    {
        get { return sourceRangeMin; }
        set { sourceRangeMin = value; }
    }
	[DataMember]
    public float SourceRangeMax
    {
        get { return sourceRangeMax; }
        set { sourceRangeMax = value; }
    }
	[DataMember]
    public bool SourceHasRange
    {
        get { return sourceHasRange; }
        set { sourceHasRange = value; }
    }
	[DataMember]
    public bool SourceInverted
    {
        get { return sourceInverted; }
        set { sourceInverted = value; }
    }



	[DataMember]
    public float DestRangeMin
    {
        get { return destRangeMin; }
        set { destRangeMin = value; }
    }
	[DataMember]
    public float DestRangeMax
    {
        get { return destRangeMax; }
        set { destRangeMax = value; }
    }
	[DataMember]
    public bool DestHasRange
    {
        get { return destHasRange; }
        set { destHasRange = value; }
    }
	[DataMember]
    public bool DestInverted
    {
        get { return destInverted; }
        set { destInverted = value; }
    }
}
