using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Variables;
using Weltezo.Screens.Layout.Scrolling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Layout.Stack
{

    /// <summary>
    /// A workspace is a collection of windows organized into stacks. 
    /// A workspace is used to record or restore the entire layout and status of all open windows
    /// </summary>
    public class Workspace
    {

        /// <summary>
        /// Gets a new instance 
        /// </summary>
        public Workspace()
        {
            // Sets the defaults every new workspace needs: an empty window list, an empty recall
            // filter (meaning recall all regions), removal of open windows enabled and
            // WhereSelected positioning.
            Initialise();
        }

        /// <summary>
        /// Initialises a new instance as a copy of 
        /// </summary>
		public Workspace(Workspace source)
        {
            // Windows and MetaData get new collections so either workspace can be edited apart
            // from the other. RecallFilter is assigned, not copied, so both workspaces refer to
            // the same set.
            Id = source.Id;
            Name = source.Name;
            Icon = source.Icon;
            UserNumber = source.UserNumber;
            Origin = source.Origin;
            RemoveOpenWindows = source.RemoveOpenWindows;
            RecallFilter = source.RecallFilter;
            RecallPosition = source.RecallPosition;

            Windows = new List<WorkspaceWindow>();
            foreach (var item in source.Windows)
            {
                Windows.Add(new WorkspaceWindow(item));
            }
            MetaData = new Dictionary<string, string>(source.MetaData);
        }

        /// <summary>
        /// Calling this again replaces the window list, filter and metadata with empty ones and
        /// restores the flag defaults. Id, Name, Icon, UserNumber and Origin keep their values.
        /// </summary>
        public void Initialise()
        {
            Windows = new List<WorkspaceWindow>();
            RemoveOpenWindows = true;
            RecallFilter = new HashSet<string>();
            RecallPosition = RecallPosition.WhereSelected;
            MetaData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the ID of the workspace
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the workspace
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the icon associated with this workspace
        /// </summary>
        public int Icon { get; set; }

        /// <summary>
        /// Gets or sets the normal user number that was assigned when recording this workspace
        /// </summary>
        public int UserNumber { get; set; }


        /// <summary>
        /// Gets or sets application specific metadata information
        /// </summary>
        public Dictionary<string, string> MetaData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the ability to remove open windows that
        /// haven't been explicitily recalled
        /// </summary>
        public bool RemoveOpenWindows { get; set; }

        /// <summary>
        /// Gets or sets a filter over regions that will be recalled, an empty set means
        /// recall all regions
        /// </summary>
        public HashSet<string> RecallFilter { get; set; }

        /// <summary>
        /// Gets or sets how the window will be positioned when it is recalled.
        /// </summary>
        public RecallPosition RecallPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the workspace will be preserved across sessions
        /// </summary>
        public bool Persist { get; set; }


        /// <summary>
        /// Gets or sets the collection of windows in the workspace, 
        /// </summary>
        public List<WorkspaceWindow> Windows { get; set; }


        /// <summary>
        /// Gets or sets the origin of the workspace save
        /// </summary>
        public WorkspaceOrigin Origin { get; set; }


        /// <summary>
        /// Record the current state of the layout windows into a workspace
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="visibleOnly"></param>
        /// <returns></returns>
        static public Workspace Record(MenuManager manager, bool visibleOnly, WorkspaceOrigin origin, HashSet<string> recallFilter = null, RecallPosition recallPosition = RecallPosition.WhereSelected)
        {
            // From each WindowStack, only windows with Persist set are recorded, and with
            // visibleOnly only visible ones. Each record carries the id of the stack it was found
            // on.
            Workspace workspace = new Workspace();
            workspace.Origin = origin;
            // Ids recorded as open, so the shutdown pass below does not record the same window a
            // second time.
            Set<string> openWindows = new Set<string>();
            // A null filter becomes an empty set, which means recall all regions.
            workspace.RecallFilter = recallFilter != null ? recallFilter : new HashSet<string>();
            workspace.RecallPosition = recallPosition;

            // Go through any window stacks and return the open windows
            foreach (MenuStack stack in manager.Stacks.Values)
            {
                WindowStack windowStack = stack as WindowStack;
                if (windowStack != null)
                {
                    // Windows keeps each stack's order. Apply walks the list backwards, so the
                    // first recorded window is pushed or raised last.
                    foreach (var windowKey in windowStack.Stack)
                    {
                        IMenu result;

                        // Keys with no library entry, or whose entry is not a LayoutWindow, are
                        // skipped.
                        if (windowStack.Library.TryGetValue(windowKey, out result) && result is LayoutWindow)
                        {
                            LayoutWindow w = (LayoutWindow)result;

                            if (w.Persist)
                            {
                                if (!visibleOnly || w.Visible == LayoutWindow.Visibility.Visible)
                                {
                                    var wnd = WorkspaceWindow.Record(w, true);
                                    wnd.StackId = windowStack.Id;
                                    workspace.Windows.Add(wnd);
                                    openWindows.Add(w.Id);
                                }
                            }
                        }
                    }
                }
            }

            // If recording on shutdown also go through all closed windows.
            if (origin == WorkspaceOrigin.Shutdown)
            {
                // Windows skipped above for Persist or visibility are not in openWindows, so this
                // pass records them as closed. Closed windows get an empty StackId, and this pass
                // does not check Persist.
                foreach (var window in manager.Library.Values)
                {
                    LayoutWindow layoutWindow = window as LayoutWindow;
                    if (layoutWindow != null && !openWindows.Contains(layoutWindow.Id))
                    {
                        var wnd = WorkspaceWindow.Record(layoutWindow, false);
                        wnd.StackId = string.Empty;
                        workspace.Windows.Add(wnd);
                    }
                }
            }
            return workspace;
        }

        /// <summary>
        /// Apply the saved state of the workspace to the live state of the windows    
        /// </summary>
        /// <param name="menuSystem"></param>
        public void Apply(MenuManager menuSystem, bool forceRemoveOpenWindows, Dictionary<string, int> regionFilter = null, IEnumerable<string> targetRegions = null)
        {
            // Maps a stack id to the ids of the windows opened on it by this call.
            // ClearRegionsExceptWindows uses it to keep those windows.
            MultiDictionary<string, string> visibleStackWindows = new MultiDictionary<string, string>(false);
            // regionFilter maps a recorded region name to an index into targetRegions. For
            // example, with {"A":0,"B":1} and targets ["L","R"], windows from A go to L and
            // windows from B go to R.
            regionFilter = regionFilter != null ? regionFilter : new Dictionary<string, int>();
            Dictionary<int, string> targetRegionDictionary = null;
            bool hasTargetRegions = targetRegions != null ? targetRegions.Any() : false;

            // If we have target regions clear the window regions we will assign the
            // windows too which will allow the window regions to be reordered
            if (hasTargetRegions)
            {
                int index = 0;
                // Keys are positions 0, 1, 2… in the order targetRegions enumerates, which is what
                // regionFilter's values index.
                targetRegionDictionary = targetRegions.ToDictionary((item) => index++);
            }

            bool hasRegionFilter = regionFilter.Any();

            // Scan through the windows and place them on the appropriate stacks
            // then the current state to the corresponding windows
            for (int i = Windows.Count - 1; i >= 0; i--)
            {
                WorkspaceWindow item = Windows[i];

                // A window with no region is always restored. Otherwise its region must be in the
                // filter, unless the filter is empty.
                if (String.IsNullOrEmpty(item.Region) || !hasRegionFilter || regionFilter.ContainsKey(item.Region))
                {
                    IMenu window;
                    if (menuSystem.Library.TryGetValue(item.WindowId, out window))
                    {
                        LayoutWindow layoutWindow = window as LayoutWindow;
                        if (layoutWindow != null)
                        {
                            item.Apply(layoutWindow);
                            // Ensure the visuals are loaded.
                            layoutWindow.Build(menuSystem.LanguageLibrary.Lookup(layoutWindow.Id));
                            MenuStack iResult;
                            if (menuSystem.Stacks.TryGetValue(item.StackId, out iResult))
                            {
                                WindowStack stack = iResult as WindowStack;
                                if (stack != null)
                                {
                                    // A closed window is not pushed, but it still has its region
                                    // set below.
                                    if (item.Open)
                                    {
                                        // Remember that this window is open on this stack.  We use this later to decide if
                                        // we are going to remove a window or not
                                        visibleStackWindows.Add(item.StackId, item.WindowId);
                                        // Push this onto its stack.
                                        stack.PushOrRaise(item.WindowId);
                                    }
                                    string region;
                                    if (hasTargetRegions)
                                    {
                                        int region_index;
                                        // A region missing from the filter, or an index past the
                                        // end of targetRegions, falls back to the first target
                                        // region.
                                        if (item.Region != null && regionFilter.TryGetValue(item.Region, out region_index) && (region_index < targetRegionDictionary.Count))
                                        {
                                            region = targetRegionDictionary[region_index];
                                        }
                                        else
                                        {
                                            region = targetRegions.First();
                                        }
                                    }
                                    else
                                    {
                                        region = item.Region;
                                    }
                                    stack.SetWindowRegion(item.WindowId, region, false);
                                    // Windows placed on a stack take their region through the
                                    // stack. Only a window whose stack is missing reaches the line
                                    // below, and it keeps its recorded region with no remapping.
                                    continue;
                                }
                            }
                            layoutWindow.RegionId = item.Region;
                        }
                    }
                }
            }

            // When targetRegions is given, only those regions are cleared; otherwise the filter's
            // regions are. If both are empty, ClearRegionsExceptWindows clears every region.
            if ((RemoveOpenWindows || forceRemoveOpenWindows))
            {
                HashSet<string> regionsToBeRemoved = (targetRegions != null && targetRegions.Any()) ? new HashSet<string>(targetRegions) : new HashSet<string>(regionFilter.Keys);
                ClearRegionsExceptWindows(menuSystem, regionsToBeRemoved, visibleStackWindows);
            }
        }

        /// <summary>
        /// Removes from every WindowStack each window not opened by this apply whose region is in
        /// regionsToBeCleared. An empty set means every region.
        /// </summary>
        protected static void ClearRegionsExceptWindows(MenuManager menuSystem, HashSet<string> regionsToBeCleared, MultiDictionary<string, string> visibleStackWindows)
        {
            // Clear all the remaining stacks if they are not visible and not in the workspace    
            bool clearEverything = !(regionsToBeCleared.Any());
            foreach (var item in menuSystem.Stacks.Values)
            {
                WindowStack stack = item as WindowStack;
                if (stack != null)
                {
                    // Removal waits until the walk over stack.Stack is done, so the collection is
                    // not changed while it is being enumerated.
                    List<string> removeItems = new List<string>();
                    // Remove any layout windows that were previously there and not in the workspace
                    foreach (string key in stack.Stack)
                    {
                        // Check the window is visible
                        if (!visibleStackWindows.ContainsKey(item.Id) || !visibleStackWindows[item.Id].Contains(key))
                        {
                            IMenu window = null;
                            menuSystem.Library.TryGetValue(key, out window);
                            LayoutWindow layoutWindow = window as LayoutWindow;
                            if (clearEverything || (layoutWindow != null && regionsToBeCleared.Contains(layoutWindow.RegionId)))
                            {
                                removeItems.Add(key);
                            }
                        }
                    }

                    foreach (var removeItem in removeItems)
                    {
                        stack.Remove(removeItem, MenuStack.RemovalReason.Removed);
                    }

                    // The stack is refreshed once, and only when something was removed.
                    if (removeItems.Count > 0)
                    {
                        stack.RefreshCurrentMenuItems();
                    }
                }
            }
        }

        /// <summary>
        /// Save the workspace to to the XML writer 
        /// </summary>
        /// <param name="writer"></param>
        public void Save(XmlWriter writer)
        {
            // Id, Name, Icon and UserNumber are not written here, though Load reads them if
            // present.
            writer.WriteStartElement(Workspace.XmlNodeName);
            // The finally closes the element even when a window fails to save, so the writer's
            // nesting stays balanced.
            try
            {
                writer.WriteAttributeString("mode", Origin.ToString());
                writer.WriteAttributeString("removeOpen", RemoveOpenWindows.ToString());
                // The filter is joined with ';', so {"A","B"} becomes "A;B". Load splits it again
                // with ActionParameter.SplitStringList.
                writer.WriteAttributeString("recallFilter", String.Join(";", RecallFilter));
                writer.WriteAttributeString("recallPosition", RecallPosition.ToString());


                foreach (var window in Windows)
                {
                    window.Save(writer);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Load the workspace from the xml node rather than XML so we can also load user profiles
        /// </summary>
        /// <param name="node"></param>
        public virtual void Load(XPathNavigator node, ActionProvider provider)
        {

            if (node.Name != Workspace.XmlNodeName)
            {
                throw new EllaLinException("Couldn't load workspace from " + Workspace.XmlNodeName + " node");
            }

            // A missing or unparsable attribute leaves the current value in place.
            XPathNavigator attr = node.SelectSingleNode(@"@id");
            int result;
            if (attr != null && int.TryParse(attr.Value, out result))
            {
                Id = result;
            }

            attr = node.SelectSingleNode(@"@name");
            if (attr != null)
            {
                Name = attr.Value;
            }

            attr = node.SelectSingleNode(@"@icon");
            if (attr != null && int.TryParse(attr.Value, out result))
            {
                Icon = result;
            }

            attr = node.SelectSingleNode(@"@userNumber");
            if (attr != null && int.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                UserNumber = result;
            }

            attr = node.SelectSingleNode(@"@mode");
            // Enum.IsDefined on a string matches only an exact, case-sensitive member name, so an
            // unknown mode leaves Origin unchanged.
            if (attr != null && Enum.IsDefined(typeof(WorkspaceOrigin), attr.Value))
            {
                Origin = (WorkspaceOrigin)Enum.Parse(typeof(WorkspaceOrigin), attr.Value);
            }

            attr = node.SelectSingleNode(@"@removeOpen");
            bool boolResult;
            if (attr != null && bool.TryParse(attr.Value, out boolResult))
            {
                RemoveOpenWindows = boolResult;
            }

            attr = node.SelectSingleNode(@"@recallFilter");
            // A missing or empty attribute gives an empty set, which means recall all regions.
            RecallFilter = string.IsNullOrEmpty(attr?.Value) ? new HashSet<string>() : new HashSet<string>(ActionParameter.SplitStringList(attr.Value, true));

            attr = node.SelectSingleNode(@"@recallPosition");
            if (attr != null && Enum.IsDefined(typeof(RecallPosition), attr.Value))
            {
                RecallPosition = (RecallPosition)Enum.Parse(typeof(RecallPosition), attr.Value);
            }
            else
            {
                // A missing or unknown value gives AsRecorded, not the WhereSelected default set
                // by Initialise.
                RecallPosition = RecallPosition.AsRecorded;
            }

            // Windows are appended to the existing list. A window that fails to load is logged
            // with its XML and skipped, so the rest still load.
            foreach (XPathNavigator wndNode in node.Select(WorkspaceWindow.XmlNodeName))
            {
                try
                {
                    var windowItem = new WorkspaceWindow();
                    windowItem.Load(wndNode, provider);
                    Windows.Add(windowItem);
                }
                catch (Exception e)
                {
                    EllaLinException exception = new EllaLinException("Failed to load window node", e);
                    exception.Data["xmlFragement"] = wndNode.OuterXml;
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Reset local variables back to their startup defaults
        /// </summary>
        /// <param name="manager"></param>
        public void ResetLocalSettings(MenuManager manager)
        {
            // Acts on every LayoutWindow in the library, open or closed, and does not read or
            // change this workspace's own data.
            foreach (var item in manager.Library.Values)
            {
                if (item is LayoutWindow)
                {
                    LayoutWindow layoutWindow = (LayoutWindow)item;
                    MenuVariables vars = (MenuVariables)layoutWindow.Extensions[typeof(VariablesMenuPlugin)];
                    foreach (var parameter in vars.LocalVariables)
                    {
                        ActionParameter value = new ActionParameter();
                        if (layoutWindow.TryGetProperty(parameter.Id, out value))
                        {
                            value.Reset();
                        }
                    }
                    layoutWindow.ResetWindowToDefaults();
                }
            }
        }
        public const string XmlNodeName = "workspace";

        /// <summary>
        /// Is this a workspace saved as part of the installation
        /// </summary>
        public bool IsFactory
        {
            get
            {
                // Both Factory and Default origins count as installed with the product.
                return Origin == WorkspaceOrigin.Factory || Origin == WorkspaceOrigin.Default;
            }
        }

        /// <summary>
        /// For vewey lagrge button panels this defines the amount of extra padding that should
        /// be kept around the windows
        /// </summary>
        public int Halo { get; set; }

        /// <summary>
        /// Contains a saved window
        /// </summary>
        public class WorkspaceWindow
        {

            #region Construction 

            /// <summary>
            /// Instantiate a new Workspace Window
            /// </summary>
            public WorkspaceWindow()
            {
                // Variables is created here so Record and Load can always add to it.
                Variables = new ActionParameterDictionary();
            }

            /// <summary>
            /// Initialises a new instance as a copy of another
            /// </summary>
            public WorkspaceWindow(WorkspaceWindow source)
            {
                StackId = source.StackId;
                WindowId = source.WindowId;
                Bounds = source.Bounds;
                VerticalScrollOffset = source.VerticalScrollOffset;
                HorizontalScrollOffset = source.HorizontalScrollOffset;
                Maximised = source.Maximised;
                Region = source.Region;
                Open = source.Open;
                Variables = new ActionParameterDictionary(source.Variables.Values);
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets or sets the id of the stack that the window was captured on (the
            /// stack may not exist at load time)
            /// </summary>
            public string StackId { get; set; }

            /// <summary>
            /// Gets or sets a references to the menu item that this is actually describing
            /// </summary>
            public string WindowId { get; set; }

            /// <summary>
            /// Gets or sets the bounding rectangle of the window
            /// </summary>
            public RectangleF Bounds { get; set; }

            /// <summary>
            /// Backing fields are needed because Load passes them as out arguments to
            /// float.TryParse, and properties cannot be out arguments.
            /// </summary>
            private float verticalScrollOffset;
            /// <summary>
            /// Gets or sets the vertical scroll offset
            /// </summary>
            public float VerticalScrollOffset { get { return verticalScrollOffset; } set { verticalScrollOffset = value; } }

            private float horizontalScrollOffset;

            /// <summary>
            /// Gets or sets the horizontal scroll offset
            /// </summary>
            public float HorizontalScrollOffset { get { return horizontalScrollOffset; } set { horizontalScrollOffset = value; } }

            /// <summary>
            /// Gets or sets a flag to indicate that the window is/should be maximised
            /// </summary>
            public bool Maximised { get; set; }

            /// <summary>
            /// Gets or sets a the name of the region the window is in if the window is
            /// assigned to one.
            /// </summary>
            public string Region { get; set; }

            /// <summary>
            /// Gets or sets the a dictionary of all the local variables associated with the window
            /// </summary>
            public ActionParameterDictionary Variables { get; set; }

            /// <summary>
            /// Gets or sets a value indicating if the window is to be open when the workspace
            /// is applied
            /// </summary>
            public bool Open { get; set; }

            #endregion

            #region Internal Methods

            /// <summary>
            /// Record the current live state of the OpenWindow
            /// </summary>
            /// <param name="layoutWindow"></param>
            /// <returns></returns>
            internal static WorkspaceWindow Record(LayoutWindow layoutWindow, bool open)
            {
                WorkspaceWindow window = new WorkspaceWindow();
                window.WindowId = layoutWindow.Id;
                window.Open = open;

                // Recorded from X, Y, Width and Height, while Apply writes DisplayX, DisplayY,
                // DisplayWidth and DisplayHeight.
                window.Bounds = new RectangleF(layoutWindow.X, layoutWindow.Y, layoutWindow.Width, layoutWindow.Height);
                window.Maximised = layoutWindow.Maximised;
                window.Region = layoutWindow.RegionId;
                // Bounds, Maximised and region are read before PrepareToSave; scroll offsets and
                // variables are read after it.
                layoutWindow.PrepareToSave();

                window.HorizontalScrollOffset = layoutWindow.HorizontalScrollOffset;
                window.VerticalScrollOffset = layoutWindow.VerticalScrollOffset;
                MenuVariables vars = (MenuVariables)layoutWindow.Extensions[typeof(VariablesMenuPlugin)];
                foreach (var item in vars.LocalVariables)
                {
                    ActionParameter value = new ActionParameter();
                    // A variable the window can report is stored as a new parameter filled from
                    // its live value; otherwise the declared variable is stored.
                    if (layoutWindow.TryGetProperty(item.Id, out value))
                    {
                        ActionParameter copy = new ActionParameter();
                        copy.Copy(value, MenuPropertyAuthorCredentials.Empty);
                        window.Variables.Add(copy);
                    }
                    else
                    {
                        value = new ActionParameter();
                        value.Copy(item, MenuPropertyAuthorCredentials.Empty);
                        window.Variables.Add(value);
                    }
                }
                return window;
            }

            /// <summary>
            /// Apply the item to the live window
            /// </summary>
            /// <param name="layoutWindow"></param>
            internal void Apply(LayoutWindow layoutWindow)
            {
                layoutWindow.DisplayX = Bounds.X;
                layoutWindow.DisplayY = Bounds.Y;
                layoutWindow.DisplayWidth = Bounds.Width;
                layoutWindow.DisplayHeight = Bounds.Height;
                layoutWindow.Maximised = Maximised;
                // Offsets are restored only when the window saves scroll bars. Both properties are
                // set, then absolute scroll requests are sent, horizontal first.
                if (layoutWindow.SaveScrollBars)
                {
                    layoutWindow.VerticalScrollOffset = VerticalScrollOffset;
                    layoutWindow.HorizontalScrollOffset = HorizontalScrollOffset;
                    layoutWindow.Scroll(new Scrolling.ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.AbsoluteScroll, HorizontalScrollOffset));
                    layoutWindow.Scroll(new Scrolling.ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.AbsoluteScroll, VerticalScrollOffset));
                }

                foreach (var parameter in Variables.Values)
                {
                    // Saved variables the window no longer has are skipped.
                    if (layoutWindow.PropertyExists(parameter.Id))
                    {
                        layoutWindow.SetProperty(parameter.Id, parameter.Value);
                    }
                }
            }

            /// <summary>
            /// Save the workspace window to the XML writer specified
            /// </summary>
            /// <param name="writer"></param>
            internal void Save(XmlWriter writer)
            {
                writer.WriteStartElement(WorkspaceWindow.XmlNodeName);
                try
                {
                    writer.WriteAttributeString("stackId", StackId);
                    writer.WriteAttributeString("windowId", WindowId);
                    // Invariant culture keeps "1.5" from being written as "1,5" and matches the
                    // invariant parsing in Load.
                    writer.WriteAttributeString("x", Bounds.X.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("y", Bounds.Y.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("width", Bounds.Width.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("height", Bounds.Height.ToString(CultureInfo.InvariantCulture));
                    // bool.ToString writes "True" or "False", which bool.TryParse in Load accepts.
                    writer.WriteAttributeString("maximised", Maximised.ToString());
                    writer.WriteAttributeString("regionId", Region);
                    writer.WriteAttributeString("open", Open.ToString());

                    writer.WriteStartElement("scroll");
                    writer.WriteAttributeString("verticalScrollOffset", VerticalScrollOffset.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("horizontalScrollOffset", HorizontalScrollOffset.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();

                    Variables.SaveXml(writer);
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Load the workspace from the XML node rather than XML so we can also load user profiles
            /// </summary>
            /// <param name="node"></param>
            internal void Load(XPathNavigator node, ActionProvider provider)
            {
                if (node.Name != WorkspaceWindow.XmlNodeName)
                {
                    throw new EllaLinException("Couldn't load workspace window from " + WorkspaceWindow.XmlNodeName + " node");
                }

                XPathNavigator attr = node.SelectSingleNode(@"@stackId");
                if (attr != null)
                {
                    StackId = attr.Value;
                }

                attr = node.SelectSingleNode(@"@windowId");
                if (attr != null)
                {
                    WindowId = attr.Value;
                    // Regions are no longer the window id
                    if(WindowId == "Windows.Visualiser")
                    {
                        // An entry with this id keeps only StackId and WindowId. Every other field
                        // stays at its default, so Open is false.
                        return;
                    }
                }

                attr = node.SelectSingleNode(@"@x");
                // A missing or unparsable value gives 0, since TryParse sets its out argument to 0
                // on failure. Values are parsed as double and narrowed to float.
                double x = 0;
                if (attr != null)
                {
                    double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                }

                attr = node.SelectSingleNode(@"@y");
                double y = 0;
                if (attr != null)
                {
                    double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                }

                attr = node.SelectSingleNode(@"@width");
                double width = 0;
                if (attr != null)
                {
                    double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out width);
                }

                attr = node.SelectSingleNode(@"@height");
                double height = 0;
                if (attr != null)
                {
                    double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out height);
                }

                Bounds = new RectangleF((float)x, (float)y, (float)width, (float)height);


                attr = node.SelectSingleNode(@"scroll/@verticalScrollOffset");
                if (attr != null)
                {
                    // On a parse failure TryParse writes 0 into the field, so a bad offset does
                    // not keep an earlier value.
                    float.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out verticalScrollOffset);
                }

                attr = node.SelectSingleNode(@"scroll/@horizontalScrollOffset");
                if (attr != null)
                {
                    float.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out horizontalScrollOffset);
                }

                attr = node.SelectSingleNode(@"@maximised");
                bool result;
                if (attr != null && bool.TryParse(attr.Value, out result))
                {
                    Maximised = result;
                }

                attr = node.SelectSingleNode(@"@regionId");
                if (attr != null)
                {
                    Region = attr.Value;
                }

                attr = node.SelectSingleNode(@"@open");
                if (attr != null && bool.TryParse(attr.Value, out result))
                {
                    Open = result;
                }
                else
                {
                    // Without a valid open attribute, the window counts as open only if it has a
                    // stack id, matching Record giving closed windows an empty StackId.
                    Open = !string.IsNullOrEmpty(StackId);
                }
                Variables.AddValuesFromXml(node, provider, null);
            }

            public const string XmlNodeName = "workspaceWindow";

            #endregion


        }
    }
}
