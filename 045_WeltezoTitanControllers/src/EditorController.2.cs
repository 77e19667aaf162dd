/*
 * Builds and wires the programmer's editors and owns the "clear" options used by the programmer
 * menus. The constructor first creates the programmer selection editor and registers it as the
 * "Programmer" context selection. It then builds each editor type, or only those listed in
 * editorsToUse, and adds most of them to EditorItems. Finally it registers the Clear mask,
 * publishes itself to the menu Provider and resets the clear options. Three of the four clear
 * options are stored in Settings, while ClearSelected lives in a local menu property. On dispose,
 * the shape and key frame shape editors are released through setters that dispose the old
 * instance.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Utilities;
using Weltezo.Menus;
using System.Xml;
using System.Linq;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Acw.Fixtures;
using Weltezo.Titan.Companion;

namespace Weltezo.Titan.Controllers
{
	// Old showfiles will define active editors based on user profiles.
	// This dependance is limited to the following section of the XML document.
	// NOTE: If a more broad dependance is required, do not simply expand this
	//		 section. User profile use in old showfiles was wasteful.
	//	<editor xmlns=…>
	//		<colourFaderProperties>
	//			<exclusiveMode>false</exclusiveMode>
	//		</colourFaderProperties>
	//	</editor>
	//
	[MenuProvider("Programmer.Editor")]
	public class EditorController : EditorBase
	{
		#region Fields

		/// <summary>
		/// Id of the mask that the constructor registers with MaskController in Binary selection
		/// mode.
		/// </summary>
		public const string ClearMaskId = "Clear";

		/// <summary>
		/// Unlike the other clear options, which read and write Settings, this value lives only in
		/// this menu property under "Clear.Selected".
		/// </summary>
		[MenuProperty("Clear.Selected", false)]
		private readonly MenuProperty<bool> clearSelected = new MenuProperty<bool>(false);

		/// <summary>
		/// Passes null for editorsToUse, which makes the main constructor build every editor type.
		/// </summary>
		public EditorController(FixtureController fixtures, GroupController groups, HandleController handles,
		SettingsController settings, MaskController maskcontroller, FixtureSelectionController selectionManager,
		HistoryController history, ProgrammerController programmers, PixelMapController pixelMapper,
		ShapeController shapes, PlaybackController playbacks, KeyFrameShapeController keyFrameShapes,
		DistributedPropertiesController distributedProperties, PatchController patchController, PhysicalInformationController physicalInformation)
			: this(fixtures, groups, handles, settings, maskcontroller, selectionManager, history, programmers,
			pixelMapper, shapes, playbacks, keyFrameShapes, null, distributedProperties, patchController, physicalInformation)
		{ }

		/// <summary>
		/// editorsToUse filters which editors are built; null means all of them. Editors that are
		/// filtered out keep null in their property.
		/// </summary>
		public EditorController(FixtureController fixtures, GroupController groups, HandleController handles,
		SettingsController settings, MaskController maskcontroller, FixtureSelectionController selectionManager,
		HistoryController history, ProgrammerController programmers, PixelMapController pixelMapper,
		ShapeController shapes, PlaybackController playbacks, KeyFrameShapeController keyFrameShapes,
		IEnumerable<Type> editorsToUse, DistributedPropertiesController distributedProperties, PatchController patchController, PhysicalInformationController physicalInformation)
			: base(fixtures, settings, maskcontroller, selectionManager, history)
		{
			#region Editor Selections

			// Built before any other editor so that it can be registered and made the context
			// selection.
			ProgrammerSelection = new ProgrammerSelectionEditor("Programmer.Editor.Selection", handles, fixtures, SelectionManager.History,
			programmers, groups);

			SelectionManager.RegisterSelection("Programmer", ProgrammerSelection);
			// Several editors below take SelectionManager.ContextProgrammerSelection, so the
			// context has to be set before they are constructed.
			SelectionManager.SetContextSelection("Programmer");
			EditorItems.Add(ProgrammerSelection);

			#endregion
			#region Register Editors

			// FixtureEditor and ShapeEditor are built before IncludeEditor and OnOffEditor, which
			// receive them as arguments. If either is filtered out, those editors receive null.
			if (editorsToUse == null || editorsToUse.Contains(typeof(FixtureEditor)))
			{
				FixtureEditor = new FixtureEditor(fixtures, groups, SelectionManager.ContextProgrammerSelection, MaskController, history,
				distributedProperties, playbacks, handles, SelectionManager);
				EditorItems.Add(FixtureEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(GroupEditor)))
			{
				GroupEditor = new GroupEditor(fixtures, groups, handles, SelectionManager);
				EditorItems.Add(GroupEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(ShapeEditor)))
			{
				ShapeEditor = new ShapeEditor(fixtures, SelectionManager, handles, programmers, shapes, groups);
				EditorItems.Add(ShapeEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(KeyFrameShapeEditor)))
			{
				KeyFrameShapeEditor = new KeyFrameShapeEditor(fixtures, keyFrameShapes, shapes, SelectionManager, handles, History, groups);
				EditorItems.Add(KeyFrameShapeEditor);
			}

			// MacroEditor is created but is not added to EditorItems, unlike the other editors.
			if (editorsToUse == null || editorsToUse.Contains(typeof(MacroEditor)))
			{
				MacroEditor = new MacroEditor(fixtures, SelectionManager.ContextProgrammerSelection);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(IncludeEditor)))
			{
				// The shapeEditor backing field is passed here; it holds the ShapeEditor built
				// above, or null if ShapeEditor was not requested.
				IncludeEditor = new IncludeEditor(fixtures, SelectionManager.ContextProgrammerSelection, handles, MaskController, FixtureEditor, SelectionManager, shapeEditor, playbacks, programmers, history);
				EditorItems.Add(IncludeEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(PatchEditor)))
			{
				PatchEditor = new PatchEditor(fixtures, SelectionManager.ContextProgrammerSelection, MaskController, handles, SelectionManager, patchController);
				EditorItems.Add(PatchEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(SelectIfEditor)))
			{
				// SelectIfEditor and PixelMapEditor take the general ContextSelection rather than
				// ContextProgrammerSelection.
				SelectIfEditor = new SelectIfEditor(fixtures, selectionManager.ContextSelection, selectionManager, playbacks);
				EditorItems.Add(SelectIfEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(PixelMapEditor)))
			{
				PixelMapEditor = new PixelMapEditor(fixtures, selectionManager.ContextSelection, programmers, groups, pixelMapper, history, playbacks);
				EditorItems.Add(PixelMapEditor);
			}

			if (editorsToUse == null || editorsToUse.Contains(typeof(OnOffEditor)))
			{
				OnOffEditor = new OnOffEditor(fixtures, SelectionManager.ContextProgrammerSelection, handles, MaskController, FixtureEditor, SelectionManager, shapeEditor, playbacks);
				EditorItems.Add(OnOffEditor);
			}
			#endregion

			// Register Fixture ClearFlags Here as we deal with handle specific flags which arent in FixtureEditor

			MaskController.RegisterMask(ClearMaskId, IpcgbesMask.MaskSelectionModes.Binary);

			// Registration runs before RefreshProperties, so the defaults written next go through
			// an already registered controller.
			RegisterInterfaces();
			RefreshProperties();
		}

		public override void RegisterInterfaces()
		{
			// Exposes this controller as the "Editor.Controller" property and as a menu provider
			// for the "Programmer.Editor" attribute.
			Provider.RegisterProperty("Editor.Controller", this);
			Provider.RegisterProvider(this);
		}

		// Resets the clear properties to their defaults.
		protected override void RefreshProperties()
		{
			// Clear Properties
			ClearResetMask = true;
			// ClearResetMask, ClearPresets and ClearRelease write through to Settings, so this
			// reset changes those shared settings. ClearSelected only changes the local menu
			// property.
			ClearSelected = false;
			ClearPresets = false;
			ClearRelease = false;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Re-queried from ProgrammerSelection on every read; nothing is cached.
		/// </summary>
		public IEnumerable<FixtureHandle> ProgrammerFixtures { get { return ProgrammerSelection.GetProgrammerFixtures(); } }

		public bool ClearResetMask { get { return Settings.ClearResetMask; } set { Settings.ClearResetMask = value; } }
		public bool ClearSelected { get { return clearSelected.Value; } set { clearSelected.Value = value; } }
		public bool ClearPresets { get { return Settings.ClearPresets; } set { Settings.ClearPresets = value; } }
		public bool ClearRelease { get { return Settings.ClearRelease; } set { Settings.ClearRelease = value; } }

		#endregion
		#region Grouping of Editors

		protected ProgrammerSelectionEditor ProgrammerSelection { get; set; }

		public FixtureEditor FixtureEditor { get; protected set; }

		private ShapeEditor shapeEditor;
		public ShapeEditor ShapeEditor
		{
			get { return shapeEditor; }
			// Assigning a different editor disposes the current one first. Assigning null disposes
			// it and leaves the property empty. Assigning the same instance does nothing.
			protected set
			{
				if (value != shapeEditor)
				{
					if (shapeEditor != null) { shapeEditor.Dispose(); }
					shapeEditor = value;
				}
			}
		}

		private KeyFrameShapeEditor keyFrameShapeEditor;
		public KeyFrameShapeEditor KeyFrameShapeEditor
		{
			get { return keyFrameShapeEditor; }
			// Same dispose-on-replace rule as ShapeEditor, but only this class can set it.
			private set
			{
				if (value != keyFrameShapeEditor)
				{
					if (keyFrameShapeEditor != null) { keyFrameShapeEditor.Dispose(); }
					keyFrameShapeEditor = value;
				}
			}
		}

		private MacroEditor macroEditor;
		/// <summary>
		/// These editors use plain setters: replacing one does not dispose the previous instance.
		/// </summary>
		public MacroEditor MacroEditor { get { return macroEditor; } set { macroEditor = value; } }

		private IncludeEditor includeEditor;
		public IncludeEditor IncludeEditor { get { return includeEditor; } set { includeEditor = value; } }

		private OnOffEditor onOffEditor;
		public OnOffEditor OnOffEditor { get { return onOffEditor; } set { onOffEditor = value; } }

		private PatchEditor patchEditor;
		public PatchEditor PatchEditor { get { return patchEditor; } set { patchEditor = value; } }

		private SelectIfEditor selectIfEditor;
		public SelectIfEditor SelectIfEditor { get { return selectIfEditor; } set { selectIfEditor = value; } }

		public PixelMapEditor PixelMapEditor { get; set; }

		public GroupEditor GroupEditor { get; set; }

		#endregion

		#region Saving/Loading Methods

		/// <summary>
		/// Matches the legacy "editor" section described at the top of the class.
		/// </summary>
		public override string XmlNodeName { get { return "editor"; } }

		/// <summary>
		/// Only the old user-profile settings are read, by FixtureEditor. This requires
		/// FixtureEditor to have been built, and titanUpdated is always false.
		/// </summary>
		public override void Load(XmlNode node, out bool titanUpdated)
		{
			titanUpdated = false;
			FixtureEditor.LoadOldUserSettings(node);
		}

		private bool disposed = false;

		public override void Dispose(bool disposing)
		{
			try
			{
				// The disposed flag makes repeated calls skip editor disposal. Setting the editors
				// to null goes through their setters, which dispose them.
				if (disposing && !disposed)
				{
					ShapeEditor = null;
					KeyFrameShapeEditor = null;
				}
			}
			finally
			{
				// Inside finally, so the flag is set and base disposal runs even if an editor's
				// Dispose throws.
				disposed = true;
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}
