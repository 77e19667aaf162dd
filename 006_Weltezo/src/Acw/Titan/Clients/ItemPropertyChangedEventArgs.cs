/*
 * Event payload describing one property change on an item: the item's type and id, which property
 * changed, and its new value, all four assigned through setters after construction.
 */
using System;
namespace Weltezo.Acw.Titan.Clients
{
    public class ItemPropertyChangedEventArgs : EventArgs
    {
        private string type;
        private int itemId;
        private string propertyId;
        /// <summary>
        /// Typed as object so any property value fits; value types are boxed here, and readers must
        /// cast back to the expected type.
        /// </summary>
        private object newValue;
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
        public virtual string PropertyId
        {
            get
            {
                return propertyId;
            }
            set
            {
                propertyId = value;
            }
        }
        public virtual object NewValue
        {
            get
            {
                return newValue;
            }
            set
            {
                newValue = value;
            }
        }
    }
}
