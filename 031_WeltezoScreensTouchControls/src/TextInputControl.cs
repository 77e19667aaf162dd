/*
 * Shows text with a cursor and selection, taken either from the live edit state of the TextEditor
 * singleton or from the value of a named ActionParameter. While UseTextEditor is on and the
 * control is visible, it listens to TextEditor.Instance. With a blank PropertyId each update takes
 * the editor's TextInputInfo directly; otherwise UpdateProperty uses the editor state if the
 * editor is on this PropertyId and looks the parameter up through the ActionProvider if not.
 * Changes from either source are queued on the dispatcher and end in OnTextInputInfoChanged, which
 * fills Text, SelectionStart, SelectionLength and IsEditing. Subscriptions use WeakEventManager,
 * and setters called off the UI thread re-post themselves.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;

namespace Weltezo.Screens.Touch.Controls
{
    public class TextInputControl : Control, IDisposable, IFocusable
    {
        #region Properties

        #region TextInfoInputProperty
        /// <summary>
        /// Holds the edit state being shown; its change callback moves the Updated subscription to
        /// the new value.
        /// </summary>
        public static readonly DependencyProperty TextInputInfoProperty = DependencyProperty.Register("TextInputInfo", typeof(BaseTextInputInformation), typeof(TextInputControl), new UIPropertyMetadata(null, OnTextInputInfoPropertyChanged));

        public BaseTextInputInformation TextInputInfo
        {
            get
            {
                return (BaseTextInputInformation)GetValue(TextInputInfoProperty);
            }

            set
            {
                // Off the UI thread the assignment is re-posted to the dispatcher and applied
                // later; on it, an equal reference is skipped so the change callback does not run.
                if (Dispatcher.CheckAccess())
                {
                    if (value != TextInputInfo)
                    {
                        SetValue(TextInputInfoProperty, value);
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action<BaseTextInputInformation>((v) => { TextInputInfo = v; }), value);
                }
            }
        }

        /// <summary>
        /// The static callback forwards to the virtual instance handler so subclasses can override
        /// the reaction.
        /// </summary>
        private static void OnTextInputInfoPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TextInputControl)sender).OnTextInputInfoPropertyChanged(args);
        }

        protected virtual void OnTextInputInfoPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue is BaseTextInputInformation oldValue)
            {
                // The old info's Updated handler is removed first so that info can no longer push
                // text into this control.
                WeakEventManager<BaseTextInputInformation, EventArgs>.RemoveHandler(oldValue, "Updated", textInputInfo_Updated);
            }

            // Required to make sure the initial value is updated - in case the event has fired before we registered.
            textInputInfo_Updated(this, EventArgs.Empty);

            if (args.NewValue is BaseTextInputInformation newValue)
            {
                WeakEventManager<BaseTextInputInformation, EventArgs>.AddHandler(newValue, "Updated", textInputInfo_Updated);
            }
        }

        private void textInputInfo_Updated(object sender, EventArgs e)
        {
            // Updated can be raised on any thread, so the refresh is queued on the dispatcher; it
            // reads TextInputInfo when it runs, not when the event fired.
            Dispatcher.BeginInvoke(new VoidHandler(OnTextInputInfoChanged));
        }

        /// <summary>
        /// When edit state is present, the text, cursor position and selection length are copied
        /// from it and IsEditing is set. Without it, IsEditing is cleared and the text falls back
        /// to the parameter's ToString(), or to an empty string when there is no parameter, with
        /// both selection values reset to 0.
        /// </summary>
        private void OnTextInputInfoChanged()
        {
            BaseTextInputInformation textInputInfo = TextInputInfo;

            if (textInputInfo != null)
            {
                Text = textInputInfo.DisplayText;
                SelectionStart = textInputInfo.CursorPos;
                SelectionLength = textInputInfo.SelectionLength;

                IsEditing = true;
            }
            else
            {
                IsEditing = false;

                ActionParameter property = Property;

                if (property != null)
                {
                    Text = property.ToString();
                }
                else
                {
                    Text = String.Empty;
                }

                SelectionStart = 0;
                SelectionLength = 0;
            }
        }
        #endregion

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int SelectionStart
        {
            get { return (int)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public int SelectionLength
        {
            get { return (int)GetValue(SelectionLengthProperty); }
            set { SetValue(SelectionLengthProperty, value); }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Turns off the editor link, drops the parameter and the edit state (removing their weak
        /// handlers), and disposes the action provider through the Provider setter. UseTextEditor =
        /// false does nothing in design mode or when the flag is already false, and off the UI
        /// thread it is queued instead of applied.
        /// </summary>
        public void Dispose()
        {
            UseTextEditor = false;
            Property = null;
            TextInputInfo = null;
            Provider = null;
        }

        #endregion

        #region Members

        private bool useTextEditor;
        private ActionProvider actionProvider;

        /// <summary>
        /// Created lazily on first read, and only once ProviderBase.Executor is set; until then the
        /// getter returns null, which UpdateProperty treats as no parameter. Setting it disposes
        /// the provider held before.
        /// </summary>
        private ActionProvider Provider
        {
            get
            {
                if ((actionProvider == null) && (ProviderBase.Executor != null))
                {
                    actionProvider = new ActionProvider();
                }

                return actionProvider;
            }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }

        #endregion

        #region Constructors

        public TextInputControl()
        {
            if (ExceptionManager.Manager is WindowsExceptionManager dispatcherExceptionManager)
            {
                dispatcherExceptionManager.Register(this.Dispatcher);
            }

            // Visibility changes re-run SetUseTextEditor with the current flag so that the
            // subscription follows visibility.
            IsVisibleChanged += TextInputControl_IsVisibleChanged;
        }

        private void TextInputControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // With the flag on, becoming visible re-subscribes and refreshes, and becoming hidden
            // unsubscribes and clears the edit state and parameter; with the flag off, this only
            // unsubscribes.
            SetUseTextEditor(useTextEditor);
        }
        #endregion

        #region Property

        private string propertyId = String.Empty;

        /// <summary>
        /// Names the parameter to show. A change re-runs the editor update, which has effect only
        /// while UseTextEditor is on. A blank or whitespace id means the editor's state is shown
        /// directly.
        /// </summary>
        public string PropertyId
        {
            get
            {
                return propertyId;
            }
            set
            {
                if (value != propertyId)
                {
                    propertyId = value;
                    TextEditor_TextInputInfoUpdated(this, EventArgs.Empty);
                }
            }
        }

        private ActionParameter property;

        /// <summary>
        /// Moves the ValueChanged subscription from the old parameter to the new one. A new
        /// parameter gets one queued refresh before subscribing, so its current value is shown even
        /// if it never changes. Setting null does not queue a refresh by itself.
        /// </summary>
        private ActionParameter Property
        {
            get
            {
                return property;
            }

            set
            {
                if (value != property)
                {
                    if (property != null)
                    {
                        WeakEventManager<ActionParameter, EventArgs>.RemoveHandler(property, "ValueChanged", Property_ValueChanged);
                    }

                    property = value;

                    if (property != null)
                    {
                        Property_ValueChanged(this, EventArgs.Empty);
                        WeakEventManager<ActionParameter, EventArgs>.AddHandler(property, "ValueChanged", Property_ValueChanged);
                    }
                }
            }
        }

        private void Property_ValueChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(OnTextInputInfoChanged));
        }

        /// <summary>
        /// Example: if the editor's current property is "Name" and PropertyId is "Name", the
        /// editor's live TextInputInfo wins and the parameter is dropped. If PropertyId is "Title",
        /// the parameter is looked up through the provider (null when it is missing or there is no
        /// provider) and the edit state is cleared, so the stored value is shown.
        /// </summary>
        private void UpdateProperty()
        {
            if (TextEditor.Instance.CurrentTextProperty() == PropertyId)
            {
                TextInputInfo = TextEditor.Instance.TextInputInfo;
                Property = null;
            }
            else
            {
                ActionParameter parameter = null;
                if (Provider != null && Provider.TryGetProperty(propertyId, out parameter))
                {
                    Property = parameter;
                }
                else
                {
                    Property = null;
                }

                TextInputInfo = null;
            }
        }

        #endregion

        #region UseTextEditor

        /// <summary>
        /// In the designer the setter never acts, so the control does not subscribe to
        /// TextEditor.Instance there.
        /// </summary>
        public bool UseTextEditor
        {
            get
            {
                return useTextEditor;
            }

            set
            {
                if (Dispatcher.CheckAccess())
                {
                    if ((useTextEditor != value) && (!DesignerProperties.GetIsInDesignMode(this)))
                    {
                        SetUseTextEditor(value);
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action<bool>((v) => { UseTextEditor = v; }), value);
                }
            }
        }

        /// <summary>
        /// The handler is removed first on every call, so repeated calls such as those from
        /// visibility changes never leave it registered twice. Turning on while visible refreshes
        /// once and then subscribes; turning on while hidden clears the edit state and parameter
        /// without subscribing. Turning off only unsubscribes and leaves the current text in place.
        /// </summary>
        private void SetUseTextEditor(bool value)
        {
            WeakEventManager<TextEditor, EventArgs>.RemoveHandler(TextEditor.Instance, "TextInputInfoUpdated", TextEditor_TextInputInfoUpdated);

            useTextEditor = value;

            if (useTextEditor)
            {
                if (IsVisible)
                {
                    TextEditor_TextInputInfoUpdated(this, EventArgs.Empty);
                    WeakEventManager<TextEditor, EventArgs>.AddHandler(TextEditor.Instance, "TextInputInfoUpdated", TextEditor_TextInputInfoUpdated);
                }
                else
                {
                    TextInputInfo = null;
                    Property = null;
                }
            }
        }

        /// <summary>
        /// Checks UseTextEditor again because the PropertyId setter calls this handler directly,
        /// not only the editor's event.
        /// </summary>
        private void TextEditor_TextInputInfoUpdated(object sender, EventArgs e)
        {
            if (UseTextEditor)
            {
                if (String.IsNullOrWhiteSpace(PropertyId))
                {
                    TextInputInfo = TextEditor.Instance.TextInputInfo;
                }
                else
                {
                    UpdateProperty();
                }
            }
        }

        #endregion

        #region DependencyProperties
        public static readonly DependencyProperty TextProperty
                    = DependencyProperty.Register("Text", typeof(string), typeof(TextInputControl), new UIPropertyMetadata(String.Empty));

        public static readonly DependencyProperty SelectionStartProperty
            = DependencyProperty.Register("SelectionStart", typeof(int), typeof(TextInputControl), new UIPropertyMetadata(0));

        public static readonly DependencyProperty SelectionLengthProperty
            = DependencyProperty.Register("SelectionLength", typeof(int), typeof(TextInputControl), new UIPropertyMetadata(0));

        /// <summary>
        /// The selection highlight defaults to the system highlight brush.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty
            = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(TextInputControl), new UIPropertyMetadata(SystemColors.HighlightBrush));

        public static readonly DependencyProperty IsEditingProperty
            = DependencyProperty.Register("IsEditing", typeof(bool), typeof(TextInputControl), new PropertyMetadata(false));
        #endregion

        #region Commands
        public static RoutedUICommand Click = new RoutedUICommand("Click", "Click", typeof(TextInputControl));

        #endregion
    }
}
