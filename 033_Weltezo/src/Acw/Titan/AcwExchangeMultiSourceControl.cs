/*
 * Mapped control that combines several source controls. Source queries are answered from the
 * Sources list. Destination queries return the base results plus the destination mappings held by
 * each source fixed point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Summary description for AcwExchangeMultiSourceControl.
/// </summary>
[DataContract]
public class AcwExchangeMultiSourceControl : AcwExchangeMappedControlBase
{
    public AcwExchangeMultiSourceControl()
    {
        this.MatchingType   = AcwMatchingType.CombineSources;
        this.Sources        = new List<AcwExchangeControlData>();
        this.SourceFixedPoints = new List<AcwSourceFixedPointMappingInformation>();
    }

	[DataMember]
    public List<AcwExchangeControlData> Sources
    { get; set; }

    [DataMember]
    public List<AcwSourceFixedPointMappingInformation> SourceFixedPoints
    { get; set; }

    public override bool HasSourceControl(int controlId)
    {
        // A null Sources list returns false instead of throwing. This can happen after
        // deserialization, because the data contract serializer does not run constructors.
        return Sources != null && Sources.Any(s => s.Id == controlId);
    }

    public override IEnumerable<AcwFunctionMappingBase> HasDestinationFunction(int destinationControlId, int destinationFunctionId)
    {
        // Base matches come first, followed by every fixed-point destination mapping whose
        // destination control and function both match. Both parts are enumerated lazily, so the
        // nested lists are only read when the result is iterated.
        return base.HasDestinationFunction(destinationControlId, destinationFunctionId).Concat(
            from fix in SourceFixedPoints
            from f in fix.DestinationMappings
            where f.DestControl == destinationControlId && f.DestFunction == destinationFunctionId
            select f
            );
    }
}
