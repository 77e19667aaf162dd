/*
 * Builds a tree of platform controls from a ScreenLayout and keeps it in step with the current
 * menu. When the menu stack reports a change, the subclass's SetScreenLayout runs, with
 * SetScreenLayoutDelegate pointing at DoSetScreenLayout. The current menu's layout extension then
 * picks the layout for this screen's group and index, and SetLayout raises LayoutChanged and walks
 * that layout. Each built control is tagged with the Guid of the section it came from, and a
 * parallel ScreenLayoutInfoNode tree records the section and control for each node. On update, a
 * matching tag means the existing control is descended into; a mismatch means that subtree is
 * cleared and rebuilt. All control creation, styling and panel handling is left to the abstract
 * members.
 */
using System;
using Weltezo.General.ExceptionHandling;
using System.Collections.Generic;
using System.Diagnostics;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Stack;
using Wintellect.PowerCollections;



namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// Carries the layout about to be applied; SetLayout raises it before any control is changed.
    /// </summary>
    public class LayoutChangedEventArgs : EventArgs
    {
        public ScreenLayout Layout { get; set; }
    }

    /// <typeparam name="TControl">Abstract Type Requirements for all Weltezo Screen Controls</typeparam>
    /// <typeparam name="TPanel">Objects that implement IScreenPanel and the type TControl</typeparam>
    public abstract class ScreenViewHelper<TControl, TPanel, TScroll> : IScreenLayoutView, IDisposable
        where TControl : class
        where TPanel : class, TControl, IScreenPanel 
        where TScroll : class, TControl, IScreenPanel 

    {
        private delegate void LayoutHandler(ScreenLayout layout);

        public event EventHandler<LayoutChangedEventArgs> LayoutChanged;

        #region Fields
        /// <summary>
        /// The root control the whole layout is built into; its tag records which ScreenLayout it
        /// currently shows.
        /// </summary>
        protected TControl parent;        
        private String screenGroup;
        private int screenIndex;
        private MenuStack menuStack;
        /// <summary>
        /// Wraps DoSetScreenLayout so subclasses can invoke it from their SetScreenLayout.
        /// </summary>
        protected VoidHandler SetScreenLayoutDelegate;
        /// <summary>
        /// Root of the info tree; its descendants mirror the built controls and are what
        /// UpdateRowSet and UpdateColumnSet search when deciding whether to reuse a control.
        /// </summary>
        private ScreenLayoutInfoNode currentLayoutInfo;
        #endregion

        #region Constructor


        
        public ScreenViewHelper(TControl parentControl)
        {
            this.parent = parentControl;
            this.SetScreenLayoutDelegate = new VoidHandler(DoSetScreenLayout);            
            // The root info node exists from the start, so the first SetLayout already has a node
            // to clear and fill.
            CurrentLayoutInfo = new ScreenLayoutInfoNode(this);
        }

        public ScreenViewHelper(int monitorIndex, String group, int index, TControl parentControl)
            : this(parentControl)
        {
            this.ScreenGroup = group;
            this.ScreenIndex = index;            
        }

        #endregion

        #region Screen Group/Index

        public String ScreenGroup
        {
            get { return this.screenGroup; }
            set
            {
                this.screenGroup = value;
            }
        }

        public int ScreenIndex
        {
            get { return this.screenIndex; }
            set
            {
                this.screenIndex = value;
            }
        }
        #endregion

        #region Menu Support

        public MenuStack MenuStack
        {
            get { return menuStack; }
            set {
                // The handler is moved from the old stack to the new one, so the helper listens to
                // exactly one stack; assigning null detaches it, which Dispose relies on.
                if (menuStack != value)
                {
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged -= new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);
                    }

                    menuStack = value;
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged += new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);
                    }
                }
            }
        }

        protected LayoutMenuExtension CurrentMenuLayoutExtension
        {
            get
            {
                // Returns null when there is no stack; with a stack, CurrentMenu is read without a
                // null check, so callers check it first, as DoSetScreenLayout does.
                if (MenuStack != null)
                {
                    try
                    {
                        return MenuStack.CurrentMenu.Extensions[typeof(LayoutMenuPlugin)] as LayoutMenuExtension;
                    }
                    catch (KeyNotFoundException kEx)
                    {
                        // A menu with no LayoutMenuPlugin entry among its extensions surfaces as
                        // EllaLinException wrapping the KeyNotFoundException.
                        throw new EllaLinException("Unable to get layout extension for current menu, implies error initialising plugin", kEx);
                    }

                }
                else return null;
            }
        }

        void menuSystem_MenuChanged(object sender, EventArgs e)
        {
			// Fires on every menu change; the actual rebuild goes through the subclass's
			// SetScreenLayout.
			SetScreenLayout();
        }

        protected virtual void DoSetScreenLayout() 
        {
           
            // With no stack or no current menu, the existing controls are left as they are rather
            // than cleared.
            if ((MenuStack != null) && (MenuStack.CurrentMenu != null))
            {
                ScreenLayout layout = CurrentMenuLayoutExtension.GetLayout(ScreenGroup, ScreenIndex);
                SetLayout(layout);
            }
        }
        #endregion

        #region Layout Rendering and Maintenance

        #region Concrete Implementation Requirements

        public abstract void SetScreenLayout();

        protected abstract Guid? GetTag(TControl control);
        protected abstract void UpdateScreenView(ScreenLayoutInfoNode parentNode, TControl screenViewControl, ScreenLayoutSection content);
        protected abstract void ClearControlContent(TControl parentControl);
        protected abstract TControl UpdateControlContent(TControl parentControl, TControl newControl);
        protected abstract void ClearPanelLayoutStyleInfo(TPanel panel, PanelOrientation orientation);
        protected abstract TControl GetPanelChild(TPanel panel, PanelOrientation orientation, int index);
        protected abstract void SetPanelRowStyle(TPanel panel, int index, ScreenLayoutRow row);
        protected abstract void RemovePanelChild(TPanel panel, TControl control);
        protected abstract bool ArePanelColumnsReadOnly(TPanel panel);
        protected abstract void SetColumnStyle(TPanel panel, int index, ScreenLayoutColumn column);

        protected abstract IScreenControl CreateStackRegionControl(IScreenControl screenControl, ScreenLayoutStackRegion stackRegion);
        protected abstract TControl CreateErrorPlaceholderControl(ScreenLayoutRegion region, string errorMessage);
        protected abstract void SetMargin(ScreenLayoutRegion region, TControl control);
        protected abstract void SetRowColumnSpan(ScreenLayoutSection section, TControl control);
        protected abstract void SetTag(TControl control, Guid guid);
        protected abstract void AddContentToPanel(TPanel panel, PanelOrientation orientation, int index, TControl contentControl);
        protected abstract TPanel CreatePanel();
        protected abstract TScroll CreateScroll(TControl content, ScrollBarVisibility verticalScroll, ScrollBarVisibility horizontalScroll);
        #endregion

        #region Controls Layout
        protected void SetLayout(ScreenLayout layout)
        {
            // Handlers run before UpdateLayoutSection, so they see the new layout while the old
            // controls are still in place.
            if (LayoutChanged != null)
            {
                LayoutChanged(this, new LayoutChangedEventArgs { Layout = layout });
            }
            UpdateLayoutSection(layout, currentLayoutInfo, parent);
        }

        public ScreenLayoutInfoNode CurrentLayoutInfo
        {
            get { return currentLayoutInfo; }
            set { currentLayoutInfo = value; }
        }

        public void CurrentLayoutChanged(object sender, EventArgs e)
        {
            SetScreenLayout();
        }

        protected void UpdateLayoutSection(ScreenLayoutSection currentSection, ScreenLayoutInfoNode node, TControl parentControl)
        {
            // A null section or null parent does nothing; only layouts, row sets, column sets and
            // regions are handled here, and any other section type is ignored at this level.
            if ((currentSection != null) && (parentControl != null))
            {
                if (currentSection is ScreenLayout)
                {
                    UpdateScreenLayout(currentSection as ScreenLayout, node, parentControl);
                }
                else if (currentSection is ScreenLayoutRowSet)
                {
                    UpdateRowSet(currentSection as ScreenLayoutRowSet, node, parentControl);
                }
                else if (currentSection is ScreenLayoutColumnSet)
                {
                    UpdateColumnSet(currentSection as ScreenLayoutColumnSet, node, parentControl);
                }
                else if (currentSection is ScreenLayoutRegion)
                {
                    UpdateRegion(currentSection, node, parentControl);
                }
            }
        }

        private void UpdateRegion(ScreenLayoutSection currentSection, ScreenLayoutInfoNode node, TControl parentControl)
        {
            if (parentControl != null)
            {
                Guid guid = currentSection.Guid;

                Guid? tag = GetTag(parentControl);
                // A region is a leaf for updates: if the parent control already carries the
                // region's Guid, it is kept untouched. A null or different tag drops the region's
                // info node and rebuilds its content; for example, tag null and region Guid G
                // compare unequal, so the content is rebuilt.
                if (guid != tag)
                {
                    node.Remove(currentSection);
                    UpdateControlContent(currentSection, node, parentControl);
                }
            }
        }

        private void UpdateScreenLayout(ScreenLayout screenLayout, ScreenLayoutInfoNode parentNode, TControl parentControl)
        {
            if (parentControl == null)
            {
                throw new EllaLinException("Error updating layout, couldn't update layout because parent control was null");
            }

            if (screenLayout == null)
            {
                throw new EllaLinException("Error updating layout - layout was null");
            }
            // A root tagged with this layout's Guid was built from this layout before, so only its
            // contents go to UpdateScreenView; a missing or different tag rebuilds everything
            // beneath the root.
            if (GetTag(parentControl) != null && GetTag(parentControl) == screenLayout.Guid)
            {

                
                ScreenLayoutSection contents = screenLayout.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
                UpdateScreenView(parentNode, parentControl, contents);

            }
            else
            {
                UpdateControlContent(screenLayout, parentNode, parentControl);
            }
        }

        private void UpdateControlContent(ScreenLayoutSection screenLayout, ScreenLayoutInfoNode parentNode, TControl parentControl)
        {
            // The old info nodes and controls are cleared before building, so the new nodes are
            // not mixed with stale ones.
            parentNode.Clear();


            if (parentControl != null)
            {
                ClearControlContent(parentControl);
            }

            // BuildContent hangs the new info nodes under parentNode as it creates each control.
            TControl content = BuildContent(screenLayout, parentNode);
            if (content != null)
            {                
                if (parentControl != null)
                {
                    // The abstract overload returns the control to use from now on, which need not
                    // be the parent passed in. The span and tag go on that returned control, so
                    // the next update finds the section's Guid on it. If BuildContent returned
                    // null, the parent stays cleared and its tag is not set.
                    parentControl = UpdateControlContent(parentControl, content);
                }
                SetRowColumnSpan(screenLayout, parentControl);
                SetTag(parentControl, screenLayout.Guid);
            }
        }

        private void UpdateRowSet(ScreenLayoutRowSet currentRowSet, ScreenLayoutInfoNode parentNode, TControl parentControl)
        {
            if (parentNode == null)
            {
                return;
            }

            // The first child of parentNode is this row set's info node; its children are the
            // per-row nodes searched below.
            ScreenLayoutInfoNode child = parentNode.FirstChild();
            int index = 0;
            TPanel panel = (TPanel)parentControl;

            ICollection<ScreenLayoutRow> rows = currentRowSet.GetRows(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

            // Row styles are cleared and then rewritten for each row in order, so the panel's
            // styles follow the current row list even for rows whose controls are reused.
            ClearPanelLayoutStyleInfo(panel, PanelOrientation.Row);
            foreach (ScreenLayoutRow row in rows)
            {
                SetPanelRowStyle(panel, index, row);
                ScreenLayoutInfoNode foundNode = child.FindChild(row);

                TControl panelChild = GetPanelChild(panel, PanelOrientation.Row, index);

                ScreenLayoutSection content = row.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
                
                // A row is reused only when all four hold: an info node for the row with the same
                // Guid, a control already at this index, content for the row, and that control
                // tagged with the content's Guid. In that case the update recurses into the row.
                if ((foundNode != null) && (foundNode.SourceSection.Guid == row.Guid) && (panelChild != null) && (content != null))
                {
                    if (GetTag(panelChild) != null && GetTag(panelChild) == content.Guid)
                    {
                        ScreenLayoutInfoNode node = child.FindChild(row);
                        UpdateLayoutSection(content, node, panelChild);
                    }
                    else
                    {
                        // Otherwise the control at this position, if any, is removed and disposed,
                        // the row's info node is dropped, and the row is rebuilt at the same
                        // index.
                        RemoveControl(panel, panelChild);
                        child.Remove(row);
                        AddRow(panel, index, row, child);
                    }
                }
                else
                {
                    RemoveControl(panel, panelChild);
                    child.Remove(row);
                    AddRow(panel, index, row, child);
                }
                index++;
            }
           

            // Example: old rows A and B, new rows A and C. Index 0 reuses A's control if its tag
            // still matches. At index 1 no node matches C, so B's control there is removed and C
            // is built in its place. B's info node is left over, and it is removed here because B
            // is no longer among the rows.
            RemoveMissingRows(child, rows);
        }

        private void RemoveControl(TPanel panel, TControl control)
        {
            // Null means nothing stood at that index, as when a set has grown.
            if (control != null)
            {
                try
                {
                    RemovePanelChild(panel, control);
                    if (control is IDisposable)
                    {
                        ((IDisposable)control).Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at Critical level and swallowed, so one bad control does
                    // not stop the rest of the update.
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }
                
            }
        }

        private void UpdateColumnSet(ScreenLayoutColumnSet currentColumnSet, ScreenLayoutInfoNode parentNode, TControl parentControl)
        {

            if (parentNode == null)
            {
                return;
            }

            ScreenLayoutInfoNode child = parentNode.FirstChild();
            int index = 0;
            TPanel panel = (TPanel)parentControl;

            ICollection<ScreenLayoutColumn> columns = currentColumnSet.GetColumns(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

            // When the panel reports its columns as read-only, no column is restyled, reused or
            // rebuilt, but stale column info nodes are still pruned below.
            if (!ArePanelColumnsReadOnly(panel))
            {
                ClearPanelLayoutStyleInfo(panel, PanelOrientation.Column);

                foreach (ScreenLayoutColumn column in columns)
                {
                    SetColumnStyle(panel, index, column);
                    ScreenLayoutInfoNode node = child.FindChild(column);


                    TControl panelChild = GetPanelChild(panel, PanelOrientation.Column, index);
                    ScreenLayoutSection content = column.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

                    // Same four-part reuse test as in UpdateRowSet, applied by column index.
                    if ((node != null) && (node.SourceSection.Guid == column.Guid) && (panelChild != null) && (content != null))
                    {
                        if (GetTag(panelChild) != null && GetTag(panelChild) == content.Guid)
                        {
                            UpdateLayoutSection(content, node, panelChild);                        
                        }
                        else
                        {
                            RemoveControl(panel, panelChild);
                            child.Remove(column);
                            AddColumn(panel, index, column, child);
                        }
                    }
                    else
                    {
                        RemoveControl(panel, panelChild);
                        child.Remove(column);
                        AddColumn(panel, index, column, child);
                    }


                    index++;
                }
            }

            RemoveMissingColumns(child, columns);
        }

        private void RemoveMissingColumns(ScreenLayoutInfoNode setNode, ICollection<ScreenLayoutColumn> sections)
        {
            foreach (ScreenLayoutInfoNode node in setNode.GetChildren())
            {
                // A node stays only if its SourceSection is == to one of the current columns; any
                // other node is removed from the set's info node.
                if (!Algorithms.Exists(sections, delegate(ScreenLayoutColumn testSection)
                {
                    return node.SourceSection == testSection;
                }))
                {
                    setNode.Remove(node);
                }
            }
        }

        private void RemoveMissingRows(ScreenLayoutInfoNode setNode, ICollection<ScreenLayoutRow> sections)
        {
            foreach (ScreenLayoutInfoNode node in setNode.GetChildren())
            {
                if (!Algorithms.Exists(sections, delegate(ScreenLayoutRow testSection)
                {
                    return node.SourceSection == testSection;
                }))
                {
                    setNode.Remove(node);
                }
            }
        }


        private TControl BuildContent(ScreenLayoutSection layoutSection, ScreenLayoutInfoNode node)
        {
            // A null section goes to BuildRegion, which turns it into an error placeholder;
            // section types not listed below yield null, which AddRow, AddColumn and
            // UpdateControlContent treat as nothing to add.
            if (layoutSection is ScreenLayoutRegion || layoutSection == null)
            {
                return BuildRegion(layoutSection as ScreenLayoutRegion, node);                
            }
            else if (layoutSection is ScreenLayoutScroll)
            {
                return BuildScroll(layoutSection as ScreenLayoutScroll, node);
            }
            else if (layoutSection is ScreenLayoutArea)
            {
                return BuildLayoutArea(layoutSection as ScreenLayoutArea, node);
            }
            else if (layoutSection is ScreenLayoutColumnSet)
            {
                return (TControl)(object)BuildColumnSet(layoutSection as ScreenLayoutColumnSet, node);
            }
            else if (layoutSection is ScreenLayoutRowSet)
            {
                return (TControl)(object)BuildRowSet(layoutSection as ScreenLayoutRowSet, node);
            }
            return null;
        }

        private TControl BuildLayoutArea(ScreenLayoutArea layoutArea, ScreenLayoutInfoNode node)
        {
            // The area gets its own info node but no control of its own; the control returned is
            // whatever its contents build to.
            ScreenLayoutSection contents = layoutArea.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

            ScreenLayoutInfoNode newInfo = new ScreenLayoutInfoNode(this);
            newInfo.SourceSection = layoutArea;
            node.AddChild(newInfo);

            return BuildContent(contents, newInfo);
        }

        private TControl BuildScroll(ScreenLayoutScroll layoutArea, ScreenLayoutInfoNode node)
        {
            ScreenLayoutInfoNode newInfo = new ScreenLayoutInfoNode(this);
            newInfo.SourceSection = layoutArea;
            node.AddChild(newInfo);


            ScreenLayoutSection contents = layoutArea.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
            TControl content = BuildContent(contents, node);



            // The content's control is wrapped in a scroll control using the layout's vertical and
            // horizontal scrollbar visibility, and the wrapper is what gets returned and placed.
            return CreateScroll(content, layoutArea.VerticalScroll, layoutArea.HorizontalScroll);

        }

        private TControl BuildRegion(ScreenLayoutRegion region, ScreenLayoutInfoNode node)
        {
            // The region's info node is added even when the region is null or holds no control, so
            // the info tree keeps one node per region slot.
            ScreenLayoutInfoNode newInfo = new ScreenLayoutInfoNode(this);
            newInfo.SourceSection = region;
            node.AddChild(newInfo);

            ScreenLayoutInfoNode newControlInfo = new ScreenLayoutInfoNode(this);
            TControl newControl = default(TControl);
            String controlErrorMessage = null;
            if (region != null)
            {
                ScreenLayoutControl layoutControl = region.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex) as ScreenLayoutControl;
                if (layoutControl != null)
                {

                    newControlInfo.SourceSection = layoutControl;
                    // The control's info node is attached under the region's node only once the
                    // contents turn out to be a ScreenLayoutControl.
                    newInfo.AddChild(newControlInfo);

                    IScreenControl screenControl = null;
                    try
                    {
                        
                        if (layoutControl is ScreenLayoutStackRegion)
                        {
                            ScreenLayoutStackRegion stackRegion = layoutControl as ScreenLayoutStackRegion;
                            
                            
                            // Stack regions are built by the subclass; screenControl is still null
                            // when it is passed here.
                            screenControl = CreateStackRegionControl(screenControl, stackRegion);

                        }
                        else if (layoutControl.ControlType != null && ControlFactory != null && ControlFactory.ContainsKey(layoutControl.ControlType))
                        {
                            // Only control types whose id is in ControlFactory reach a factory;
                            // anything else throws, and the catch below turns that into a
                            // placeholder.
                            screenControl = CreateControl(layoutControl);
                        }
                        else
                        {
                            throw new EllaLinException("Couldn't create control, no control factory or unknown type id " + layoutControl.ControlType);
                        }

                        PrepareNewControl(layoutControl, screenControl);

                        // If the created control is not a TControl, newControl stays null and the
                        // placeholder path below replaces it.
                        newControl = screenControl as TControl;

                        newControlInfo.RepresentativeControl = newControl;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                        // The exception message becomes part of the placeholder text shown in the
                        // region.
                        controlErrorMessage = "Error\nCouldn't initialise control\n" + ex.Message;


                        // A control that was created but never became newControl, for example
                        // because PrepareNewControl threw, is disposed here; a failure while
                        // disposing it is only logged.
                        if (screenControl != null && newControl == null)
                        {
                            try
                            {
                                screenControl.Dispose();
                            }
                            catch (Exception ex2)
                            {
                                ExceptionManager.LogException(ex2, TraceEventType.Error);
                            }
                        }

                    }

                }
            }

            // Reached for a null region, for contents that are not a control, for a failed
            // creation or for a result that is not a TControl; each case ends in a placeholder,
            // whose message is null when no exception occurred.
            if (newControl == null)
            {
                newControl = CreateErrorPlaceholderControl(region, controlErrorMessage);

                newControlInfo.RepresentativeControl = newControl;

            }

            if ((region != null) && (newControl != null))
            {
                SetMargin(region, newControl);
                SetRowColumnSpan(region, newControl);
                // Tagging with the region's Guid is what lets UpdateRegion recognise this control
                // on the next update and keep it.
                SetTag(newControl, region.Guid);
            }
            return newControl;
        }

        protected virtual IScreenControl CreateControl(ScreenLayoutControl layoutControl)
        {
            // Throws KeyNotFoundException for an unregistered type; BuildRegion checks ContainsKey
            // before calling this.
            return ControlFactory[layoutControl.ControlType].NewControl();
        }

        protected virtual void PrepareNewControl(ScreenLayoutControl layoutControl, IScreenControl screenControl)
        {
            // Reads MenuStack.Executor, so a helper without a menu stack fails here; inside
            // BuildRegion that failure becomes a placeholder.
            screenControl.ContextExecutor = layoutControl.GetContextExecutor(MenuStack.Executor);
            screenControl.Properties = layoutControl.ControlProperties;
            screenControl.MenuCaption = layoutControl.Caption;
            // The font family is applied only when one is given, so an empty value leaves the
            // control's own font.
            if (!String.IsNullOrEmpty(layoutControl.FontFamily))
            {
                screenControl.FontFamily = layoutControl.FontFamily;
            }
        }

        private TPanel BuildColumnSet(ScreenLayoutColumnSet columnSet, ScreenLayoutInfoNode node)
        {
            ScreenLayoutInfoNode newInfo = new ScreenLayoutInfoNode(this);
            newInfo.SourceSection = columnSet;
            node.AddChild(newInfo);

            TPanel newStack = CreatePanel();
            newInfo.RepresentativeControl = newStack;

            // The panel is tagged with the set's Guid so that a parent row or column, comparing
            // its child's tag with its content Guid, can recognise this panel and update it in
            // place.
            SetTag((TControl)newStack, columnSet.Guid);


            SetRowColumnSpan(columnSet, (TControl)newStack);

            int columnNumber = 0;
            foreach (ScreenLayoutColumn column in columnSet.GetColumns(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex))
            {

                // The column number is the position in GetColumns order; the content is added
                // before its style is set, and the same number is the key into AreaIds.
                AddColumn(newStack, columnNumber, column, newInfo);
                SetColumnStyle(newStack, columnNumber, column);
                columnNumber++;
            }

            return newStack;
        }

        private void AddColumn(TPanel panel, int columnNumber, ScreenLayoutColumn layoutColumn, ScreenLayoutInfoNode node)
        {
            TControl column = BuildContent(layoutColumn, node);
            if (column != null)
            {
                AddContentToPanel(panel, PanelOrientation.Column, columnNumber, column);
            }
            // The column's Guid is recorded at its position even when it built no control, keeping
            // AreaIds aligned with column positions.
            panel.AreaIds[columnNumber] = layoutColumn.Guid;
        }

              

        private TPanel BuildRowSet(ScreenLayoutRowSet rowSet, ScreenLayoutInfoNode node)
        {
            ScreenLayoutInfoNode newInfo = new ScreenLayoutInfoNode(this);
            newInfo.SourceSection = rowSet;
            node.AddChild(newInfo);

            TPanel newStack = CreatePanel();
            newInfo.RepresentativeControl = newStack;

            SetRowColumnSpan(rowSet, (TControl)newStack);
            SetTag((TControl)newStack, rowSet.Guid);
            int rowNumber = 0;
            foreach (ScreenLayoutRow row in rowSet.GetRows(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex))
            {

                // Rows follow the same pattern as columns: position in GetRows order, content
                // first, then style.
                AddRow(newStack, rowNumber, row, newInfo);
                SetPanelRowStyle(newStack, rowNumber, row);


                rowNumber++;
            }

            return newStack;
        }

        private void AddRow(TPanel panel, int rowNumber, ScreenLayoutRow layoutRow, ScreenLayoutInfoNode node)
        {
            TControl row = BuildContent(layoutRow, node);
            if (row != null)
            {
                AddContentToPanel(panel, PanelOrientation.Row, rowNumber, row);
            }

            panel.AreaIds[rowNumber] = layoutRow.Guid;
        }
        #endregion
        #endregion

        #region IScreenLayoutView Members   



        /// <summary>
        /// Looked up by ControlType in BuildRegion; it may be null, in which case every control
        /// other than a stack region becomes a placeholder.
        /// </summary>
        private Dictionary<string, ScreenControlFactory> controlFactory;

        public Dictionary<string, ScreenControlFactory> ControlFactory
        {
            get { return controlFactory; }
            set
            {
                controlFactory = value;
            }
        }


        public void Show()
        {


        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {

            // Detaching from the stack first stops menu changes from rebuilding controls while
            // they are being disposed.
            MenuStack = null;
            DisposeControls(CurrentLayoutInfo);
            CurrentLayoutInfo.Dispose();
        }


        protected void DisposeControls(ScreenLayoutInfoNode node)
        {
            // A disposable control is disposed and its node's children are not visited; only nodes
            // whose control is not IDisposable, including nodes with no control, are descended
            // into. Dispose errors are logged and ignored.
            if (node.RepresentativeControl is IDisposable)
            {
                try
                {
                    ((IDisposable)node.RepresentativeControl).Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
            else
            {
                foreach (ScreenLayoutInfoNode childNode in node.Children)
                {
                    DisposeControls(childNode);
                }
            }
        }


        #endregion
    }
}
