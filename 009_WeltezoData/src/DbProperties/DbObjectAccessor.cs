using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Compiled get and set delegates for one member of a stored object.
    /// </summary>
    public abstract class DbObjectAccessor
    {
        protected Func<object, object> GetAccessor { get; set; }

        protected Action<object, object> SetAccessor { get; set; }

        public object GetValue(object item)
        {
            return GetAccessor(item);
        }

        public void SetValue(object item, object value)
        {
            SetAccessor(item, value);
        }
    }
}
