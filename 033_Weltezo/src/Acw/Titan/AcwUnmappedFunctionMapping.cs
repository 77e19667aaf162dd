using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// 
/// Source Unmapped for copy - which needs to be run through command list,
/// 
/// Linked function copy (2/3/4 functions of a key pad) will other link to the
/// same unmapped function. 
/// 
/// </summary>
[DataContract]
public class AcwUnmappedFunctionMapping : AcwFunctionMappingBase
{
    /// <summary>
    /// -1 marks a range that has not been set. ConditionName has no starting value and may be null.
    /// </summary>
    private string  name		= string.Empty;
    private float   rangeMin	= -1.0f;
    private float   rangeMax	= -1.0f;
    private bool 	invert;


    /// <summary>
    /// Tagged NoMappingType, which marks a function that has no destination.
    /// </summary>
    public AcwUnmappedFunctionMapping()
    {
        MappingType = AcwExchangeMappingType.NoMappingType;
    }


	[DataMember]
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

	[DataMember]
    public string ConditionName
    { get; set; }

	[DataMember]
    public float RangeMin
    {
        get { return rangeMin; }
        set { rangeMin = value; }
    }

	[DataMember]
    public float RangeMax
    {
        get { return rangeMax; }
        set { rangeMax = value; }
    }

	[DataMember]
    public bool Invert
    {
        get { return invert; }
        set { invert = value; }
    }
}
