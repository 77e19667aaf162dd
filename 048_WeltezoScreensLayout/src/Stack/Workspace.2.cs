/*
 * Takes a snapshot of how a MenuManager's layout windows are arranged and puts that arrangement
 * back later. Record walks every WindowStack and keeps its persistable windows in stack order as
 * open WorkspaceWindow entries; on shutdown it also adds the remaining library windows as closed
 * entries. Apply replays the entries onto the library's windows in reverse order, pushing or
 * raising the open ones. If asked, it then strips from each stack any window it did not open. Save
 * and Load carry a workspace as a "workspace" element with "workspaceWindow" children, and a child
 * that fails to load is logged and skipped. FactoryWorkspace also reads a handle group, page and
 * index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Scrolling;
using Wintellect.PowerCollections;
using Weltezo.Menus.Variables;

namespace Weltezo.Screens.Layout.Stack
{
    public class Workspace
    {
        public const string XmlNodeName = "workspace";

        public Workspace()
        {
            // Windows must be non-null before Load or Record add to it, so the default constructor
            // sets up empty collections through Initialise.
            Initialise();
        }

        /// <summary>
        /// This is public, so calling it again on a loaded workspace drops all windows and metadata
        /// and sets RemoveOpenWindows back to true.
        /// </summary>
        public void Initialise()
        {
            Windows = new List<WorkspaceWindow>();
            RemoveOpenWindows = true;
            MetaData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Construct a copy of a Workspace
        /// </summary>
        /// <param name="source"></param>
        public Workspace(Workspace source)
        {
            // The copy constructor does not call Initialise, so it sets every collection itself.
            // Each window is copied through the WorkspaceWindow copy constructor, so the two
            // workspaces get separate window lists.
            Id = source.Id;
            Name = source.Name;
            Icon = source.Icon;
            UserNumber = source.UserNumber;
            Origin = source.Origin;
            RemoveOpenWindows = source.RemoveOpenWindows;
            Windows = new List<WorkspaceWindow>();
            foreach (WorkspaceWindow window in source.Windows)
            {
                Windows.Add(new WorkspaceWindow(window));
            }
            MetaData = new Dictionary<string, string>(source.MetaData); // Dictionary is cloneable, so copies it
        }

		public Int32 Id { get; set; }
		public String Name { get; set; }
		public Int32 Icon { get; set; }
		public Int32 UserNumber { get; set; }
		public WorkspaceOrigin Origin { get; set; }
        public Dictionary<String, String> MetaData { get; set; }
        public Boolean RemoveOpenWindows { get; set; }
        public Boolean Persist { get; set; }
        public List<WorkspaceWindow> Windows { get; set; }

        /// <summary>
        /// Only MenuStacks that are WindowStacks count. Each id is looked up in that stack's own
        /// Library, and a window is recorded only if it is a LayoutWindow with Persist set and,
        /// when visibleOnly is true, Visible as well. Every window recorded here is marked open and
        /// tagged with its stack's Id.
        /// </summary>
        public static Workspace Record(MenuManager manager, Boolean visibleOnly, WorkspaceOrigin origin)
        {
            Workspace output = new Workspace();
            output.Origin = origin;
            // Holds the ids already recorded, so the shutdown pass below does not add the same
            // window a second time.
            Set<String> windowsHandled = new Set<String>();
            foreach (MenuStack menuStack in manager.Stacks.Values)
            {
                WindowStack windowStack = menuStack as WindowStack;
                if (windowStack != null)
                {
                    foreach (String id in windowStack.Stack)
                    {
                        IMenu menu;
                        if (windowStack.Library.TryGetValue(id, out menu) && menu is LayoutWindow)
                        {
                            LayoutWindow window = (LayoutWindow)menu;
                            if (window.Persist)
                            {
                                if (!visibleOnly || window.Visible)
                                {
                                    WorkspaceWindow workspaceWindow = WorkspaceWindow.Record(window, true);
                                    workspaceWindow.StackId = windowStack.Id;
                                    output.Windows.Add(workspaceWindow);
                                    windowsHandled.Add(window.Id);
                                }
                            }
                        }
                    }
                }
            }
            // This pass uses manager.Library instead of the stacks, and it filters on neither
            // Persist nor Visible. For example, a hidden stacked window skipped above because
            // visibleOnly was true is added here as a closed entry.
            if (origin == WorkspaceOrigin.Shutdown) // On shutdown we'll want the windows that are closed to be recorded too
            {
                foreach (IMenu menu in manager.Library.Values)
                {
                    LayoutWindow window = menu as LayoutWindow;
                    if (window != null)
                    {
                        if (!windowsHandled.Contains(window.Id))
                        {
                            WorkspaceWindow workspaceWindow = WorkspaceWindow.Record(window, false);
                            // An empty StackId makes Apply's stack lookup fail, so the window only
                            // gets its RegionId and is never pushed onto a stack.
                            workspaceWindow.StackId = String.Empty;
                            output.Windows.Add(workspaceWindow);
                        }
                    }
                }
            }
            return output;
        }

        public void Apply(MenuManager menuSystem, Boolean forceRemoveOpenWindows)
        {
            // two level dictionary which stores the stacks and keys contained within
            MultiDictionary<String, String> openKeys = new MultiDictionary<String, String>(false);

            // If PushOrRaise brings a window to the top, then entries [A, B, C] are pushed as C,
            // B, A and A ends up topmost, so the first entry wins.
            for (Int32 index = Windows.Count - 1; index >= 0; index--) // Backwards as opening windows will bring them on top otherwise
            {
                WorkspaceWindow window = Windows[index];
                IMenu menu;
                // An entry whose WindowId is not in the library is skipped without any error.
                if (menuSystem.Library.TryGetValue(window.WindowId, out menu))
                {
                    LayoutWindow layoutWindow = menu as LayoutWindow;
                    window.Apply(layoutWindow);
                    // Build runs after the saved bounds, scroll and variables have been applied,
                    // using the language entry looked up by the window's Id.
                    layoutWindow.Build(menuSystem.LanguageLibrary.Lookup(layoutWindow.Id));
                    MenuStack stack;
                    // The stack is used only if StackId names a WindowStack. Otherwise the saved
                    // region goes straight onto the window, and the window is neither pushed nor
                    // added to openKeys.
                    if (menuSystem.Stacks.TryGetValue(window.StackId, out stack) && stack is WindowStack)
                    {
                        WindowStack windowStack = (WindowStack)stack;
                        // Only open entries are pushed and remembered for the removal step; closed
                        // entries still get their region set on the stack.
                        if (window.Open)
                        {
                            openKeys.Add(window.StackId, window.WindowId);
                            windowStack.PushOrRaise(window.WindowId);
                        }
                        windowStack.SetWindowRegion(window.WindowId, window.Region, false);
                    }
                    else
                    {
                        layoutWindow.RegionId = window.Region;
                    }
                }
            }

            // Removal runs if either this workspace's flag or the caller's argument asks for it.
            // Every WindowStack is checked, including stacks this workspace never mentions, and
            // such a stack loses all its windows.
            if (RemoveOpenWindows || forceRemoveOpenWindows)
            {
                // note that the active workspace has changed in this instance 
                // so re-evaluation of the handle needs to occur

                // Remove windows in stacks not used by this workspace
                foreach (MenuStack stack in menuSystem.Stacks.Values)
                {
                    WindowStack windowStack = stack as WindowStack;
                    if (windowStack != null)
                    {
                        // Ids are gathered first and removed in a second loop, because removing
                        // from windowStack.Stack while enumerating it would change the collection
                        // being walked. Example: stack "main" holds [A, B, X] and this call opened
                        // A and B, so only X is removed.
                        List<String> removeKeys = new List<String>();
                        foreach (String key in windowStack.Stack)
                        {
                            if (!openKeys.ContainsKey(stack.Id) || !openKeys[stack.Id].Contains(key)) // remove only the ones which aren't already open 
                            {
                                removeKeys.Add(key);
                            }
                        }
                        foreach (String removeKey in removeKeys)
                        {
                            windowStack.Remove(removeKey);
                        }
                        // Current menu items are refreshed only when this stack actually lost a
                        // window.
                        if (removeKeys.Count > 0)
                        {
                            // re-evaluate the handle
                            windowStack.RefreshCurrentMenuItems();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only mode (the Origin name), removeOpen and the windows are written. Load also reads id,
        /// name, icon and userNumber, but this method does not write them. The finally block closes
        /// the element even if a window's Save throws.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            try
            {
                writer.WriteAttributeString("mode", Origin.ToString());
                writer.WriteAttributeString("removeOpen", RemoveOpenWindows.ToString());
                foreach (WorkspaceWindow window in Windows)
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
        /// The node must be named "workspace" or this throws. Every attribute is optional, and a
        /// missing or unparsable value leaves the current property as it was. Windows are added to
        /// the existing list, not swapped in for it.
        /// </summary>
        public virtual void Load(XPathNavigator node, ActionProvider provider)
        {
            if (node.Name != XmlNodeName)
            {
                throw new EllaLinException("Couldn't load workspace from workspace node");
            }
            XPathNavigator attribute = node.SelectSingleNode("@id");
            if (attribute != null)
            {
                Int32 id;
                if (Int32.TryParse(attribute.Value, out id))
                {
                    Id = id;
                }
            }
            attribute = node.SelectSingleNode("@name");
            if (attribute != null)
            {
                Name = attribute.Value;
            }
            attribute = node.SelectSingleNode("@icon");
            if (attribute != null)
            {
                Int32 icon;
                if (Int32.TryParse(attribute.Value, out icon))
                {
                    Icon = icon;
                }
            }
            attribute = node.SelectSingleNode("@userNumber");
            if (attribute != null)
            {
                Int32 number;
                // Unlike id and icon, userNumber is parsed with NumberStyles.Any and the invariant
                // culture, so for example "1,000" becomes 1000.
                if (Int32.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    UserNumber = number;
                }
            }
            attribute = node.SelectSingleNode("@mode");
            if (attribute != null)
            {
                // The string overload of IsDefined matches member names exactly and with case, so
                // "Shutdown" works but a numeric string such as "1" is ignored. This matches the
                // Origin.ToString() text that Save writes.
                if (Enum.IsDefined(typeof(WorkspaceOrigin), attribute.Value))
                {
                    Origin = (WorkspaceOrigin)Enum.Parse(typeof(WorkspaceOrigin), attribute.Value);
                }
            }
            attribute = node.SelectSingleNode("@removeOpen");
            if (attribute != null)
            {
                Boolean removeOpen;
                if (Boolean.TryParse(attribute.Value, out removeOpen))
                {
                    RemoveOpenWindows = removeOpen;
                }
            }
            // A window is added only after its Load succeeds. A failure is wrapped, logged at
            // Error level with its XML under the "xmlFragement" key, and does not stop the
            // remaining windows.
            foreach (XPathNavigator windowNode in node.Select("workspaceWindow"))
            {
                try
                {
                    WorkspaceWindow window = new WorkspaceWindow();
                    window.Load(windowNode, provider);
                    Windows.Add(window);
                }
                catch (Exception layoutException)
                {
                    Exception exception = new EllaLinException("Failed to load window node", layoutException);
                    exception.Data["xmlFragement"] = windowNode.OuterXml;
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// For every LayoutWindow in the library, each local variable declared by its variables
        /// extension is looked up as a property on the window and reset. Variables with no matching
        /// property are skipped.
        /// </summary>
        public void ResetLocalSettings(MenuManager manager)
        {
            foreach (IMenu menu in manager.Library.Values)
            {
                if (menu is LayoutWindow)
                {
                    LayoutWindow window = (LayoutWindow)menu;
                    MenuVariables variables = (MenuVariables)window.Extensions[typeof(VariablesMenuPlugin)];
                    foreach (ActionParameter parameter in variables.LocalVariables)
                    {
                        ActionParameter actualParameter = new ActionParameter();
                        if (window.TryGetProperty(parameter.Id, out actualParameter))
                        {
                            actualParameter.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for both the Factory and Default origins.
        /// </summary>
        public Boolean IsFactory { get { return this.Origin == WorkspaceOrigin.Factory || this.Origin == WorkspaceOrigin.Default; } }

        public Int32 Halo { get; set; }

        /// <summary>
        /// One window's saved state: where it sits (stack and region), whether it is open, its
        /// bounds and maximised flag, its scroll offsets and its local variables.
        /// </summary>
        public class WorkspaceWindow
        {
            public const String XmlNodeName = "workspaceWindow";

            /// <summary>
            /// These are plain fields rather than auto-properties so that Load can pass them
            /// straight to Single.TryParse as out arguments.
            /// </summary>
            private Single verticalScrollOffset;
            private Single horizontalScrollOffset;

            public WorkspaceWindow()
            {
                Variables = new ActionParameterDictionary();
            }

            public WorkspaceWindow(WorkspaceWindow source)
            {
                StackId = source.StackId;
                WindowId = source.WindowId;
                // RectangleF is a struct, so the bounds are copied by value.
                Bounds = source.Bounds;
                VerticalScrollOffset = source.VerticalScrollOffset;
                HorizontalScrollOffset = source.HorizontalScrollOffset;
                Maximised = source.Maximised;
                Region = source.Region;
                Open = source.Open;
                Variables = new ActionParameterDictionary(source.Variables.Values);
            }

            public String StackId { get; set; }
            public String WindowId { get; set; }
            public RectangleF Bounds { get; set; }
            public Boolean Maximised { get; set; }
            public String Region { get; set; }
            public ActionParameterDictionary Variables { get; set; }
            public Boolean Open { get; set; }
            public Single VerticalScrollOffset
            {
                get { return verticalScrollOffset; }
                set { verticalScrollOffset = value; }
            }

            public Single HorizontalScrollOffset
            {
                get { return horizontalScrollOffset; }
                set { horizontalScrollOffset = value; }
            }

            /// <summary>
            /// The bounds come from the window's X, Y, Width and Height. PrepareToSave is called
            /// before the scroll offsets are read, so whatever it updates is in them.
            /// </summary>
            internal static WorkspaceWindow Record(LayoutWindow layoutWindow, Boolean open)
            {
                WorkspaceWindow window = new WorkspaceWindow();
                window.WindowId = layoutWindow.Id;
                window.Open = open;
                window.Bounds = new RectangleF(layoutWindow.X, layoutWindow.Y, layoutWindow.Width, layoutWindow.Height);
                window.Maximised = layoutWindow.Maximised;
                window.Region = layoutWindow.RegionId;
                layoutWindow.PrepareToSave(); // Over loadable
                window.HorizontalScrollOffset = layoutWindow.HorizontalScrollOffset;
                window.VerticalScrollOffset = layoutWindow.VerticalScrollOffset;
                
                // For each declared local variable, the window's current property value is copied
                // if that property exists; otherwise the declaration itself is copied. Either way
                // a fresh ActionParameter goes into Variables.
                MenuVariables variables = (MenuVariables)layoutWindow.Extensions[typeof(VariablesMenuPlugin)];
                foreach (ActionParameter originalParameter in variables.LocalVariables)
                {
                    ActionParameter actualParameter = new ActionParameter();
                    if (layoutWindow.TryGetProperty(originalParameter.Id, out actualParameter))
                    {
                        ActionParameter newActualParameter = new ActionParameter();
                        newActualParameter.Copy(actualParameter, MenuPropertyAuthorCredentials.Empty, true);
                        window.Variables.Add(newActualParameter);
                    }
                    else
                    {
                        actualParameter = new ActionParameter();
                        actualParameter.Copy(originalParameter, MenuPropertyAuthorCredentials.Empty, true);
                        window.Variables.Add(actualParameter);
                    }
                }
                return window;
            }

            internal void Apply(LayoutWindow layoutWindow)
            {
                // The bounds go into the Display* properties, not the X/Y/Width/Height that Record
                // reads from.
                layoutWindow.DisplayX = (Single)Bounds.X;
                layoutWindow.DisplayY = (Single)Bounds.Y;
                layoutWindow.DisplayWidth = (Single)Bounds.Width;
                layoutWindow.DisplayHeight = (Single)Bounds.Height;
                layoutWindow.Maximised = Maximised;
                // The offsets are stored and then sent as absolute scroll requests, horizontal
                // first and then vertical, so the window actually moves to them.
                layoutWindow.VerticalScrollOffset = VerticalScrollOffset;
                layoutWindow.HorizontalScrollOffset = HorizontalScrollOffset;
                layoutWindow.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.AbsoluteScroll, HorizontalScrollOffset));
                layoutWindow.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.AbsoluteScroll, VerticalScrollOffset));
                // A saved variable whose id is no longer a property of the window is silently
                // dropped.
                foreach (ActionParameter parameter in Variables.Values)
                {
                    if (layoutWindow.PropertyExists(parameter.Id))
                    {
                        layoutWindow.SetProperty(parameter.Id, parameter.Value);
                    }
                }
            }

            /// <summary>
            /// Numbers are written with the invariant culture so Load can parse them in any locale.
            /// Booleans are written as "True"/"False", which Boolean.TryParse accepts. The scroll
            /// offsets sit in a child "scroll" element, and the variables are written last.
            /// </summary>
            internal void Save(XmlWriter writer)
            {
                writer.WriteStartElement(XmlNodeName);
                try
                {
                    writer.WriteAttributeString("stackId", StackId);
                    writer.WriteAttributeString("windowId", WindowId);
                    writer.WriteAttributeString("x", Bounds.X.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("y", Bounds.Y.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("width", Bounds.Width.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("height", Bounds.Height.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("maximised", Maximised.ToString());
                    writer.WriteAttributeString("regionId", Region);
                    writer.WriteAttributeString("open", Open.ToString());

                    writer.WriteStartElement("scroll");
                    writer.WriteAttributeString("verticalScrollOffset", VerticalScrollOffset.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("horizontalScrollOffset", HorizontalScrollOffset.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                  
                    Variables.Save(writer);
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// The node must be named "workspaceWindow" or this throws. Stack, window and region
            /// ids keep their current values when their attributes are absent.
            /// </summary>
            internal void Load(XPathNavigator node, ActionProvider provider)
            {
                if (node.Name != XmlNodeName)
                {
                    throw new EllaLinException("Couldn't load workspace window from workspaceWindow node");
                }
                XPathNavigator attribute = node.SelectSingleNode("@stackId");
                if (attribute != null)
                {
                    StackId = attribute.Value;
                }
                attribute = node.SelectSingleNode("@windowId");
                if (attribute != null)
                {
                    WindowId = attribute.Value;
                }
                attribute = node.SelectSingleNode("@x");
                // Each coordinate starts at 0, and TryParse also gives 0 on failure, so a missing
                // or bad value becomes 0. The values are parsed as double and narrowed to Single.
                Double x = 0;
                if (attribute != null) double.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                attribute = node.SelectSingleNode("@y");
                Double y = 0;
                if (attribute != null) double.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                attribute = node.SelectSingleNode("@width");
                Double width = 0;
                if (attribute != null) double.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out width);
                attribute = node.SelectSingleNode("@height");
                Double height = 0;
                if (attribute != null) double.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out height);
                Bounds = new RectangleF((Single)x, (Single)y, (Single)width, (Single)height);
                attribute = node.SelectSingleNode("scroll/@verticalScrollOffset");
                // A bad offset sets the field to 0, because TryParse assigns 0 to its out argument
                // on failure; a missing attribute leaves the field unchanged.
                if (attribute != null) Single.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out verticalScrollOffset);
                attribute = node.SelectSingleNode("scroll/@horizontalScrollOffset");
                if (attribute != null) Single.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out horizontalScrollOffset);
                attribute = node.SelectSingleNode("@maximised");
                if (attribute != null)
                {
                    Boolean flag;
                    if (Boolean.TryParse(attribute.Value, out flag))
                    {
                        Maximised = flag;
                    }
                }
                attribute = node.SelectSingleNode("@regionId");
                if (attribute != null)
                {
                    Region = attribute.Value;
                }
                attribute = node.SelectSingleNode("@open");
                Boolean open;
                if (attribute != null && Boolean.TryParse(attribute.Value, out open))
                {
                    Open = open;
                }
                else // For old files
                {
                    // Example: stackId="main" with no open attribute loads as open, while an empty
                    // stackId loads as closed.
                    Open = !String.IsNullOrEmpty(StackId); // Backward compatibility only
                }
                // Variables are read from the node's content after all the attributes.
                Variables.AddValuesFromXml(node, provider, null);
            }
        }
    }

    /// <summary>
    /// A workspace with a handle position read from a child "handle" element.
    /// </summary>
    public class FactoryWorkspace : Workspace
    {
        public String HandleGroup { get; set; }
        public Int32 HandlePage { get; set; }
        public Int32 HandleIndex { get; set; }

        public override void Load(XPathNavigator node, ActionProvider provider)
        {
            base.Load(node, provider);
            XPathNavigator groupAttribute = node.SelectSingleNode("handle/@group");
            XPathNavigator pageAttribute = node.SelectSingleNode("handle/@page");
            XPathNavigator indexAttribute = node.SelectSingleNode("handle/@index");
            // A handle is set only when both group and index are present, and page is optional, so
            // HandlePage stays 0 when it is absent. Int32.Parse throws on a non-integer value, and
            // that exception leaves Load after the base data has already been loaded.
            if (groupAttribute != null && indexAttribute != null)
            {
                HandleGroup = groupAttribute.Value;
                HandleIndex = Int32.Parse(indexAttribute.Value);

                if (pageAttribute != null)
                {
                    HandlePage = Int32.Parse(pageAttribute.Value);
                }

            }
        }
    }
}
