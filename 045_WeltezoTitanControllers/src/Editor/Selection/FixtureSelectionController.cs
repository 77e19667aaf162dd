/*
 * Owns the registry of named fixture selections and decides which one is the current context. Menu
 * actions look a selection up by id, mark it active and hand it to the global context editor,
 * optionally saving the previous one on a stack for a later pop. Selections of type
 * ProgrammerSelectionEditor are also handed to the programmer context editor. The controller
 * builds the FixtureOrderSelectionEditor, passing itself so the order editor can read
 * ContextSelection when an order edit begins, and disposes it with itself.
 */
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// Controller for fixture selection. This controller should have a single instance for Titan, injected to the dependents.
    /// </summary>
    /// <remarks>
    /// Specific selections within titan should not risk creating their own fixture or handle selections, but either use one of the context
    /// interfaces, or instantiate off the <see cref="FixtureSelectionEditor"/> class.
    /// </remarks>
    [MenuProvider("Selection")]
    public class FixtureSelectionController: Controller
    {
        protected HistoryController history;

        public HistoryController History
        {
            get { return this.history; }
        }

        /// <summary>
        /// Holds previously active context selections for PopContextSelection. An entry is null if
        /// nothing was active when it was pushed.
        /// </summary>
        private Stack<ISelectionControllerClient> contextSelectionStack = new Stack<ISelectionControllerClient>();

        /// <summary>
        /// history is assigned after RegisterInterfaces, so nothing run during construction can
        /// rely on it. RegisterSelection needs it later for clients that require history snapshots.
        /// </summary>
        public FixtureSelectionController(HistoryController history, HandleController handles)
        {
            this.RegisteredSelections = new Dictionary<string, ISelectionControllerClient>();
            this.ContextSelection = new ContextFixtureSelectionEditor();
            this.ContextProgrammerSelection = new ContextFixtureSelectionEditor();
            FixtureOrderEditor = new FixtureOrderSelectionEditor(this, handles);

            this.RegisterInterfaces();
            this.history = history;
        }

        /// <summary>
        /// Creates an instance with no registry, context editors, order editor or history. Derived
        /// classes can fill the registry and context editors through their protected setters.
        /// </summary>
        protected FixtureSelectionController(bool test)
        {
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this, "Selection");
            this.ContextSelection.RegisterInterfaces("Selection.Context.Global");
            this.ContextProgrammerSelection.RegisterInterfaces("Selection.Context.Programmer");
        }

        protected override void RefreshProperties()
        {
        }

        public override void Reset()
        {
            base.Reset();

            this.ContextSelection.Reset();
            this.ContextProgrammerSelection.Reset();
        }

        protected Dictionary<string, ISelectionControllerClient> RegisteredSelections { get; set; }

        public virtual void RegisterSelection(string id, ISelectionControllerClient selection)
        {
            // Ids must be unique: Dictionary.Add throws ArgumentException on a repeated id, and
            // then the undo registration below does not happen.
            this.RegisteredSelections.Add(id, selection);

            if (selection.RequiresHistorySnapshots)
            {
                this.history.RegisterUndoController(selection);
            }
        }

        public ContextFixtureSelectionEditor ContextSelection { get; protected set; }

        public ContextFixtureSelectionEditor ContextProgrammerSelection { get; protected set; }

        [MenuAction("PushContextSelection", "Set Context Fixtures")]
        public void PushContextSelection(string id)
        {
            ISelectionControllerClient contextFixturesClient;
            // An unknown id throws before anything is pushed, so the stack is left unchanged.
            if (this.RegisteredSelections.TryGetValue(id, out contextFixturesClient) == false)
            {
                throw new ObvolinExpertPanelException($"Attempt to set unknown selection '{id}'");
            }

            // The current context selection is saved even when it is null, so a later pop restores
            // the empty state.
            this.contextSelectionStack.Push(this.ContextSelection.Selection);
            SetContextSelection(contextFixturesClient);
        }

        [MenuAction("PopContextSelection", "Restore Context Fixtures")]
        public void PopContextSelection()
        {
            // Stack.Pop throws InvalidOperationException when no push preceded this call.
            SetContextSelection(this.contextSelectionStack.Pop());
        }

        [MenuAction("SetContextSelection", "Set Context Fixtures")]
        public void SetContextSelection(string id)
        {
            ISelectionControllerClient contextFixturesClient;
            if (this.RegisteredSelections.TryGetValue(id, out contextFixturesClient) == false)
            {
                throw new ObvolinExpertPanelException($"Attempt to set unknown selection '{id}'");
            }

            SetContextSelection(contextFixturesClient);
        }

        /// <summary>
        /// Does nothing when the client is already current. Otherwise the old client is deactivated
        /// before the new one is activated and installed. The programmer context changes only when
        /// the new client is a ProgrammerSelectionEditor; for any other client it keeps its
        /// previous selection.
        /// </summary>
        private void SetContextSelection(ISelectionControllerClient newClient)
        {
            if (this.ContextSelection.Selection != newClient)
            {
                if (this.ContextSelection.Selection != null)
                {
                    this.ContextSelection.Selection.Active = false;
                }

                if (newClient != null)
                {
                    newClient.Active = true;
                }

                this.ContextSelection.Selection = newClient;

                if (newClient is ProgrammerSelectionEditor)
                {
                    this.ContextProgrammerSelection.Selection = newClient;
                }
            }
        }

        public FixtureOrderSelectionEditor FixtureOrderEditor { get; private set; }

        public override string XmlNodeName => "selectionController"; 

        private bool disposed = false;

        /// <summary>
        /// The finally block marks the instance disposed and calls the base even if disposing the
        /// order editor throws. A second call therefore skips the cleanup.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.disposed)
                {
                    this.ContextSelection = null;
                    FixtureOrderEditor.Dispose();
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
