/*
 * Links one fixed point (a set of source control levels) to the cues that produce it and to the
 * destination functions it drives.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan;
[DataContract]
public class AcwSourceFixedPointMappingInformation
{
    public AcwSourceFixedPointMappingInformation()
    {
        DestinationMappings = new List<AcwMultiSourceFunctionMapping>();
    }

    public void AddMappedTarget(int destinationControlId, int destinationFunctionId, float destinationRange)
    {
        // Each new mapping shares the current SourceValues key object, so set SourceValues before
        // adding targets. Mappings added earlier keep the key they were given.
        DestinationMappings.Add(new AcwMultiSourceFunctionMapping
        {
            SourceValues    = SourceValues,
            DestControl     = destinationControlId,
            DestFunction    = destinationFunctionId,
            DestRange       = destinationRange
        });
    }

	[DataMember]
    public AcwExchangeMultiControlLevelKey SourceValues
    { get; set; }

	[DataMember]
    public AcwExchangeControlLevelCueReferences References
    { get; set; }

    [DataMember]
    public List<AcwMultiSourceFunctionMapping> DestinationMappings
    { get; set; }
}
