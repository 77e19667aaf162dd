using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Class used to pass back information from quick build record into BP Editor to
    /// correctly map controls onto parameter controls.
    /// </summary>
    [DataContract()]
    public class RecordKeyFrameReturnInformation : IMergable<RecordKeyFrameReturnInformation>
    {
        public RecordKeyFrameReturnInformation()
        {

        }

        /// <summary>
        /// Maps each fixture id to the control ids recorded for it.
        /// </summary>
        [DataMember()]
        public Dictionary<int, List<int>> FixtureToControls { get; set; }

        [DataMember()]
        public  AcwRecordMask Group { get; set; }

        #region IMergable<RecordKeyFrameReturnInformation> Members

        public void Merge(RecordKeyFrameReturnInformation source)
        {
            // Created on demand so merging into a fresh instance works.
            if (FixtureToControls == null)
            {
                FixtureToControls = new Dictionary<int, List<int>>();
            }

            // A null source map throws here, and Add throws if a fixture id is already present, so
            // the merged results must not share fixtures.
            foreach (var fixtureToControl in source.FixtureToControls)
            {
                FixtureToControls.Add(fixtureToControl.Key, fixtureToControl.Value);
            }

            // Attribute groups are combined with OR, so a group set in either side stays set.
            Group |= source.Group;
        }

        #endregion
    }
}
