using System.Collections.ObjectModel;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// An observable list that grows when it is written past its end. Reading past the end gives
    /// GetObjectFactory's object for that index (not stored), or null without one. Writing past
    /// the end first fills the gap with SetObjectFactory's objects (null without one).
    /// </summary>
    public class AutoGrowCollection<T> : ObservableCollection<T>
    {
        public delegate T DefaultObjectFactoryMethod(int index);

        public DefaultObjectFactoryMethod GetObjectFactory { get; set; }

        public DefaultObjectFactoryMethod SetObjectFactory { get; set; }

        public new T this[int index]
        {
            get
            {
                if (index < Count)
                {
                    return base[index];
                }

                return GetObjectFactory != null ? GetObjectFactory(index) : default(T);
            }
            set
            {
                while (Count < index)
                {
                    Add(SetObjectFactory != null ? SetObjectFactory(Count) : default(T));
                }

                if (index == Count)
                {
                    Add(value);
                }
                else
                {
                    base[index] = value;
                }
            }
        }
    }
}
