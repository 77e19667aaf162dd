/*
 * Event payload for a deletion, with the same type string and integer item id shape as the
 * creation payload, set after construction.
 */
using System;
namespace Weltezo.Acw.Titan.Clients
{
    public class ItemDeletedEventArgs : EventArgs
    {
        private string type;
        /// <summary>
        /// Defaults to 0 until ItemId is assigned.
        /// </summary>
        private int itemId;
        public virtual string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        public virtual int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
            }
        }
    }
}
