/*
 * Family of serializable user-edit records. Each one carries an edit type and identifies its
 * target: a control pair, a function pair, a fixed point, a range or a single level. Every
 * subclass constructor passes the edit type up the chain and sets its own fields, so each record
 * is filled in on creation. The properties remain settable for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Summary description for AcwUserMappingBase.
/// </summary>
[DataContract]
public class AcwUserMappingBase : IExtensibleDataObject
{
	/// <summary>
	/// Holds data members this contract does not know about, so a round trip keeps them. Subclasses
	/// inherit this.
	/// </summary>
	private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;

	public AcwUserMappingBase( AcwUserMappingEditType mapType )
    {
        EditType    = mapType;
    }

	[DataMember]
    public AcwUserMappingEditType EditType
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

/// <summary>
/// Identifies an edit between a source control and a destination control. The function-level edits
/// below build on it.
/// </summary>
[DataContract]
public class AcwUserMappingControlEdit : AcwUserMappingBase
{
    public AcwUserMappingControlEdit(AcwUserMappingEditType mapType, int srcControl, int destControl) : base(mapType)
    {
        SourceControl       = srcControl;
        DestinationControl  = destControl;
    }

	[DataMember]
    public int SourceControl
    { get; set; }

	[DataMember]
    public int DestinationControl
    { get; set; }
}

/// <summary>
/// Narrows a control edit to one source function and one destination function.
/// </summary>
[DataContract]
public class AcwUserMappingFunctionEdit : AcwUserMappingControlEdit
{
    public AcwUserMappingFunctionEdit(AcwUserMappingEditType mapType, int srcControl, int destControl, int srcFunc, int destFunc) : base(mapType, srcControl, destControl)
    {
        SourceFunction      = srcFunc;
        DestinationFunction = destFunc;
    }

	[DataMember]
    public int SourceFunction
    { get; set; }

	[DataMember]
    public int DestinationFunction
    { get; set; }
}


/// <summary>
/// Edits what a fixed point maps to. Key is the set of source control levels, which the key itself
/// orders by control id. The destination is a single control and function.
/// </summary>
[DataContract]
public class AcwUserMappingFixedPointEdit : AcwUserMappingBase
{
    public AcwUserMappingFixedPointEdit(AcwUserMappingEditType mapType, AcwExchangeMultiControlLevelKey sourceLevels, int destControl, int destFunc) : base(mapType)
    {
        DestinationControl  = destControl;
        DestinationFunction = destFunc;
        Key                 = sourceLevels;
    }

	[DataMember]
    public AcwExchangeMultiControlLevelKey Key
    { get; set; }

	[DataMember]
    public int DestinationControl
    { get; set; }

	[DataMember]
    public int DestinationFunction
    { get; set; }
}

[DataContract]
public class AcwUserMappingMultiSourceFunctionEdit : AcwUserMappingControlEdit
{
    /// <summary>
    /// The caller's dictionary is stored by reference, not copied, so later changes the caller
    /// makes to it show through here.
    /// </summary>
    public AcwUserMappingMultiSourceFunctionEdit(AcwUserMappingEditType mapType, int srcControl, int destControl, int srcFunc, int destFunc, Dictionary<int, int> linkedFuncs) : base(mapType, srcControl, destControl)
    {
        SourceFunction      = srcFunc;
        DestinationFunction = destFunc;
        LinkedFunctions     = linkedFuncs;
    }

	[DataMember]
    public int SourceFunction
    { get; set; }

	[DataMember]
    public int DestinationFunction
    { get; set; }

	[DataMember]
    public Dictionary<int, int> LinkedFunctions
    { get; set; }
}


/// <summary>
/// Adds a minimum and a maximum range to a function edit. Nothing here checks that the minimum is
/// at most the maximum.
/// </summary>
[DataContract]
public class AcwUserMappingRangeEdit : AcwUserMappingFunctionEdit
{
    public AcwUserMappingRangeEdit(AcwUserMappingEditType mapType, int srcControl, int destControl, int srcFunc, int destFunc, float minRange, float maxRange) : base(mapType, srcControl, destControl, srcFunc, destFunc)
    {
       MinRange    = minRange;
       MaxRange    = maxRange;
    }

	[DataMember]
    public float MinRange
    { get; set; }

	[DataMember]
    public float MaxRange
    { get; set; }
}

/// <summary>
/// Adds a single range value to a function edit, for mappings fixed to one level.
/// </summary>
[DataContract]
public class AcwUserMappingFixedRangeEdit : AcwUserMappingFunctionEdit
{
    public AcwUserMappingFixedRangeEdit(AcwUserMappingEditType mapType, int srcControl, int destControl, int srcFunc, int destFunc, float range) : base(mapType, srcControl, destControl, srcFunc, destFunc)
    {
        Range   = range;
    }

	[DataMember]
    public float Range
    { get; set; }
}
