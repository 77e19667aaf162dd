using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A fixture model (personality) the show holds: its database id, maker and model name.
    /// </summary>
    [DataContract]
    public class AcwFixtureModelInformation : IExtensibleDataObject
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        /// <summary>The model's id (the same as Id).</summary>
        public int ModelId { get => Id; set => Id = value; }

        /// <summary>The model's name (the same as Model).</summary>
        public string Name { get => Model; set => Model = value; }

        /// <summary>The model's modes, keyed by mode id.</summary>
        [DataMember]
        public Dictionary<int, AcwFixtureModelModeInformation> TypeModesInformation { get; set; } = new Dictionary<int, AcwFixtureModelModeInformation>();

        /// <summary>The channel count of each of the model's modes, by mode name.</summary>
        public Dictionary<string, int> FixtureModesToChannelCount
        {
            get
            {
                var counts = new Dictionary<string, int>();
                foreach (var mode in TypeModesInformation.Values)
                {
                    counts[mode.Mode] = mode.ChannelCount;
                }
                return counts;
            }
        }

        /// <summary>
        /// True for the plain dimmer personality (maker "Generic", model "Dimmer"), whose channels
        /// can be patched onto an existing dimmer fixture.
        /// </summary>
        public static bool IsDimmerFixture(string manufacturer, string name)
        {
            return string.Equals(manufacturer, "Generic", StringComparison.OrdinalIgnoreCase)
                && string.Equals(name, "Dimmer", StringComparison.OrdinalIgnoreCase);
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
