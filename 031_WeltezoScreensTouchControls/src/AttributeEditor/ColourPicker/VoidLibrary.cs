/*
 * Represents a filter library that holds nothing: it is always read-only, reports user id 0,
 * returns no filters, and only carries the name given to its constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities.Colour.Filters;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    public class VoidLibrary : IFilterLibrary
    {
        public int UserId
        {
            get { return 0; }
        }

        public string Name
        {
            get;
            protected set;
        }

        public bool ReadOnly
        {
            get
            {
                return true;
            }
        }

        public IEnumerable<Filter> Contents
        {
            get
            {
                // Callers get an empty sequence, never null.
                return Enumerable.Empty<Filter>();
            }
        }

        public VoidLibrary(string description)
        {
            this.Name = description;
        }
    }

}
