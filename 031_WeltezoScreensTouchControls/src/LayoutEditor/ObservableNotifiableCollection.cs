using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    /// <summary>
    /// An observable list that also passes on its items' own property changes (ItemPropertyChanged,
    /// with the item and the property's name) and tells when it is cleared (CollectionCleared,
    /// before the items go), since a reset names no removed items.
    /// </summary>
    public class ObservableNotifiableCollection<T> : ObservableCollection<T>
    {
        public event EventHandler CollectionCleared;

        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            Attach(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            Detach(this[index]);
            Attach(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Detach(item);
            }

            CollectionCleared?.Invoke(this, EventArgs.Empty);
            base.ClearItems();
        }

        private void Attach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(this, new ItemPropertyChangedEventArgs(sender, e.PropertyName));
        }
    }

    /// <summary>A property change of one item of an ObservableNotifiableCollection.</summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(object item, string propertyName)
            : base(propertyName)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
