/*
 * Accumulates the results of cleaning one cue, or of many cues once merged: error reports, the
 * shape ids found valid for each cue, and the set of processed cue ids. Callers set the current
 * fixture and control with SetFixtureId and SetControlDescriptor before calling ErrorCleaning,
 * because each report is built from those current values and from the CueId fixed at construction.
 * Merge folds another result into this one.
 */
using Weltezo.Acw;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class CleanShowFromOldVersionResult
        : IMergable<CleanShowFromOldVersionResult>
    {
        /// <summary>
        /// This is the usual merge target. CueId stays 0 and no cue is marked processed, so shapes
        /// recorded directly on it go under key 0.
        /// </summary>
        public CleanShowFromOldVersionResult()
        {
            ErrorReports = new List<CleanShowReport>();
            PruneUnrelatedDeterminedValidShapes = new Dictionary<int, HashSet<int>>();
            ProcessedCues = new HashSet<int>();
        }

        public CleanShowFromOldVersionResult(int cueId, int showFileVersion)
        {
            ErrorReports = new List<CleanShowReport>();
            // The cue being cleaned counts as processed at once, so a merge always carries its id
            // across.
            ProcessedCues = new HashSet<int>() { cueId };
            PruneUnrelatedDeterminedValidShapes = new Dictionary<int, HashSet<int>>();
            CueId = cueId;
            ShowFileVersion = showFileVersion;
        }

        public void SetFixtureId(int fixture)
        {
            FixtureId = fixture;
        }

        public void SetControlDescriptor(int id, string name)
        {
            ControlId = id;
            ControlName = name;
        }

        /// <summary>
        /// Copies the current FixtureId, CueId, ControlId and ControlName into a new report.
        /// Changing them later does not alter reports already added.
        /// </summary>
        public void ErrorCleaning(CleanShowReportType type)
        {
            var report = new CleanShowReport(type, FixtureId, CueId, ControlId, ControlName);
            ErrorReports.Add(report);
        }

        /// <summary>
        /// Creates the per-cue set on first use; repeated shape ids are ignored by the set.
        /// </summary>
        public void PruneUnrelatedFoundValidShape(int shapeId)
        {
            if (!PruneUnrelatedDeterminedValidShapes.TryGetValue(CueId, out HashSet<int> set))
            {
                set = PruneUnrelatedDeterminedValidShapes[CueId] = new HashSet<int>();
            }
            set.Add(shapeId);
        }

        /// <summary>
        /// Reports are appended, so duplicates are kept. Shape sets are unioned into this result's
        /// own sets, which are created when missing, so no set is shared with the source. CueId,
        /// FixtureId and the control fields are not merged.
        /// </summary>
        public void Merge(CleanShowFromOldVersionResult source)
        {
            ErrorReports.AddRange(source.FailureData);
            foreach (KeyValuePair<int, HashSet<int>> sourceKVP in source.PruneUnrelatedShapeResults)
            {
                if (!PruneUnrelatedDeterminedValidShapes.TryGetValue(sourceKVP.Key, out HashSet<int> set))
                {
                    set = PruneUnrelatedDeterminedValidShapes[sourceKVP.Key] = new HashSet<int>();
                }
                set.UnionWith(sourceKVP.Value);
            }
            ProcessedCues.UnionWith(source.ProcessedCueIds);
        }

        /// <summary>
        /// Maps each of the four listed report types to display text; any other value throws
        /// ArgumentException naming the action parameter.
        /// </summary>
        public static string DescribeReportType(CleanShowReportType action)
        {
            switch (action)
            {
                case CleanShowReportType.FixControlSourceMissingPlayback:
                    {
                        return "Unknown playback type found when correcting cue control source";
                    }
                case CleanShowReportType.PrunedUnrelatedShape:
                    {
                        return "Removed shape from cue that was not referenced in the playback";
                    }
                case CleanShowReportType.RemovedCueControlInvalidValue:
                    {
                        return "Removed invalid attribute value from cue";
                    }
                case CleanShowReportType.RemovedBrokenPaletteReference:
                    {
                        return "Removed broken palette references from cue";
                    }
                default:
                    {
                        throw new ArgumentException(string.Format("No such ReportType: {0}", action), "action");
                    }
            }
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        public IEnumerable<CleanShowReport> FailureData => ErrorReports;

        /// <summary>
        /// Protected fields marked DataMember are still serialized, while the public views marked
        /// IgnoreDataMember are not.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        protected List<CleanShowReport> ErrorReports;

        [System.Runtime.Serialization.IgnoreDataMember]
        public bool Errors => ErrorReports.Count > 0;

        [System.Runtime.Serialization.DataMember]
        protected Dictionary<int, HashSet<int>> PruneUnrelatedDeterminedValidShapes;

        [System.Runtime.Serialization.IgnoreDataMember]
        public IDictionary<int, HashSet<int>> PruneUnrelatedShapeResults => PruneUnrelatedDeterminedValidShapes;

        [System.Runtime.Serialization.DataMember]
        protected HashSet<int> ProcessedCues;

        [System.Runtime.Serialization.IgnoreDataMember]
        public IEnumerable<int> ProcessedCueIds => ProcessedCues;

        /// <summary>
        /// Returns the stored set itself when the cue has one, so adding to it changes this result;
        /// otherwise it returns a new empty set that is not stored.
        /// </summary>
        public ISet<int> PruneUnrelatedFoundValidShapesInCue(int cueId)
        {
            if (!PruneUnrelatedDeterminedValidShapes.TryGetValue(cueId, out HashSet<int> set))
            {
                return new HashSet<int>();
            }
            return set;
        }

        protected int CueId;
        protected int FixtureId;
        protected int ShowFileVersion;

        protected string ControlName;
        protected int ControlId;
    }
}
