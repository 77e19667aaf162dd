using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Uses;
using Weltezo.Titan.Controllers.Editor.Larders;
using Weltezo.Titan.Controllers.Editor.Playbacks;

namespace Weltezo.Titan.Controllers.Editor
{
	/// <summary>
	///  Base Implementation for all Editor Controllers, allowing access to history and underlying methods and properties.
	/// </summary>
	public abstract class EditorBase : Controller
	{
		#region Private Members
		private SettingsController settings;
		private FixtureController fixtures;
		private MaskController maskController;
		private List<EditorItem> editorItems = new List<EditorItem>();
		#endregion

		#region Constructors
		public EditorBase(FixtureController fixtures, SettingsController settings, MaskController maskController, FixtureSelectionController selection, HistoryController history)
		{
			Fixtures = fixtures;
			Settings = settings;
			MaskController = maskController;
			SelectionManager = selection;
			History = history;
		}
		#endregion

		#region Public Methods

		#region Clear Methods
		/// <summary>
		/// Clear all values and channels, skips the additional clear parameters 
		/// </summary>
		[MenuAction("ClearAll", "Clear All")]
		public void Clear()
		{
			this.Clear(AcwRecordMask.All, false, false, 0);
		}

		/// <summary>
		/// Clears a range of parameters
		/// </summary>
		/// <param name="mask">mask to use</param>
		/// <param name="presets">should all values by cleared too?</param>
		/// <param name="clearAllProgrammers">should all programmers be cleared?</param>
		/// <param name="fadeTime">additional clear time</param>
		[MenuAction("Clear", "Clear Programmer", true)]
		public void Clear(AcwRecordMask mask, bool presets, bool clearAllProgrammers, float fadeTime)
		{
			// The restore point is taken before anything is cleared, so undo returns to the full
			// programmer state.
			History.CreateRestorePoint(AcwRestoreType.ClearProgrammer, null);
			foreach (EditorItem editorItem in EditorItems)
			{
				// Selection editors are skipped here. The selection is cleared explicitly below,
				// after the values.
				if (!(editorItem is SelectionEditorBase))
				{
					editorItem.Clear(mask, presets, false, clearAllProgrammers, fadeTime);
				}
			}
			// The selection is cleared only after the values, because the editors above may still
			// read it while clearing.
			SelectionManager.ContextProgrammerSelection.Clear();
			SelectionManager.ContextSelection.Clear();
		}

		public delegate void ClearHandler(AcwRecordMask mask, bool presets, bool clearAllProgrammers, float fadeTime);

		/// <summary>
		/// Clears all values and channels of the given fixtures
		/// </summary>
		/// <param name="handles">Handles to clear values and channels from</param>
		/// <param name="fadeTime">additional clear time</param>		
		[MenuAction("ClearFixtures", typeof(HandleRangeFloatHandler))]
		public void ClearFixtures(IEnumerable<Handle> handles, float fadeTime)
		{
			// A restore point is taken even when no fixture handles are found, so undo may record
			// a step with no changes.
			History.CreateRestorePoint(AcwRestoreType.ClearProgrammer, null);
			List<FixtureHandle> fixtures = new List<FixtureHandle>();
			// Handles that are not FixtureHandle are ignored.
			foreach (Handle handle in handles)
			{
				FixtureHandle fixtureHandle = handle as FixtureHandle;
				if (fixtureHandle != null)
				{
					fixtures.Add(fixtureHandle);
				}
			}

			if (fixtures.Count > 0)
			{
				foreach (EditorItem editorItem in EditorItems)
				{
					editorItem.ClearFixtures(fixtures, fadeTime);
				}
			}
		}
		/// <summary>
		/// Clears all values and channels of the fixtures in the given groups
		/// </summary>
		/// <param name="handles">Group handles to clear fixtures from</param>
		/// <param name="fadeTime">additional clear time</param>		
		[MenuAction("ClearFixturesInGroup", typeof(HandleRangeFloatHandler))]
		public void ClearFixturesInGroup(IEnumerable<Handle> handles, float fadeTime)
		{
			// Groups are expanded into their fixtures here. ClearFixtures then creates the single
			// restore point. A fixture that belongs to several groups is added more than once.
			List<Handle> fixtures = new List<Handle>();
			foreach (Handle handle in handles)
			{
				GroupHandle gHandle = handle as GroupHandle;
				// Groups without Info are skipped. GroupInfo itself is assumed to be set.
				if (gHandle != null && gHandle.Info != null)
				{
					foreach (int fixtureId in gHandle.Info.GroupInfo.FixtureIds)
					{
						fixtures.Add(this.Fixtures.GetFixtureHandle(fixtureId));
					}
				}
			}
			if (fixtures.Count > 0)
			{
				ClearFixtures(fixtures, fadeTime);
			}
		}

