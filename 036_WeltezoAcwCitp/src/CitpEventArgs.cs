/*
 * Event arguments that carry one settable value of any type.
 */
using System;

namespace Weltezo.Acw.Citp
{
    public class CitpEventArgs<TData> : EventArgs
    {
        public CitpEventArgs(TData data)
        {
            this.Data = data;
        }

        public TData Data { get; set; }
    }
}
