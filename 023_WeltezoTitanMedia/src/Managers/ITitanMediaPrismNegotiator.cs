/*
 * Defines what the host asks of a media connection beyond the core events it inherits: feature
 * queries, thumbnails, pixel sampling and streaming, and connection state.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Dfe.FadeProcessing;
using Weltezo.Acw.Titan;
using System.Collections.Generic;

namespace Weltezo.TitanMedia.Managers
{
    public interface ITitanMediaPrismNegotiator : ITitanMediaCoreEvents
    {
        MediaServerSupportedFeatureMap GetSupportedFeatureMap();
        bool GenerateThumbnail(int bankIndex, int fileIndex, int width, int height, out string filepath);
        /// <summary>
        /// The dictionary is passed by ref and keyed by int, pairing each clock with a fixture
        /// address.
        /// </summary>
        void FillCachedPixelSamples(GroupMediaInformation group, ref Dictionary<int, (EffectFixtureClock clock, int fixtureAddress)> clocks);
        void StartPixelStream(int groupId, int surfaceIndex, AcwFixtureLocation[] locations);
        void StopPixelStream(int groupId);
        bool IsConnected();
    }
}
