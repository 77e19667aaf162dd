/*
 * Shows a live pixel-map effect preview and lists the live effects so one can be picked on a touch
 * screen. Controllers and the editor arrive through the Properties dictionary. Their setters move
 * event subscriptions, and change events are marshalled onto the UI thread before Effects is
 * rebuilt. One effect handle is then chosen: the editor's context handle first, otherwise the last
 * live effect. Its state info is subscribed to, and each preview update is decoded into a frozen
 * BitmapImage exposed through Preview. Picking a list item fires the ItemSelected action with that
 * item's handle and then clears the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Touch.Controls.LayoutEditor;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;

namespace Weltezo.Screens.Touch.Controls.PixelMapperPreview
{
    [LayoutControl("PixelMapPreview")]
    public class PixelMapPreview : SkinableScreenControl
    {
        static PixelMapPreview()
        {
            // Makes WPF look up the default style keyed by this type, so the control's template
            // comes from a theme style for PixelMapPreview and not from the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PixelMapPreview), new FrameworkPropertyMetadata(typeof(PixelMapPreview)));
        }

        /// <summary>
        /// Created with the field so RegisterInterface can register ItemSelected during
        /// construction; replacing it through Provider disposes the previous instance.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Holds the decoded preview image; it is null when there is no effect info or the bitmap
        /// has no data.
        /// </summary>
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register("Preview", typeof(BitmapImage), typeof(PixelMapPreview), new UIPropertyMetadata(null));
        /// <summary>
        /// One view model per live effect handle, in the controller's order; OnLiveEffectsChanged
        /// reuses existing entries rather than recreating them.
        /// </summary>
        public static readonly DependencyProperty EffectsProperty = DependencyProperty.Register("Effects", typeof(ObservableCollection<PixelMapEffectViewModel>), typeof(PixelMapPreview), new UIPropertyMetadata(null));

        public PixelMapPreview()
        {
            // Effects must exist before anything else runs, because OnLiveEffectsChanged and
            // OnContextEffectChanged read its Count without a null check.
            this.Effects = new ObservableCollection<PixelMapEffectViewModel>();
            this.RegisterInterface();
            // Catches SelectionChanged bubbling up from any Selector in the template;
            // handledEventsToo is false, so selections already marked handled are not seen.
            this.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(this.OnItemSelected), false);
            // Info's setter writes GridModel.Handle without a null check, so GridModel must be set
            // before any effect info arrives; the Fixtures setter only forwards when it exists.
            this.GridModel = new GridViewModel();
        }

        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            // Disposes the old provider before storing the new one; Dispose relies on this by
            // setting Provider to null.
            set
            {
                if (this.actionProvider != null)
                    this.actionProvider.Dispose();
                this.actionProvider = value;
            }
        }

        void RegisterInterface()
        {
            // Declares the ItemSelected event that OnItemSelected later fires through
            // ContextExecutor.
            Provider.TryRegisterEvent("ItemSelected");
        }

        public void OnItemSelected(object sender, RoutedEventArgs args)
        {
            // Only SelectionChangedEvent is routed to this handler, so the cast holds for every
            // call made through that registration.
            var selectionEvent = (SelectionChangedEventArgs)args;
            // Only the first added item is used; a change that only removes items fires nothing
            // but still clears the selection below.
            if (selectionEvent.AddedItems.Count > 0)
            {
                var effect = selectionEvent.AddedItems[0] as PixelMapEffectViewModel;
                // Passes the effect's handle under the name handle, so the action bound to
                // ItemSelected knows which effect was picked.
                this.ContextExecutor.FireEvent("ItemSelected", new ActionParameter("handle", effect.Handle));
            }

            ((ListBox)args.OriginalSource).SelectedItem = null;
        }



        public BitmapImage Preview
        {
            get { return (BitmapImage)GetValue(PreviewProperty); }
            set { SetValue(PreviewProperty, value); }
        }

        public ObservableCollection<PixelMapEffectViewModel> Effects
        {
            get { return (ObservableCollection<PixelMapEffectViewModel>)GetValue(EffectsProperty); }
            set { SetValue(EffectsProperty, value); }
        }



        /// <summary>
        /// Properties may change off the UI thread, so applying them is posted to the dispatcher
        /// when needed; BeginInvoke then runs it later, after this method has returned.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess())
                    this.PropertiesChanged();
                else
                    this.Dispatcher.BeginInvoke((VoidHandler)this.PropertiesChanged);
            }
        }

        /// <summary>
        /// Each key is read on its own, and a missing key leaves the current value in place, so a
        /// partial update keeps earlier controllers. Groups is assigned before Controller because
        /// the Controller setter can reach Info's setter, which looks up a group handle through
        /// Groups.
        /// </summary>
        private void PropertiesChanged()
        {
            if (this.Properties != null)
            {
                ActionParameter val;
                if (this.Properties.TryGetValue("GroupController", out val))
                    this.Groups = (GroupController)val.Value;
                if (this.Properties.TryGetValue("FixtureController", out val))
                    this.Fixtures = (FixtureController)val.Value;
                if (this.Properties.TryGetValue("PixelMapEditor", out val))
                    this.Editor = (PixelMapEditor)val.Value;
                if (this.Properties.TryGetValue("PixelMapController", out val))
                    this.Controller = (PixelMapController)val.Value;
                if (this.Properties.TryGetValue("OverlayState", out val))
                    this.OverlayState = (FixtureOverlay
                        )val.Value;
            }

        }

        /// <summary>
        /// Defaults to FixtureOverlay.On until an OverlayState entry arrives through Properties.
        /// </summary>
        public static readonly DependencyProperty OverlayStateProperty = DependencyProperty.Register("OverlayState", typeof(FixtureOverlay), typeof(PixelMapPreview), new UIPropertyMetadata(FixtureOverlay.On));

        public FixtureOverlay OverlayState
        {
            get { return (FixtureOverlay)GetValue(OverlayStateProperty); }
            set { SetValue(OverlayStateProperty, value); }
        }

        public GroupController Groups { get; set; }
        FixtureController fixtures;
        public FixtureController Fixtures
        {
            get { return this.fixtures; }
            set
            {
                // Forwards the controller to GridModel only on a real change, so the grid keeps
                // using the same fixtures as this control.
                if (this.fixtures != value)
                {

                    this.fixtures = value;
                    if (this.GridModel != null)
                        this.GridModel.Fixtures = this.fixtures;

                }
            }
        }

        PixelMapEditor editor;

        public PixelMapEditor Editor
        {
            get { return this.editor; }
            set
            {
                // Moves both subscriptions from the old editor to the new one, so a replaced
                // editor's events no longer reach this control.
                if (this.editor != value)
                {
                    if (this.editor != null)
                    {
                        this.editor.ProgrammerEffectsChanged -= controller_ProgrammerEffectsChanged;
                        this.editor.EffectSelection.ContextHandleChanged -= EffectSelection_ContextHandleChanged;
                    }
                    this.editor = value;
                    if (this.editor != null)
                    {
                        this.editor.ProgrammerEffectsChanged += controller_ProgrammerEffectsChanged;
                        this.editor.EffectSelection.ContextHandleChanged += EffectSelection_ContextHandleChanged;
                    }
                    this.OnProgrammerEffectsChanged();
                }
            }
        }

        void EffectSelection_ContextHandleChanged(object sender, EventArgs e)
        {
            // The editor can raise this off the UI thread: the work runs directly when already on
            // the UI thread and is queued otherwise.
            if (this.Dispatcher.CheckAccess())
                this.OnContextEffectChanged();
            else
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnContextEffectChanged);
        }

        /// <summary>
        /// Chooses the effect to preview: the editor's context handle wins, otherwise the last live
        /// effect, otherwise none. Example: with three live effects and no context handle,
        /// Effects[2].EffectHandle is used.
        /// </summary>
        void OnContextEffectChanged()
        {
            if (this.editor != null && this.editor.EffectSelection.ContextHandle != null)
            {
                this.EffectHandle = this.editor.EffectSelection.ContextHandle;
            }
            else if (this.Effects.Count > 0)
            {
                this.EffectHandle = this.Effects[this.Effects.Count - 1].EffectHandle;
            }
            else
            {
                this.EffectHandle = null;
            }
        }

        PixelMapController controller;
        public PixelMapController Controller
        {
            get { return this.controller; }
            set
            {
                // UpdateLiveEffects is called before subscribing, and OnLiveEffectsChanged then
                // runs once. The list therefore matches the new controller at once, or is emptied
                // when the controller is set to null.
                if (this.controller != value)
                {
                    if (this.controller != null)
                    {
                        this.controller.LiveEffectsChanged -= controller_LiveEffectsChanged;
                    }
                    this.controller = value;
                    if (this.controller != null)
                    {
                        this.controller.UpdateLiveEffects();
                        this.controller.LiveEffectsChanged += controller_LiveEffectsChanged;

                    }
                    this.OnLiveEffectsChanged();
                }
            }
        }

        void controller_LiveEffectsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                this.OnLiveEffectsChanged();
            else
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnLiveEffectsChanged);
        }

        /// <summary>
        /// Syncs Effects to Controller.LiveEffects in place. Existing view models get new handles
        /// by position, missing ones are appended, and extras are removed from the end and
        /// disposed. Example: four entries and two live handles update entries 0 and 1, then remove
        /// and dispose entries 3 and 2. A null controller or list empties Effects.
        /// </summary>
        void OnLiveEffectsChanged()
        {
            var count = 0;
            if (this.Controller != null && this.Controller.LiveEffects != null)
            {
                foreach (var handle in this.Controller.LiveEffects)
                {
                    if (count >= this.Effects.Count)
                    {
                        this.Effects.Add(new PixelMapEffectViewModel());
                    }
                    this.Effects[count].EffectHandle = handle;
                    count++;
                }
            }
            while (this.Effects.Count > count)
            {
                var effect = this.Effects[this.Effects.Count - 1];
                this.Effects.RemoveAt(this.Effects.Count - 1);
                // View models created in this method are disposed once they leave the collection.
                effect.Dispose();
            }
            // Re-chooses the previewed effect, because the last live effect may have changed or
            // gone.
            this.OnContextEffectChanged();
        }

        void controller_ProgrammerEffectsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                this.OnProgrammerEffectsChanged();
            else
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnProgrammerEffectsChanged);
        }

        protected void OnProgrammerEffectsChanged()
        {

        }

        PixelMapEffectHandle effectHandle;

        public PixelMapEffectHandle EffectHandle
        {
            get { return this.effectHandle; }
            set
            {
                // Registration as an info client follows the handle: the old handle is
                // deregistered before the new one registers, and Info switches to the new handle's
                // state info, or to null.
                if (this.effectHandle != value)
                {
                    if (this.effectHandle != null)
                        this.effectHandle.DeRegisterInfoClient(this);
                    this.effectHandle = value;
                    if (this.effectHandle != null)
                    {
                        this.effectHandle.RegisterInfoClient(this);
                        this.Info = this.effectHandle.Info;
                    }
                    else
                        this.Info = null;
                }
            }
        }

        PixelMapEffectStateInfo effectStateInfo;

        public PixelMapEffectStateInfo Info
        {
            get { return this.effectStateInfo; }
            set
            {
                // Moves the Updated and PreviewUpdated subscriptions to the new info.
                // GridModel.Handle is pointed at the group for the effect's first group id;
                // FirstOrDefault gives the default id when there are none, and the as cast yields
                // null for a non-group handle. The preview is then refreshed.
                if (this.effectStateInfo != value)
                {
                    if (this.effectStateInfo != null)
                    {
                        this.effectStateInfo.Updated -= effectStateInfo_Updated;
                        this.effectStateInfo.PreviewUpdated -= effectStateInfo_PreviewUpdated;
                    }
                    this.effectStateInfo = value;
                    if (this.effectStateInfo != null)
                    {
                        this.effectStateInfo.Updated += effectStateInfo_Updated;
                        this.effectStateInfo.PreviewUpdated += effectStateInfo_PreviewUpdated;

                        this.GridModel.Handle = this.Groups.GetHandleFromId(this.effectStateInfo.EffectInfo.GroupIds.FirstOrDefault()) as GroupHandle;

                    }
                    else
                    {
                        this.GridModel.Handle = null;
                    }
                    this.OnEffectInfoChanged();
                }
            }
        }

        void effectStateInfo_Updated(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                this.OnEffectInfoChanged();
            else
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnEffectInfoChanged);
        }

        void OnEffectInfoChanged()
        {
            var info = this.Info;
            this.OnPreviewChanged();
        }

        void effectStateInfo_PreviewUpdated(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                this.OnPreviewChanged();
            else
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnPreviewChanged);
        }

        /// <summary>
        /// Null info clears the preview instead of keeping the last frame.
        /// </summary>
        void OnPreviewChanged()
        {
            var info = this.Info;
            if (info != null)
            {
                this.SetPreview(info.Preview);
            }
            else
                this.SetPreview(null);
        }


        /// <summary>
        /// Decodes the encoded image bytes in bitmap.Data into a BitmapImage; a null bitmap or null
        /// Data sets Preview to null.
        /// </summary>
        protected void SetPreview(AcwBitmap bitmap)
        {
            if (bitmap != null && bitmap.Data != null)
            {
                using (var memoryStream = new System.IO.MemoryStream(bitmap.Data))
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();

                    // OnLoad reads the whole stream during EndInit, so the image stays valid after
                    // the using block disposes the MemoryStream.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = memoryStream;
                    img.EndInit();
                    img.Freeze(); // This stops a silly memory leak.
                    this.Preview = img;
                }
            }
            else
            {
                this.Preview = null;
            }
        }

        public static readonly DependencyProperty GridModelProperty = DependencyProperty.Register("GridModel", typeof(GridViewModel), typeof(PixelMapPreview), new UIPropertyMetadata(null));

        public Weltezo.Screens.Touch.Controls.LayoutEditor.GridViewModel GridModel
        {
            get { return (GridViewModel)GetValue(GridModelProperty); }
            set { SetValue(GridModelProperty, value); }
        }


        /// <summary>
        /// Setting Controller to null empties Effects and clears EffectHandle and Info, which
        /// resets GridModel.Handle. Setting Editor to null drops the editor subscriptions, and
        /// setting Provider to null disposes the provider. GridModel is disposed last, after its
        /// Handle has been reset.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.Editor = null;
            this.Controller = null;
            this.Provider = null;
            this.GridModel.Dispose();
        }



    }
}
