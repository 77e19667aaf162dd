/*
 * Holds a workspace's settings in settable properties. They are filled either one by one after the
 * parameterless constructor or all at once from a Workspace. IsFactory is computed from Mode and
 * not stored.
 */
using Weltezo.Acw;
using Weltezo.Screens.Layout.Stack;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers
{
    public class WorkspaceInformation
    {
        #region Constructor

        /// <summary>
        /// Leaves every property at its default, so RecallFilter and Halo stay null until set.
        /// </summary>
        public WorkspaceInformation()
        {
            
        }

        public WorkspaceInformation(Workspace space)
        {
            Id = space.Id;
            Name = space.Name;
            UserNumber = space.UserNumber;
            // Mode is filled from the workspace's Origin value.
            Mode = space.Origin;
            Icon = space.Icon;
            // Halo is built as a new AcwColour from the workspace's Halo rather than assigned
            // directly.
            Halo = new AcwColour(space.Halo);
            RecallFilter = space.RecallFilter;
            RecallPosition = space.RecallPosition;
            RemoveOpenWindows = space.RemoveOpenWindows;
        }

        #endregion

        #region Properties

        public int Id { get; set; }

        public string Name { get; set; }

        public int Icon { get; set; }

        public int UserNumber { get; set; }

        public WorkspaceOrigin Mode { get; set; }

        public bool RemoveOpenWindows { get; set; }

        public HashSet<string> RecallFilter { get; set; }

        public RecallPosition RecallPosition { get; set; }

        /// <summary>
        /// True for both Factory and UserFactory; any other Mode gives false, re-evaluated on each
        /// read.
        /// </summary>
        public bool IsFactory => Mode == WorkspaceOrigin.Factory || Mode == WorkspaceOrigin.UserFactory;

        public AcwColour Halo { get; set; }

        #endregion
    }
}
