/*
 * Represents a screen window as a menu whose position and size are fractions of a 2 by 2 layout
 * space, loaded from a menu XML node and completed from inherited windows during Build. LoadXml
 * reads geometry, font, scroll offsets, region settings and button visibility, and Build then
 * fills whatever is still unset from each inherited LayoutWindow. Geometry changes go through the
 * Display setters or the SetLayout overloads. These raise DisplayPropertyChanged and re-derive
 * CurrentLayoutIndex from the preset list AvailableLayouts. While Maximised is set, the Display
 * values report the full 2 by 2 area, and the stored X, Y, Width and Height keep the normal
 * geometry.
 */
namespace Weltezo.Screens.Layout.Stack
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Xml;
	using Weltezo.General.ExceptionHandling;
	using Weltezo.Menus;
	using Weltezo.Menus.Language;
	using Weltezo.Menus.Providers;
	using Weltezo.Screens.Layout.Scrolling;

	public class LayoutWindow : Menu, IScrollable
	{
		public const string MenuTypeWindow = "window";

		/// <summary>
		/// Stored geometry, independent of Maximised; the Display properties are what callers see
		/// while maximised.
		/// </summary>
		private float x;
		private float y;
		private float width = 1.0f;
		private float height = 1.0f;

		// Default Window properties used for un-maximising.
		private float defaultX;
		private float defaultY;
		private float defaultWidth = 1.0f;
		private float defaultHeight = 1.0f;

		/// <summary>
		/// Preset layouts used by CurrentLayoutIndex and SetLayout(int), in the same 2 by 2 units;
		/// for example index 1 (0,0,2,1) spans the full width at half height, and index 3 (1,0,1,2)
		/// is the right half at full height.
		/// </summary>
		public static List<WindowState> AvailableLayouts = new List<WindowState>();
		/// <summary>
		/// Geometry reported by the Display properties while maximised; it is not among
		/// AvailableLayouts, so CheckLayoutIndex keeps the previous index when maximised.
		/// </summary>
		private static WindowState MaximisedState = new WindowState(0, 0, 2, 2);

		private string regionId;
		private List<string> substituteRegionIds = new List<string>();

		/// <summary>
		/// Set when this window's own XML names a region or substitutes; Build copies region
		/// settings from an inherited window only while this is false.
		/// </summary>
		private bool RegionPropertySet;

		/// <summary>
		/// Null until loaded or inherited; CloseVisible and MenuVisible read null as false.
		/// </summary>
		private ActionParameter closeVisible;
		private ActionParameter menuVisible;
		private bool persist = true;

		static LayoutWindow()
		{
			AvailableLayouts.Add(new WindowState(0, 0, 1, 1));
			AvailableLayouts.Add(new WindowState(0, 0, 2, 1));
			AvailableLayouts.Add(new WindowState(1, 0, 1, 1));
			AvailableLayouts.Add(new WindowState(1, 0, 1, 2));
			AvailableLayouts.Add(new WindowState(1, 1, 1, 1));
			AvailableLayouts.Add(new WindowState(0, 1, 2, 1));
			AvailableLayouts.Add(new WindowState(0, 1, 1, 1));
			AvailableLayouts.Add(new WindowState(0, 0, 1, 2));
		}

		public LayoutWindow(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
			: base(id, parentLibrary, pluginManager)
		{
		}

		public bool Persist
		{
			get { return this.persist; }
			set { this.persist = value; }
		}

		#region LoadXml

		public override void LoadXml(XmlNode node, MenuLanguage language)
		{
			base.LoadXml(node, language);

			// Only nodes of the window menu type are read; any other type keeps every field
			// initialiser default.
			if (MenuType == MenuTypeWindow)
			{
				float value;

				// Each location and size value is also kept as the default that the Maximised
				// setter restores; a missing or unparsable attribute leaves both untouched.
				if (LoadValue(node, "properties/location/@x", out value))
				{
					DisplayX = value;
					this.defaultX = value;
				}

				if (LoadValue(node, "properties/location/@y", out value))
				{
					DisplayY = value;
					this.defaultY = value;
				}

				if (LoadValue(node, "properties/size/@width", out value))
				{
					DisplayWidth = value;
					this.defaultWidth = value;
				}

				if (LoadValue(node, "properties/size/@height", out value))
				{
					DisplayHeight = value;
					this.defaultHeight = value;
				}

				var fontFamilyNode = node.SelectSingleNode("properties/font/@family");

				if (fontFamilyNode != null)
				{
					this.FontFamily = language.LocalizeFont(fontFamilyNode.Value);
				}

				if (LoadValue(node, "properties/scroll/@verticalScrollOffset", out value))
				{
					this.VerticalScrollOffset = value;
				}

				if (LoadValue(node, "properties/scroll/@horizontalScrollOffset", out value))
				{
					this.HorizontalScrollOffset = value;
				}

				var regionIdNode = node.SelectSingleNode("properties/region/@id");

				if (regionIdNode != null)
				{
					RegionId = regionIdNode.Value;
					this.RegionPropertySet = true;
				}

				var substituteRegionsNode = node.SelectSingleNode("properties/region/@substitutes");

				if (substituteRegionsNode != null)
				{
					// Appends the split list to any entries already present rather than replacing
					// them.
					this.SubstituteRegionIds.AddRange(ActionParameter.SplitStringList(substituteRegionsNode.Value, true));
					this.RegionPropertySet = true;
				}

				// Reuses regionIdNode for the fixed flag; a value that bool.TryParse rejects
				// leaves IsRegionFixed unchanged.
				regionIdNode = node.SelectSingleNode("properties/region/@fixed");
				bool fixedFlagValue;

				if (regionIdNode != null && bool.TryParse(regionIdNode.Value, out fixedFlagValue))
				{
					IsRegionFixed = fixedFlagValue;
				}

				var closeVisibleNode = node.SelectSingleNode("properties/buttons/close/@visible");

				if (closeVisibleNode != null)
				{
					this.closeVisible = ActionParameter.ParseValue("closeVisible", closeVisibleNode.Value, this);
				}

				var menuVisibleNode = node.SelectSingleNode("properties/buttons/menu/@visible");

				if (menuVisibleNode != null)
				{
					this.menuVisible = ActionParameter.ParseValue("menuVisible", menuVisibleNode.Value, this);
				}

				XmlNodeList regionNamesNodeList = node.SelectNodes("properties/regions/region[@id]");

				foreach (XmlNode regionNode in regionNamesNodeList)
				{
					// Maps each region id to its translated text; a repeated id keeps the last one
					// read.
					this.RegionNames[regionNode.Attributes["id"].Value] = language.Translate(regionNode.InnerText);
				}

				var persistModeNode = node.SelectSingleNode("properties/workspace/@persist");

				if (persistModeNode != null)
				{
					// bool.Parse accepts only true or false, ignoring case and surrounding
					// whitespace, and throws FormatException on anything else.
					Persist = bool.Parse(persistModeNode.Value);
				}
			}
		}

		/// <summary>
		/// Returns false with value 0 when the node is missing or its text does not parse. Parsing
		/// uses the invariant culture and allows a sign, a decimal point and surrounding
		/// whitespace, but no exponent or group separators, so "-0.5" parses while "1e-1" and "1,5"
		/// fail.
		/// </summary>
		private bool LoadValue(XmlNode node, string path, out float value)
		{
			var n = node.SelectSingleNode(path);
			value = 0f;
			return n != null && float.TryParse(n.Value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out value);
		}

		public override void Build(MenuLanguage language)
		{
			// IsBuilt makes Build run once; later calls do nothing.
			if (!IsBuilt)
			{
				base.Build(language);

				// Each inherited menu is built before its values are read, so its own inherited
				// settings are already filled in. Settings this window already has win, and among
				// inherited windows the earliest in InheritedMenus wins, because each copy happens
				// only while the target is still unset.
				foreach (var menu in InheritedMenus)
				{
					menu.Build(language);

					var window = menu as LayoutWindow;

					if (!RegionPropertySet && window != null && window.RegionPropertySet)
					{
						RegionId = window.RegionId;
						SubstituteRegionIds.AddRange(window.SubstituteRegionIds);
						RegionPropertySet = true;
					}

					if (string.IsNullOrEmpty(FontFamily))
					{
						FontFamily = window.FontFamily;
					}

					if (closeVisible == null && window.closeVisible != null)
					{
						this.closeVisible = window.closeVisible;
					}

					if (menuVisible == null && window.menuVisible != null)
					{
						this.menuVisible = window.menuVisible;
					}

					// Region names from this window's XML take precedence; inherited ids are added
					// only when absent.
					foreach (KeyValuePair<string, string> regionName in window.RegionNames)
					{
						if (!RegionNames.ContainsKey(regionName.Key))
						{
							RegionNames[regionName.Key] = regionName.Value;
						}
					}
				}

				this.IsBuilt = true;
			}
		}

		#endregion LoadXml

		public string RegionId
		{
			get { return this.regionId; }
			// Changing the region clears DisplayRegionId.
			set { this.regionId = value; DisplayRegionId = null; }
		}

		public string DisplayRegionId { get; set; }

		public List<string> SubstituteRegionIds
		{
			get { return this.substituteRegionIds; }
		}

		public bool IsRegionFixed { get; set; }

		public float DisplayX
		{
			// While maximised the getter reports the full-area value, not the stored x.
			get { return Maximised ? MaximisedState.X : this.x; }
			set
			{
				if (this.x != value)
				{
					// Stored values are rounded to four decimal places, so 0.123456 is stored as
					// 0.1235.
					this.x = (float)Math.Round(value, 4);
					OnDisplayPropertiesChanged();
				}
			}
		}

		public float Left
		{
			get { return DisplayX; }
		}

		public float DisplayY
		{
			get { return Maximised ? MaximisedState.Y : this.y; }
			set
			{
				if (this.y != value)
				{
					this.y = (float)Math.Round(value, 4);
					OnDisplayPropertiesChanged();
				}
			}
		}

		public float Top
		{
			get { return DisplayY; }
		}

		public float DisplayWidth
		{
			get { return Maximised ? MaximisedState.Width : this.width; }
			set
			{
				if (this.width != value)
				{
					this.width = (float)Math.Round(value, 4);
					OnDisplayPropertiesChanged();
				}
			}
		}

		public float Right
		{
			get { return Left + DisplayWidth; }
		}

		public float DisplayHeight
		{
			get { return Maximised ? MaximisedState.Width : this.height; }
			set
			{
				if (this.height != value)
				{
					this.height = (float)Math.Round(value, 4);
					OnDisplayPropertiesChanged();
				}
			}
		}

		/// <summary>
		/// Raw stored geometry, ignoring Maximised; the Maximised setter uses these to detect a
		/// window that already fills the 2 by 2 area.
		/// </summary>
		public float X
		{
			get { return this.x; }
		}

		public float Y
		{
			get { return this.y; }
		}

		public float Width
		{
			get { return this.width; }
		}

		public float Height
		{
			get { return this.height; }
		}

		private string fontFamily = string.Empty;

		public string FontFamily
		{
			get { return this.fontFamily; }
			set { this.fontFamily = value; }
		}

		public bool CloseVisible
		{
			// The parsed parameter value is cast to bool, so it must evaluate to a boolean.
			get { return this.closeVisible != null && (bool)this.closeVisible.Value; }
		}

		public bool MenuVisible
		{
			get { return this.menuVisible != null && (bool)this.menuVisible.Value; }
		}

		public float Bottom
		{
			get { return Top + DisplayHeight; }
		}

        public event EventHandler DisplayPropertyChanged;

        public enum Visibility
        {
            Hidden = 0,
            Partial,
            Visible
        };

        // Whether to render visible decorations (movable, closeable).
        private LayoutDecorations layoutMode;
		/// <summary>
		/// Setting a different mode raises DisplayPropertyChanged, as geometry changes do.
		/// </summary>
		public LayoutDecorations LayoutMode
		{
			get { return this.layoutMode; }
			set {
				if (this.layoutMode != value) {
					this.layoutMode	= value;
					OnDisplayPropertiesChanged();
				}
			}
		}

		/// <summary>
		/// Raises the event first and only then recomputes CurrentLayoutIndex, so handlers run
		/// before the index reflects the new geometry.
		/// </summary>
		protected virtual void OnDisplayPropertiesChanged()
		{
			if (DisplayPropertyChanged != null) DisplayPropertyChanged(this, EventArgs.Empty);
			CheckLayoutIndex();
		}

		private Visibility visible;

		/// <summary>
		/// Written by VisibilityGrid.SetVisibilities; VisibleChanged fires only on an actual
		/// change.
		/// </summary>
		public Visibility Visible
		{
			get { return this.visible; }
			set
			{
				if (this.visible != value)
				{
					this.visible = value;
					OnVisibleChanged();
				}
			}
		}

		/// <summary>
		/// Event raised when the visiblity of a window has changed.
		/// </summary>
		public event EventHandler VisibleChanged;

		protected void OnVisibleChanged()
		{
			if (VisibleChanged != null) VisibleChanged(this, EventArgs.Empty);
		}

		private MenuStack contextMenu;

		/// <summary>
		/// The window owns the assigned stack: replacing it or setting null disposes the previous
		/// one, which Dispose relies on.
		/// </summary>
		public MenuStack ContextMenuStack
		{
			get { return this.contextMenu; }
			set
			{
				if (this.contextMenu != value)
				{
					if (this.contextMenu != null)
					{
						this.contextMenu.Dispose();
					}

					this.contextMenu = value;
				}
			}
		}

		private MenuStack layoutStack;

		/// <summary>
		/// Same ownership rule as ContextMenuStack: the old stack is disposed when replaced.
		/// </summary>
		public MenuStack LayoutStack
		{
			get { return this.layoutStack; }
			set
			{
				if (this.layoutStack != value)
				{
					if (this.layoutStack != null)
					{
						this.layoutStack.Dispose();
					}

					this.layoutStack = value;
				}
			}
		}

		private bool active;

		/// <summary>
		/// Gets or sets whether this window receives input from the mouse and keyboard.
		/// </summary>
		public bool Active
		{
			get { return this.active; }
			set
			{
				// ContextMenuStack must be assigned before Active changes, because the setter
				// dereferences it; turning Active on also ensures the stack has its main menu.
				if (this.active != value)
				{
					this.active = value;

					ContextMenuStack.Enabled = this.active;

                    if (ContextMenuStack.Enabled)
                    {
                        ContextMenuStack.EnsureMainMenu();
                    }
				}
			}
		}

		public override void OnEnteringMenu()
		{
			base.OnEnteringMenu();
			// Entering this window enables its layout stack and ensures it has a main menu;
			// leaving disables it again.
			LayoutStack.Enabled = true;
			LayoutStack.EnsureMainMenu();
		}

		public override void OnLeavingMenu()
		{
			base.OnLeavingMenu();
			LayoutStack.Enabled = false;
		}

		/// <summary>
		/// Gets or sets whether or not this window is maximised.
		/// </summary>
		private bool maximized = false;

		/// <summary>
		/// If the stored geometry already equals the full 2 by 2 area, the defaults read by LoadXml
		/// are written back and the flag is forced to false. For example, stored (0,0,2,2) with
		/// defaults (1,0,1,1) ends at (1,0,1,1), not maximised. Each Display setter there raises
		/// its own change event before the final one.
		/// </summary>
		public bool Maximised
		{
			get { return this.maximized; }
			set
			{
				if (this.maximized != value)
				{
					this.maximized = value;

					if (X == 0 && Y == 0 && Width == 2 && Height == 2)
					{
						DisplayX = this.defaultX;
						DisplayY = this.defaultY;
						DisplayWidth = this.defaultWidth;
						DisplayHeight = this.defaultHeight;
						this.maximized = false;
					}

					OnDisplayPropertiesChanged();
				}
			}
		}

		public event EventHandler PreviewSave;

		/// <summary>
		/// Gets whether this window has a preview callback registered.
		/// </summary>
		public bool HasPreviewCallback
		{
			get { return PreviewSave != null; }
		}

		/// <summary>
		/// Notifies the window that it is about to be saved and should update any "last-known" state.
		/// </summary>
		public void PrepareToSave()
		{
			// Handlers receive null event args.
			if (PreviewSave != null) PreviewSave(this, null);
		}

		// Current "vertical" scrolling state.
		private float verticalScrollOffset;

		public float VerticalScrollOffset
		{
			get { return this.verticalScrollOffset; }
			set { this.verticalScrollOffset = value; }
		}

		// Current "horizontal" scrolling state.
		private float horizontalScrollOffset;

		public float HorizontalScrollOffset
		{
			get { return this.horizontalScrollOffset; }
			set { this.horizontalScrollOffset = value; }
		}

		// Current "index" into the possible layouts.
		private int currentLayoutIndex;

		public int CurrentLayoutIndex
		{
			get { return this.currentLayoutIndex; }
			set { this.currentLayoutIndex = value; }
		}

		/// <summary>
		/// Scans the presets in order and stores the index of the first exact match with the
		/// displayed geometry; with no match the previous index is kept.
		/// </summary>
		private void CheckLayoutIndex()
		{
			foreach (var state in AvailableLayouts)
			{
				if (state.Equals(DisplayX, DisplayY, DisplayWidth, DisplayHeight))
				{
					CurrentLayoutIndex = AvailableLayouts.IndexOf(state);
					break;
				}
			}
		}

		/// <summary>
		/// Sets this window to the specified index into the standard layouts.
		/// </summary>
		public void SetLayout(int index)
		{
			// Out-of-range indexes are ignored. The preset is written to the stored fields without
			// rounding and without touching Maximised, so a maximised window keeps reporting the
			// full area.
			if (index < 0 || index >= AvailableLayouts.Count)
			{
				return;
			}

			var state = AvailableLayouts[index];
			this.x = state.X;
			this.y = state.Y;
			this.width = state.Width;
			this.height = state.Height;
			OnDisplayPropertiesChanged();
		}

		#region ScrollChangedEvent
        public event EventHandler CloseDropDownMenu;
		public void RaiseCloseDropDownMenu()
		{
			if (CloseDropDownMenu != null)
            {
                CloseDropDownMenu(this, EventArgs.Empty);
			}
		}
		public event EventHandler<ScrollRequest> ScrollChanged;

		/// <summary>
		/// Only raises ScrollChanged; the offsets stored on this window are not changed.
		/// </summary>
		public void Scroll(ScrollRequest scroll)
		{
			if (ScrollChanged != null)
				ScrollChanged(this, scroll);
		}

		#endregion

		internal void SetLayout(RectangleF sizePosition)
		{
			// A rectangle of width and height 2 only sets Maximised and leaves the stored geometry
			// as it was. Anything else is stored as given, clears Maximised and raises
			// DisplayPropertyChanged.
			if (sizePosition.Width == 2.0f && sizePosition.Height == 2.0f)
			{
				Maximised = true;
				return;
			}

			this.x = (float)sizePosition.X;
			this.y = (float)sizePosition.Y;
			this.width = (float)sizePosition.Width;
			this.height = (float)sizePosition.Height;
			this.maximized = false;
			OnDisplayPropertiesChanged();
		}

		/// <summary>
		/// Writes each value without rounding and raises DisplayPropertyChanged once, and only if
		/// at least one value differed.
		/// </summary>
		internal void SetLayout(float newX, float newY, float newWidth, float newHeight, bool newMaximised)
		{
			var changed = false;

			if (this.x != newX)
			{
				this.x = newX;
				changed = true;
			}

			if (this.y != newY)
			{
				this.y = newY;
				changed = true;
			}

			if (this.width != newWidth)
			{
				this.width = newWidth;
				changed = true;
			}

			if (this.height != newHeight)
			{
				this.height = newHeight;
				changed = true;
			}

			if (this.maximized != newMaximised)
			{
				this.maximized = newMaximised;
				changed = true;
			}

			if (changed)
			{
				OnDisplayPropertiesChanged();
			}
		}

		private Dictionary<string, string> regionNames = new Dictionary<string,string>();

		/// <summary>
		/// Gets a table of the names of the preset region names.
		/// </summary>
		public Dictionary<string, string> RegionNames
		{
			get { return this.regionNames; }
		}

		/// <summary>
		/// Performs some cleanup.
		/// </summary>
		public override void Dispose()
		{
			// Setting both stacks to null disposes them; the finally block makes base.Dispose run
			// even if one of those disposals throws.
			try
			{
				ContextMenuStack = null;

				LayoutStack = null;
			}
			finally
			{
				base.Dispose();
			}
		}
	}
}
