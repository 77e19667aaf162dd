/*
 * Builds a tree of UI controls from a screen layout and updates it in place, and leaves the
 * toolkit-specific work to subclass overrides. A menu change or a call to CurrentLayoutChanged
 * reaches the subclass's SetScreenLayout, which leads to DoSetScreenLayout. That method fetches
 * the layout for ScreenGroup and ScreenIndex from the current menu's layout extension and passes
 * it to SetLayout. The Update methods walk the existing controls alongside a parallel
 * ScreenLayoutInfoNode tree. They keep a control whose tag Guid still matches its section and
 * rebuild the rest through the Build methods, which tag regions and panels with their section's
 * Guid. Dispose detaches the menu stack before it disposes the controls and the node tree.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Layout
{
	public abstract class ScreenViewHelper<TControl, TPanel, TScroll> : IScreenLayoutView, IDisposable where TControl:class where TPanel:class,TControl,IScreenPanel
		where TScroll:class, TControl, IScreenPanel
	{
		/// <summary>
		/// Root control that the layout is built into; SetLayout always starts the update from
		/// here.
		/// </summary>
		protected TControl parent;
		
		/// <summary>
		/// Holds DoSetScreenLayout as a VoidHandler so that subclasses implementing SetScreenLayout
		/// can pass it on or invoke it as a delegate.
		/// </summary>
		protected VoidHandler SetScreenLayoutDelegate;
		
		/// <summary>
		/// Together with screenIndex, this selects which layout the extension returns. Every
		/// GetLayout, GetContents, GetRows and GetColumns call below passes both values.
		/// </summary>
		private string screenGroup = null;
		private int screenIndex;
		
		/// <summary>
		/// Supplies the current menu and its layout extension. While it is null, DoSetScreenLayout
		/// does nothing and CurrentMenuLayoutExtension returns null.
		/// </summary>
		private MenuStack menuStack = null;
		
		private delegate void LayoutHandler(ScreenLayout layout);
		
		/// <summary>
		/// Root of a node tree that mirrors the built controls. Each node records the SourceSection
		/// it came from and, for regions and panels, the control that represents it.
		/// </summary>
		private ScreenLayoutInfoNode currentLayoutInfo;
		
		/// <summary>
		/// The root node is created here because SetLayout and Dispose use currentLayoutInfo
		/// without checking it for null.
		/// </summary>
		public ScreenViewHelper(TControl parentControl)
		{
			parent = parentControl;
			SetScreenLayoutDelegate = new VoidHandler(DoSetScreenLayout);
			
			CurrentLayoutInfo = new ScreenLayoutInfoNode(this);
		}

		/// <summary>
		/// Sets the group and index that all later layout lookups use.
		/// </summary>
		public ScreenViewHelper(int monitorIndex, string group, int index, TControl parentControl):this(parentControl)
		{
			ScreenGroup = group;
			ScreenIndex = index;
		}
		
		public string ScreenGroup {
			get {
				return screenGroup;
			}
			set {
				screenGroup = value;
			}
		}
		
		public int ScreenIndex {
			get {
				return screenIndex;
			}
			set {
				screenIndex = value;
			}
		}
		
		public MenuStack MenuStack { 
			get {
				return menuStack;
			}
			set {
				// Comparing first means that assigning the same stack again adds no second
				// MenuChanged handler. The old stack is unhooked before the new one is hooked, so
				// only one stack can trigger rebuilds.
				if (menuStack != value)
				{
					if (menuStack != null)
						menuStack.MenuChanged -= new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);
					menuStack = value;
					if (menuStack != null)
						menuStack.MenuChanged += new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);										
				}
			}
		}
		
		/// <summary>
		/// Null when no menu stack is set; a menu without the layout plugin's extension raises
		/// EllaLinException instead of returning null.
		/// </summary>
		protected LayoutMenuExtension CurrentMenuLayoutExtension {
			get {
				if (MenuStack != null)
				{
					try
					{
						return MenuStack.CurrentMenu.Extensions[typeof(LayoutMenuPlugin)] as LayoutMenuExtension;
					}
					catch(KeyNotFoundException e)
					{
						// Should never happen provider seems to be missing
						throw new EllaLinException("Unable to get layout extension for current menu, implies error initialising plugin", e);
					}
				}
				else
				{
					return null;
				}
			}
		}
	
		/// <summary>
		/// Any menu change runs layout selection again, because each menu can supply its own layout
		/// through its extension.
		/// </summary>
		private void menuSystem_MenuChanged (object sender, EventArgs e)
		{
			SetScreenLayout();
		}
		
		/// <summary>
		/// Subclasses decide how and when DoSetScreenLayout runs; they may call it through
		/// SetScreenLayoutDelegate.
		/// </summary>
		public abstract void SetScreenLayout();
		
		/// <summary>
		/// Does nothing without a menu stack or a current menu, so the controls already built stay
		/// on screen.
		/// </summary>
		protected virtual void DoSetScreenLayout()
		{
			if (MenuStack != null && MenuStack.CurrentMenu != null)
			{
				ScreenLayout layout = CurrentMenuLayoutExtension.GetLayout(ScreenGroup, ScreenIndex);
				SetLayout(layout);
			}
		}
		
		/// <summary>
		/// Returns the Guid that SetTag gave a control, or null for an untagged control. Every
		/// reuse decision below compares this value with a section's Guid.
		/// </summary>
		protected abstract Guid? GetTag(TControl control);
		
		
		
		#region IScreenLayoutView implementation

		public ScreenLayoutInfoNode CurrentLayoutInfo {
			get {
				return currentLayoutInfo;
			}
			set {
				currentLayoutInfo = value;
			}
		}

		#endregion
		
		/// <summary>
		/// Called when the root control already shows this layout. The subclass receives the
		/// layout's current contents and can refresh in place instead of rebuilding.
		/// </summary>
		protected abstract void UpdateScreenView(ScreenLayoutInfoNode parentNode, TControl screenViewControl, ScreenLayoutSection content);

		/// <summary>
		/// Handler-shaped entry point to SetScreenLayout, so it can be subscribed to another
		/// object's change event.
		/// </summary>
		public void CurrentLayoutChanged(object sender, EventArgs e)
		{
			SetScreenLayout();
		}
		
		#region IScreenLayoutView implementation
		/// <summary>
		/// Backing field for the explicitly implemented event, so that SetLayout can test it and
		/// raise it directly.
		/// </summary>
		private EventHandler<LayoutChangedEventArgs> mLayoutChangedHandler;
		public event EventHandler<LayoutChangedEventArgs> LayoutChanged {
			add {
				mLayoutChangedHandler += value;
			}
			remove {
				mLayoutChangedHandler -= value;
			}
		}
		
		#endregion
				
		/// <summary>
		/// Listeners are notified before any control changes, so during their callback the view
		/// still shows the previous layout. The null test skips raising the event when nobody has
		/// subscribed.
		/// </summary>
		protected void SetLayout(ScreenLayout layout)
		{
			if (mLayoutChangedHandler != null)
				mLayoutChangedHandler(this,new LayoutChangedEventArgs(){Layout = layout});
			
			UpdateLayoutSection(layout, currentLayoutInfo, parent);
		}
				
		/// <summary>
		/// Dispatches on the runtime type of the section, and the first matching test wins. A null
		/// section, a null control, or any other section kind (such as scroll or area) changes
		/// nothing here.
		/// </summary>
		protected void UpdateLayoutSection(ScreenLayoutSection currentSection, ScreenLayoutInfoNode node, TControl parentControl)
		{
			if (currentSection != null && parentControl != null)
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
		
		/// <summary>
		/// The region is rebuilt only when the control's tag is missing or differs from the
		/// section's Guid. A control whose tag matches is left as it is.
		/// </summary>
		private void UpdateRegion(ScreenLayoutSection currentSection, ScreenLayoutInfoNode node, TControl parentControl)
		{
			if (parentControl != null)
			{
				Guid currentGuid = currentSection.Guid;
				Guid? controlGuid = GetTag(parentControl);
				if (controlGuid == null || currentGuid != controlGuid)
				{
					node.Remove(currentSection);
					UpdateControlContent(currentSection, node, parentControl);
				}
			}

		}


		/// <summary>
		/// Either refreshes the root in place or rebuilds it completely, depending on whether its
		/// tag matches the layout's Guid.
		/// </summary>
		private void UpdateScreenLayout(ScreenLayout screenLayout, ScreenLayoutInfoNode parentNode, TControl parentControl)
		{
			if (parentControl == null)
				throw new EllaLinException("Error updating layout, couldn't update layout because parent control was null");
			if (screenLayout == null)
				throw new EllaLinException("Error updating layout - layout was null");
			
			// Example: a root tagged G with a layout whose Guid is G takes the in-place path. An
			// untagged root, or one tagged with another layout's Guid, is rebuilt.
			if (GetTag(parentControl) != null && GetTag(parentControl) == (screenLayout as ScreenLayout).Guid)
			{
				ScreenLayoutSection contents = screenLayout.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
				UpdateScreenView(parentNode, parentControl, contents);
			}
			else
			{
				UpdateControlContent(screenLayout, parentNode, parentControl);				
			}
		}


		/// <summary>
		/// Full rebuild of one control. It empties the node and the control, builds fresh content
		/// into the node, and then swaps the content in.
		/// </summary>
		private void UpdateControlContent(ScreenLayoutSection screenLayout, ScreenLayoutInfoNode parentNode, TControl parentControl)
		{
			parentNode.Clear();
			if (parentControl != null)
			{
				ClearControlContent(parentControl);
			}
			TControl newControl = BuildContent(screenLayout, parentNode);
			if (newControl != null)
			{
				if (parentControl != null)
				{
					// The subclass may return a different control. Span and tag are applied to
					// whichever control comes back, so the next pass finds a matching tag on it.
					parentControl =	UpdateControlContent(parentControl, newControl);
				}
				SetRowColumnSpan(screenLayout, parentControl);
				SetTag(parentControl, screenLayout.Guid);
			}
		}

		protected abstract void ClearControlContent(TControl parentControl);
		
		protected abstract TControl UpdateControlContent(TControl parentControl, TControl newControl);
		
		#region Rows/Columns
		#region Rows
		
		/// <summary>
		/// Walks the current rows in order, and count is the panel index for each row. A row whose
		/// node, control and content tag all still match is updated recursively. Any other row has
		/// its control removed and is rebuilt at the same index.
		/// </summary>
		private void UpdateRowSet(ScreenLayoutRowSet currentRowSet, ScreenLayoutInfoNode parentNode, TControl parentControl)
	    {
			// Parent control ought to be grid but wpf does deferred calls of refresh after constructors
			// are complete, and asking for type information of objects.
			
			ScreenLayoutInfoNode currentNode = parentNode.FirstChild();
				
			int count = 0;

		    // Throws InvalidCastException if the control at this position is not a TPanel.
		    TPanel panel = (TPanel)parentControl;
			
			ICollection<ScreenLayoutRow> updatedRowSet = currentRowSet.GetRows(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
			
			// Row styles are cleared first and then set again from the current rows, rather than
			// patched one at a time.
			ClearPanelLayoutStyleInfo(panel, PanelOrientation.Row);
			
			foreach (ScreenLayoutRow row in updatedRowSet)
			{
				SetPanelRowStyle(panel, count, row);
				// Is this row node represent this row?
				ScreenLayoutInfoNode rowNode = currentNode.FindChild(row);
				// The control currently at index count. It may be null, which RemoveControl
				// tolerates.
				TControl controlAtRow  = GetPanelChild(panel, PanelOrientation.Row, count);
				ScreenLayoutSection rowSection = row.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
				// Reuse needs all of these: a node for this row, a node whose section Guid equals
				// the row's Guid, an existing control, and non-null contents. The tag test below
				// then decides between recursing and replacing.
				if (rowNode != null && rowNode.SourceSection.Guid == row.Guid && controlAtRow != null && rowSection != null)
				{
					// Is child item the same?
					if (GetTag(controlAtRow) != null && GetTag(controlAtRow) == (rowSection as ScreenLayoutSection).Guid)
					{
						ScreenLayoutInfoNode contentNode = currentNode.FindChild(row);
						// Update
					
						UpdateLayoutSection(rowSection, contentNode, controlAtRow);
					}
					else
					{
						// Replace Child
						RemoveControl(panel, controlAtRow);
						currentNode.Remove(row);
						// Rebuilt at the same index, so the new control takes the place of the one
						// just removed.
						AddRow(panel, count, row, currentNode);
					}
				}
				else
				{
					// RemoveControl
					RemoveControl(panel, controlAtRow);
					currentNode.Remove(row);
					AddRow(panel, count, row, currentNode);					
				}
				count ++;
			}
					
			// Runs after the loop, so the lookups above can still find nodes that are about to be
			// dropped.
			RemoveMissingRows(currentNode, updatedRowSet);
		}

		/// <summary>
		/// Detaches the control from the panel first, then disposes it if it is disposable. A null
		/// control is skipped.
		/// </summary>
		private void RemoveControl(TPanel panel, TControl control)
		{
			if (control != null)
			{
				try
				{
					RemovePanelChild(panel, control);
					if (control is IDisposable)
						(control as IDisposable).Dispose();
				}
				catch(Exception e)
				{
					// Failures are logged rather than rethrown, so one bad control does not stop
					// the rest of the rebuild.
					General.ExceptionHandling.ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Critical);
				}
			}
		}
		
		#endregion
		#region Columns

		/// <summary>
		/// Mirrors UpdateRowSet for columns, but skips all control work when the panel's columns
		/// are read-only.
		/// </summary>
		private void UpdateColumnSet(ScreenLayoutColumnSet currentColumnSet, ScreenLayoutInfoNode parentNode, TControl parentControl)
	    {
			// Parent control ought to be grid but wpf does deferred calls of refresh after constructors
			// are complete, and asking for type information of objects.
			
			ScreenLayoutInfoNode currentNode = parentNode.FirstChild();
				
			int count = 0;

		    TPanel panel = (TPanel)parentControl;
			
			ICollection<ScreenLayoutColumn> updatedColumnSet = currentColumnSet.GetColumns(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
			
			// When the columns are read-only, the existing columns and their styles stay as they
			// are, and only the node cleanup below still runs.
			if (!ArePanelColumnsReadOnly(panel))
			{			
				ClearPanelLayoutStyleInfo(panel, PanelOrientation.Column);
				
				foreach (ScreenLayoutColumn column in updatedColumnSet)
				{
					SetColumnStyle(panel, count, column);
					// Is this row node represent this row?
					ScreenLayoutInfoNode columnNode = currentNode.FindChild(column);
					TControl controlAtColumn  = GetPanelChild(panel, PanelOrientation.Column, count);
					ScreenLayoutSection columnSection = column.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
					if (columnNode != null && columnNode.SourceSection.Guid == column.Guid && controlAtColumn != null && columnSection != null)
					{
						// Is child item the same?
						if (GetTag(controlAtColumn) != null && GetTag(controlAtColumn) == (columnSection as ScreenLayoutSection).Guid)
						{
							ScreenLayoutInfoNode contentNode = currentNode.FindChild(column);
							// Update
						
							UpdateLayoutSection(columnSection, contentNode, controlAtColumn);
						}
						else
						{
							// Replace Child
							RemoveControl(panel, controlAtColumn);
							currentNode.Remove(column);
							AddColumn(panel, count, column, currentNode);
						}
					}
					else
					{
						// RemoveControl
						RemoveControl(panel, controlAtColumn);
						currentNode.Remove(column);
						AddColumn(panel, count, column, currentNode);					
					}
					count ++;
				}
			}	
			RemoveMissingColumns(currentNode, updatedColumnSet);
		}

		/// <summary>
		/// Nodes are matched with == against the sections that were returned, not by Guid. A node
		/// survives only when its SourceSection compares equal to one of them.
		/// </summary>
		private void RemoveMissingColumns(ScreenLayoutInfoNode setNode, ICollection<ScreenLayoutColumn> sections)
		{
			foreach (var item in setNode.GetChildren())
			{
				ScreenLayoutInfoNode node = item as ScreenLayoutInfoNode;
				if (Algorithms.Exists(sections, delegate(ScreenLayoutColumn testSection) {
					return node.SourceSection == testSection;
				})==false)
				{
					setNode.Remove(node);
				}
			}
		}
		
		/// <summary>
		/// Row counterpart of RemoveMissingColumns, with the same == matching.
		/// </summary>
		private void RemoveMissingRows(ScreenLayoutInfoNode setNode, ICollection<ScreenLayoutRow> sections)
		{
			foreach (var item in setNode.GetChildren())
			{
				ScreenLayoutInfoNode node = item as ScreenLayoutInfoNode;
				if (Algorithms.Exists(sections, delegate(ScreenLayoutRow testSection) {
					return node.SourceSection == testSection;
				})==false)
				{
					setNode.Remove(node);
				}
			}
		}			
		#endregion
		
		#endregion
		
		protected abstract void ClearPanelLayoutStyleInfo(TPanel panel, PanelOrientation orientation);

		protected abstract TControl GetPanelChild(TPanel panel, PanelOrientation orientation, int index);
		
		protected abstract void SetPanelRowStyle(TPanel panel, int index, ScreenLayoutRow row);
		
		protected abstract void RemovePanelChild(TPanel panel, TControl control);
				 
	    protected abstract bool ArePanelColumnsReadOnly(TPanel panel);
	
		protected abstract void SetColumnStyle(TPanel panel, int index, ScreenLayoutColumn column);

		protected abstract IScreenControl CreateStackRegionControl(IScreenControl screenControl, ScreenLayoutStackRegion stackRegion);
		
		/// <summary>
		/// Maps a ScreenLayoutControl's ControlType to the factory that creates it. BuildRegion
		/// checks for the key before CreateControl indexes the dictionary.
		/// </summary>
		private Dictionary<string, ScreenControlFactory> controlFactory;

		public Dictionary<string, ScreenControlFactory> ControlFactory {
			get {
				return controlFactory;
			}
			set {
				controlFactory = value;
			}
		}
		
		/// <summary>
		/// Builds a new control subtree for a section and adds the matching nodes under node.
		/// </summary>
		private TControl BuildContent(ScreenLayoutSection layoutSection, ScreenLayoutInfoNode node)
		{
		    // A null section goes to BuildRegion, so the slot still gets an error placeholder
		    // instead of staying empty.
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
				TPanel panel = BuildColumnSet(layoutSection as ScreenLayoutColumnSet, node);
		        return panel;
		    }
		    else if (layoutSection is ScreenLayoutRowSet)
			{
		        TPanel panel = BuildRowSet(layoutSection as ScreenLayoutRowSet, node);
		        return panel;
		    }
			else
			{
				// Unrecognised section types yield null, and callers then add no control for them.
				return default(TControl);			
			}				
		}

		/// <summary>
		/// An area gets a node of its own but no control of its own. The control built for its
		/// contents is returned as the area's control.
		/// </summary>
		private TControl BuildLayoutArea(ScreenLayoutArea layoutArea, ScreenLayoutInfoNode node)
		{
			ScreenLayoutSection contents = layoutArea.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);
			ScreenLayoutInfoNode newNode = new ScreenLayoutInfoNode(this);
			newNode.SourceSection = layoutArea;
			node.AddChild(newNode);
			return BuildContent(contents, newNode);
	    }

	    /// <summary>
	    /// Adds a node for the scroll section, builds its contents, and wraps the result in a
	    /// scroll control using the section's vertical and horizontal flags.
	    /// </summary>
	    private TControl BuildScroll(ScreenLayoutScroll layoutArea, ScreenLayoutInfoNode node)
		{
			ScreenLayoutInfoNode newNode = new ScreenLayoutInfoNode(this);
			newNode.SourceSection = layoutArea;
			node.AddChild(newNode);
			
			ScreenLayoutSection contents = layoutArea.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex);

			TControl newControl = BuildContent(contents, node);
			
			return CreateScroll(newControl, layoutArea.VerticalScroll, layoutArea.HorizontalScroll); 
	    }

		/// <summary>
		/// Throws KeyNotFoundException for an unknown type, which BuildRegion avoids by calling
		/// ContainsKey first.
		/// </summary>
		protected virtual IScreenControl CreateControl(ScreenLayoutControl layoutControl)
		{
			return ControlFactory[layoutControl.ControlType].NewControl();
		}
		
	    /// <summary>
	    /// Builds the control for one region. Any creation failure is logged and replaced by an
	    /// error placeholder, so one broken region does not abort the whole layout.
	    /// </summary>
	    private TControl BuildRegion(ScreenLayoutRegion region, ScreenLayoutInfoNode node)
		{
						
			ScreenLayoutInfoNode newNode = new ScreenLayoutInfoNode(this);
			newNode.SourceSection = region;
			node.AddChild(newNode);
			
			// controlNode joins the tree only when the region holds a ScreenLayoutControl. Even
			// so, it records whichever control is finally chosen, including a placeholder.
			ScreenLayoutInfoNode controlNode = new ScreenLayoutInfoNode(this);
			
		    TControl newControl = default(TControl);
			// Return border with grid/content inside
			string content = null;
			if (region != null)
			{
				ScreenLayoutControl layoutControl = region.GetContents(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex) as ScreenLayoutControl;
				if (layoutControl != null)
				{
					controlNode.SourceSection = layoutControl;
					newNode.AddChild(controlNode);
					IScreenControl screenControl = null;
					try
					{
						// A stack region uses the subclass's creation hook. Every other control
						// type must be present in the factory dictionary.
						if (layoutControl is ScreenLayoutStackRegion)
						{
							ScreenLayoutStackRegion stackRegion = layoutControl as ScreenLayoutStackRegion;
						    screenControl = CreateStackRegionControl(screenControl, stackRegion);
						}
						else 
						{
							if (layoutControl.ControlType != null && controlFactory != null && controlFactory.ContainsKey(layoutControl.ControlType))
							{
								screenControl = CreateControl(layoutControl);							
							}
							else
							{
								// Example: a type id X with no factory entry raises "Couldn't
								// create control, no control factory or unknown type id X", which
								// the catch below turns into placeholder text.
								throw new EllaLinException("Couldn't create control, no control factory or unknown type id " + layoutControl.ControlType);
							}
						}			
						PrepareNewControl(layoutControl, screenControl);
						newControl = screenControl as TControl;
						controlNode.RepresentativeControl = newControl;
					}
					catch(Exception e)
					{
						General.ExceptionHandling.ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
						
						// Becomes the placeholder's message: the word Error, then a line saying
						// the control couldn't be initialised, then the exception's message.
						content = "Error\nCouldn't initialise control\n" + e.Message;
						
						// A control that was created but never assigned to newControl is disposed
						// here, because nothing else holds it.
						if (screenControl != null && newControl == null)
						{
							try
							{
								screenControl.Dispose();
							}
							catch(Exception sce)
							{
								General.ExceptionHandling.ExceptionManager.LogException(sce, System.Diagnostics.TraceEventType.Error);
							}
						}
					}	
				}
			}
			
			// Reached when the region is null, when its contents are not a ScreenLayoutControl,
			// when creation failed, or when the created control is not a TControl. content is
			// non-null only in the failure case.
			if (newControl == null)
			{
				newControl = CreateErrorPlaceholderControl(region, content);
				controlNode.RepresentativeControl = newControl;		
			}
			
			// Set row and column span for control.
			if (region != null && newControl != null)
			{
			    SetMargin(region, newControl);
				SetRowColumnSpan(region, newControl);
				SetTag(newControl, region.Guid);
			}
			
			return newControl;
		}
		
		protected abstract TControl CreateErrorPlaceholderControl(ScreenLayoutRegion region, string errorMessage);
		
		protected abstract void SetMargin(ScreenLayoutRegion region, TControl control);
		
		protected abstract void SetRowColumnSpan(ScreenLayoutSection section, TControl control);
		
		protected abstract void SetTag(TControl control, Guid guid); 

	    /// <summary>
	    /// Requires MenuStack to be set, because the context executor is derived from
	    /// MenuStack.Executor. FontFamily is overridden only when the layout names one; otherwise
	    /// the control keeps its own default.
	    /// </summary>
	    protected virtual void PrepareNewControl(ScreenLayoutControl layoutControl, IScreenControl screenControl)
		{
			screenControl.ContextExecutor = layoutControl.GetContextExecutor(MenuStack.Executor);
			screenControl.Properties = layoutControl.ControlProperties;
			screenControl.MenuCaption = layoutControl.Caption;
			if (!String.IsNullOrEmpty(layoutControl.FontFamily))
				screenControl.FontFamily = layoutControl.FontFamily;
		}

		/// <summary>
		/// Creates a panel that represents the set in a new node, tags it with the set's Guid, and
		/// fills one column per section in order.
		/// </summary>
		private TPanel BuildColumnSet(ScreenLayoutColumnSet columnSet, ScreenLayoutInfoNode node)
	    {
			ScreenLayoutInfoNode newNode = new ScreenLayoutInfoNode(this);
			newNode.SourceSection = columnSet;
			node.AddChild(newNode);

			TPanel thisPanel = CreatePanel();
			
			newNode.RepresentativeControl = thisPanel;

			SetTag(thisPanel, columnSet.Guid);
			
			SetRowColumnSpan(columnSet, thisPanel);
			
			int columnNumber = 0;
			foreach (ScreenLayoutColumn col in columnSet.GetColumns(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex))
			{
			    AddColumn(thisPanel, columnNumber, col, newNode);

				SetColumnStyle(thisPanel, columnNumber, col);

			    columnNumber++;
			}
			
			return thisPanel;
		}

		/// <summary>
		/// The Guid is recorded at columnNumber even when no control was built, so AreaIds stays
		/// indexed like the layout's columns.
		/// </summary>
		private void AddColumn(TPanel panel, int columnNumber, ScreenLayoutColumn layoutColumn, ScreenLayoutInfoNode node)
		{
			TControl colControl = BuildContent(layoutColumn, node);
			if (colControl != null)
			{
				AddContentToPanel(panel, PanelOrientation.Column, columnNumber, colControl);
			}
			panel.AreaIds[columnNumber] = layoutColumn.Guid;
		}

		/// <summary>
		/// Row counterpart of BuildColumnSet, which also tags the panel so UpdateRowSet can
		/// recognise it later.
		/// </summary>
		private TPanel BuildRowSet(ScreenLayoutRowSet rowSet, ScreenLayoutInfoNode node)
		{
			ScreenLayoutInfoNode newNode = new ScreenLayoutInfoNode(this);
			newNode.SourceSection = rowSet;
			node.AddChild(newNode);

			TPanel thisPanel = CreatePanel();
			
			newNode.RepresentativeControl = thisPanel;
			
			SetRowColumnSpan(rowSet, thisPanel);

			SetTag(thisPanel, rowSet.Guid);

			int rowNumber = 0;
			foreach (ScreenLayoutRow row in rowSet.GetRows(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex))
			{
			    AddRow(thisPanel, rowNumber, row, newNode);
				
				SetPanelRowStyle(thisPanel, rowNumber, row);
				
			    rowNumber++;
			}
			
			return thisPanel;
		}

		/// <summary>
		/// Records the row's Guid at rowNumber whether or not a control was built.
		/// </summary>
		private void AddRow(TPanel panel, int rowNumber, ScreenLayoutRow layoutRow, ScreenLayoutInfoNode node)
		{
			TControl colControl = BuildContent(layoutRow, node);
			if (colControl != null)
			{
				AddContentToPanel(panel, PanelOrientation.Row, rowNumber, colControl);
			}
			panel.AreaIds[rowNumber] = layoutRow.Guid;
		}
		
		protected abstract void AddContentToPanel(TPanel panel, PanelOrientation orientation, int index, TControl contentControl);
		
		
		protected abstract TPanel CreatePanel();
		
		protected abstract TScroll CreateScroll(TControl content, bool verticalScroll, bool horizontalScroll);
		
		#region IDisposable implementation
		public void Show()
		{
		}
				
		/// <summary>
		/// The menu stack is detached first, so a menu change during teardown cannot start a
		/// rebuild on controls that are being disposed.
		/// </summary>
		public void Dispose()
		{
			MenuStack = null;
			DisposeControls(currentLayoutInfo);
			currentLayoutInfo.Dispose();
		}
		
		/// <summary>
		/// A node whose control is disposable is disposed, and its children are not visited. Only
		/// nodes without a disposable control pass the walk on to their children. Errors are logged
		/// and the walk continues.
		/// </summary>
		protected void DisposeControls(ScreenLayoutInfoNode node)
		{
			if (node.RepresentativeControl is IDisposable)
			{
				try
				{
					IDisposable disposable = node.RepresentativeControl as IDisposable;
					disposable.Dispose();
				}
				catch(Exception e)
				{
					General.ExceptionHandling.ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
				}
			}
			else
			{
				foreach(ScreenLayoutInfoNode childNode in node.Children)
				{
					DisposeControls(childNode);
				}
			}			
		}
		#endregion

	}
}
