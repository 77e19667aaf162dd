/*
 * A prompt view that copies background image, stretch, display text and background text from its
 * view model into dependency properties, and fades the prompt out after a period without activity.
 * A one-shot threading timer of 10000 ms posts HidePrompt to the dispatcher. Mouse down, mouse
 * move and text-input updates post ShowPrompt and restart the timer. Each fade animates
 * PromptVisibility between 0 and 1 and fires Prompt.RequestKeyboardState to close or auto-show the
 * keyboard. An automation peer is supplied only when automation is enabled.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Weltezo.Titan.Controllers;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Weltezo.Menus;
using System.ComponentModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Registered under the name PromptImageView both as a layout control and as a menu provider.
    /// </summary>
    [LayoutControlAttribute("PromptImageView")]
    [MenuProviderAttribute("PromptImageView")]   
    public class PromptImageView : PromptView
    {
        /// <summary>
        /// The change callback writes the new value back through the setter, which ignores null.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageSourceProperty = DependencyProperty.Register("BackgroundImageSource", typeof(ImageSource), typeof(PromptImageView), new FrameworkPropertyMetadata(OnImageSourceChanged));
        public static readonly DependencyProperty BackgroundImageStretchProperty = DependencyProperty.Register("BackgroundImageStretch", typeof(Stretch), typeof(PromptImageView));
        /// <summary>
        /// Registered under the name PromptVisibility with a default of 1.0, meaning fully shown.
        /// HidePrompt and ShowPrompt animate it.
        /// </summary>
        public static readonly DependencyProperty PromptVisibilityChangedProperty = DependencyProperty.Register("PromptVisibility", typeof(double), typeof(PromptImageView), new FrameworkPropertyMetadata(1.0, OnPromptVisibilityChanged));
        /// <summary>
        /// The registered names here and in BackgroundTextProperty end in "Property", unlike their
        /// CLR wrappers DisplayText and BackgroundText.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayTextProperty", typeof(string), typeof(PromptImageView), new FrameworkPropertyMetadata(OnDisplayTextPropertyChanged));
        public static readonly DependencyProperty BackgroundTextProperty = DependencyProperty.Register("BackgroundTextProperty", typeof(string), typeof(PromptImageView), new FrameworkPropertyMetadata(OnBackgroundTextPropertyChanged));

        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Inactivity delay in milliseconds before the prompt fades out. Each sign of activity
        /// restarts the full delay.
        /// </summary>
        private int passwordVisibleTimaout = 10000;
        /// <summary>
        /// Kept equal to PromptVisibility by OnPromptVisibilityChanged, animated frames included.
        /// </summary>
        private double promptVisibility = 1.0;
        TimeSpan fadeTime = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Its callback runs on a thread-pool thread, so the callback only posts work to the
        /// dispatcher.
        /// </summary>
        System.Threading.Timer showPromptTimer;

        static PromptImageView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PromptImageView), new FrameworkPropertyMetadata(typeof(PromptImageView)));
        }

        public PromptImageView()
        {
            RegisterInterfaces();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Starts at once, so the first fade-out is due 10000 ms after construction. Period -1
            // makes it one-shot until Change rearms it.
            showPromptTimer = new System.Threading.Timer(showPromptTimer_Tick, null, this.passwordVisibleTimaout, -1);
            // Preview events tunnel down from the root, so presses and moves over child elements
            // reach this handler before any child can handle them.
            this.AddHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(MouseActive));
            this.AddHandler(Mouse.PreviewMouseMoveEvent, new RoutedEventHandler(MouseActive));
        }

        protected void MouseActive(object sender, RoutedEventArgs e)
        {
            // ShowPrompt is queued on the dispatcher, and Change rearms the one-shot timer so the
            // fade-out moves to 10000 ms from now.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidHandler(ShowPrompt));
            showPromptTimer.Change(passwordVisibleTimaout, -1);
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each such notification adds a handler to the current TextInputInfo. No handler is
            // removed here.
            if (e.PropertyName == "TextInputInfo")
            {
                if (ViewModel.TextInputInfo != null)
                {
                    ViewModel.TextInputInfo.Updated += TextInputInfo_Updated;
                }
            }
            if (e.PropertyName == "BackgroundPicture")
            {
                // A null picture leaves the previous image and stretch in place.
                if (ViewModel.BackgroundPicture != null)
                {
                    this.BackgroundImageSource = ViewModel.BackgroundPicture;
                    this.BackgroundImageStretch = ViewModel.BackgroundPictureStretch;
                }
            }
            if (e.PropertyName == "DisplayText")
            {
                // The DisplayText setter drops null, so the previous text stays.
                this.DisplayText = ViewModel.DisplayText;
            }
            if (e.PropertyName == "BackgroundText")
            {
                this.BackgroundText = ViewModel.BackgroundText;
            }
        }

        /// <summary>
        /// Typing counts as activity, like mouse input: show the prompt and restart the timeout.
        /// </summary>
        void TextInputInfo_Updated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidHandler(ShowPrompt));
            showPromptTimer.Change(passwordVisibleTimaout, -1);
        }

        private void HidePrompt()
        {
            // Acts only when the value is exactly 1. A fade already running, with a value between
            // 0 and 1, is not restarted, and the keyboard close event fires once per fade.
            if (this.PromptVisibility == 1)
            {
                DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                myDoubleAnimation.From = 1.0;
                myDoubleAnimation.To = 0.0;
                myDoubleAnimation.Duration = new Duration(fadeTime);
                myDoubleAnimation.AutoReverse = false;
                // The animation plays once and, with the default HoldEnd fill, holds 0 afterwards,
                // which is the value ShowPrompt checks for.
                myDoubleAnimation.RepeatBehavior = new RepeatBehavior(1);

                this.BeginAnimation(PromptVisibilityChangedProperty, myDoubleAnimation);
                // Asks listeners to close the keyboard through the event registered in
                // RegisterInterfaces.
                this.ContextExecutor.BeginFireEvent("Prompt.RequestKeyboardState", new ActionParameter("state",AbstractKeyboardController.KeyboardOpenCommands.Close));
            }
        }

        private void ShowPrompt()
        {
            // Mirrors HidePrompt: it acts only once the prompt is fully hidden at 0.0.
            if (this.PromptVisibility == 0.0)
            {
                DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                myDoubleAnimation.From = 0.0;
                myDoubleAnimation.To = 1.0;
                myDoubleAnimation.Duration = new Duration(fadeTime);
                myDoubleAnimation.AutoReverse = false;
                myDoubleAnimation.RepeatBehavior = new RepeatBehavior(1);

                this.BeginAnimation(PromptVisibilityChangedProperty, myDoubleAnimation);
                // Sends ShowAuto as the keyboard state when the prompt returns.
                this.ContextExecutor.BeginFireEvent("Prompt.RequestKeyboardState", new ActionParameter("state", AbstractKeyboardController.KeyboardOpenCommands.ShowAuto));
            }
        }

        /// <summary>
        /// Only posts HidePrompt here. Any exception from the post is logged, so none escapes onto
        /// the pool thread.
        /// </summary>
        void showPromptTimer_Tick(Object nullObject)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidHandler(HidePrompt));
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Calling the setter from the property's own callback stores the value it already holds,
        /// so no second change follows.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PromptImageView)sender).BackgroundImageSource = (ImageSource)e.NewValue;
        }

        public ImageSource BackgroundImageSource
        {
            get
            {
                return (ImageSource)GetValue(BackgroundImageSourceProperty);
            }
            set
            {
                // Null is ignored, so the image can't be cleared through this setter.
                if (value != null)
                {
                    SetValue(BackgroundImageSourceProperty, value);
                }
            }
        }

        /// <summary>
        /// Exposed as nullable, but the setter ignores null. The getter casts the stored value,
        /// which is Stretch.None while unset.
        /// </summary>
        public Stretch? BackgroundImageStretch
        {
            get
            {
                return (Stretch)GetValue(BackgroundImageStretchProperty);
            }
            set
            {
                if (value != null)
                {
                    SetValue(BackgroundImageStretchProperty, value);
                }
            }
        }

        /// <summary>
        /// Animated values count as changes, so this runs on every fade frame.
        /// </summary>
        private static void OnPromptVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PromptImageView)sender).promptVisibility = (double)e.NewValue;
        }

        private static void OnDisplayTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PromptImageView)sender).DisplayText = (string)e.NewValue;

        }

        public string DisplayText
        {
            get
            {
                return (string)GetValue(DisplayTextProperty);
            }
            set
            {
                if (value != null)
                {
                    SetValue(DisplayTextProperty, value);
                }
            }
        }

        private static void OnBackgroundTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PromptImageView)sender).BackgroundText = (string)e.NewValue;

        }

        public string BackgroundText
        {
            get
            {
                return (string)GetValue(BackgroundTextProperty);
            }
            set
            {
                if (value != null)
                {
                    SetValue(BackgroundTextProperty, value);
                }
            }
        }

        /// <summary>
        /// Assigning a new provider first disposes the current one. Assigning null leaves no
        /// provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }
            set
            {
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }
        
        /* private methods or implementations of an interface member */
        private void RegisterInterfaces()
        {
            // Runs in the constructor before the timer and handlers are set up, so the keyboard
            // event exists before either fade can fire it.
            Provider.RegisterProvider(this, "PromptImageView");
            Provider.TryRegisterEvent("Prompt.RequestKeyboardState");
        }

        /* public properties */
        public double PromptVisibility
        {
            get
            {
                // While a fade runs or holds its end value, this returns the animated value, not
                // the last local value.
                return (double)GetValue(PromptVisibilityChangedProperty);
            }
            set
            {
                // A local value set here stays hidden behind a held animation value until that
                // animation is removed.
                SetValue(PromptVisibilityChangedProperty, value);
            }
        }

        /* protected methods */
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
        }

        /// <summary>
        /// Exposes the control type's name as automation id, its full type name as item type, and
        /// prompt or caption text as its name.
        /// </summary>
        class PromptImageViewAutomationPeer : FrameworkElementAutomationPeer
        {
            public PromptImageViewAutomationPeer(PromptImageView owner) : base(owner) { }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override string GetAutomationIdCore()
            {
                return Owner.GetType().Name.ToString();
            }

            /// <summary>
            /// Takes the first non-empty of the prompt text, MenuCaption.Caption and
            /// MenuCaption.CaptionText. The last one may still be empty.
            /// </summary>
            protected override string GetNameCore()
            {
                PromptImageView owner = Owner as PromptImageView;
                string name = owner.ViewModel.PromptText;

                //In fixture library the prompt is often empty, but the MenuCaption has a value.
                if (string.IsNullOrEmpty(name))
                {
                    name = owner.MenuCaption.Caption;

                    //MenuCaption is empty sometimes, so use the caption text
                    if (string.IsNullOrEmpty(name))
                    {
                        name = owner.MenuCaption.CaptionText;
                    }
                }
                return name;
            }

            protected override string GetItemTypeCore()
            {
                return Owner.GetType().ToString();
            }

            /// <summary>
            /// Reports "Searchable" as status while menu search is shown, and an empty string
            /// otherwise.
            /// </summary>
            protected override string GetItemStatusCore()
            {
                PromptImageView owner = Owner as PromptImageView;
                return owner.ViewModel.ShowMenuSearch ? FlaggedMenuItems.Searchable.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// With automation off, no peer is created for this element.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (CodedUITestHelper.Automatable)
            {
                return new PromptImageViewAutomationPeer(this);
            }
            return null;
        }
    }
}
