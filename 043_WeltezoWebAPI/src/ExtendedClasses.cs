/*
 * Wraps Titan fixture, cue and playback information in data contracts that pair the information
 * with a list of links for Web API responses. Each factory returns null for null input. Only the
 * playback factory fills its links, with one link for each of the playback's cues.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.WebAPI
{

    [DataContract]
    public class AcwFixtureInformationExtended
    {
        [DataMember]
        public FixtureInformation Information { get; set; }

        /// <summary>
        /// Starts empty so the serialised list is never null; the fixture factory adds no links.
        /// </summary>
        [DataMember]
        public List<Uri> Links { get; set; } = new List<Uri>();

        public static AcwFixtureInformationExtended FromFixtureInformation(FixtureInformation information, bool verbose = false)
        {
            if (information == null)
                return null;

            return new AcwFixtureInformationExtended() { Information = information };
        }
    }


    [DataContract]
    public class AcwCueInformationExtended
    {
        [DataMember]
        public PlaybackCueInformation Information { get; set; }

        [DataMember]
        public List<Uri> Links { get; set; } = new List<Uri>();

        public static AcwCueInformationExtended FromCueInformation(PlaybackCueInformation information, bool verbose = false)
        {
            if (information == null)
                return null;

            return new AcwCueInformationExtended() { Information = information };
        }
    }


    [DataContract]
    public class AcwPlaybackInformationExtended
    {
        [DataMember]
        public PlaybackInformation Information { get; set; }

        [DataMember]
        public List<Uri> Links { get; set; } = new List<Uri>();

        public static AcwPlaybackInformationExtended FromPlaybackInformation(PlaybackInformation information, bool verbose = false)
        {
            if (information == null)
                return null;

            var pb = new AcwPlaybackInformationExtended();

            pb.Information = information;

            // Reads the base address of the current WCF request when built, so links are null when
            // called outside a request.
            var webLink = new WebLinkHelper();
            foreach(var cueId in information.Cues)
            {
                // For playback Id 5 with cues 1 and 2, this adds base/playback/5/cue/1 and
                // base/playback/5/cue/2. A cue id below 1 adds a null entry.
                pb.Links.Add(webLink.CreateLinkFromTitanId($"playback/{information.Id}/cue", cueId));
            }

            return pb;
        }
    }
}
