/*
 * Binds one prompt item, found by PromptId in the current menu of a MenuStack, to bindable
 * properties for a touch control. Assigning Stack subscribes to MenuChanged and at once queues a
 * refresh on the Dispatcher taken at construction. The refresh swaps the repaint subscription from
 * the old prompt item to the new one and calls SetupPrompt, which copies text, display style,
 * text-input state and icon into the properties. Repaint events from the item also rerun
 * SetupPrompt on the Dispatcher. SyncProperties applies a configuration dictionary, and its key
 * order matters because several setters depend on values set earlier.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Touch.Controls.Menu
{
    public class PromptViewModel : ViewModelBase
    {
        private MenuStack menuStack;
        private EventHandler<MenuChangedEventArgs> menuChangedHandler;
        private EventHandler promptRePaintWatcher;
        private MenuItem currentPromptItem;

        private string promptId;
        private string iconName;
        private BitmapImage iconImage;
        private int backgroundPictureId;
        private CornerRadius radius;
        private bool stretch;
        protected WpfIconController iconController;



        private bool textInputVisible;

        private BaseTextInputInformation textInputInfo;

        public Dispatcher Dispatcher { get; set; }

        private ContentAlignment labelTextAlignment = ContentAlignment.MiddleCenter;
        private bool showMenuSearch = true;

        /// <summary>
        /// The view model must be built on the UI thread, because every later refresh is queued to
        /// the dispatcher captured here.
        /// </summary>
        public PromptViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            // The handlers are kept in fields so that the same delegate instances are used to
            // subscribe and to unsubscribe.
            menuChangedHandler = menu_MenuChanged;
            promptRePaintWatcher = prompt_ItemRepaint;
            CornerRadius = new CornerRadius(5);
        }


        public MenuItem CurrentPromptItem => currentPromptItem;

        #region Dependency properties

        /// <summary>
        /// Changing PromptId neither raises a change notification nor refreshes; the new id takes
        /// effect at the next menu change or Stack assignment.
        /// </summary>
        public string PromptId
        {
            get => promptId;
            set
            {
                if (promptId != value)
                {
                    promptId = value;
                }
            }
        }

        public ContentAlignment LabelTextAlignment
        {
            get => labelTextAlignment;
            set
            {
                if (labelTextAlignment != value)
                {
                    labelTextAlignment = value;
                }
            }
        }

        public bool ShowMenuSearch
        {
            get => showMenuSearch;
            set => showMenuSearch = value;
        }

        /// <summary>
        /// Reads and writes the page of the current prompt, cast directly to PagedActionMenuBase.
        /// The getter gives null when there is no Stack or no prompt; the setter needs both to
        /// exist.
        /// </summary>
        public string PromptPage
        {
            get => Stack != null ? ((PagedActionMenuBase)Stack.CurrentMenu.Prompt(PromptId))?.Page : null;
            set
            {
                if (Stack != null)
                {
                    ((PagedActionMenuBase)Stack.CurrentMenu.Prompt(PromptId)).Page = value;
                }
            }
        }

        #endregion

        private DisplayStyles displayStyle = DisplayStyles.OnOff;


        public DisplayStyles DisplayStyle
        {
            get => displayStyle;
            set
            {
                if (displayStyle != value)
                {
                    displayStyle = value;
                    OnPropertyChanged("DisplayStyle");
                }
            }
        }

        private string text = string.Empty;

        public string PromptText
        {
            get => text;
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("PromptText");
                }
            }
        }

        public string IconName
        {
            get => iconName;
            set
            {
                if (iconName != value)
                {
                    iconName = value;
                    OnPropertyChanged("IconName");
                }
            }
        }

        public BitmapImage IconImage
        {
            get => iconImage;
            set
            {
                if (iconImage != value)
                {
                    iconImage = value;
                    OnPropertyChanged("IconImage");
                }
            }
        }

        private System.Windows.Controls.Image backgroundPicture = new System.Windows.Controls.Image();

        /// <summary>
        /// A null value is ignored, so the picture cannot be cleared through this setter.
        /// </summary>
        public ImageSource BackgroundPicture
        {
            get => backgroundPicture.Source;
            set
            {
                if (value != null)
                {
                    backgroundPicture.Source = value;
                    OnPropertyChanged("BackgroundPicture");
                }
            }
        }

        public Stretch BackgroundPictureStretch
        {
            get => backgroundPicture.Stretch;
            // Raises the notice for BackgroundPicture rather than for this property, so bindings
            // read the picture again with its new stretch.
            set
            {
                backgroundPicture.Stretch = value;
                OnPropertyChanged("BackgroundPicture");
            }
        }

        public int BackgroundPictureId
        {
            get => backgroundPictureId;
            set
            {
                // The id is stored only while ShowBackground is true, which is why SyncProperties
                // applies ShowBackground before Image.
                if (ShowBackground && (backgroundPictureId != value))
                {
                    backgroundPictureId = value;
                    UpdateBackgroundPicture();
                }
            }
        }

        public CornerRadius CornerRadius
        {
            get => radius;
            set
            {
                if (radius != value)
                {
                    radius = value;
                    OnPropertyChanged("CornerRadius");
                }
            }
        }

        public bool Stretch
        {
            get => stretch;
            set => stretch = value;
        }

        private bool showBackground = true;

        public bool ShowBackground
        {
            get => showBackground;
            set => showBackground = value;
        }

        private string displayText = string.Empty;

        public string DisplayText
        {
            get => displayText;
            set
            {
                displayText = value;
                OnPropertyChanged("DisplayText");
            }
        }

        private string backgroundText = string.Empty;

        public string BackgroundText
        {
            get => backgroundText;
            set
            {
                backgroundText = value;
                OnPropertyChanged("BackgroundText");
            }
        }


        /// <summary>
        /// A null controller is ignored. Setting a controller reloads the picture, so an id set
        /// before the controller still loads.
        /// </summary>
        protected WpfIconController IconController
        {
            get => iconController;
            set
            {
                if (value != null)
                {
                    iconController = value;
                    UpdateBackgroundPicture();
                }
            }
        }

        protected void UpdateBackgroundPicture()
        {
            // An id of 0 or a missing controller leaves the current picture unchanged. The icon
            // supplies both the high-resolution source and its scaling mode.
            if ((BackgroundPictureId != 0) && (IconController != null))
            {
                var icon = WpfIconController.LoadIcon(IconController.GetImageSourceFromStore(BackgroundPictureId));
                BackgroundPicture = icon.ImageSourceHighResolution;
                BackgroundPictureStretch = icon.ScalingModeAsStretch;
            }
        }


        #region TextInput
        public bool TextInputVisible
        {
            get => textInputVisible;
            set
            {
                if (textInputVisible != value)
                {
                    textInputVisible = value;
                    OnPropertyChanged("TextInputVisible");
                }
            }
        }

        public BaseTextInputInformation TextInputInfo
        {
            get => textInputInfo;
            set
            {
                if (textInputInfo != value)
                {
                    textInputInfo = value;
                    OnPropertyChanged("TextInputInfo");
                }
            }
        }
        #endregion

        /// <summary>
        /// Repaint events may arrive off the UI thread, so SetupPrompt is queued on the Dispatcher
        /// instead of being called directly.
        /// </summary>
        private void prompt_ItemRepaint(object changedPrompt, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidHandler(SetupPrompt));
        }

        #region Presentation Members

        public MenuStack Stack
        {
            get => menuStack;
            // Unsubscribing from the old stack before swapping keeps a replaced stack from
            // refreshing this view model. A new non-null stack triggers an immediate refresh, so
            // the prompt shows without waiting for a menu change.
            set
            {
                if (menuStack != value)
                {
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged -= menuChangedHandler;
                    }
                    menuStack = value;
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged += menuChangedHandler;
                        menu_MenuChanged(null, MenuChangedEventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Marshals the change to the UI thread. If queuing throws InvalidOperationException, the
        /// exception is logged at Information level and this refresh is dropped.
        /// </summary>
        private void menu_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandler<MenuChangedEventArgs>(OnMenuChanged), sender, e);
            }
            catch (InvalidOperationException ex)
            {
                General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It detaches from the previous prompt before looking up the new
        /// one, so at most one item's repaint event feeds this view model.
        /// </summary>
        private void OnMenuChanged(object sender, MenuChangedEventArgs e)
        {
            if (currentPromptItem != null)
            {
                // A departing prompt with text input leaves TextInputVisible true until
                // SetupPrompt or the no-prompt branch below sets it again.
                if (currentPromptItem.Caption.TextInputEnabled)
                {
                    TextInputVisible = true;
                }

                if (promptRePaintWatcher != null) currentPromptItem.ItemRePaint -= promptRePaintWatcher;
                currentPromptItem = null;
            }

            MenuItem menuItem = null;

            if (Stack != null)
            {
                menuItem = Stack.CurrentMenu.Prompt(PromptId);
            }

            if (menuItem != null)
            {
                menuItem.ItemRePaint += promptRePaintWatcher;
                currentPromptItem = menuItem;
                SetupPrompt();
            }
            else
            {
                // With no matching prompt, for example when the current menu has no prompt for
                // PromptId, the text input is hidden and its data dropped.
                TextInputVisible = false;
                TextInputInfo = null;
            }
        }

        private void SetupPrompt()
        {
            // Guards a queued repaint that runs after the prompt was detached.
            if (currentPromptItem == null)
            {
                return;
            }

            PromptText = currentPromptItem.ToString();
            ActionParameter resultData;
            var style = currentPromptItem.DisplayStyle;

            // Only Curve and DataInfo pass through; every other style is shown as OnOff.
            if (style == DisplayStyles.Curve || style == DisplayStyles.DataInfo)
            {
                DisplayStyle = currentPromptItem.DisplayStyle;
            }
            else
            {
                DisplayStyle = DisplayStyles.OnOff;
            }

            // Live search wins when it is allowed here and enabled on the current menu. Both
            // text-input branches use the caption's TextInputInfo.
            if (ShowMenuSearch && (Stack != null) && (Stack.CurrentMenu.LiveSearchEnabled))
            {
                TextInputInfo = currentPromptItem.Caption.TextInputInfo;
                TextInputVisible = true;
            }
            else if (currentPromptItem.Caption.TextInputEnabled)
            {
                TextInputInfo = currentPromptItem.Caption.TextInputInfo;
                TextInputVisible = true;
            }
            else
            {
                TextInputVisible = false;
                TextInputInfo = null;
            }

            // When the caption's icon is bound to a property and the executor resolves it to a
            // non-null value, that value is read as the bytes of an encoded image. Otherwise the
            // icon key is used by name.
            if ((currentPromptItem.Caption.Icon.IconBinding != null) && Stack.Executor.TryGetProperty(currentPromptItem.Caption.Icon.IconBinding, out resultData) && (resultData.Value != null))
            {
                var source = new BitmapImage();
                source.BeginInit();
                // OnLoad decodes the whole stream at EndInit, so the image no longer depends on
                // the stream. Freeze makes the bitmap immutable and usable from other threads.
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = new MemoryStream((byte[])resultData.Value);
                source.EndInit();
                source.Freeze();
                // The name is cleared so a key-based icon is not shown beside the bound image.
                IconName = string.Empty;
                IconImage = source;
            }
            else
            {
                IconName = currentPromptItem.Caption.Icon.Key;
                IconImage = null;
            }
        }

        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();

            // Clearing Stack runs the setter, which unsubscribes from MenuChanged.
            Stack = null;

            if (currentPromptItem != null)
            {
                currentPromptItem.ItemRePaint -= promptRePaintWatcher;
            }
        }

        /// <summary>
        /// Applies configuration keys in a fixed order. PromptId comes before MenuStack, so the
        /// refresh started by setting the stack looks up the right prompt. ShowBackground comes
        /// before Image, because the id setter ignores ids while the background is hidden. Keys
        /// that are absent leave their properties unchanged.
        /// </summary>
        public void SyncProperties(ActionParameterDictionary Properties)
        {

            if (Properties != null)
            {
                ActionParameter value;
                if (Properties.TryGetValue("PromptId", out value))
                {
                    PromptId = value.Value as string;
                }

                if (Properties.TryGetValue("CornerRadius", out value))
                {
                    var converter = new CornerRadiusConverter();
                    // The value is parsed through its string form with invariant culture, so "5"
                    // gives equal corners and "5,5,0,0" gives four separate radii.
                    CornerRadius = (CornerRadius)converter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, value.Value.ToString());
                }

                if (Properties.TryGetValue("TextAlign", out value))
                {
                    // Only a defined ContentAlignment name, for example "TopLeft", is applied; any
                    // other text is ignored.
                    if (Enum.IsDefined(typeof(ContentAlignment), (string)value.Value))
                    {
                        LabelTextAlignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), (string)value.Value);
                    }
                }

                if (Properties.TryGetValue("ShowLiveSearch", out value))
                {
                    ShowMenuSearch = (bool)value.Value;
                }

                if (Properties.TryGetValue("MenuStack", out value))
                {
                    Stack = value.Value as MenuStack;
                }

                if (Properties.TryGetValue("Stretch", out value))
                {
                    Stretch = (bool)value.Value;
                }

                if (Properties.TryGetValue("ShowBackground", out value))
                {
                    ShowBackground = (bool)value.Value;
                }

                if (Properties.TryGetValue("DisplayText", out value))
                {
                    DisplayText = (string)value.Value;
                }

                if (Properties.TryGetValue("BackgroundText", out value))
                {
                    BackgroundText = (string)value.Value;
                }


                if (Properties.TryGetValue("Image", out value))
                {
                    // A graphic id is parsed as a number, so "42" gives picture id 42 and
                    // non-numeric text is ignored; any other value is cast straight to int.
                    AcwGraphicId picId = value.Value as AcwGraphicId;
                    if (picId != null)
                    {
                        if (Int32.TryParse(picId.Id, out var backgroundId))
                        {
                            BackgroundPictureId = backgroundId;
                        }
                    }
                    else
                    {
                        BackgroundPictureId = (int)value.Value;
                    }

                }

                if (Properties.TryGetValue("IconController", out value))
                {
                    IconController = value.Value as WpfIconController;
                }
            }
        }


    }
}
