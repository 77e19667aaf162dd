/*
 * Carries one player's play-head position, keyed by the player id given at construction.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{
    [DataContract]
    public class PioneerDJPlayHeadData : AcwEventData
    {
        [DataMember]
        public int Id { get; protected set; }
        [DataMember]
        public TimeSpan CurrentTime { get; set; }

        public PioneerDJPlayHeadData(int id, TimeSpan currentTime)
        {
            // Id is assigned before BuildKey runs, because the key is read from it; CurrentTime
            // can change later without altering Key.
            this.Id = id;
            this.CurrentTime = currentTime;

            //Don't forget the override!!!
            this.Key = this.BuildKey();
        }

        public override object BuildKey()
        {
            return this.Id;
        }
    }
}
