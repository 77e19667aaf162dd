using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Weltezo.Personality
{
    /// <summary>
    /// Provides a lightweight child collection
    /// </summary>
    [Serializable]
    public abstract class FixtureElementBindingList<T> : BindingList<T>, IFixtureElement
    {
        /// <summary>
        /// A friendly (non-unique) name for this child collection.
        /// </summary>
        protected string name;

        /// <summary>
        /// The parent element containing this child collection.
        /// </summary>
        public IFixtureElement Parent
        {
            get;
            protected set;
        }

        /// <summary>
        /// A friendly (non-unique) name for this child collection.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set
            {
                // The equality check keeps a same-value assignment from raising a change event
                // that would otherwise travel up to the parent.
                if (name != value)
                {
                    name = value;
                    // Raised with this collection as the source, so the parent sees which child
                    // changed.
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Raised when a property of this child collection changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a default child collection
        /// </summary>
        public FixtureElementBindingList()
        {
            // allow the collection to notify the parent as property changed
            this.ListChanged += delegate (Object source, ListChangedEventArgs e) { PropertyChanged?.Invoke(source, new PropertyChangedEventArgs("Items")); };
        }

        /// <summary>
        /// Builds a child collection with a reference to its parent
        /// </summary>
        /// <param name="parent">The parent response collection</param>
        public FixtureElementBindingList(IFixtureElement parent)
            : this()
        {
            // Parent is set before the forwarding handler is attached, and the handler reads
            // Parent each time it runs, so after Remove clears it events stop reaching the old
            // parent.
            this.Parent = parent;
            // Every change on this collection, including Items changes that come from ListChanged,
            // is passed on to the parent under the same property name.
            PropertyChanged += delegate (Object source, PropertyChangedEventArgs e) { if (this.Parent != null) { this.Parent.RaisePropertyChanged(source, e.PropertyName); } };
        }

        /// <summary>
        /// Fires the property changed event for a given property
        /// </summary>
        /// <param name="propertyName">The property that has changed</param>
        public void RaisePropertyChanged(object source, [CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handles cleanup when the parent is removed, ensuring that the element can be removed
        /// without having made it inaccessible (you can't remove an element from
        /// the parent collection without first removing it).
        /// </summary>
        /// <returns>This element ready for removal</returns>
        public virtual IFixtureElement Remove()
        {
            // Clearing Parent detaches the forwarding without unhooking the handler, because the
            // handler checks for null.
            this.Parent = null;
            return this;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call this with no
        /// argument.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName]string propertyName = "")
        {
            this.RaisePropertyChanged(this, propertyName);
        }
    }
}