		public delegate void ClearSelectedHandler(AcwRecordMask mask, bool presets, float fadeTime);
		
		/// <summary>
		/// Clears all values and channels of the current selected fixtures without the ProgrammerSelectionEditor
		/// </summary>
		/// <param name="mask">mask to use</param>
		/// <param name="presets">should all values by cleared too?</param>
		/// <param name="fadeTime">additional clear time</param>
		[MenuAction("ClearSelectedFixtures", typeof(ClearSelectedHandler))]
		public void ClearSelectedFixtures(AcwRecordMask mask, bool presets, float fadeTime)
		{
			History.CreateRestorePoint(AcwRestoreType.ClearProgrammer, null);
			foreach (EditorItem editorItem in EditorItems)
			{
				// The editor currently holding the programmer selection is left untouched. Every
				// other editor clears selected fixtures only.
				if (editorItem != SelectionManager.ContextProgrammerSelection.Selection as EditorItem)
				{
					editorItem.Clear(mask, presets, true, false, fadeTime);
				}
			}
			this.SelectionManager.ContextProgrammerSelection.Clear();
			this.SelectionManager.ContextSelection.Clear();
		}

		public delegate void ClearControlHandler(MenuItem clearItem, bool selected);

		/// <summary>
		/// Clears the given control from the current selected fixtures
		/// </summary>
		/// <param name="menuItem">menu to clear</param>
		/// <param name="selected">should clear them from the current selection or the context selection</param>
		[MenuAction("ClearControl", "Clear Control")]
		public void ClearControl(MenuItem menuItem, bool selected)
		{
			// The menu item's Tag must hold a boxed int control id, otherwise the cast throws.
			ClearControl((int)menuItem.Tag, selected);
		}

		/// <summary>
		/// Clears the given control from the current selected fixtures
		/// </summary>
		/// <param name="controlId">control to clear</param>
		/// <param name="selected">should clear them from the current selection or the context selection</param>
		public void ClearControl(int controlId, bool selected)
		{
			History.CreateRestorePoint(AcwRestoreType.ClearProgrammer, null);
			foreach (EditorItem editorItem in EditorItems)
			{
				// This skips only ProgrammerSelectionEditor, a narrower test than the
				// SelectionEditorBase check in Clear.
				if (!(editorItem is ProgrammerSelectionEditor))
				{
					editorItem.Clear(controlId, selected);
				}
			}
		}
		#endregion

		/// <summary>
		/// Resets all editors and properties used
		/// </summary>
		public override void Reset()
		{
			// Reset creates no restore point, unlike the Clear methods.
			foreach (EditorItem editorItem in editorItems)
			{
				editorItem.Reset();
			}
		}

		/// <summary>
		/// Resets the editor and all properties and values
		/// </summary>
		public override void InitialiseShow()
		{
			// The base controller is initialised before its editor items.
			base.InitialiseShow();
			foreach (EditorItem editorItem in editorItems)
			{
				editorItem.InitialiseShow();
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets all editoritems used
		/// </summary>
		public List<EditorItem> EditorItems
		{
			get { return editorItems; }
		}
		#endregion

		#region Protected Properties
		/// <summary>
		/// Gets the SettingsController to use
		/// </summary>
		protected SettingsController Settings
		{
			get { return settings; }
			private set { settings = value; }
		}

		/// <summary>
		/// Gets the FixtureController to use
		/// </summary>
		protected FixtureController Fixtures
		{
			get { return fixtures; }
			private set { fixtures = value; }
		}

		/// <summary>
		/// Gets the MaskController to use
		/// </summary>
		public MaskController MaskController
		{
			get { return this.maskController; }
			set { this.maskController = value; }
		}

		/// <summary>
		/// Gets the FixtureSelectionController to use
		/// </summary>
		public FixtureSelectionController SelectionManager { get; set; }

		/// <summary>
		/// Gets the HistoryController to use
		/// </summary>
		public HistoryController History { get; set; }
		#endregion
	}
}
