/*
 * Builds a short text tag for a workspace handle's shortcut mode from its WorkspaceInformation.
 * The tag is recomputed on every read, and no change notification is raised for it.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System.Linq;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles.Custom;

    internal class WorkspaceHandleViewModel : HandleViewModel
    {
        protected WorkspaceHandle TypedHandle => this.Handle as WorkspaceHandle;

        protected WorkspaceInformation Workspace => this.TypedHandle?.Info?.Info;

        public WorkspaceHandleViewModel()
        {
        }

        /// <summary>
        /// An "X" marks RemoveOpenWindows. A recorded recall position appends "⌖" and returns at
        /// once, so the filter is ignored. Otherwise a non-empty recall filter appends "S" plus the
        /// screen numbers. For example, X with position AsRecorded gives "X⌖", and no X with filter
        /// screens 3 and 1 gives "S13".
        /// </summary>
        public string WorkspaceShortcutMode
        {
            get
            {
                var shortCutMode = string.Empty;

                // With no workspace info, the result is an empty string.
                if (this.Workspace != null)
                {
                    if (this.Workspace.RemoveOpenWindows)
                    {
                        shortCutMode = "X";
                    }

                    if (this.Workspace.RecallPosition == Layout.Stack.RecallPosition.AsRecorded)
                    {
                        return shortCutMode + "⌖";
                    }

                    if (this.Workspace.RecallFilter.Any())
                    {
                        var output = string.Concat(shortCutMode, "S");
                        // Screen numbers are joined in ascending order with no separator.
                        output += string.Concat(this.TypedHandle.Info.WorkspaceFilterScreenNumbers.OrderBy(number => number));
                        return output;
                    }
                }

                return shortCutMode;
            }
        }
    }
}
