/*
 * Event payload holding a type string and an integer item id, both filled in through setters after
 * default construction.
 */
using System;
namespace Weltezo.Acw.Titan.Clients
{
    public class ItemCreatedEventArgs : EventArgs
    {
        private string type;
        /// <summary>
        /// Stays 0, and type stays null, until their setters run.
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
