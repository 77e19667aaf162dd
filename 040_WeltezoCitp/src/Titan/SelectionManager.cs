/*
 * Keeps a console selection and a CITP selection of fixture ids and raises events when one side
 * must be updated to match the other. Comparison uses SequenceEqual, so order matters: 1,2 and 2,1
 * count as different.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;

namespace Weltezo.Citp.Titan
{
    public class SelectionManager
    {
        public IEnumerable<int> CitpSelection { get; protected set; }

        public IEnumerable<int> ConsoleSelection { get; protected set; }

        public event EventHandler ConsoleUpdateRequired;
        public event EventHandler ConsoleSelectionChanged;

        public event EventHandler CitpUpdateRequired;
        public event EventHandler CitpSelectionChanged;

        public SelectionManager()
        {
            CitpSelection = Enumerable.Empty<int>();
            ConsoleSelection = Enumerable.Empty<int>();
        }
        
        public void UpdateConsoleSelection(List<int> ids)
        {
            ConsoleSelection = ids;
            // On a mismatch, CitpUpdateRequired subscribers run before CitpSelection takes the
            // console list, so they still see the old CITP selection.
            if (!ConsoleSelection.SequenceEqual(CitpSelection))
            {
                if (CitpUpdateRequired != null)
                    CitpUpdateRequired(this, EventArgs.Empty);
                
                CitpSelection = ConsoleSelection;
            }

            if(ConsoleSelectionChanged != null)
                ConsoleSelectionChanged(this, EventArgs.Empty);
        }

        public void UpdateCitpSelection(List<int> ids)
        {
            // Unlike the console path, nothing is copied to ConsoleSelection here; it changes only
            // through UpdateConsoleSelection.
            CitpSelection = ids;
            if (!ConsoleSelection.SequenceEqual(CitpSelection))
            {
                if (ConsoleUpdateRequired != null)
                    ConsoleUpdateRequired(this, EventArgs.Empty);
            }

            if (CitpSelectionChanged != null)
                CitpSelectionChanged(this, EventArgs.Empty);
        }        
    }
}
