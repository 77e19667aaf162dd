using System;
namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// One cleanup problem, naming the fixture, cue and control it was found on.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public struct CleanShowReport
    {
        public CleanShowReport(CleanShowReportType action, int fixture, int cue, int control, string controlName)
        {
            this.action = action;
            this.fixture = fixture;
            this.cue = cue;
            this.control = control;
            this.controlName = controlName;
        }

        /// <summary>
        /// Create a descriptive display string for this report, can supply a source version number to print as well as Func's to resolve database Ids.
        /// </summary>
        /// <param name="sourceVersion">Original Show File version number.</param>
        /// <param name="cueDescriber">Func 
        /// to convert a cue Id to a printable cue name.</param>
        /// <param name="fixtureDescriber">Func to convert a fixture Id to a printable fixture name.</param>
        /// <param name="minimal">Print a more abbreviated version of the description, only printing the cue, the fixture, and control attribute names</param>
        public string Describe(int sourceVersion, Func<int, string> cueDescriber = null, Func<int, string> fixtureDescriber = null, bool minimal = false)
        {
            // A null describer, or one that returns null or empty text, becomes "Unknown".
            Func<Func<int, string>, int, string> at =
                (f, datum) =>
                {
                    var otherStr = f == null ? "" : f(datum);
                    if (String.IsNullOrEmpty(otherStr))
                    {
                        return "Unknown";
                    }
                    else
                    {
                        return otherStr;
                    }
                };
            var cueStr = at(cueDescriber, this.cue);
            var fixtureStr = at(fixtureDescriber, this.fixture);
            // With minimal set, for a cue whose report type is RemovedCueControlInvalidValue, the
            // result reads "Removed invalid attribute value from cue! Fixture: Spot1 Attribute:
            // Pan". Without minimal, the version prefix and the cue, fixture and control numbers
            // are added.
            return (minimal ? "" : string.Format("Cleanup error (from v{0}): ", sourceVersion)) // Give cleanup Version #.
                 + CleanShowFromOldVersionResult.DescribeReportType(action) + "! " // Describe Report Type (action).
                + (minimal ? "" : string.Format("Cue: {0} ({1}) ", cue, cueStr)) // Cue #.
                + ("Fixture: " + (minimal ? "" : string.Format("{0} (", fixture)) + fixtureStr + (minimal ? "" : ")")) + " " // Fixture #.
                + (minimal ? "" : string.Format("Control: {0} ", control)) + "Attribute: " + (String.IsNullOrEmpty(controlName) ? "(Unknown Control)" : controlName); // Control #.
        }

        [System.Runtime.Serialization.DataMember]
        public readonly CleanShowReportType action;

        [System.Runtime.Serialization.DataMember]
        public readonly int fixture;

        [System.Runtime.Serialization.DataMember]
        public readonly int cue;

        [System.Runtime.Serialization.DataMember]
        public readonly int control;

        [System.Runtime.Serialization.DataMember]
        public readonly string controlName;
    }
}
