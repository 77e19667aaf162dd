/*
 * Event data packet that carries a dictionary of other event data items keyed by comparable
 * values, so several changes travel as one notification.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Weltezo.Acw.Debug;

namespace Weltezo.Acw.Titan.Events
{
    [DataContract]
    public class AcwEventDataCollection<TData> : AcwEventData where TData : AcwEventData
    {
        /// <summary>
        /// Starts empty rather than null, so callers can add items right after default
        /// construction.
        /// </summary>
        private Dictionary<IComparable, TData> items = new Dictionary<IComparable, TData>();

        public AcwEventDataCollection()
        {
        }

        [DataMember]
        public Dictionary<IComparable, TData> Items { get { return this.items; } set { this.items = value; } }
    }
}
