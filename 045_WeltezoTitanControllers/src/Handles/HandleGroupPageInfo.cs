/*
 * Holds the index and legend text of one handle group page.
 */
using System;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleGroupPageInfo
    {
        private int pageIndex;
        private string pageLegend;

        public int PageIndex
        {
            get { return this.pageIndex; }
            set { this.pageIndex = value; }
        }
        public string PageLegend
        {
            get { return this.pageLegend; }
            // A null legend is stored as an empty string, so once set PageLegend never reads back
            // null; before any set it is still null.
            set { this.pageLegend = value == null ? String.Empty : value; }
        }
    }
}
