using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Class that represents a group master and the settings of it that should be passed down with the Titan XML snapshot
    /// </summary>
    [DataContract]
	public class GroupMasterInfo
	{
        private int groupId;
        [DataMember()]
        public int GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }

        private AcwGroupMasterType type;
        [DataMember()]
        public AcwGroupMasterType Type
        {
            get { return type; }
            set { type = value; }
        }
        [DataMember()]
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        [DataMember()]
        public float Level
        {
            get { return level; }
            set { level = value; }
        }
        [DataMember()]
        public string LevelSetByClientId
        {
            get { return levelSetByClientId; }
            set { levelSetByClientId = value; }
        }
        /// <summary>
        /// The level of the master on each output stream.
        /// </summary>
        [DataMember()]
        public CustomInitStreamMultiplexer<GroupMasterLevelInfo> Levels
        {
            get { return levels; }
            set { levels = value; }
        }
        /// <summary>
        /// The level of the master on the live output stream.
        /// </summary>
        public GroupMasterLevelInfo LiveLevel
        {
            get { return levels[AcwOutputStream.Live]; }
        }
        [DataMember()]
        public AcwTimeSpan FadeIn
        {
            get { return fadeIn; }
            set { fadeIn = value; }
        }
        [DataMember()]
        public AcwTimeSpan FadeOut
        {
            get { return fadeOut; }
            set { fadeOut = value; }
        }
        [DataMember()]
        public HashSet<int> FixturesTakenOver
        {
            get { return fixturesTakenOver; }
            set { fixturesTakenOver = value; }
        }

        float scale = 1.0f;
        float level = 1.0f;
        string levelSetByClientId = String.Empty;
        CustomInitStreamMultiplexer<GroupMasterLevelInfo> levels = new CustomInitStreamMultiplexer<GroupMasterLevelInfo>(() => new GroupMasterLevelInfo());
        AcwTimeSpan fadeIn;
        AcwTimeSpan fadeOut;

        HashSet<int> fixturesTakenOver = new HashSet<int>();
        
	}
}
