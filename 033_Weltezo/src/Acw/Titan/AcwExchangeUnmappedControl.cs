/*
 * Serializable record for a control that has no mapping. It holds the control's data and its
 * function mappings. The constructor sets the matching type to Unmapped and creates an empty
 * control and an empty function list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
[DataContract]
public class AcwExchangeUnmappedControl : IExtensibleDataObject
{
    private AcwMatchingType matchingType;
	/// <summary>
	/// Stores data members this contract does not know about, so a round trip keeps them. It is
	/// exposed through ExtensionData for the serializer.
	/// </summary>
	private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;

	public AcwExchangeUnmappedControl()
    {
        this.MatchingType   = AcwMatchingType.Unmapped;
        this.Control        = new AcwExchangeControlData();
        Functions     = new List<AcwFunctionMappingBase>();
    }
    /// <summary>
    /// gets and sets the MatchingType property. 
    /// </summary>
	[DataMember]
    public AcwMatchingType MatchingType
    {
        get
        {
            return matchingType;
        }
        set
        {
            matchingType    = value;
        }
    }

	[DataMember]
    public AcwExchangeControlData Control
    { get; set; }

	[DataMember]
    public List<AcwFunctionMappingBase> Functions
    { get; set; }

	public ExtensionDataObject ExtensionData { 
		get {
			return this.extensionDataField;
		}
		set {
			this.extensionDataField = value;
		}
	}
}
