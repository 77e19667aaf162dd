/*
 * Displays one handle of the editor as a lightweight element whose only visual child is a
 * HandleButtonVisual. When HandleModel changes, the handle's node name picks the visual class, and
 * an existing visual of that same class is reused rather than rebuilt. The visual is redrawn on
 * each PropertyChanged of the model, marshalled to the dispatcher, and FontSize, ShowEmptyIndexes
 * and the arranged size are pushed into it as they change. The brushes and images the visual
 * classes draw with are static and are read from resources by the first instance constructed.
 */
using System.Windows;
using System.Windows.Media;
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

using Weltezo.Screens.Touch.Controls.HandleViews.Visuals;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Screens.Touch.Helper.Converter;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// The visual Element used to represent a handle in the editor
    /// </summary>
    public class HandleElement : FrameworkElement
    {
        #region Private Fields
        /// <summary>
        /// Owns the handle visual as a child of this element, and WPF reaches it through the two
        /// overrides below. OnHandleModelChanged removes the old visual before adding a new one, so
        /// it holds at most one.
        /// </summary>
        private VisualCollection visualChildren;

        /// <summary>
        /// Static, and set before the lookup starts, so resources are read once per process by
        /// whichever element is built first, even if that lookup stops part way.
        /// </summary>
        private static bool foundResources;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public HandleElement()
        {
            // create the visual collection, and add the canvas
            visualChildren = new VisualCollection(this);

            // Make sure to find the resources at least once
            if (!foundResources)
            {
                foundResources = true;
                // Runs from the constructor, before the element has a parent. FindResource can
                // therefore find only this element's own, application-level or theme resources.
                LocateResources();
            }
        }
        #endregion

        #region Resource Location
        /// <summary>
        /// Copies brushes and images into static fields of the visual classes, so every handle
        /// shares them. A missing key throws ResourceReferenceKeyNotFoundException, which is
        /// swallowed. Fields assigned before the missing key keep their new values, and the rest
        /// keep whatever they held.
        /// </summary>
        private void LocateResources()
        {           
            // Make sure that the resources are there..
            try
            {
                HandleButtonVisual.DefaultBackgroundBrush = (Brush)FindResource("defaultHandleBackgroundBrush");
                HandleButtonVisual.DefaultSelectedBrush = (Brush)FindResource("fixtureInEditorButtonPressedInBrush");
                HandleButtonVisual.DefaultActiveBrush = (Brush)FindResource("playbackHighlightedBackgroundBrush");
                HandleButtonVisual.DefaultHighlightBrush = (Brush)FindResource("handleHighlighted");
                HandleButtonVisual.PreviewSelectedBrush = (Brush)FindResource("previewSelectBackgroundBrush");
                HandleButtonVisual.PreviewDeSelectedBrush = (Brush)FindResource("previewDeSelectBackgroundBrush");
                // The marquee preview reads the same key as PreviewSelectedBrush, so the two draw
                // with the same brush.
                HandleButtonVisual.DefaultPreviewInMarqueeBrush = (Brush)FindResource("previewSelectBackgroundBrush");
                HandleButtonVisual.InProgrammerBrush = (Brush)FindResource("fixtureInProgrammerButtonPuchedOutBrush");
                HandleButtonVisual.ABLoadedBrush = (Brush)FindResource("abLoadedBrush");
                HandleButtonVisual.BlindLoadedBrush = (Brush)FindResource("blindLoadedBrush");

                HandleButtonVisual.DefaultForegroundBrush = (Brush)FindResource("defaultForegroundColour");
                HandleButtonVisual.DefaultDarkForegroundBrush = (Brush)FindResource("defaultDarkForegroundBrush");

                HandleButtonVisual.DefaultBorderBrush = (Brush)FindResource("defaultBorderBrush");

                HandleButtonVisual.IPCGBESOffBrush = (Brush)FindResource("fullyFadedOutForegroundColour");

                FixtureHandleButtonVisual.FixtureBackgroundBrush = (Brush)FindResource("fixtureBackgroundBrush");
                // Reads the same key as DefaultBackgroundBrush, giving the default handle class
                // its own copy of that background.
                DefaultHandleButtonVisual.DefaultHandleBackgroundBrush = (Brush)FindResource("defaultHandleBackgroundBrush");

                EmptyHandleButtonVisual.EmptyHandleSelectedBrush = (Brush)FindResource("isInProgrammerBrush");
                EmptyHandleButtonVisual.EmptyHandlePreviewInMarqueeBrush = (Brush)FindResource("previewMarqueeTouchBackgroundBrush");

                // Handle types
                PaletteHandleButtonVisual.PaletteBackgroundBrush = (Brush)FindResource("paletteBackgroundBrush");

                // Group Handle
                GroupHandleButtonVisual.GroupHandleBackgroundBrush = (Brush)FindResource("groupBackgroundBrush");
                GroupHandleButtonVisual.SelectedGroupHandleBackgroundBrush = (Brush)FindResource("selectedGroupHandleBrush");

                // Macro
                MacroHandleButtonVisual.MacroHandleBackgroundBrush = (Brush)FindResource("macroBackgroundBrush");

                // Cue List/Cue
                PlaybackHandleButtonVisual.PlaybackHandleBackgroundBrush = (Brush)FindResource("greenCueHandleBackgroundBrush");
                PlaybackHandleButtonVisual.ActivePlaybackHandleBackgroundBrush = (Brush)FindResource("activeGreenCueHandleBackgroundBrush");
                PlaybackHandleButtonVisual.PowerSymbol = (DrawingImage)FindResource("LightPowerSymbol");

                // Workspace
                WorkspaceHandleButtonVisual.WorkspaceHandleBackgroundBrush = (Brush)FindResource("workspaceButtonBackgroundBrush");

                // Master
                MasterHandleButtonVisual.MasterHandleBackgroundBrush = (Brush)FindResource("yellowMasterHandleButtonBackgroundBrush");

                // Green Tick (on saved handles)
                ImportFixtureHandleButtonVisual.GreenTickImage = (DrawingImage)FindResource("TickGreenImage");

                // AB Master
                AbMasterHandleButtonVisual.AbMasterActiveBackgroundBrush = (Brush)FindResource("sceneMasterActiveHandleButtonBackgroundBrush");
                AbMasterHandleButtonVisual.ABLoadedLegendBrush = (Brush)FindResource("ABLoadedLegendBrush");

                // Drop indicator
                DropHandleButtonVisual.DashedBorderBrush = (Brush)FindResource("defaultDashedBorderBrush");
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
            }
        }

        #endregion

        #region Visual Children / Container
        /// <summary>
        /// Gets visual children.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        /// <summary>
        /// Gets visual child at specified index.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // Rejects indexes outside the collection with an exception; valid indexes are 0 only,
            // or none when no model has been set.
            if (index < 0 || index >= visualChildren.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return visualChildren[index];
        }
        #endregion        

        #region Font Size Property
        /// <summary>
        /// DependencyProperty FontSizeProperty
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = System.Windows.Documents.TextElement.FontSizeProperty.AddOwner(typeof(HandleElement),new FrameworkPropertyMetadata(11d,FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnFontSizeChanged)));

        /// <summary>
        /// Gets or sets the value for font size.
        /// </summary>
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Static callback that forwards to the instance override, reading the new value back from
        /// the property instead of from the event arguments.
        /// </summary>
        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleElement h = (HandleElement)d;

            double oldFontSize = (double)e.OldValue;
            double newFontSize = h.FontSize;
            h.OnFontSizeChanged(oldFontSize, newFontSize);
        }

        /// <summary>
        /// Implements any behavior that the derived class wants to apply when the value of the FontSizeProperty is changed.
        /// </summary>
        /// <param name="oldFontSize">The previous value of the FontSizeProperty property.</param>
        /// <param name="newFontSize">The current value of the FontSizeProperty property.</param>
        protected virtual void OnFontSizeChanged(double oldFontSize, double newFontSize)
        {
            // The visual draws its own text, so a font change needs a redraw. With no visual yet,
            // the size is picked up when one is created in OnHandleModelChanged.
            if (HandleVisual != null)
            {
                HandleVisual.FontSize = newFontSize;
                HandleVisual.Render();
            }
        }
        #endregion

        #region Show Empty Indexes Property
        /// <summary>
        /// DependencyProperty ShowEmptyIndexesProperty
        /// </summary>
        public static readonly DependencyProperty ShowEmptyIndexesProperty = DependencyProperty.Register("ShowEmptyIndexes",typeof(bool),typeof(HandleElement),new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnShowEmptyIndexesChanged)));

        /// <summary>
        /// Gets or sets the value for show empty indexes.
        /// </summary>
        public bool ShowEmptyIndexes
        {
            get { return (bool)GetValue(ShowEmptyIndexesProperty); }
            set { SetValue(ShowEmptyIndexesProperty, value); }
        }

        private static void OnShowEmptyIndexesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleElement h = (HandleElement)d;

            bool oldShowEmptyIndexes = (bool)e.OldValue;
            bool newShowEmptyIndexes = h.ShowEmptyIndexes;
            h.OnShowEmptyIndexesChanged(oldShowEmptyIndexes, newShowEmptyIndexes);
        }

        /// <summary>
        /// Implements any behavior that the derived class wants to apply when the value of the ShowEmptyIndexesProperty is changed.
        /// </summary>
        /// <param name="oldShowEmptyIndexes">The previous value of the ShowEmptyIndexesProperty property.</param>
        /// <param name="newShowEmptyIndexes">The current value of the ShowEmptyIndexesProperty property.</param>
        protected virtual void OnShowEmptyIndexesChanged(bool oldShowEmptyIndexes, bool newShowEmptyIndexes)
        {
            // For other visual classes the cast yields null and the change is ignored. A later
            // empty visual reads the current value when it is created.
            EmptyHandleButtonVisual handle = this.HandleVisual as EmptyHandleButtonVisual;

            if (handle != null)
            {
                handle.DrawIndex = newShowEmptyIndexes;
            }
        }
        #endregion

        #region Handle Model Property
        /// <summary>
        /// DependencyProperty HandleModelProperty
        /// </summary>
        public static readonly DependencyProperty HandleModelProperty = DependencyProperty.Register("HandleModel",typeof(HandleViewModel),typeof(HandleElement), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnHandleModelChanged)));

        /// <summary>
        /// Gets or sets the value for HandleModel.
        /// </summary>
        public HandleViewModel HandleModel
        {
            get { return (HandleViewModel)GetValue(HandleModelProperty); }
            set { SetValue(HandleModelProperty, value); }
        }

        /// <summary>
        /// Static callback that hands both the old and the new model to the virtual instance
        /// override.
        /// </summary>
        private static void OnHandleModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HandleElement h = (HandleElement)d;

            HandleViewModel oldHandleModel = (HandleViewModel)e.OldValue;
            HandleViewModel newHandleModel = h.HandleModel;
            h.OnHandleModelChanged(oldHandleModel, newHandleModel);
        }

        /// <summary>
        /// Implements any behavior that the derived class wants to apply when the value of the HandleModelProperty is changed.
        /// </summary>
        /// <param name="oldHandleModel">The previous value of the HandleModelProperty property.</param>
        /// <param name="newHandleModel">The current value of the HandleModelProperty property.</param>
        protected virtual void OnHandleModelChanged(HandleViewModel oldHandleModel, HandleViewModel newHandleModel)
        {
            // Moves the PropertyChanged subscription from the old model to the new one, so a
            // replaced model can no longer trigger redraws of this element.
            if (oldHandleModel != null)
            {
                oldHandleModel.PropertyChanged -= HandleModel_PropertyChanged;
            }

            if (newHandleModel != null)
            {
                newHandleModel.PropertyChanged += HandleModel_PropertyChanged;
            }

            // The empty visual is the fallback when there is no model or the model has no handle.
            // A handle with an unlisted node name gets DefaultHandleButtonVisual instead. For
            // example, "rateMasterHandle" maps to MasterHandleButtonVisual, just as "masterHandle"
            // does.
            Type type = typeof(EmptyHandleButtonVisual);

            var handle = HandleModel?.Handle;

            if (handle != null)
            {
                switch (handle.VirtualXmlNodeName)
                {
                    case "handleReference":
                        type = typeof(EmptyHandleButtonVisual);
                        break;

                    case "fixtureHandle":
                    case "unfoldFixtureHandle":
                        type = typeof(FixtureHandleButtonVisual);
                        break;

                    case "importFixtureHandle":
                        type = typeof(ImportFixtureHandleButtonVisual);
                        break;

                    case "paletteHandle":
                        type = typeof(PaletteHandleButtonVisual);
                        break;

                    case "groupHandle":
                    case "importGroupHandle":
                    case "playbackGroupHandle":
                        type = typeof(GroupHandleButtonVisual);
                        break;

                    case "macroLibraryHandle":
                    case "macroHandle":
                        type = typeof(MacroHandleButtonVisual);
                        break;

                    case "cueHandle":
                        type = typeof(CueHandleButtonVisual);
                        break;

                    case "cueListHandle":
                        type = typeof(CueListHandleButtonVisual);
                        break;

                    case "chaseHandle":
                        type = typeof(ChaseHandleButtonVisual);
                        break;

                    case "workspaceHandle":
                        type = typeof(WorkspaceHandleButtonVisual);
                        break;

                    case "dropHandle":
                        type = typeof(DropHandleButtonVisual);
                        break;

                    case "pendingHandle":
                        type = typeof(PendingHandleButtonVisual);
                        break;

                    case "masterHandle":
                    case "rateMasterHandle":
                        type = typeof(MasterHandleButtonVisual);
                        break;

                    case "abMasterHandle":
                        type = typeof(AbMasterHandleButtonVisual);
                        break;

                    case "importPlaybackHandle":
                        type = typeof(ImportPlaybackHandleButtonVisual);
                        break;

                    case "importPaletteHandle":
                        type = typeof(ImportPaletteHandleButtonVisual);
                        break;

                    case "handleGroupPage":
                        type = typeof(HandlePageHeaderVisual);
                        break;
                    default:
                        type = typeof(DefaultHandleButtonVisual);
                        break;
                }
            }

            // A visual of the right class is kept and only its Info swapped; otherwise the old one
            // is removed from the visual tree first, because assigning HandleVisual disposes it.
            // For example, going from one cue handle to another keeps the same
            // CueHandleButtonVisual, while going to a palette handle replaces it.
            if ((HandleVisual == null) || (HandleVisual.GetType() != type))
            {
                if (HandleVisual != null)
                {
                    visualChildren.Remove(HandleVisual);
                }

                // Every type chosen above needs a public parameterless constructor and must derive
                // from HandleButtonVisual for this cast to succeed.
                HandleVisual = (HandleButtonVisual)Activator.CreateInstance(type);

                HandleVisual.Info = HandleModel;
                HandleVisual.FontSize = FontSize;
                // The new visual gets the current size here, because ArrangeOverride only sets it
                // on the next arrange pass.
                HandleVisual.RenderSize = this.RenderSize;

                // A newly created empty visual takes the current ShowEmptyIndexes, since
                // OnShowEmptyIndexesChanged only reaches a visual that exists when the value
                // changes.
                EmptyHandleButtonVisual emptyPanel = this.HandleVisual as EmptyHandleButtonVisual;

                if (emptyPanel != null)
                {
                    emptyPanel.DrawIndex = this.ShowEmptyIndexes;
                }

                visualChildren.Add(HandleVisual);
            }
            else
            {
                HandleVisual.Info = HandleModel;
            }

            // Redraws through the same path as model property changes, so both a new and a reused
            // visual render the new model.
            OnHandleModelPropertyChanged();
        }

        /// <summary>
        /// The model may raise PropertyChanged on any thread. Drawing runs on the dispatcher:
        /// directly when already there, otherwise queued.
        /// </summary>
        private void HandleModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(this.Dispatcher.CheckAccess())
            {
                OnHandleModelPropertyChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(OnHandleModelPropertyChanged));
            }
        }

        /// <summary>
        /// Implements any behavior that the derived class wants to apply to a PropertyChanged event of the HandleModel.
        /// </summary>
        protected virtual void OnHandleModelPropertyChanged()
        {
            // Nothing is drawn until a model has been set, since the visual is only created in
            // OnHandleModelChanged.
            if (HandleVisual != null)
            {
                HandleVisual.Render();
            }
        }
        #endregion            

        #region Arrange Override
        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"></see> derived class. 
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Takes the whole final area and passes it to the visual as its render size; the
            // visual is not redrawn here.
            if (HandleVisual != null)
            {
                HandleVisual.RenderSize = finalSize;
            }            

            return finalSize;   
        }
        #endregion        

        #region Handle Visual
        /// <summary>
        /// Replacing the visual disposes the previous one, and assigning the same instance does
        /// nothing. The setter does not touch visualChildren, so callers remove the old visual from
        /// it before assigning.
        /// </summary>
        private HandleButtonVisual HandleVisual
        {
            get { return handleButtonVisual; }
            set 
            {
                if (handleButtonVisual != value)
                {
                    if (handleButtonVisual != null)
                    {
                        handleButtonVisual.Dispose();
                    }

                    handleButtonVisual = value;
                }
            }
        }

        private HandleButtonVisual handleButtonVisual;
       
        #endregion Handle Visual        
    }
}
