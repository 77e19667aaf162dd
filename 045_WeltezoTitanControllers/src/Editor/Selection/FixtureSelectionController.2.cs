/*
 * Central selection controller: it registers itself and two context selection editors, one global
 * and one for the programmer, under menu names. It keeps a dictionary of named selection clients.
 * SetContextSelection moves the active flag from the previous client to the one chosen by id and
 * points the context editors at it. Clients that need history snapshots are handed to the history
 * controller for undo when registered.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Managers;
using Weltezo.Titan;
using Weltezo.General.ExceptionHandling;


namespace Weltezo.Titan.Controllers.Editor.Selection
{
	[MenuProvider("Selection")]
	public class FixtureSelectionController : Controller
	{
		public FixtureSelectionController(HistoryController history, HandleController handles)
			: base()
		{
            this.RegisteredSelections = new Dictionary<string, ISelectionControllerClient>();
			this.ContextSelection = new ContextFixtureSelectionEditor();
			this.ContextProgrammerSelection = new ContextFixtureSelectionEditor();
			this.FixtureOrderEditor = new FixtureOrderSelectionEditor(this, handles);
			RegisterInterfaces();
			// History is stored after RegisterInterfaces, which does not use it; RegisterSelection
			// does, so it must run after construction.
			this.history = history;
            
		}

		/// <summary>
		/// This constructor creates no editors and no dictionary, and registers nothing.
		/// </summary>
		protected FixtureSelectionController(bool test)
		{
		}

        #region properties
		protected HistoryController history;
        public HistoryController History
        {
            get
            {
                return this.history;
            }
        }
        #endregion

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this, "Selection");
            this.ContextSelection.RegisterInterfaces("Selection.Context.Global");
			this.ContextProgrammerSelection.RegisterInterfaces("Selection.Context.Programmer");
		}


		protected override void RefreshProperties()
		{
		}


		#region Other Selections
        protected Dictionary<string, ISelectionControllerClient> RegisteredSelections { get; set; }
		public virtual void RegisterSelection(string id, ISelectionControllerClient selection)
		{
            // Dictionary.Add throws ArgumentException when the id is already registered.
            RegisteredSelections.Add(id, selection);
            if (selection.RequiresHistorySnapshots)
            {
                this.history.RegisterUndoController(selection);
            }
		}
		#endregion


		#region Context Selection (Go To Fixture Index)
		public ContextFixtureSelectionEditor ContextSelection { get; protected set; }
		public ContextFixtureSelectionEditor ContextProgrammerSelection { get; protected set; }
		[MenuAction("SetContextSelection", 
			"Set Context Fixtures",
			 false)]
		public void SetContextSelection(string id)
		{
            ISelectionControllerClient selection;
            if(!RegisteredSelections.TryGetValue(id, out selection) )
            {
                // Unknown ids fail loudly instead of leaving the context selection unchanged.
                throw new ObvolinExpertPanelException("Attempt to set unknown selection '" + id + "'");
            }
			// Choosing the current selection again does nothing, so Active is not toggled off and
			// on.
			if (ContextSelection.Selection != selection)
			{
				if (ContextSelection.Selection != null)
				{
					ContextSelection.Selection.Active = false;
				}
				selection.Active = true;
				ContextSelection.Selection = selection;
				// The programmer context follows only programmer selections, so it keeps the last
				// programmer editor while another selection is active.
				if (selection is ProgrammerSelectionEditor)//don't change the progammer selection if we're not going back to the progammer
				{
					ContextProgrammerSelection.Selection = selection;
				}
			}
		}
		#endregion


		#region Fixture Order Editor
        /// <summary>
        /// Gets the fixture order editor.
        /// </summary>
        /// <value>The fixture order editor.</value>
		public FixtureOrderSelectionEditor FixtureOrderEditor { get; private set; }
        #endregion
        #region IXmlPersistant Members


        public override string XmlNodeName
        {
            get 
            {
                return "selectionController";
            }            
        }

        #endregion


        #region IDisposable Members

        private bool disposed = false;
        public override void Dispose(bool disposing)
        {
            try
            {
                // The disposed flag makes repeat calls skip the cleanup, and the finally block
                // still calls base.Dispose each time.
                if (disposing && !disposed)
                {
                    this.ContextSelection = null;
                    this.FixtureOrderEditor.Dispose();                    
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
