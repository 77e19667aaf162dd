/*
 * Describes a named colour filter collection tied to a UserId, with its filters enumerated through
 * Contents and a ReadOnly flag.
 */
using System.Collections.Generic;

namespace Weltezo.General.Utilities.Colour.Filters {

    public interface IFilterLibrary {
        int UserId {
            get;
        }
        string Name {
            get;
        }
        bool ReadOnly {
            get;
        }
        IEnumerable<Filter> Contents {
            get;
        }
    }
}
