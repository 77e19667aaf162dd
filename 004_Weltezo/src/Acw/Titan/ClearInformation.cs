/*
 * Carries one clear request: the programmer pair, fixture and control ids, a record mask, an
 * output stream, a release override, fade time, a time stamp, a flag for clearing the programmer,
 * and palette information. One constructor takes these values directly, and the other copies them
 * from an existing request.
 */
using Weltezo.Acw;
using System;
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class ClearInformation
    {
        /// <summary>
        /// Stores each argument as given. Nothing is checked, so null sequences pass straight
        /// through to whoever reads the request.
        /// </summary>
        public ClearInformation(AcwProgrammerIdPair programmer, IEnumerable<int> fixtureIds, AcwRecordMask mask, IEnumerable<int> controlIds, AcwOutputStream stream, AcwReleaseOverride release, TimeSpan fadeTime, TimeSpan timeStamp, bool clearProgrammer, AcwInternalPaletteInformation paletteIds)
        {
            Programmer = programmer;
            FixtureIds = fixtureIds;
            Mask = mask;
            ControlIds = controlIds;
            Stream = stream;
            Release = release;
            FadeTime = fadeTime;
            TimeStamp = timeStamp;
            ClearProgrammer = clearProgrammer;
            PaletteIds = paletteIds;
        }
        /// <summary>
        /// Shallow copy: the FixtureIds and ControlIds sequences are the same instances as the
        /// source's, so changing a shared collection affects both requests.
        /// </summary>
        public ClearInformation(ClearInformation source)
        {
            Programmer = source.Programmer;
            FixtureIds = source.FixtureIds;
            Mask = source.Mask;
            ControlIds = source.ControlIds;
            Stream = source.Stream;
            Release = source.Release;
            FadeTime = source.FadeTime;
            TimeStamp = source.TimeStamp;
            ClearProgrammer = source.ClearProgrammer;
            PaletteIds = source.PaletteIds;
        }

        [System.Runtime.Serialization.DataMember]
        public AcwProgrammerIdPair Programmer { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwRecordMask Mask { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> ControlIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwOutputStream Stream { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwReleaseOverride Release { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan FadeTime { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan TimeStamp { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool ClearProgrammer { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwShapeType ShapeMask { get; set; }
        [System.Runtime.Serialization.DataMember]
        public AcwInternalPaletteInformation PaletteIds { get; set; }
    }
}
