/*
 * Fans each clear, reset and show-initialise request out to the editor items held in EditorItems.
 * Each clear entry point except ClearFixturesInGroup first creates a blind restore point through
 * History, so that point is taken before any item changes. It then calls every item, skipping
 * selection editors for some operations, and can finish by clearing the programmer and context
 * selections in SelectionManager. The constructor must receive a non-null History and
 * SelectionManager, because the clear methods use both without null checks.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System.Collections.Generic;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor.Selection;

namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// This class is responsible for all editor controllers. This includes all record modules, and various other programmer modules like proxyfixtures and vtp info.
    /// </summary>
    public abstract class EditorBase : Controller
    {
        /// <summary>
        /// Has the same parameters as ClearControl(MenuItem, bool).
        /// </summary>
        public delegate void ClearControlHandler(MenuItem clearItem, bool selected);
        /// <summary>
        /// Has the same parameters as the four-argument Clear overload.
        /// </summary>
        public delegate void ClearHandler(AcwRecordMask mask, bool presets, bool clearAllProgrammers, float fadeTime);

        private SettingsController  settings;
        private FixtureController   fixtures;
        /// <summary>
        /// Starts empty and is never replaced. EditorItems returns this same list, so anything
        /// added through it receives every later clear, reset and initialise call.
        /// </summary>
        private List<EditorItem>    editorItems     = new List<EditorItem>();
        private MaskController      maskController;

        /// <summary>
        /// CreateEditor
        /// </summary>
        /// <param name="fixtures"></param>
        /// <param name="settings"></param>
        public EditorBase(FixtureController fixtures, SettingsController settings, MaskController maskController, FixtureSelectionController selection, HistoryController history)
        {
            // Settings and Fixtures have private setters, so they are assigned only here.
            Fixtures                = fixtures;
            Settings                = settings;
            MaskController          = maskController;
            SelectionManager        = selection;
            History                 = history;
        }

        public override void Reset()
        {
            // Calls each item in list order; with an empty list nothing happens.
            foreach (EditorItem item in EditorItems)
            {
                item.Reset();
            }
        }

        /// <summary>
        /// Get all editor items
        /// </summary>
        public List<EditorItem> EditorItems
        {
            get
            {
                return editorItems;
            }
        }

        public override void InitialiseShow()
        {
            // Base initialisation runs before any editor item is initialised.
            base.InitialiseShow();

            foreach (EditorItem item in EditorItems)
            {
                item.InitialiseShow();
            }
        }

        /// <summary>
        /// Gets or sets the Titan settings controller.
        /// </summary>
        protected SettingsController Settings
        {
            get
            {
                return settings;
            }
            private set
            {
                settings    = value;
            }
        }

        /// <summary>
        /// Gets or sets the Titan fixture controller. 
        /// </summary>
        protected FixtureController Fixtures
        {
            get
            {
                return fixtures;
            }
            private set
            {
                fixtures    = value;
            }
        }

        public MaskController MaskController
        {
            get
            {
                return maskController;
            }

            set
            {
                maskController  = value;
            }
        }

        /// <summary>
        /// Gets or sets the Fixture SelectionManager. 
        /// </summary>
        public FixtureSelectionController SelectionManager { get; set; }

        /// <summary>
        /// Gets the Titan history controller.
        /// </summary>
        public HistoryController History { get; set; }

        /// <summary>
        /// Clears the show. This puts Titan back to start up mode.
        /// </summary>
        [MenuAction("ClearAll", "Clear All", false, MenuAPIVisibility.External)]
        public void Clear()
        {
            // Clears every record type, without presets, for the current programmer only, with no
            // fade.
            this.Clear(AcwRecordMask.All, false, false, 0.0f);
        }

        [MenuAction("Clear", "Clear Programmer", true, MenuAPIVisibility.External)]
        public void Clear(AcwRecordMask mask, bool presets, bool clearAllProgrammers, float fadeTime)
        {
            History.CreateRestorePoint(AcwRestoreType.Blind);

            foreach (EditorItem item in EditorItems)
            {
                // Selection editors are skipped here; the selection is cleared separately after
                // the loop. The third argument is false here, where ClearSelectedFixtures passes
                // true.
                if(item is SelectionEditorBase == false)
                {
                    item.Clear(mask, presets, false, clearAllProgrammers, fadeTime);
                }
            }

            // The programmer selection is cleared before the context selection, using the same
            // all-programmers flag as the items.
            SelectionManager.ContextProgrammerSelection.Clear(clearAllProgrammers);
            SelectionManager.ContextSelection.Clear(clearAllProgrammers);
        }

        [MenuAction("ClearEffects", "Clear Effects", true, MenuAPIVisibility.External)]
        public void ClearEffects(AcwShapeType effectMask, bool selected)
        {
            History.CreateRestorePoint(AcwRestoreType.Blind);

            foreach (EditorItem item in EditorItems)
            {
                // Selection editors take no part in effect clearing.
                if (item is SelectionEditorBase == false)
                {
                    item.ClearEffects(effectMask, selected);
                }
            }
        }

        [MenuAction("ClearFixtures", typeof(HandleRangeFloatHandler), null, false, MenuAPIVisibility.External)]
        public void ClearFixtures(IEnumerable<Handle> handles, float fadeTime)
        {
            History.CreateRestorePoint(AcwRestoreType.Blind);

            // Only FixtureHandle instances are kept; other handle types are ignored.
            List<FixtureHandle>     tempFixtures    = new List<FixtureHandle>();

            foreach (Handle handle in handles)
            {
                if (handle is FixtureHandle fixtureHandle)
                {
                    tempFixtures.Add(fixtureHandle);
                }
            }

            // With no fixture handles, no item is called, but the restore point above has already
            // been created. Unlike Clear, selection editors are not skipped here.
            if (tempFixtures.Count > 0)
            {
                foreach (EditorItem item in EditorItems)
                {
                    item.ClearFixtures(tempFixtures, fadeTime);
                }
            }
        }

        [MenuAction("ClearFixturesInGroup", typeof(HandleRangeFloatHandler), null, false, MenuAPIVisibility.External)]
        public void ClearFixturesInGroup(IEnumerable<Handle> handles, float fadeTime)
        {
            // Expands group handles into their fixtures. Groups with fixture ids {1,2} and {2,3}
            // give four entries, with fixture 2 twice, and duplicates are passed on. Non-group
            // handles and groups with null Info are ignored. The restore point comes from
            // ClearFixtures, so it is made only when at least one fixture was found. Null results
            // from GetFixtureHandle are dropped there by its type check.
            List<Handle>            tempFixtures    = new List<Handle>();
            IEnumerable<Handle>     fixtures        = handles;

            foreach (Handle handle in fixtures)
            {
                if (handle is GroupHandle groupHandle && groupHandle.Info != null)
                {
                    foreach (int id in groupHandle.Info.GroupInfo.FixtureIds)
                    {
                        tempFixtures.Add(Fixtures.GetFixtureHandle(id));
                    }
                }
            }

            if (tempFixtures.Count > 0)
            {
                ClearFixtures(tempFixtures, fadeTime);
            }
        }

        [MenuAction("ClearSelectedFixtures", "Clear Selected Fixtures", false, MenuAPIVisibility.External)]
        public void ClearSelectedFixtures(AcwRecordMask mask, bool presets, float fadeTime, bool clearSelection)
        {
            History.CreateRestorePoint(AcwRestoreType.Blind);

            foreach (EditorItem item in EditorItems)
            {
                // Skips only the item that is the current programmer selection. If that selection
                // is not an EditorItem, the cast gives null and no item is skipped.
                if (item != SelectionManager.ContextProgrammerSelection.Selection as EditorItem)
                {
                    item.Clear(mask, presets, true, false, fadeTime);
                }
            }

            // The selections are cleared only when requested, and only for the current programmer.
            if (clearSelection)
            {
                SelectionManager.ContextProgrammerSelection.Clear(false);
                SelectionManager.ContextSelection.Clear(false);
            }
        }

        [MenuAction("ClearControl", "Clear Attribute", false, MenuAPIVisibility.External)]
        public void ClearControl(MenuItem menuItem, bool selected)
        {
            // Tag must hold a boxed int. Any other type makes the unboxing cast throw
            // InvalidCastException, and a null Tag throws NullReferenceException.
            ClearControl((int)menuItem.Tag, selected);
        }

        public void ClearControl(int controlId, bool selected)
        {
            History.CreateRestorePoint(AcwRestoreType.Blind);

            foreach (EditorItem item in editorItems)
            {
                // Only ProgrammerSelectionEditor instances are skipped, not every
                // SelectionEditorBase as in Clear and ClearEffects.
                if (item is ProgrammerSelectionEditor == false)
                {
                    item.Clear(controlId, selected);
                }
            }
        }
    }
}
