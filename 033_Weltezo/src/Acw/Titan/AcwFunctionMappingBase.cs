using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// 
/// Common functionality for Function mappings.
/// 
/// </summary>
[DataContract]
public class AcwFunctionMappingBase : IExtensibleDataObject
{
    /// <summary>
    /// Base for every function mapping. MappingType tells the subclasses apart once they have been
    /// deserialised.
    /// </summary>
    private AcwExchangeMappingType mappingType;
    private int sourceFunction;
    private int destFunction;
	private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;


// Methods.

	public AcwFunctionMappingBase()
    {
        // Zero is the starting value for both control ids, and HasSourceFunction can match zero
        // like any other id.
        SourceControl   = 0;
        DestControl     = 0;
    }

    /// <summary>
    /// gets and sets the MappingType property. 
    /// </summary>
	[DataMember]
    public AcwExchangeMappingType MappingType
    {
        get
        {
            return mappingType;
        }
        set
        {
            mappingType    = value;
        }
    }
    // SourceFunction
    /// <summary>
    /// gets and sets the SourceFunction property. 
    /// </summary>
	[DataMember]
    public int SourceFunction
    {
        get
        {
            return sourceFunction;
        }
        set
        {
            sourceFunction = value;
        }
    }
    // DestFunction
    /// <summary>
    /// gets and sets the DestFunction property. 
    /// </summary>
	[DataMember]
    public int DestFunction
    {
        get
        {
            return destFunction;
        }
        set
        {
            destFunction = value;
        }
    }

	[DataMember]
    public int SourceControl
    { get; set; }

	[DataMember]
    public int DestControl
    { get; set; }

    /// <summary>
    /// Both the control id and the function id must match, since a function id alone is not unique
    /// across controls.
    /// </summary>
    public bool HasSourceFunction(int controlId, int functionId)
    {
        return SourceControl == controlId && SourceFunction == functionId;
    }

	/// <summary>
	/// Keeps members that this contract does not know about, so a round trip does not lose them.
	/// </summary>
	public ExtensionDataObject ExtensionData { 
		get {
			return this.extensionDataField;
		}
		set {
			this.extensionDataField = value;
		}
	}
}
