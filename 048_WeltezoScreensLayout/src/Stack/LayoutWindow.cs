/*
 * Represents a menu of type "window" whose position, size, region, font, button visibility and
 * workspace options are read from XML in LoadXml. Anything not set there is filled in from
 * inherited windows during Build. Geometry is held in four raw fields: the Display* properties
 * round writes to four decimals and report a fixed maximised rectangle while Maximised is set.
 * Every geometry change ends in OnDisplayPropertiesChanged, which raises DisplayPropertyChanged
 * and then matches the displayed rectangle against the shared AvailableLayouts table to update
 * CurrentLayoutIndex. The window owns its context and layout menu stacks, and passes scroll,
 * close-dropdown and pre-save requests on as events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Screens.Layout.Scrolling;

namespace Weltezo.Screens.Layout.Stack
{
    /// <summary>
    /// Geometry uses units in which MaximisedState (0,0,2,2) is the whole area, so a width of 1 is
    /// half of it.
    /// </summary>
    public class LayoutWindow : Menu, IScrollable
    {
        /// <summary>
        /// LoadXml compares MenuType with this value and reads the window properties only when they
        /// match.
        /// </summary>
        public const string MenuTypeWindow = "window";

        /// <summary>
        /// The Description attributes hold the display text for each group; None is shown as
        /// "Other".
        /// </summary>
        public enum OverlayGroups
        {
            [System.ComponentModel.Description("Other")]
            None,
            [System.ComponentModel.Description("Handle Windows")]
            HandleWindows,
            [System.ComponentModel.Description("System Windows")]
            SystemWindows,
            [System.ComponentModel.Description("Show Windows")]
            ShowWindows,
            [System.ComponentModel.Description("View Windows")]
            ViewWindows
        }

        public enum Visibility
        {
            Hidden,
            Partial,
            Visible,
            Overlapping
        }

        /// <summary>
        /// Defaults are the values from the XML location and size, kept unrounded;
        /// ResetWindowToDefaults and the Maximised setter copy them back into the display geometry.
        /// </summary>
        private float defaultWidth = 1.0f;
        private float defaultHeight = 1.0f;

        private float defaultX;
        private float defaultY;

        public bool SaveScrollBars { get; set; } = true;

        /// <summary>
        /// Filled from a ';'-separated list in LoadXml; empty entries are kept, so "a;;b" gives
        /// three items, the middle one empty.
        /// </summary>
        public string[] AllowedStacks { get; set; } = new string[0];

        private String regionId;

        /// <summary>
        /// Entries from XML and from inherited windows are appended and never cleared, so loading
        /// or building again adds to the list.
        /// </summary>
        private readonly List<string> substituteRegionIds = new List<string>();

        /// <summary>
        /// Public, static and mutable, so the table is shared by every window: adding or removing
        /// an entry changes CheckLayoutIndex and SetLayout(int) for all instances.
        /// </summary>
        public static List<WindowState> AvailableLayouts = new List<WindowState>();
        /// <summary>
        /// The rectangle the Display* getters report while the window is maximised. It matches none
        /// of the AvailableLayouts entries.
        /// </summary>
        private static WindowState MaximisedState = new WindowState(0, 0, 2, 2);

        /// <summary>
        /// True once this window has a region id or substitutes of its own; Build then skips
        /// copying region data from inherited windows.
        /// </summary>
        private bool RegionPropertySet;

        private float x;
        private float y;
        private float width = 1.0f;
        private float height = 1.0f;
        private string fontFamily = String.Empty;

        /// <summary>
        /// Stay null unless set from XML or copied from an inherited window in Build; CloseVisible
        /// and MenuVisible read null as false.
        /// </summary>
        private ActionParameter closeVisible;
        private ActionParameter menuVisible;

        private LayoutDecorations layoutMode;

        private Visibility visible;

        private MenuStack contextMenu;

        private MenuStack layoutStack;
        private bool active;
        private bool maximized;
        private float verticalScrollOffset;
        private float horizontalScrollOffset;
        private int currentLayoutIndex;

        /// <summary>
        /// Maps region id to translated display name; entries loaded here take precedence over
        /// inherited ones in Build.
        /// </summary>
        private readonly Dictionary<string, string> regionNames = new Dictionary<string, string>();
        private bool persist = true;

        public LayoutWindow(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
            : base(id, parentLibrary, pluginManager)
        {
        }

        /// <summary>
        /// Fills the shared layout table once per process. The order fixes each layout's index,
        /// e.g. index 1 is (0,0,2,1), the full width and half the height.
        /// </summary>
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

        public bool Persist
        {
            get => persist;
            set => persist = value;
        }

        public OverlayGroups OverlayGroup { get; set; }

        public bool Unclosable { get; set; }

        /// <summary>
        /// Reads the window properties after the base menu has loaded its own data. An absent
        /// attribute leaves the current value untouched, apart from the FormatException cases noted
        /// below.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            base.LoadXml(node, language);

            // Menus of any other type keep only the base data and their window fields stay at
            // their initial values.
            if (MenuType != MenuTypeWindow)
                return;

            // Each location or size value goes both to the display property, which rounds it to
            // four decimals and raises a change event, and to the unrounded default. For example
            // 0.123456 becomes 0.1235 on screen but stays 0.123456 as the default.
            float value;
            if (LoadValue(node, "properties/location/@x", out value))
            {
                DisplayX = value;
                defaultX = value;
            }
            if (LoadValue(node, "properties/location/@y", out value))
            {
                DisplayY = value;
                defaultY = value;
            }
            if (LoadValue(node, "properties/size/@width", out value))
            {
                DisplayWidth = value;
                defaultWidth = value;
            }
            if (LoadValue(node, "properties/size/@height", out value))
            {
                DisplayHeight = value;
                defaultHeight = value;
            }
            // The font family is passed through the language before being stored, so the stored
            // name can differ from the XML text.
            XmlNode fontNode = node.SelectSingleNode("properties/font/@family");
            if (fontNode != null)
            {
                FontFamily = language.LocalizeFont(fontNode.Value);
            }

            // Scroll offsets are stored directly and raise no event.
            if (LoadValue(node, "properties/scroll/@verticalScrollOffset", out value))
            {
                VerticalScrollOffset = value;
            }

            if (LoadValue(node, "properties/scroll/@horizontalScrollOffset", out value))
            {
                HorizontalScrollOffset = value;
            }

            XmlNode saveScrollBarsNode = node.SelectSingleNode("properties/workspace/@saveScrollBars");
            if (saveScrollBarsNode != null && bool.TryParse(saveScrollBarsNode.Value, out var saveScrollBars))
            {
                SaveScrollBars = saveScrollBars;
            }

            // Setting RegionId also clears DisplayRegionId; the flag stops Build from overwriting
            // the id with an inherited one.
            XmlNode regionNode = node.SelectSingleNode("properties/region/@id");
            if (regionNode != null)
            {
                RegionId = regionNode.Value;
                RegionPropertySet = true;
            }

            // Substitutes are appended to the existing list rather than replacing it, and also
            // count as a region setting of this window's own.
            XmlNode substituteRegionNode = node.SelectSingleNode("properties/region/@substitutes");
            if (substituteRegionNode != null)
            {
                SubstituteRegionIds.AddRange(ActionParameter.SplitStringList(substituteRegionNode.Value, true));
                RegionPropertySet = true;
            }

            regionNode = node.SelectSingleNode("properties/region/@fixed");
            if (regionNode != null && bool.TryParse(regionNode.Value, out var fixedRegion))
            {
                IsRegionFixed = fixedRegion;
            }

            // Button visibility is kept as a parsed Boolean action parameter and is only turned
            // into a bool when CloseVisible or MenuVisible is read.
            XmlNode closeVisibleNode = node.SelectSingleNode("properties/buttons/close/@visible");
            if (closeVisibleNode != null)
            {
                closeVisible = ActionParameter.ParseValue("closeVisible", closeVisibleNode.Value, language, "System.Boolean", null);
            }

            XmlNode menuVisibleNode = node.SelectSingleNode("properties/buttons/menu/@visible");
            if (menuVisibleNode != null)
            {
                menuVisible = ActionParameter.ParseValue("menuVisible", menuVisibleNode.Value, language, "System.Boolean", null);
            }

            // Only region elements with an id attribute are taken; a later element with the same
            // id overwrites an earlier one.
            foreach (XmlNode regionNameNode in node.SelectNodes("properties/regions/region[@id]"))
            {
                RegionNames[regionNameNode.Attributes["id"].Value] = language.Translate(regionNameNode.InnerText);
            }

            // bool.Parse accepts only "true" or "false" (any case, surrounding whitespace allowed)
            // and throws FormatException on anything else.
            var workspaceNode = node.SelectSingleNode("properties/workspace/@persist");
            if (workspaceNode != null)
                Persist = bool.Parse(workspaceNode.Value);

            var allowedStacksNode = node.SelectSingleNode("properties/allowedStacks/text()");
            if (allowedStacksNode != null)
            {
                AllowedStacks = allowedStacksNode.Value.Split(';');
            }

            // The element's text names an OverlayGroups member.
            var overlayGroupNode = node.SelectSingleNode("properties/overlayGroup/text()");
            if (overlayGroupNode != null)
            {
                OverlayGroups overlayGroup = OverlayGroups.None;
                // The parse is case-sensitive; on failure the result is None, so an unknown name
                // puts the window in the None group. A numeric string such as "2" is also accepted
                // and selects SystemWindows.
                Enum.TryParse(overlayGroupNode.Value, out overlayGroup);

                OverlayGroup = overlayGroup;
            }

            // Null when the element is missing, in which case no case matches and Unclosable keeps
            // its value.
            var unclosableNode = node.SelectSingleNode("properties/unclosable/text()")?.Value;
            switch (unclosableNode)
            {
                case "0":
                    Unclosable = false;
                    break;
                case "1":
                    Unclosable = true;
                    break;
                // Matches any other non-null text, which must then be "true" or "false" or
                // bool.Parse throws.
                case { }:
                    Unclosable = bool.Parse(unclosableNode);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the node exists and its text parses. Parsing uses the invariant
        /// culture, so "0.5" is read the same on every system; on failure value is 0.
        /// </summary>
        private bool LoadValue(XmlNode node, string path, out float value)
        {
            XmlNode nodeValue = node.SelectSingleNode(path);
            value = 0;
            return (nodeValue != null &&
                    float.TryParse(nodeValue.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value));
        }

        /// <summary>
        /// Runs once per window, guarded by IsBuilt. It builds each inherited menu first so that
        /// window values taken from it are already complete.
        /// </summary>
        public override void Build(MenuLanguage language)
        {
            if (!IsBuilt)
            {
                base.Build(language);

                foreach (Menu inherited in InheritedMenus)
                {
                    inherited.Build(language);

                    LayoutWindow inheritedWindow = inherited as LayoutWindow;
                    // Region data comes from the first inherited window that has its own; copying
                    // sets RegionPropertySet, so later inherited windows are skipped.
                    if (!RegionPropertySet && inheritedWindow != null && inheritedWindow.RegionPropertySet)
                    {
                        RegionId = inheritedWindow.RegionId;
                        SubstituteRegionIds.AddRange(inheritedWindow.SubstituteRegionIds);
                        RegionPropertySet = true;
                    }

                    if (inheritedWindow == null)
                        continue;

                    // An empty font is replaced by the inherited one. If that is empty too, the
                    // next inherited window gets a chance.
                    if (string.IsNullOrEmpty(FontFamily))
                    {
                        FontFamily = inheritedWindow.FontFamily;
                    }

                    // The first inherited window that defines a button's visibility wins.
                    if (closeVisible == null && inheritedWindow.closeVisible != null)
                        closeVisible = inheritedWindow.closeVisible;
                    if (menuVisible == null && inheritedWindow.menuVisible != null)
                        menuVisible = inheritedWindow.menuVisible;

                    // Existing keys are kept, so this window's names win over inherited ones and
                    // earlier inherited windows win over later ones.
                    foreach (var regionName in inheritedWindow.RegionNames)
                    {
                        if (!RegionNames.ContainsKey(regionName.Key))
                            RegionNames[regionName.Key] = regionName.Value;
                    }
                }

                IsBuilt = true;
            }
        }

        /// <summary>
        /// Each Display* setter raises its own change event, so a reset can raise up to four
        /// events.
        /// </summary>
        public void ResetWindowToDefaults()
        {
            DisplayX = defaultX;
            DisplayY = defaultY;
            DisplayHeight = defaultHeight;
            DisplayWidth = defaultWidth;
        }

        /// <summary>
        /// Changing the id drops any DisplayRegionId that was set for the previous id.
        /// </summary>
        public string RegionId
        {
            get => regionId;
            set
            {
                regionId = value;
                DisplayRegionId = null;
            }
        }

        public string DisplayRegionId { get; set; }

        public List<string> SubstituteRegionIds => substituteRegionIds;

        public bool IsRegionFixed { get; set; }

        /// <summary>
        /// While Maximised, reads return MaximisedState.X, but writes still change the stored x,
        /// which shows again once the window is restored.
        /// </summary>
        public float DisplayX
        {
            get => Maximised ? MaximisedState.X : x;
            set
            {
                // The comparison uses the unrounded value, so assigning 0.33333 when x is 0.3333
                // still stores 0.3333 and raises the event.
                if (x != value)
                {
                    x = (float)Math.Round(value, 4);
                    OnDisplayPropertiesChanged();
                }
            }
        }

        public float Left => DisplayX;

        public float DisplayY
        {
            get => Maximised ? MaximisedState.Y : y;
            set
            {
                if (y != value)
                {
                    y = (float)Math.Round(value, 4);
                    OnDisplayPropertiesChanged();
                }
            }
        }

        public float Top => DisplayY;

        public float DisplayWidth
        {
            get => Maximised ? MaximisedState.Width : width;
            set
            {
                if (width != value)
                {
                    width = (float)Math.Round(value, 4);
                    OnDisplayPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Right and Bottom are derived from the displayed values, so while maximised they report
        /// 2.
        /// </summary>
        public float Right => Left + DisplayWidth;

        public float DisplayHeight
        {
            get => Maximised ? MaximisedState.Width : height;
            set
            {
                if (height != value)
                {
                    height = (float)Math.Round(value, 4);
                    OnDisplayPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// X, Y, Width and Height expose the stored geometry, ignoring Maximised.
        /// </summary>
        public float X => x;

        public float Y => y;

        public float Width => width;

        public float Height => height;

        public String FontFamily
        {
            get => fontFamily;
            set => fontFamily = value;
        }

        public bool CloseVisible
        {
            // The parameter value is cast to bool, matching the "System.Boolean" type it was
            // parsed with.
            get => (closeVisible != null) && (bool)closeVisible.Value;
        }

        public bool MenuVisible
        {
            get => (menuVisible != null) && (bool)menuVisible.Value;
        }

        public float Bottom => Top + DisplayHeight;

        public event EventHandler DisplayPropertyChanged;

        public LayoutDecorations LayoutMode
        {
            get => layoutMode;
            set
            {
                if (layoutMode != value)
                {
                    layoutMode = value;
                    OnDisplayPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Handlers run before CheckLayoutIndex, so during DisplayPropertyChanged
        /// CurrentLayoutIndex still holds the value from before the change.
        /// </summary>
        protected virtual void OnDisplayPropertiesChanged()
        {
            DisplayPropertyChanged?.Invoke(this, EventArgs.Empty);

            CheckLayoutIndex();
        }

        public Visibility Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }

        public event EventHandler VisibleChanged;

        protected void OnVisibleChanged()
        {
            VisibleChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The window owns the stack: assigning a different one, or null, disposes the previous
        /// one.
        /// </summary>
        public MenuStack ContextMenuStack
        {
            get => contextMenu;
            set
            {
                if (contextMenu != value)
                {
                    if (contextMenu != null) contextMenu.Dispose();
                    contextMenu = value;
                }
            }
        }

        public MenuStack LayoutStack
        {
            get => layoutStack;
            set
            {
                if (layoutStack != value)
                {
                    if (layoutStack != null) layoutStack.Dispose();
                    layoutStack = value;
                }
            }
        }

        /// <summary>
        /// ContextMenuStack must be assigned before Active changes. Enabling the stack also makes
        /// sure it shows its main menu; disabling only turns it off.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                if (active != value)
                {
                    active = value;
                    ContextMenuStack.Enabled = active;
                    if (ContextMenuStack.Enabled)
                    {
                        ContextMenuStack.EnsureMainMenu();
                    }
                }
            }
        }

        /// <summary>
        /// LayoutStack must be assigned before the window is entered or left; entering enables it
        /// and ensures its main menu, leaving disables it.
        /// </summary>
        public override void OnEnteringMenu()
        {
            base.OnEnteringMenu();
            LayoutStack.Enabled = true;
            LayoutStack.EnsureMainMenu();
        }

        public override void OnLeavingMenu()
        {
            base.OnLeavingMenu();
            LayoutStack.Enabled = false;
        }

        /// <summary>
        /// If the stored geometry already equals the maximised rectangle (0,0,2,2), any toggle
        /// restores the default geometry and leaves maximized false. For example, with stored
        /// 0,0,2,2 and defaults 0.5,0,1,1, setting true yields 0.5,0,1,1 and not maximised.
        /// </summary>
        public bool Maximised
        {
            get => maximized;
            set
            {
                if (maximized != value)
                {
                    maximized = value;
                    if (X == 0 && Y == 0 && Width == 2 && Height == 2)
                    {
                        DisplayX = defaultX;
                        DisplayY = defaultY;
                        DisplayWidth = defaultWidth;
                        DisplayHeight = defaultHeight;
                        maximized = false;
                    }

                    OnDisplayPropertiesChanged();
                }
            }
        }

        public event EventHandler PreviewSave;

        /// <summary>
        /// Raised with null event arguments.
        /// </summary>
        public void PrepareToSave()
        {
            PreviewSave?.Invoke(this, null);
        }

        public float VerticalScrollOffset
        {
            get => verticalScrollOffset;
            set => verticalScrollOffset = value;
        }

        public float HorizontalScrollOffset
        {
            get => horizontalScrollOffset;
            set => horizontalScrollOffset = value;
        }

        public int CurrentLayoutIndex
        {
            get => currentLayoutIndex;
            set => currentLayoutIndex = value;
        }

        /// <summary>
        /// Compares the displayed rectangle exactly with each table entry and takes the first
        /// match. A maximised window (0,0,2,2), or one matching no entry, keeps its previous index.
        /// </summary>
        private void CheckLayoutIndex()
        {
            foreach (var windowState in AvailableLayouts)
            {
                if (windowState.Equals(DisplayX, DisplayY, DisplayWidth, DisplayHeight))
                {
                    CurrentLayoutIndex = AvailableLayouts.IndexOf(windowState);
                    return;
                }
            }
        }

        /// <summary>
        /// An index outside the table is ignored. Values are written straight to the fields, so no
        /// rounding is applied and only one change event is raised. Maximised is not cleared, so a
        /// maximised window still displays 0,0,2,2.
        /// </summary>
        public void SetLayout(int index)
        {
            if (index >= 0 && index < AvailableLayouts.Count)
            {
                var windowState = AvailableLayouts[index];

                x = windowState.X;
                y = windowState.Y;
                width = windowState.Width;
                height = windowState.Height;

                OnDisplayPropertiesChanged();
            }
        }

        public event EventHandler CloseDropDownMenu;

        public void RaiseCloseDropDownMenu()
        {
            if (CloseDropDownMenu != null)
                CloseDropDownMenu(this, EventArgs.Empty);
        }

        public event EventHandler<ScrollRequest> ScrollChanged;

        public void Scroll(ScrollRequest scroll)
        {
            if (ScrollChanged != null)
                ScrollChanged(this, scroll);
        }

        /// <summary>
        /// A rectangle 2 wide and 2 high maximises the window whatever its X and Y, leaving the
        /// stored position and size unchanged.
        /// </summary>
        internal void SetLayout(RectangleF sizePosition)
        {
            if (sizePosition.Width == 2 && sizePosition.Height == 2)
            {
                Maximised = true;                
                return;
            }

            x = sizePosition.X;
            y = sizePosition.Y;
            width = sizePosition.Width;
            height = sizePosition.Height;

            // Cleared on the field directly, so the reset-to-defaults step in the Maximised setter
            // does not run here.
            maximized = false;               

            OnDisplayPropertiesChanged();
        }

        /// <summary>
        /// Writes the values unrounded and raises one change event only if at least one value
        /// differs from the stored one.
        /// </summary>
        internal void SetLayout(float newX, float newY, float newWidth, float newHeight, bool newMaximised)
        {
            bool propertyChange = false;

            if (x != newX)
            {
                x = newX;
                propertyChange = true;
            }

            if (y != newY)
            {
                y = newY;
                propertyChange = true;
            }

            if (width != newWidth)
            {
                width = newWidth;
                propertyChange = true;
            }

            if (height != newHeight)
            {
                height = newHeight;
                propertyChange = true;
            }

            if (maximized != newMaximised)
            {
                maximized = newMaximised;
                propertyChange = true;
            }

            if (propertyChange)
            {
                OnDisplayPropertiesChanged();
            }
        }

        public Dictionary<string, string> RegionNames => regionNames;

        /// <summary>
        /// Assigning null disposes both stacks through their setters; the finally block still
        /// disposes the base menu if one of those throws.
        /// </summary>
        public override void Dispose()
        {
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
