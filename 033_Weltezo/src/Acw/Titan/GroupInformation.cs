using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.PlaybackGroups;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Name of the properties of the <see cref="PlaybackGroupInformation"/> type.
    /// </summary>
    [DataContract]
    public class PlaybackGroupProperties : PropertyId<PlaybackGroupProperties>
    {

        /// <summary>
        /// Path value to modify the Id value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// Reference to the Id path (readonly).
        /// </summary>
        static PlaybackGroupProperties id = new PlaybackGroupProperties(Id);

        /// <summary>
        /// Path value to modify the Legend value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string Legend = "Legend";

        /// <summary>
        /// Reference to the Legend path.
        /// </summary>
        static PlaybackGroupProperties legend = new PlaybackGroupProperties(Legend);

        /// <summary>
        /// Path value to modify the Icon value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string Icon = "IconId";

        /// <summary>
        /// Reference to the Icon path.
        /// </summary>
        static PlaybackGroupProperties icon = new PlaybackGroupProperties(Icon);
        public const string IconId = Icon;

        /// <summary>
        /// Path value to modify the Halo value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string Halo = "Halo";

        /// <summary>
        /// Reference to the halo path.
        /// </summary>
        static PlaybackGroupProperties halo = new PlaybackGroupProperties(Halo);

        /// <summary>
        /// Path value to modify the User Number value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string UserNumber = "UserNumber";

        /// <summary>
        /// Reference to the UserNumber path.
        /// </summary>
        static PlaybackGroupProperties userNumber = new PlaybackGroupProperties(UserNumber);

        /// <summary>
        /// Path value to modify the Playbacks value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string Playbacks = "Playbacks";

        /// <summary>
        /// Reference to the Playbacks path.
        /// </summary>
        static PlaybackGroupProperties playbacks = new PlaybackGroupProperties(PlaybackGroupProperties.Playbacks);

        /// <summary>
        /// Path value to modify the MutuallyExclusive value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string MutuallyExclusive = "MutuallyExclusive";

        /// <summary>
        /// Reference to the MutuallyExclusive path.
        /// </summary>
        static PlaybackGroupProperties mutuallyExclusive = new PlaybackGroupProperties(MutuallyExclusive);

        /// <summary>
        /// Path value to modify the KillPoint value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string KillPoint = "KillPoint";

        /// <summary>
        /// Reference to the KillPoint path.
        /// </summary>
        static PlaybackGroupProperties killPoint = new PlaybackGroupProperties(KillPoint);

        /// <summary>
        /// Path value to modify the KillAction value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string KillAction = "KillAction";

        /// <summary>
        /// Reference to the KillAction path.
        /// </summary>
        static PlaybackGroupProperties killAction = new PlaybackGroupProperties(KillAction);

        /// <summary>
        /// Path value to modify the ReleaseMaskLocal value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string ReleaseMaskLocal = "ReleaseMaskLocal";

        /// <summary>
        /// Reference to the ReleaseMaskLocal path.
        /// </summary>
        static PlaybackGroupProperties releaseMaskLocal = new PlaybackGroupProperties(ReleaseMaskLocal);

        /// <summary>
        /// Path value to modify the ReleaseMask value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string ReleaseMask = "ReleaseMask";

        /// <summary>
        /// Reference to the ReleaseMask path.
        /// </summary>
        static PlaybackGroupProperties releaseMask = new PlaybackGroupProperties(ReleaseMask);

        /// <summary>
        /// Path value to modify the ReleaseTime value of a <see cref="PlaybackGroupInformation"></see>.
        /// </summary>
        public const string ReleaseTime = "ReleaseTime";

        /// <summary>
        /// Reference to the ReleaseTime path.
        /// </summary>
        static PlaybackGroupProperties releaseTime = new PlaybackGroupProperties(ReleaseTime);

        /// <summary>
        /// The constructor is private, so instances are created only inside this class, one static
        /// field per path key, using the same string as its constant.
        /// </summary>
        PlaybackGroupProperties(string key) : base(key)
        {
        }

        /// <summary>
        /// Both conversions go through the conversions defined on
        /// PropertyId&lt;PlaybackGroupProperties&gt;. A property id and its key string can
        /// therefore be used interchangeably wherever one is expected, such as "ReleaseTime" for
        /// the release time path.
        /// </summary>
        public static implicit operator string(PlaybackGroupProperties a)
        {
            return (string)(PropertyId<PlaybackGroupProperties>)a;
        }

        /// <summary>
        /// This is the reverse of the string conversion above. It lets callers pass a plain path
        /// string where a PlaybackGroupProperties is expected.
        /// </summary>
        public static implicit operator PlaybackGroupProperties(string a)
        {
            return (PlaybackGroupProperties)(PropertyId<PlaybackGroupProperties>)a;
        }
    }
    /// <summary>
    /// Represents information of a playback group.
    /// </summary>
    [DataContract]
    public class PlaybackGroupInformation : AcwTitanEntityInformation
    {
        /// <summary>
        /// Gets or sets the playback Ids that belong to the group.
        /// </summary>
        [DataMember]
        public List<int> Playbacks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the group is mutually exclusive.
        /// </summary>
        [DataMember]
        public bool MutuallyExclusive { get; set; }

        /// <summary>
        /// Gets or sets the kill point for the group. 
        /// </summary>
        [DataMember]
        public AcwPlaybackGroupKillPoint KillPoint { get; set; }

        /// <summary>
        /// Gets or sets the action to apply after the group has been released.
        /// </summary>
        [DataMember]
        public AcwReleaseOverride KillAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the release mask is local to the group.
        /// </summary>
        [DataMember]
        public bool ReleaseMaskLocal { get; set; }

        /// <summary>
        /// Gets or sets the release mask for the playback group.
        /// </summary>
        [DataMember]
        public AcwRecordMask ReleaseMask { get; set; }

        /// <summary>
        /// Gets or sets the release time for the group.
        /// </summary>
        [DataMember]
        public AcwTimeSpan ReleaseTime { get; set; }
    }
}
