/*
 * Moves the handles of one named group into destination groups chosen by handle type: fixtures,
 * playbacks, groups, macros, workspaces, and palettes split by attribute flags into Positions,
 * Colours or Beams. A destination is used only if that group exists. Source handles are sorted
 * into page-major order. Each destination keeps a cursor that starts at page 0, index 0 and is
 * advanced to the next vacant slot before every move. All moves in one call share a single script
 * token, and the constructor registers the instance with Provider so the MenuAction method is
 * offered under the "Compatibility" menu.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Acw.Titan;
    using Handles;
    using Menus;
using Weltezo.Titan.Controllers.Handles.Custom;

    /// <summary>
    /// Provides compatibility features for different consoles
    /// </summary>
    [MenuProvider("Compatibility")]
    public class CompatibilityController : Controller
    {
        /// <summary>
        /// Set once in the constructor; the groups, the session and MoveHandle all come from it.
        /// </summary>
        private HandleController handles;

        /// <summary>
        /// Returns a reference to the HandleController
        /// </summary>
        public HandleController Handles
        {
            get { return this.handles; }
        }

        /// <summary>
        /// Instantiates a new CompatiblityController
        /// </summary>
        /// <param name="handleController">Reference to the HandleController</param>
        public CompatibilityController(HandleController handleController)
        {
            this.handles = handleController;
            // Runs after the handles field is assigned, so the provider registration sees a fully
            // initialised instance.
            this.RegisterInterfaces();
        }

        /// <summary>
        /// Creates a cursor at page 0, index 0 the first time a destination group is asked for,
        /// then returns that same object. Later handles for the same group therefore continue from
        /// wherever GetNextVacantHandle left it.
        /// </summary>
        private HandleReference GetGroupPosition(Dictionary<string, HandleReference> groupPosition, string groupName)
        {
            if (!groupPosition.ContainsKey(groupName))
            {
                groupPosition[groupName] = new HandleReference(groupName, 0, 0);
            }

            return groupPosition[groupName];
        }

        /// <summary>
        /// Moves the cursor in place until Vacant reports the slot as free, wrapping to the next
        /// page at PageWidth. For example, with PageWidth 10 and the slot at page 0, index 9 taken,
        /// Index becomes 10, which is not below 10, so the cursor moves to page 1, index 0. The
        /// loop ends only when Vacant returns true.
        /// </summary>
        private void GetNextVacantHandle(HandleReference handleRef)
        {
            while (!this.Handles.Groups[handleRef.Group].Vacant(handleRef.Page, handleRef.Index, true, true))
            {
                handleRef.Index++;

                if (handleRef.Index >= this.Handles.Groups[handleRef.Group].PageWidth)
                {
                    handleRef.Page++;
                    handleRef.Index = 0;
                }
            }
        }

        [MenuAction("MoveHandlesToWorkspaceWindows", "Move Handle To Workspace Window", false)]
        public void MoveHandlesToWorkspaceWindows(string groupName)
        {
            if (this.Handles.Groups.ContainsKey(groupName))
            {
                List<Handle> handles = this.Handles.Groups[groupName].AllHandles();
                // Sorts by the linear position Page * PageWidth + Index. With PageWidth 10, page 1
                // index 2 scores 12 and page 0 index 9 scores 9, so handles are packed into their
                // destinations in their original reading order.
                handles.Sort((Handle a, Handle b) => { return (this.Handles.Groups[groupName].PageWidth * a.Page + a.Index) - (this.Handles.Groups[groupName].PageWidth * b.Page + b.Index); });

                // Rebuilt on every call, so each run scans every destination from its first slot.
                Dictionary<string, HandleReference> groupPosition = new Dictionary<string, HandleReference>();
                // One token covers every MoveHandle call made in this loop.
                AcwTransactionToken token = this.Handles.Session.CreateScriptToken(null);

                foreach (Handle handle in handles)
                {
                    HandleReference hRef = null;

                    // The first matching branch wins. A handle whose type has no branch, or whose
                    // destination group does not exist, keeps hRef null and is not moved.
                    if (handle is FixtureHandle && this.Handles.Groups.ContainsKey("Fixtures"))
                    {
                        hRef = GetGroupPosition(groupPosition, "Fixtures");
                    }
                    else if (handle is PlaybackHandle && this.Handles.Groups.ContainsKey("PlaybackWindow"))
                    {                        
                        hRef = GetGroupPosition(groupPosition, "PlaybackWindow");
                    }
                    else if (handle is GroupHandle && this.Handles.Groups.ContainsKey("Groups"))
                    {                        
                        hRef = GetGroupPosition(groupPosition, "Groups");
                    }
                    else if (handle is MacroHandle && this.Handles.Groups.ContainsKey("Macros"))
                    {                        
                        hRef = GetGroupPosition(groupPosition, "Macros");
                    }
                    else if (handle is WorkspaceHandle && this.Handles.Groups.ContainsKey("Workspaces"))
                    {
                        hRef = GetGroupPosition(groupPosition, "Workspaces");
                    }
                    else if(handle is PaletteHandle)
                    {
                        PaletteHandle pal = handle as PaletteHandle;
                        
                        // The Position flag is tested before Colour, so a palette with both goes
                        // to Positions. If the Positions group is missing, the Colour test runs
                        // next. Any remaining palette goes to Beams when that group exists.
                        if(pal.Info.PaletteInfo.AttributeGroups.HasFlag(AcwPaletteFlags.Position) && this.Handles.Groups.ContainsKey("Positions"))
                        {
                            hRef = GetGroupPosition(groupPosition, "Positions");
                        }

                        else if(pal.Info.PaletteInfo.AttributeGroups.HasFlag(AcwPaletteFlags.Colour) && this.Handles.Groups.ContainsKey("Colours"))
                        {
                            hRef = GetGroupPosition(groupPosition, "Colours");
                        }

                        else if (this.Handles.Groups.ContainsKey("Beams"))
                        {
                            hRef = GetGroupPosition(groupPosition, "Beams");
                        }
                    }

                    if (hRef != null)
                    {
                        // The cursor is not stepped past a slot after a move. The next handle for
                        // the same group restarts the vacancy scan at this slot, and Vacant
                        // decides whether it is now taken.
                        this.GetNextVacantHandle(hRef);
                        this.Handles.MoveHandle(token, handle, hRef.Group, hRef.Page, hRef.Index, false);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the operation interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
            // - No properties - do nothing
        }

        public override string XmlNodeName
        {
            get { return "compatibilityController"; }
        }
    }
}
