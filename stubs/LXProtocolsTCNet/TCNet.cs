// Replacement for the LXProtocols TCNet library (TCNet, the DJ-link protocol; not served here): the deck state, the
// beat types and the beat grid's beat type that 033's PioneerDJ event data and AcwBeatData name, called members only.
using System.Runtime.Serialization;

namespace LXProtocols.TCNet
{
    /// <summary>
    /// The play state of a deck (a TCNet layer). Unknown, the default, is a deck whose state has not been heard.
    /// </summary>
    public enum DeckState
    {
        Unknown = 0
    }

    /// <summary>
    /// The type of a beat in a track's beat grid, by TCNet's beat-type byte (20: the down beat, the first of a bar);
    /// NO_TYPE where the grid gives none.
    /// </summary>
    public enum BeatTypes
    {
        NO_TYPE = 0,
        DuBeat = 20
    }
}

namespace LXProtocols.TCNet.Packets
{
    /// <summary>
    /// TCNet's beat grid data packet. Only its beat type is named here (a known type of the PioneerDJ callbacks).
    /// </summary>
    public class TCNetBeatGrid
    {
        /// <summary>
        /// One beat of a grid. Nothing here reads its fields, so it carries none.
        /// </summary>
        [DataContract]
        public class BeatData
        {
        }
    }
}
