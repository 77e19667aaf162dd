/*
 * Describes one audio frequency band reading as a trigger stimulus, with the band number doubling
 * as its index and its keys built by AudioStimulusAdaptor.
 */
using System.Collections.Generic;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class AudioBandEvent : Stimulus
    {
        /// <summary>
        /// Yields a single key built from the band alone, so PanelId plays no part in matching.
        /// </summary>
        public override IEnumerable<string> Keys
        {
            get { return AudioStimulusAdaptor.GetKeys(this); }
        }

        public int FrequencyBand { get; set; }

        public float Level { get; set; }

        public int PanelId { get; set; }

        public override string ClassName
        {
            get { return "AudioBand"; }
        }

        public override string Group
        {
            get { return PanelItem.NoGroupValue; }
        }

        public override int Index
        {
            get { return FrequencyBand; }
        }
    }
}
