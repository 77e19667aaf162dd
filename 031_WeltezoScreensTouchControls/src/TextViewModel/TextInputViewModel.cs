using System;
using System.Windows;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Console;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls.TextViewModel
{
    /// <summary>
    /// Provides a base for any view models that wish to start editing user entered text.
    /// </summary>
    public abstract class TextInputViewModel : ViewModelBase, IContextExecutorContainer
    {
        #region Public commands

        /// <summary>
        /// Abstract base for view models that start text edits. Subclasses decide what the EditText
        /// parameter targets.
        /// </summary>
        private ICommand editText;

        /// <summary>
        /// Begins editing text on the desired displaytext control. The parameter of this command determins
        /// which control is targeted
        /// </summary>
        public ICommand EditText
        {
            get { return this.editText; }
            set
            {
                // PropertyChanged is raised only when the command instance actually changes.
                if (this.editText != value)
                {
                    this.editText = value;
                    this.OnPropertyChanged("EditText");
                }
            }
        }

        #endregion Public commands

        #region Constructors

        /// <summary>
        /// Initializes a new instance of TextInputViewModel.
        /// </summary>
        protected TextInputViewModel()
        {
            // Both execution and availability are routed to the abstract members, with the command
            // parameter passed through unchanged.
            this.EditText = new DelegateCommand<string>(this.BeginEdit, this.CanEdit);
        }

        #endregion Constructors

        #region Edit commands/delegates.
        /// <summary>
        /// Prefix of the event names built in ValueSetter. For example, "Fixture" with the
        /// parameter "Name" gives "Fixture.Name.SetValue".
        /// </summary>
        protected abstract string RootNamespace { get; }

        /// <summary>
        /// Runs when the user attempts to edit the values of this view model.
        /// Each view model or sub view model should deal with the specific about to edit checking.
        /// </summary>
        /// <param name="commandParameter">This can and may differ per editor/view model.. It is dependant upon the context of the edit.</param>
        protected abstract void BeginEdit(string commandParameter);

        /// <summary>
        /// Runs to determine if its possible to edit the current field as specified by the command parameter.
        /// </summary>
        /// <param name="commandParameter">This can and may differ per editor/view model.. It is dependant upon the context of the edit.</param>
        /// <returns>Whether or not you can perform an edit in the given context.</returns>
        protected abstract bool CanEdit(string commandParameter);
        
        #endregion Edit Commands/Delegates.

        #region Protoected Core Functions
        /// <summary>
        /// Calls to set the menu system on this view model.
        /// Action events are sent through this menu system when editing.
        /// This only propagates to the first generation of children.
        /// Each new child implements the function to initiate the propagation.
        /// </summary>
        /// <param name="menuEvents">The menu system that edit events are sent through.</param>
        /// <param name="icons">The icon controller to use.</param>
        /// <param name="wheelCount">The number of wheels available.</param>
        public void SetMenuSystem(ContextExecutor menuEvents, WpfIconController icons, int wheelCount)
        {
            // Propagates only when the executor or the icon controller changes. A different
            // wheelCount alone does not reach the children.
            if (menuEvents != this.MenuEvents || icons != this.IconController)
            {
                this.MenuEvents = menuEvents;
                this.IconController = icons;
                this.SetChildrenMenuSystem(menuEvents, icons, wheelCount);
            }
        }

        /// <summary>
        /// No children by default. Overrides pass the menu system on to their own child view
        /// models.
        /// </summary>
        protected virtual void SetChildrenMenuSystem(ContextExecutor menuEvents, WpfIconController icons, int wheelCount)
        {

        }

        /// <summary>
        /// Actual start editing text.
        /// </summary>
        /// <param name="editorType"></param>
        /// <param name="commandParameter"></param>
        protected void StartEditingText<T>(TextEditorType editorType, string commandParameter, T currentValue, Action startEditingDelegate, Action endEditingDelegate, Action<T> valueChangedDelegate = null, Action<T> confirmDelegate = null, Action<T> cancelDelegate = null)
        {
            // Start runs before the event is fired. If firing throws, the finish delegate still
            // runs so start and finish stay paired, and then the exception is rethrown.
            startEditingDelegate();
            try
            {
                // The event name is "BeginTextEdit." followed by the enum member name. MenuEvents
                // is null until SetMenuSystem has been called.
                this.MenuEvents.FireEvent("BeginTextEdit." + editorType.ToString(),
                            new ActionParameter("ValueChangedAction", valueChangedDelegate),
                                        new ActionParameter("ConfirmAction", confirmDelegate),
                                        new ActionParameter("CancelAction", cancelDelegate),
                                        new ActionParameter("FinishAction", endEditingDelegate),
                                        new ActionParameter("CurrentValue", currentValue));
            }
            catch
            {
                endEditingDelegate();
                throw;
            }
        }

        /// <summary>
        /// Returns a callback that fires a SetValue event for this parameter and id each time the
        /// value changes.
        /// </summary>
        protected Action<T> ValueSetter<T, U>(string commandParameter, U idEditing)
        {
            return (changedValue) =>
            {
                // RootNamespace is part of the format string, so any brace in it is read as a
                // placeholder.
                this.MenuEvents.FireEvent(String.Format(this.RootNamespace + ".{0}.SetValue", commandParameter),
                                new ActionParameter("value", changedValue),
                                new ActionParameter("titanId", idEditing));
            };
        }

        #endregion

        #region Protoected Fields


        protected ContextExecutor MenuEvents
        {
            get
            {
                return this.menu;
            }
            private set
            {
                this.menu = value;
            }
        }


        protected WpfIconController IconController
        {
            get
            {
                return this.icons;
            }
            private set
            {
                this.icons = value;
            }
        }
        #endregion



        private ContextExecutor menu;
        private WpfIconController icons;
    }
}
