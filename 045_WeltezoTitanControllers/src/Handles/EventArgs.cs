/*
 * Generic event arguments that carry a single value of any type in Data, which a handler may also
 * replace.
 */
using System;

namespace Weltezo.Titan.Controllers.Handles
{
    public class EventArgs<T> : EventArgs
    {
        private T data;
        public EventArgs(T data)
        {
            this.data=data;
        }
        public T Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
    }
}
