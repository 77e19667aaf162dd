/*
 * Snapshot of the DJ link's overall status: health, the master player, whether BPM triggers are
 * on, and a flag for each player.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{
    [DataContract]
    public class PioneerDJStatusData : AcwEventData
    {
        [DataMember]
        public bool Healthy { get; protected set; }
        [DataMember]
        public bool BPMTriggersEnabled { get; protected set; }
        [DataMember]
        public int MasterPlayerId { get; protected set; }
        [DataMember]
        public Dictionary<int, bool> PlayerStates { get; protected set; }

        public PioneerDJStatusData(bool healthy, Dictionary<int, bool> playerStates, int masterPlayerId, bool bpmTriggersEnabled)
        {
            this.Healthy = healthy;
            // The dictionary is stored as passed, not copied, so later changes by the caller show
            // through PlayerStates.
            this.PlayerStates = playerStates;
            this.MasterPlayerId = masterPlayerId;
            this.BPMTriggersEnabled = bpmTriggersEnabled;

            //Don't forget the override!!!
            this.Key = this.BuildKey();
        }

        public override object BuildKey()
        {
            // Returns the same constant for every instance, so all status events share one key
            // whatever their content.
            return Guid.Empty;
        }
    }
}
