/*
 * Builds and owns the programmer editing controller. It holds a programmer selection and a set of
 * sub-editors, each built only when an optional type list allows it, and adds most of them to the
 * inherited EditorItems collection. The constructor registers the selection with the selection
 * manager and makes it the context before building the editors that read that context. It then
 * registers a binary clear mask, the menu interfaces and the distributed properties, and hooks
 * patch and world-change events that clear the programmer. Three clear options are backed by
 * shared Settings and one by a distributed menu property. Dispose releases the two shape editors
 * through their setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Shapes;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider("Programmer.Editor")]
	public class EditorController : EditorBase, IDistributedMenuProperties
	{
		/// <summary>
		/// Delegates to the programmer selection, which the constructor creates before anything
		/// else, so this is usable once construction finishes.
		/// </summary>
		public IEnumerable<FixtureHandle> ProgrammerFixtures
		{
			get
			{
				return ProgrammerSelection.GetProgrammerFixtures();
			}
		}

		/// <summary>
		/// Reads and writes Settings directly, so the value lives with the settings object rather
		/// than this instance; RefreshProperties sets it to true during construction.
		/// </summary>
		public bool ClearResetMask
		{
			get
			{
				return Settings.ClearResetMask;
			}
			set
			{
				Settings.ClearResetMask = value;
			}
		}
		public const string ClearMaskId = "Clear";

		/// <summary>
		/// Published to menus as "Clear.Selected". Unlike the other clear options, this one is kept
		/// in a DistributedProperty rather than in Settings, and it starts false.
		/// </summary>
		[MenuProperty("Clear.Selected", false)]
		private readonly DistributedProperty<bool> clearSelected = new DistributedProperty<bool>(false)
			{
				DisplayName = "Clear Selected Fixtures",
				Description = "Clear only selected fixtures or if no fixtures are selected all fixtures from the programmer."
			};
		public bool ClearSelected
		{
			get
			{
				return clearSelected.Value;
			}
			set
			{
				clearSelected.Value = value;
			}
		}
		/// <summary>
		/// Like ClearResetMask, this and ClearRelease pass straight through to Settings;
		/// RefreshProperties resets both to false.
		/// </summary>
		public bool ClearPresets
		{
			get
			{
				return Settings.ClearPresets;
			}
			set
			{
				Settings.ClearPresets = value;
			}
		}
		public bool ClearRelease
		{
			get
			{
				return Settings.ClearRelease;
			}
			set
			{
				Settings.ClearRelease = value;
			}
		}

		private ProgrammerSelectionEditor selection;
		protected ProgrammerSelectionEditor ProgrammerSelection
		{
			get
			{
				return selection;
			}
			set
			{
				selection = value;
			}
		}

		private FixtureEditor fixtureEditor;
		public FixtureEditor FixtureEditor
		{
			get
			{
				return fixtureEditor;
			}
            protected set
			{
				fixtureEditor = value;
			}
		}

		public GroupEditor GroupEditor { get; set; }
		
		public TimelineEditor TimelineEditor { get; set; }
		
		public TitanSurfaceEditor TitanSurfaceEditor { get; set; }
		
		private ShapeEditor shapeEditor;
		public ShapeEditor ShapeEditor
		{
			get
			{
				return shapeEditor;
			}
			protected set
			{
				// Assigning a different instance disposes the previous one, so the controller owns
				// whatever editor it holds. Assigning the same instance does nothing. Assigning
				// null disposes and clears the editor, which Dispose relies on.
				if (!ReferenceEquals(value, shapeEditor))
				{
					if (shapeEditor != null)
					{
						shapeEditor.Dispose();
					}                
					shapeEditor = value;
				}
			}
		}

		private KeyFrameShapeEditor keyFrameShapeEditor;

		public KeyFrameShapeEditor KeyFrameShapeEditor
		{
			get
			{
				return keyFrameShapeEditor;
			}
			private set
			{
				// Same ownership rule as ShapeEditor: replacing or nulling the editor disposes the
				// old one.
				if ( !ReferenceEquals(value, keyFrameShapeEditor))
				{
					if (keyFrameShapeEditor != null)
					{
						keyFrameShapeEditor.Dispose();
					}
					keyFrameShapeEditor = value;
				}
			}
		}

		private PatchEditor patchEditor;
		public PatchEditor PatchEditor
		{
			get
			{
				return patchEditor;
			}
			set
			{
				patchEditor = value;
			}
		}
		private IncludeEditor includeEditor;
		public IncludeEditor IncludeEditor
		{
			get
			{
				return includeEditor;
			}
			set
			{
				includeEditor = value;
			}
		}
		private OnOffEditor onOffEditor;
		public OnOffEditor OnOffEditor
		{
			get
			{
				return onOffEditor;
			}
			set
			{
				onOffEditor = value;
			}
		}
		private MacroEditor macroEditor;
		public MacroEditor MacroEditor
		{
			get
			{
				return macroEditor;
			}
			set
			{
				macroEditor = value;
			}
		}

		private Editor.Selection.SelectIfEditor selectIfEditor;
		public Editor.Selection.SelectIfEditor SelectIfEditor
		{
			get => selectIfEditor;
			set => selectIfEditor = value;
		}

		public Editor.Programmer.PixelMapEditor PixelMapEditor { get; set; }

		public override string XmlNodeName
		{
			get
			{
				return "editor";
			}
		}

		/// <summary>
		/// Passes null for editorsToUse, which makes the main constructor create every optional
		/// editor.
		/// </summary>
		public EditorController(FixtureController fixtures, GroupController groups, HandleController handles,
			SettingsController settings, MaskController maskcontroller,
			Editor.Selection.FixtureSelectionController selectionManager, HistoryController history, ProgrammerController programmers, PixelMapController pixelMapper, ShapeController shapes, PlaybackController playbacks, KeyFrameShapeController keyFrameShapes, DistributedPropertiesController distributedProperties, PatchController patchController, PhysicalInformationController physicalInformation, TimelineController timelines, TimecodeController timecode, TitanSurfaceController titanSurfaces)
            : this(fixtures, groups, handles, settings, maskcontroller, selectionManager, history, programmers, pixelMapper, shapes, playbacks, keyFrameShapes, null, distributedProperties, patchController, physicalInformation, timelines, timecode, titanSurfaces)
		{

		}

		/// <summary>
		/// editorsToUse limits which optional editors are built, and null means all of them.
		/// Editors left out keep a null property.
		/// </summary>
		public EditorController( FixtureController fixtures, GroupController groups, HandleController handles,
			SettingsController settings, MaskController maskcontroller,
			Editor.Selection.FixtureSelectionController selectionManager, HistoryController history, ProgrammerController programmers, PixelMapController pixelMapper, ShapeController shapes, PlaybackController playbacks, KeyFrameShapeController keyFrameShapes, IEnumerable<Type> editorsToUse, 
			DistributedPropertiesController distributedProperties, PatchController patchController, PhysicalInformationController physicalInformation, TimelineController timelines, TimecodeController timecode, TitanSurfaceController titanSurfaces)
			: base(fixtures, settings, maskcontroller, selectionManager, history)
		{
			// Built first and without condition, because ProgrammerFixtures and the selection
			// registration below depend on it.
			ProgrammerSelection = new ProgrammerSelectionEditor("Programmer.Editor.Selection", handles, fixtures, SelectionManager.History, programmers, groups);

			// The selection is registered under "Programmer" and made the context before any
			// editor is created, because several editors are handed
			// SelectionManager.ContextProgrammerSelection in their constructors.
			SelectionManager.RegisterSelection("Programmer", ProgrammerSelection);
			SelectionManager.SetContextSelection("Programmer");

			EditorItems.Add(ProgrammerSelection);
			if(editorsToUse == null || editorsToUse.Contains(typeof(FixtureEditor)))
			{
				FixtureEditor = new FixtureEditor(fixtures, groups, SelectionManager.ContextProgrammerSelection, 
                    MaskController, history, distributedProperties, playbacks, handles, SelectionManager);

				EditorItems.Add(FixtureEditor);
			}

			if(editorsToUse == null || editorsToUse.Contains(typeof(GroupEditor)))
			{
				GroupEditor = new GroupEditor(fixtures, groups, handles, SelectionManager);
				EditorItems.Add(GroupEditor);
			}
			if(editorsToUse == null || editorsToUse.Contains(typeof(ShapeEditor)))
			{
				ShapeEditor = new ShapeEditor(fixtures, SelectionManager, handles, programmers, shapes, groups);
				EditorItems.Add(ShapeEditor);
			}
			if(editorsToUse == null || editorsToUse.Contains(typeof(KeyFrameShapeEditor)))
			{
				KeyFrameShapeEditor = new KeyFrameShapeEditor(fixtures, keyFrameShapes, shapes, SelectionManager, handles, History, groups);
				EditorItems.Add(KeyFrameShapeEditor);
			}
			if(editorsToUse == null || editorsToUse.Contains(typeof(MacroEditor)))
			{
				MacroEditor = new MacroEditor(fixtures, SelectionManager.ContextProgrammerSelection);
			}

			if(editorsToUse == null || editorsToUse.Contains(typeof(IncludeEditor)))
			{
				// Receives FixtureEditor and the shapeEditor field as they stand at this point, so
				// both must be built earlier in this sequence. If either was excluded by
				// editorsToUse, null is passed.
				IncludeEditor = new IncludeEditor(fixtures, SelectionManager.ContextProgrammerSelection, handles, MaskController, FixtureEditor, SelectionManager,
					shapeEditor, playbacks, programmers, history);

				EditorItems.Add(IncludeEditor);
			}
			if (editorsToUse == null || editorsToUse.Contains(typeof(PatchEditor)))
			{
				PatchEditor = new PatchEditor(fixtures, SelectionManager.ContextProgrammerSelection, MaskController, handles, SelectionManager, patchController);

				EditorItems.Add(PatchEditor);
			}
			if (editorsToUse == null || editorsToUse.Contains(typeof(Editor.Selection.SelectIfEditor)))
			{
				// Unlike the programmer editors above, SelectIfEditor and PixelMapEditor take the
				// ContextSelection of the selectionManager parameter rather than
				// ContextProgrammerSelection.
				SelectIfEditor = new Editor.Selection.SelectIfEditor(fixtures, selectionManager.ContextSelection, selectionManager, playbacks, pixelMapper, groups, shapes);

				EditorItems.Add(SelectIfEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(Editor.Programmer.PixelMapEditor)))
			{
				PixelMapEditor = new Editor.Programmer.PixelMapEditor(fixtures, selectionManager.ContextSelection, programmers, groups, pixelMapper, history, playbacks);

				EditorItems.Add(PixelMapEditor);
			}
			if(editorsToUse == null || editorsToUse.Contains(typeof(OnOffEditor)))
			{
				// Depends on FixtureEditor and shapeEditor having been built above, in the same
				// way as IncludeEditor.
				OnOffEditor = new OnOffEditor(fixtures, SelectionManager.ContextProgrammerSelection, handles, MaskController, FixtureEditor, SelectionManager,
					shapeEditor, playbacks);

				EditorItems.Add(OnOffEditor);
			}
			if (editorsToUse == null || editorsToUse.Contains(typeof(TimelineEditor)))
			{
				TimelineEditor = new TimelineEditor(fixtures, timelines, timecode, Settings);

				EditorItems.Add(TimelineEditor);
			}
			if (editorsToUse == null || editorsToUse.Contains(typeof(TitanSurfaceEditor)))
			{
				TitanSurfaceEditor = new TitanSurfaceEditor(fixtures, titanSurfaces);

				EditorItems.Add(TitanSurfaceEditor);
			}

			// Registers the mask named by ClearMaskId on the shared MaskController with binary
			// selection mode.
			MaskController.RegisterMask(ClearMaskId, IpcgbesMask.MaskSelectionModes.Binary);

			RegisterInterfaces();

			RefreshProperties();
			
			// The client is registered after RefreshProperties, so the distributed clear option
			// already holds its default.
			distributedProperties.RegisterDistributedPropertiesClient(this);

			// Both event sources are optional; a null controller just skips its subscription.
			if (patchController != null)
			{
				patchController.PersonalityUpdated += OnPatchController_PersonalityUpdated;
			}

			if (handles != null)
			{
				handles.CurrentWorldChanged += Handles_CurrentWorldChanged;
			}
		}
		/// <summary>
		/// A personality change clears across the full record mask, unlike the parameterless Clear
		/// used when the current world changes.
		/// </summary>
		private void OnPatchController_PersonalityUpdated(object sender, EventArgs e)
		{
			Clear(Weltezo.Acw.Titan.AcwRecordMask.All, true, true, 0);
		}

		private void Handles_CurrentWorldChanged(object sender, EventArgs<string> e)
		{
			Clear();
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Editor.Controller", this);
	
			Provider.RegisterProvider(this);
		}

		/// <summary>
		/// Restores the clear defaults. Because three of these write to Settings, constructing a
		/// controller also resets those shared settings.
		/// </summary>
		protected override void RefreshProperties()
		{
			ClearResetMask = true;
			ClearSelected = false;
			ClearPresets = false;
			ClearRelease = false;
		}

		/// <summary>
		/// Reads only the fixture editor's older user settings from the node, and only when that
		/// editor was created; titanUpdated is always reported false.
		/// </summary>
		public override void Load(XmlNode node, out bool titanUpdated)
		{
			titanUpdated = false;

			FixtureEditor?.LoadOldUserSettings(node);
		}
		#region IDistributedPropertiesClient Members

		/// <summary>
		/// Returns the same Provider that RegisterInterfaces registers this controller with.
		/// </summary>
		public ActionProvider GetActionProvider()
		{
			return Provider;
		}

		#endregion

		private bool disposed;
		/// <summary>
		/// Releases the shape editors once, on the disposing path, by nulling them so their setters
		/// dispose them. The finally block marks the instance disposed and calls the base even if
		/// that release throws. A second call skips the release but still reaches the base.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (!disposed)
					{
						ShapeEditor = null;
						KeyFrameShapeEditor = null;
					}
				}
			}
			finally
			{
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
