/*
 * Contract for a handle-options editor: filter options by selected handles, clear the filter,
 * reset, initialise shows, dispose.
 */
using Weltezo.Titan.Controllers.Handles;

using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    public interface IOptionsEditor
    {
        void FilterOptionsForSelection(List<Handle> selectedHandles);

        void ClearOptionsFilter();

        void Reset();

        void InitialiseShow();

        void Dispose(bool disposing);
    }
}
