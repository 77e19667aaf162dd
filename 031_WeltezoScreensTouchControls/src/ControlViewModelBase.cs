/*
 * Abstract base for the view model behind one touch-screen control tile: it turns the control info
 * and handle held by its base class into the text shown as Value and, for time styles, DualValue,
 * choosing the content by DisplayStyle and overlaying palette names, palette icons, shape legends
 * or an effect marker. OnControlUpdated is the central refresh: it picks the palette ids and shape
 * id for the current style, then calls UpdateDisplayValue, which formats through virtual hooks
 * that derived classes override. The palette, playback and pixel-map controllers are static and
 * shared by every instance through SetControllers, and Palettes must be set before any real
 * palette id is assigned. Icon and shape change events are posted to the dispatcher captured in
 * the constructor. Whenever the shown text changes and the static Allowed flag is on, the instance
 * is timestamped in the shared ControlUpdateTime table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Derived classes supply Level and the four fade and delay times, and override FormatLevel,
    /// FormatFadeTime and FormatDelayTime to produce real text. The defaults here yield an empty
    /// level and "-" for programmer times.
    /// </summary>
    public abstract class ControlViewModelBase : ControlViewModelGenericBase
    {
        /// <summary>
        /// Placeholder texts shared by the whole class. "-" stands for no value, a virtual control
        /// or a missing shape. FormatTime returns "[Off]" for follow timing and "[On]" for
        /// like-timing, and "[Off]" also marks a key-frame shape that is off or a shape that cannot
        /// be used here.
        /// </summary>
        public const string EmptyControlText = "-";
        public const string OffControlText = "[Off]";
        public const string OnControlText = "[On]";

        #region FIELDS

        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the dispatcher of the thread running the
        /// constructor. Every icon and shape refresh is posted through it, so those refreshes run
        /// on that thread.
        /// </summary>
        protected System.Windows.Threading.Dispatcher dispatcher;

        /// <summary>
        /// Static fields shared by all instances and assigned only through SetControllers. In this
        /// class only Palettes is read, in the two palette lookup methods.
        /// </summary>
        protected static PlaybackController Playbacks;
        protected static PaletteController Palettes;
        protected static PixelMapController PixelMapEffect;

        /// <summary>
        /// First palette slot: the palette behind the level, or behind the delay time in the time
        /// styles. Its name is prefixed to Value.
        /// </summary>
        private int activePalette;
        private string activePaletteName = string.Empty;
        private int activePaletteIconId;
        private WpfIconStateInfo activePaletteIconInfo;
        private ImageSource iconSource;

        /// <summary>
        /// Second palette slot, used only in the time styles for the fade-time palette. Its name is
        /// prefixed to DualValue.
        /// </summary>
        private int secondActivePalette;
        private string secondActivePaletteName = string.Empty;
        private int secondActivePaletteIconId;
        private WpfIconStateInfo secondActivePaletteIconInfo;
        private ImageSource secondIconSource;

        /// <summary>
        /// Display options. Each setter below reruns OnControlUpdated on change, so assigning any
        /// of them rebuilds the palette, shape and text state at once.
        /// </summary>
        private bool viewPaletteOption;
        private ControlDisplayStyles displayStyle = ControlDisplayStyles.Levels;
        private NumberStyleOptions numberStyle = NumberStyleOptions.Dynamic;
        private bool timeCodeDisplayMode = false;

        private ShapeController shapeController;
        private int shapeId;
        private ShapeStateInfo shapeInfo;

        /// <summary>
        /// Both times start at zero. Their setters rerun OnControlUpdated.
        /// </summary>
        private AttributeTime fadeTime = new AttributeTime(0f);
        private AttributeTime delayTime = new AttributeTime(0f);
        private bool delayTimeActive;

        /// <summary>
        /// All four start true. Their setters only raise change notifications, and nothing in this
        /// class reads them.
        /// </summary>
        private bool isGlobalFadeInTime = true;
        private bool isGlobalFadeOutTime = true;
        private bool isGlobalDelayInTime = true;
        private bool isGlobalDelayOutTime = true;

        private AttributeBankNames group;

        /// <summary>
        /// Starts at the "-" placeholder. The setter maps null back to it, so ShapesNames is never
        /// null.
        /// </summary>
        private string shapesNames = EmptyControlText;
        private bool effectAvailable;
        /// <summary>
        /// Protected backing field for Value. A derived class that writes it directly skips the
        /// highlight step and the change notification that the Value setter performs.
        /// </summary>
        protected string displayValue = string.Empty;
        private bool controlChanged;
        private bool dualMode;
        private string dualDisplayValue = string.Empty;
        private bool dualValue1Active;
        private bool dualValue2Active;
        private bool selected;
        private bool dualValue1Selected;
        private bool dualValue2Selected;
        private bool hideControl;
        private bool numericValue = true;
        private bool isTrackedValue;
        private bool virtualControl;

        #endregion FIELDS

        #region CONSTRUCTORS

        public ControlViewModelBase()
        {
            // Captures the constructing thread's dispatcher, so the object should be created on
            // the thread that owns the bound view.
            this.dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            
          }

        #endregion CONSTRUCTORS

        #region PROTECTED METHODS

        /// <summary>
        /// Maps the control's wheel index to an attribute bank for Group. OnControlUpdated calls it
        /// last, and only when control info is present.
        /// </summary>
        protected virtual void OnControlChanged()
        {
            if (this.control != null)
            {
                this.Group = AttributeGroup.WheelIndexToGroup(this.control.ControlInfo.Wheel);
            }
        }

        protected override void controlHandle_SelectedChanged(object sender, EventArgs e)
        {
            // A selection change on the handle is funnelled into the same recomputation used
            // elsewhere, so the two dual-selected flags stay in step.
            this.UpdateSelected();
        }

        /// <summary>
        /// Mirrors the handle's selection state, or false when there is no handle. Going through
        /// the Selected setter also recomputes DualValue1Selected and DualValue2Selected.
        /// </summary>
        protected override void UpdateSelected()
        {
            if (this.ControlHandle != null)
            {
                this.Selected = this.ControlHandle.Selected;
            }
            else
            {
                this.Selected = false;
            }
        }

        #endregion PROTECTED METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// Marks the tile as changed and stores Environment.TickCount, the milliseconds since
        /// system start as an int, under this instance in the static table. A later highlight
        /// overwrites the previous time for the same instance.
        /// </summary>
        public void HighlightControl()
        {
            this.ControlChanged = true;
        
            ControlUpdateTime[this] = Environment.TickCount;
        }


        /// <summary>
        /// Central refresh, run when control info changes and whenever a display option changes.
        /// With control info it chooses ActivePalette and SecondActivePalette for the style, sets
        /// ShapeId, clears EffectAvailable outside the Effects style, rebuilds the text and updates
        /// Group. Without control info it blanks the text and palettes. Example: in Levels style
        /// with the palette option on, a programmer level whose Source lacks the Programmer flag
        /// shows the palette of its PlaybackId. The same level with the Programmer flag shows no
        /// palette.
        /// </summary>
        protected override void OnControlUpdated()
        {
            base.OnControlUpdated();

            if (this.ControlInfo != null && this.ControlInfo.ControlInfo != null)
            {
                ControlValue controlValue = this.ControlInfo.ControlInfo.ProgrammerLevel;
                if (this.ViewPaletteOption)
                {
                    switch (this.DisplayStyle)
                    {
                        case ControlDisplayStyles.Levels:
                            // Only a value that does not come from the programmer gets a palette
                            // overlay. A programmer-sourced or missing level sets the slot to 0,
                            // which clears its name and icon.
                            if (controlValue != null && (controlValue.Source & ControlValueSource.Programmer) != ControlValueSource.Programmer)
                            {
                                this.ActivePalette = controlValue.PaletteIds.PlaybackId;
                            }
                            else
                            {
                                this.ActivePalette = 0;
                            }

                            this.SecondActivePalette = 0;
                            break;

                        // In the three time styles the delay palette feeds the first slot and the
                        // fade palette feeds the second. This matches UpdateDisplayValue, which
                        // puts the delay in Value and the fade in DualValue. A null delay or fade
                        // yields 0 for its slot.
                        case ControlDisplayStyles.InTimes:
                        case ControlDisplayStyles.OutTimes:
                        case ControlDisplayStyles.ProgrammerTimes:
                            if (this.ControlInfo.ControlInfo.Times != null)
                            {
                                this.ActivePalette = this.ControlInfo.ControlInfo.Times.Delay == null ? 0 : this.ControlInfo.ControlInfo.Times.Delay.PaletteIds.PlaybackId;
                                this.SecondActivePalette = this.ControlInfo.ControlInfo.Times.Fade == null ? 0 : this.ControlInfo.ControlInfo.Times.Fade.PaletteIds.PlaybackId;
                            }
                            else
                            {
                                this.ActivePalette = 0;
                                this.SecondActivePalette = 0;
                            }

                            break;

                        default:
                            this.ActivePalette = 0;
                            this.SecondActivePalette = 0;
                            break;
                    }
                }
                else
                {
                    this.ActivePalette = 0;
                    this.SecondActivePalette = 0;
                }

                // A shape id is kept only in the Shapes style. Zero clears ShapeInfo, which in
                // turn resets ShapesNames to "-".
                if (this.DisplayStyle == ControlDisplayStyles.Shapes && controlValue != null)
                {
                    this.ShapeId = controlValue.ShapeId;
                }
                else
                {
                    this.ShapeId = 0;
                }

                // EffectAvailable is never set true here. In the Effects style it keeps whatever
                // value was assigned from outside.
                if (this.DisplayStyle != ControlDisplayStyles.Effects)
                {
                    this.EffectAvailable = false;
                }

                // Palettes and shape are settled first, so the text built here already uses the
                // current palette names.
                this.UpdateDisplayValue();

                this.OnControlChanged();
            }
            else
            {
                // Without control info, the text, dual flags and palettes are cleared regardless
                // of DisplayStyle. ShapeId and Group keep their previous values.
                this.Value = string.Empty;
                this.DualValue = string.Empty;
                this.DualMode = false;
                this.DualValue1Active = false;
                this.DualValue2Active = false;
                this.ActivePalette = 0;
                this.SecondActivePalette = 0;
            }


        }

        /// <summary>
        /// Null arguments leave the existing controller in place, so callers can replace one
        /// controller without passing the others. The assignment affects every instance at once.
        /// </summary>
        public static void SetControllers(PlaybackController playbacks, PaletteController palettes, PixelMapController pixelMapEffect)
        {
            if (playbacks != null)
            {
                Playbacks = playbacks;
            }

            if (palettes != null)
            {
                Palettes = palettes;
            }

            if (pixelMapEffect != null)
            {
                PixelMapEffect = pixelMapEffect;
            }
        }

        /// <summary>
        /// Returns 0 when there is no control info, the same value used elsewhere in this class for
        /// none.
        /// </summary>
        public int Id
        {
            get
            {
                if (this.ControlInfo == null || this.ControlInfo.ControlInfo == null)
                {
                    return 0;
                }
                else
                {
                    return this.ControlInfo.ControlInfo.Id;
                }
            }
        }

        #region PALETTE OVERLAY PROPERTIES

        /// <summary>
        /// Static switch shared by all tiles, false by default. While it is false, text changes
        /// clear ControlChanged instead of highlighting and timestamping the tile.
        /// </summary>
        public static bool Allowed
        {
            get { return allowed; }
            set
            {
                if (ControlViewModelBase.allowed != value)
                {
                    ControlViewModelBase.allowed = value;
                }
            }
        }

        /// <summary>
        /// Acts only when the id actually changes, so reassigning the same id does not refresh the
        /// name. Both 0 and the current ProgrammerId mean no palette and clear the name and icon.
        /// Any other id is resolved through the shared Palettes controller.
        /// </summary>
        public int ActivePalette
        {
            get { return this.activePalette; }
            set
            {
                if (this.activePalette != value)
                {
                    this.activePalette = value;
                    if (this.activePalette != ProgrammerId && this.activePalette != 0)
                    {
                        this.UpdateToActivePalette();
                    }
                    else
                    {
                        this.ActivePaletteName = string.Empty;
                        this.ActivePaletteIconId = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the palette and fills the icon id and display name, clearing both when the
        /// handle or its info is missing. The icon id is set first, but a new icon's image only
        /// arrives later through the dispatcher, so the IconSource test still sees the previous
        /// image. OnIconUpdated runs this method again once the image is in place. An unnamed
        /// palette with user number 5 becomes "Palette 5".
        /// </summary>
        protected void UpdateToActivePalette()
        {
            PaletteHandle paletteHandle = Palettes.GetAssigedPaletteHandle(ActivePalette);
            if (paletteHandle != null)
            {
                PaletteStateInfo paletteInfo = paletteHandle.Info;
                if (paletteInfo != null)
                {
                    this.ActivePaletteIconId = paletteInfo.Icon;

                    if (this.IconSource == null)
                    {
                        this.ActivePaletteName = string.IsNullOrEmpty(paletteInfo.PaletteInfo.Name) ? string.Format("Palette {0}", paletteInfo.PaletteInfo.UserNumber) : paletteInfo.PaletteInfo.Name;
                    }
                    else
                    {
                        // While an icon image is shown, the name becomes a non-empty run of
                        // spaces. UpdateDisplayValue therefore still picks the "{0} [{1}]" form,
                        // but no text name appears next to the icon.
                        this.ActivePaletteName = "        ";
                    }
                }
                else
                {
                    this.ActivePaletteName = string.Empty;
                    this.ActivePaletteIconId = 0;
                }
            }
            else
            {
                this.ActivePaletteName = string.Empty;
                this.ActivePaletteIconId = 0;
            }
        }

        /// <summary>
        /// Raises no change notification. The name reaches the view only through Value after
        /// UpdateDisplayValue.
        /// </summary>
        public string ActivePaletteName
        {
            get { return this.activePaletteName; }
            set
            {
                this.activePaletteName = value;
            }
        }

        /// <summary>
        /// When null, icon ids are still stored, but no icon info is looked up, so IconSource stays
        /// null.
        /// </summary>
        public IconController IconController { get; set; }

        /// <summary>
        /// A positive id is looked up through IconController. The "as" cast leaves the info null
        /// when the result is not a WpfIconStateInfo, and that null also clears IconSource.
        /// </summary>
        protected int ActivePaletteIconId
        {
            get { return this.activePaletteIconId; }
            set
            {
                if (this.activePaletteIconId != value)
                {
                    this.activePaletteIconId = value;
                    if (this.activePaletteIconId > 0 && this.IconController != null)
                    {
                        this.ActivePaletteIconInfo = this.IconController.GetIconInfo(this.activePaletteIconId) as WpfIconStateInfo;
                    }
                    else
                    {
                        this.ActivePaletteIconInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the Updated subscription from the old icon info to the new one, so only the
        /// current icon can trigger refreshes. Clearing the info clears IconSource at once. A
        /// refresh is posted in every case so the image, name and text get rebuilt.
        /// </summary>
        protected WpfIconStateInfo ActivePaletteIconInfo
        {
            get { return this.activePaletteIconInfo; }
            set
            {
                if (this.activePaletteIconInfo != value)
                {
                    if (this.activePaletteIconInfo != null)
                    {
                        this.activePaletteIconInfo.Updated -= this.OnIconUpdated;
                    }

                    this.activePaletteIconInfo = value;

                    if (this.activePaletteIconInfo != null)
                    {
                        this.activePaletteIconInfo.Updated += this.OnIconUpdated;
                    }
                    else
                    {
                        this.IconSource = null;
                    }

                    this.dispatcher.BeginInvoke(new VoidHandler(this.OnIconUpdated));
                }
            }
        }

        /// <summary>
        /// Handler for the icon info's Updated event. It posts the refresh to the captured
        /// dispatcher instead of running it inline.
        /// </summary>
        private void OnIconUpdated(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new VoidHandler(this.OnIconUpdated));
        }

        /// <summary>
        /// Takes the image from the current icon data, or null. It then reruns
        /// UpdateToActivePalette, which switches between the text name and the blank placeholder,
        /// and finally rebuilds Value.
        /// </summary>
        protected virtual void OnIconUpdated()
        {
            if (this.ActivePaletteIconInfo != null && this.ActivePaletteIconInfo.IconData != null)
            {
                this.IconSource = this.activePaletteIconInfo.IconData.ImageSource;
            }
            else
            {
                this.IconSource = null;
            }

            this.UpdateToActivePalette();
            this.UpdateDisplayValue();
        }

        /// <summary>
        /// Bound by the view. It notifies only on an actual change.
        /// </summary>
        public ImageSource IconSource
        {
            get { return this.iconSource; }
            set
            {
                if (this.iconSource != value)
                {
                    this.iconSource = value;
                    
                    this.OnPropertyChanged("IconSource");
                }
            }
        }

        /// <summary>
        /// Same rules as ActivePalette, for the fade-time palette in the time styles: 0 and
        /// ProgrammerId clear the slot.
        /// </summary>
        public int SecondActivePalette
        {
            get { return this.secondActivePalette; }
            set
            {
                if (this.secondActivePalette != value)
                {
                    this.secondActivePalette = value;
                    if (this.secondActivePalette != ProgrammerId && this.secondActivePalette != 0)
                    {
                        this.UpdateToSecondActivePalette();
                    }
                    else
                    {
                        this.SecondActivePaletteName = string.Empty;
                        this.SecondActivePaletteIconId = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateToActivePalette for the second slot, with the same name fallback and
        /// blank placeholder while SecondIconSource is set.
        /// </summary>
        private void UpdateToSecondActivePalette()
        {
            PaletteHandle paletteHandle = Palettes.GetAssigedPaletteHandle(this.SecondActivePalette);
            if (paletteHandle != null)
            {
                PaletteStateInfo paletteInfo = paletteHandle.Info;
                if (paletteInfo != null)
                {
                    this.SecondActivePaletteIconId = paletteInfo.Icon;

                    if (this.SecondIconSource == null)
                    {
                        this.SecondActivePaletteName = string.IsNullOrEmpty(paletteInfo.PaletteInfo.Name) ? string.Format("Palette {0}", paletteInfo.PaletteInfo.UserNumber) : paletteInfo.PaletteInfo.Name;
                    }
                    else
                    {
                        this.SecondActivePaletteName = "        ";
                    }
                }
                else
                {
                    this.SecondActivePaletteName = string.Empty;
                    this.SecondActivePaletteIconId = 0;
                }
            }
            else
            {
                this.SecondActivePaletteName = string.Empty;
                this.SecondActivePaletteIconId = 0;
            }
        }

        public string SecondActivePaletteName
        {
            get { return this.secondActivePaletteName; }
            set
            {
                this.secondActivePaletteName = value;
            }
        }

        /// <summary>
        /// Same lookup rules as ActivePaletteIconId, for the second slot.
        /// </summary>
        protected int SecondActivePaletteIconId
        {
            get { return this.secondActivePaletteIconId; }
            set
            {
                if (this.secondActivePaletteIconId != value)
                {
                    this.secondActivePaletteIconId = value;
                    if (this.secondActivePaletteIconId > 0 && this.IconController != null)
                    {
                        this.SecondActivePaletteIconInfo = this.IconController.GetIconInfo(this.secondActivePaletteIconId) as WpfIconStateInfo;
                    }
                    else
                    {
                        this.SecondActivePaletteIconInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same subscription handover and posted refresh as ActivePaletteIconInfo, for the second
        /// slot.
        /// </summary>
        protected WpfIconStateInfo SecondActivePaletteIconInfo
        {
            get { return this.secondActivePaletteIconInfo; }
            set
            {
                if (this.secondActivePaletteIconInfo != value)
                {
                    if (this.secondActivePaletteIconInfo != null)
                    {
                        this.secondActivePaletteIconInfo.Updated -= this.OnSecondIconUpdated;
                    }

                    this.secondActivePaletteIconInfo = value;

                    if (this.secondActivePaletteIconInfo != null)
                    {
                        this.secondActivePaletteIconInfo.Updated += this.OnSecondIconUpdated;
                    }
                    else
                    {
                        this.SecondIconSource = null;
                    }

                    this.dispatcher.BeginInvoke(new VoidHandler(this.OnSecondIconUpdated));
                }
            }
        }

        private void OnSecondIconUpdated(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new VoidHandler(this.OnSecondIconUpdated));
        }

        /// <summary>
        /// Mirror of OnIconUpdated. It refreshes SecondIconSource and the second name, then
        /// rebuilds the text.
        /// </summary>
        protected virtual void OnSecondIconUpdated()
        {
            if (this.SecondActivePaletteIconInfo != null && this.SecondActivePaletteIconInfo.IconData != null)
            {
                this.SecondIconSource = this.secondActivePaletteIconInfo.IconData.ImageSource;
            }
            else
            {
                this.SecondIconSource = null;
            }

            this.UpdateToSecondActivePalette();
            this.UpdateDisplayValue();
        }

        public ImageSource SecondIconSource
        {
            get { return this.secondIconSource; }
            set
            {
                if (this.secondIconSource != value)
                {
                    this.secondIconSource = value;
                    
                    this.OnPropertyChanged("SecondIconSource");
                }
            }
        }

        #endregion PALETTE OVERLAY PROPERTIES

        /// <summary>
        /// Reruns the full refresh before notifying, so bound text and palette state match the new
        /// style by the time the view reacts.
        /// </summary>
        public ControlDisplayStyles DisplayStyle
        {
            get { return this.displayStyle; }
            set
            {
                if (this.displayStyle != value)
                {
                    this.displayStyle = value;

                    this.OnControlUpdated();
                    this.OnPropertyChanged("DisplayStyle");
                }
            }
        }

        public bool ViewPaletteOption
        {
            get { return this.viewPaletteOption; }
            set
            {
                if (this.viewPaletteOption != value)
                {
                    this.viewPaletteOption = value;
                    this.OnControlUpdated();
                    this.OnPropertyChanged("ViewPaletteOption");
                }
            }
        }

        /// <summary>
        /// Reruns the refresh on change but raises no notification for itself. This class does not
        /// read the value.
        /// </summary>
        public NumberStyleOptions NumberStyle
        {
            get { return this.numberStyle; }
            set
            {
                if (this.numberStyle != value)
                {
                    this.numberStyle = value;

                    this.OnControlUpdated();
                }
            }
        }

        /// <summary>
        /// FormatTime passes the negation of this flag as the first argument of
        /// AcwTimeSpan.ToString. A change reruns the refresh so the times are reformatted.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            get { return this.timeCodeDisplayMode; }
            set
            {
                if (this.timeCodeDisplayMode != value)
                {
                    this.timeCodeDisplayMode = value;
                    this.OnControlUpdated();
                    this.OnPropertyChanged("TimeCodeDisplayMode");
                }
            }
        }


        #region SHAPE PROPERTIES

        /// <summary>
        /// Changing the controller resolves ShapeInfo again for the current ShapeId.
        /// </summary>
        protected internal ShapeController ShapeController
        {
            get { return this.shapeController; }
            set
            {
                if (value != this.shapeController)
                {
                    this.shapeController = value;

                    this.UpdateShapeInfo();
                }
            }
        }

        /// <summary>
        /// Only OnControlUpdated sets this, and only in the Shapes style. Any change resolves
        /// ShapeInfo again.
        /// </summary>
        protected int ShapeId
        {
            get { return this.shapeId; }
            set
            {
                if (value != this.shapeId)
                {
                    this.shapeId = value;

                    this.UpdateShapeInfo();
                }
            }
        }

        /// <summary>
        /// Needs both a controller and a non-zero id. Otherwise ShapeInfo becomes null, which ends
        /// in ShapesNames "-".
        /// </summary>
        private void UpdateShapeInfo()
        {
            if (this.ShapeController != null && this.ShapeId != 0)
            {
                this.ShapeInfo = this.ShapeController.GetShapeInfo(this.ShapeId);
            }
            else
            {
                this.ShapeInfo = null;
            }
        }

        /// <summary>
        /// Unsubscribes from the old shape info before replacing it. It then posts a refresh even
        /// when the new value is null, so the legend is always recomputed, and subscribes to the
        /// new info last.
        /// </summary>
        protected ShapeStateInfo ShapeInfo
        {
            get { return this.shapeInfo; }
            set
            {
                if (value != this.shapeInfo)
                {
                    if (this.shapeInfo != null)
                    {
                        this.shapeInfo.Updated -= this.shapeInfo_Updated;
                    }

                    this.shapeInfo = value;

                    this.shapeInfo_Updated(this, EventArgs.Empty);

                    if (this.shapeInfo != null)
                    {
                        this.shapeInfo.Updated += this.shapeInfo_Updated;
                    }
                }
            }
        }

        /// <summary>
        /// Used both as the Updated handler and directly by the ShapeInfo setter. The legend work
        /// always runs later on the dispatcher.
        /// </summary>
        private void shapeInfo_Updated(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new VoidHandler(this.OnShapeInfoUpdated));
        }

        /// <summary>
        /// Chooses the legend text. A key-frame shape shows "[Off]" when it is off and "Key Frame"
        /// otherwise. For a regular shape, when a control handle exists and the shape lacks the
        /// PixelVolumesSupportFixtureFunctions property, it shows "[Off]". Otherwise it shows the
        /// shape's legend or its default. Every other case sets null, which the ShapesNames setter
        /// turns into "-".
        /// </summary>
        protected void OnShapeInfoUpdated()
        {
            if (this.shapeInfo != null)
            {
                if (this.shapeInfo.EffectEditorShapeInformation is KeyFrameShapeInfo)
                {
                    this.ShapesNames = this.shapeInfo.EffectEditorShapeInformation.IsOff ? OffControlText : "Key Frame";
                }
                else if (this.shapeInfo.ShapeInfo != null)
                {
                    ShapeInfo shapeInf = null;

                    if (this.shapeInfo.ShapeInfo != null && this.shapeInfo.ShapeInfo.ShapeInformation != null)
                    {
                        shapeInf = (ShapeInfo)shapeInfo.ShapeInfo.ShapeInformation;
                    }

                    // With no control handle the property check is skipped and the legend is
                    // shown.
                    if (ControlHandle != null && shapeInf != null && !shapeInf.TaggedProperties.HasFlag(AcwShapeTaggedProperty.PixelVolumesSupportFixtureFunctions))
                    {
                        this.ShapesNames = OffControlText;
                    }
                    else
                    {
                        this.ShapesNames = this.shapeInfo.GetLegendOrDefault();
                    }
                }
                else
                {
                    this.ShapesNames = null;
                }
            }
            else
            {
                this.ShapesNames = null;
            }
        }

        #endregion SHAPE PROPERTIES

        /// <summary>
        /// Decides which half of a dual time display is active. A change notifies, then recomputes
        /// the active flags.
        /// </summary>
        public bool DelayTimeActive
        {
            get { return this.delayTimeActive; }
            set
            {
                if (this.delayTimeActive != value)
                {
                    this.delayTimeActive = value;
                    this.OnPropertyChanged("DelayTimeActive");
                    this.UpdateDualActiveFlags();
                }
            }
        }

        /// <summary>
        /// In the three time styles exactly one half is active: DelayTimeActive true activates the
        /// delay half (Value1), false activates the fade half (Value2). All other styles activate
        /// only Value1.
        /// </summary>
        private void UpdateDualActiveFlags()
        {
            switch (this.DisplayStyle)
            {
                case ControlDisplayStyles.InTimes:
                case ControlDisplayStyles.OutTimes:
                case ControlDisplayStyles.ProgrammerTimes:

                    this.DualValue1Active = this.DelayTimeActive;
                    this.DualValue2Active = !this.DelayTimeActive;
                    break;

                default:
                    this.DualValue1Active = true;

                    this.DualValue2Active = false;
                    break;
            }
            
        }

        /// <summary>
        /// Set from the control's wheel in OnControlChanged. It raises no change notification.
        /// </summary>
        public AttributeBankNames Group
        {
            get { return this.group; }
            set
            {
                this.group = value;
            }
        }

        /// <summary>
        /// Assigning a different AttributeTime reruns the refresh before notifying.
        /// </summary>
        public AttributeTime FadeTime
        {
            get { return this.fadeTime; }
            set
            {
                if (this.fadeTime != value)
                {
                    this.fadeTime = value;

                    this.OnControlUpdated();
                    this.OnPropertyChanged("FadeTime");
                }
            }
        }

        /// <summary>
        /// Supplied by derived classes. InTimes shows FadeIn and OutTimes shows FadeOut in
        /// DualValue.
        /// </summary>
        public abstract AcwTimeSpan FadeIn { get; }

        public abstract AcwTimeSpan FadeOut { get; }

        public AttributeTime DelayTime
        {
            get { return this.delayTime; }
            set
            {
                if (this.delayTime != value)
                {
                    this.delayTime = value;

                    this.OnControlUpdated();
                    this.OnPropertyChanged("DelayTime");
                }
            }
        }

        /// <summary>
        /// Supplied by derived classes. InTimes shows DelayIn and OutTimes shows DelayOut in Value.
        /// </summary>
        public abstract AcwTimeSpan DelayIn { get; }

        public abstract AcwTimeSpan DelayOut { get; }

        public bool IsGlobalFadeInTime
        {
            get { return this.isGlobalFadeInTime; }
            set
            {
                if (this.isGlobalFadeInTime != value)
                {
                    this.isGlobalFadeInTime = value;
                    this.OnPropertyChanged("IsGlobalFadeInTime");
                }
            }
        }

        public bool IsGlobalFadeOutTime
        {
            get { return this.isGlobalFadeOutTime; }
            set
            {
                if (this.isGlobalFadeOutTime != value)
                {
                    this.isGlobalFadeOutTime = value;
                    this.OnPropertyChanged("IsGlobalFadeOutTime");
                }
            }
        }

        public bool IsGlobalDelayInTime
        {
            get { return this.isGlobalDelayInTime; }
            set
            {
                if (this.isGlobalDelayInTime != value)
                {
                    this.isGlobalDelayInTime = value;
                    this.OnPropertyChanged("IsGlobalDelayInTime");
                }
            }
        }

        public bool IsGlobalDelayOutTime
        {
            get { return this.isGlobalDelayOutTime; }
            set
            {
                if (this.isGlobalDelayOutTime != value)
                {
                    this.isGlobalDelayOutTime = value;
                    this.OnPropertyChanged("IsGlobalDelayOutTime");
                }
            }
        }

        /// <summary>
        /// Supplied by derived classes. This class does not read it.
        /// </summary>
        public abstract float Level { get; }

        /// <summary>
        /// Null is stored as "-". Because the comparison uses the incoming value, assigning null
        /// while "-" is already stored still counts as a change. Every change rebuilds the text,
        /// which in the Shapes style copies the name into Value.
        /// </summary>
        public string ShapesNames
        {
            get { return this.shapesNames; }
            set
            {
                if (this.shapesNames != value)
                {
                    this.shapesNames = value;
                    if (this.shapesNames == null)
                    {
                        this.shapesNames = ControlViewModelBase.EmptyControlText;
                    }

                    this.UpdateDisplayValue();
                    this.OnPropertyChanged("ShapesNames");
                }
            }
        }

        /// <summary>
        /// Only notifies. The "Effect" text appears at the next UpdateDisplayValue, and
        /// OnControlUpdated resets the flag outside the Effects style.
        /// </summary>
        public bool EffectAvailable
        {
            get { return this.effectAvailable; }
            set
            {
                if (this.effectAvailable != value)
                {
                    this.effectAvailable = value;
                    
                    this.OnPropertyChanged("EffectAvailable");
                }
            }
        }

        /// <summary>
        /// Always false in this class, and the setter ignores assignments. Derived classes can
        /// override both.
        /// </summary>
        public virtual bool InProgrammer
        {
            get { return false; }
            set
            {
            }
        }

        /// <summary>
        /// Looks up the function selected by the programmer-level value and returns its display
        /// format, or an empty string when the id is not in Functions. It needs ControlInfo, its
        /// inner info and its ProgrammerLevel to be present.
        /// </summary>
        public virtual string SelectedFunctionDisplayFormat
        {
            get
            {
                if (this.ControlInfo.Functions.TryGetValue(this.ControlInfo.ControlInfo.ProgrammerLevel.FunctionId, out var functionInfo))
                {
                    return functionInfo.DisplayFormat;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Set true by HighlightControl. Text changes clear it while Allowed is off.
        /// </summary>
        public bool ControlChanged
        {
            get { return this.controlChanged; }
            set
            {
                if (this.controlChanged != value)
                {
                    this.controlChanged = value;
                    this.OnPropertyChanged("ControlChanged");
                }
            }
        }

        /// <summary>
        /// Acts only when the text differs. With Allowed on, a change highlights the tile and
        /// timestamps it in ControlUpdateTime. With Allowed off, it clears ControlChanged. Either
        /// way it notifies.
        /// </summary>
        public string Value
        {
            get { return this.displayValue; }
            set
            {
                if (this.displayValue != value)
                {
                    this.displayValue = value;

                    if (ControlViewModelBase.Allowed)
                    {
                        this.HighlightControl();
                    }
                    else
                    {
                        this.ControlChanged = false;
                    }

                    this.OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Second line of a dual display. It follows the same highlight rules as Value.
        /// </summary>
        public string DualValue
        {
            get { return this.dualDisplayValue; }
            protected set
            {
                if (this.dualDisplayValue != value)
                {
                    this.dualDisplayValue = value;

                    if (ControlViewModelBase.Allowed)
                    {
                        this.HighlightControl();
                    }
                    else
                    {
                        this.ControlChanged = false;
                    }

                    this.OnPropertyChanged("DualValue");
                }
            }
        }

        public bool DualMode
        {
            get { return this.dualMode; }
            protected set
            {
                if (this.dualMode != value)
                {
                    this.dualMode = value;
                    this.OnPropertyChanged("DualMode");
                }
            }
        }

        /// <summary>
        /// Any change also recomputes DualValue1Selected as active and selected.
        /// </summary>
        public bool DualValue1Active
        {
            get { return this.dualValue1Active; }
            protected set
            {
                if (this.dualValue1Active != value)
                {
                    this.dualValue1Active = value;
                    this.OnPropertyChanged("DualValue1Active");
                    this.DualValue1Selected = this.DualValue1Active && this.Selected;
                }
            }
        }

        /// <summary>
        /// Any change also recomputes DualValue2Selected as active and selected.
        /// </summary>
        public bool DualValue2Active
        {
            get { return this.dualValue2Active; }
            set
            {
                if (this.dualValue2Active != value)
                {
                    this.dualValue2Active = value;
                    this.OnPropertyChanged("DualValue2Active");
                    this.DualValue2Selected = this.DualValue2Active && this.Selected;
                }
            }
        }

        /// <summary>
        /// Both dual-selected flags follow from this one. Example: Selected true with only Value1
        /// active gives DualValue1Selected true and DualValue2Selected false.
        /// </summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    this.OnPropertyChanged("Selected");
                    this.DualValue1Selected = this.DualValue1Active && this.selected;
                    this.DualValue2Selected = this.DualValue2Active && this.selected;
                }
            }
        }

        public bool DualValue1Selected
        {
            get { return this.dualValue1Selected; }
            protected set
            {
                if (this.dualValue1Selected != value)
                {
                    this.dualValue1Selected = value;
                    this.OnPropertyChanged("DualValue1Selected");
                }
            }
        }

        public bool DualValue2Selected
        {
            get { return this.dualValue2Selected; }
            protected set
            {
                if (this.dualValue2Selected != value)
                {
                    this.dualValue2Selected = value;
                    this.OnPropertyChanged("DualValue2Selected");
                }
            }
        }

        /// <summary>
        /// Set only by derived classes.
        /// </summary>
        public bool HideControl
        {
            get { return this.hideControl; }
            protected set
            {
                if (this.hideControl != value)
                {
                    this.hideControl = value;
                    this.OnPropertyChanged("HideControl");
                }
            }
        }

        /// <summary>
        /// Builds the text for the current style. When the palette option is on and a slot has a
        /// name, the text takes the form "name [value]". For example, "Palette 5" with a level of
        /// "50" gives "Palette 5 [50]". Unsupported styles go to an overridable hook, and the
        /// active flags are recomputed after every style.
        /// </summary>
        public virtual void UpdateDisplayValue()
        {
            switch (this.DisplayStyle)
            {
                case ControlDisplayStyles.Levels:
                    if (this.ViewPaletteOption)
                    {
                        if (!string.IsNullOrEmpty(this.ActivePaletteName))
                        {
                            this.Value = string.Format("{0} [{1}]", this.ActivePaletteName, this.FormatLevel());
                        }
                        else
                        {
                            this.Value = this.FormatLevel();
                        }
                    }
                    else
                    {
                        // A virtual control shows "-" only when the palette option is off. The
                        // palette branch above formats the level regardless.
                        this.Value = this.Virtual ? EmptyControlText : this.FormatLevel();
                    }

                    break;

                // Delay-in goes in Value and fade-in in DualValue, both through FormatTime.
                // IsNumericValue therefore ends up reflecting the fade time, which is formatted
                // second.
                case ControlDisplayStyles.InTimes:
                    if (this.ViewPaletteOption)
                    {
                        if (!string.IsNullOrEmpty(this.ActivePaletteName))
                        {
                            this.Value = string.Format("{0} [{1}]", this.ActivePaletteName, this.FormatTime(this.DelayIn));
                        }
                        else
                        {
                            this.Value = this.FormatTime(this.DelayIn);
                        }

                        if (!string.IsNullOrEmpty(this.SecondActivePaletteName))
                        {
                            this.DualValue = string.Format("{0} [{1}]", this.SecondActivePaletteName, this.FormatTime(this.FadeIn));
                        }
                        else
                        {
                            this.DualValue = this.FormatTime(this.FadeIn);
                        }
                    }
                    else
                    {
                        this.Value = this.Virtual ? EmptyControlText : this.FormatTime(this.DelayIn);
                        this.DualValue = this.Virtual ? EmptyControlText : this.FormatTime(this.FadeIn);
                    }

                    this.DualMode = true;

                    break;

                // Same layout as InTimes, using the out times.
                case ControlDisplayStyles.OutTimes:
                    if (this.ViewPaletteOption)
                    {
                        if (!string.IsNullOrEmpty(this.ActivePaletteName))
                        {
                            this.Value = string.Format("{0} [{1}]", this.ActivePaletteName, this.FormatTime(this.DelayOut));
                        }
                        else
                        {
                            this.Value = this.FormatTime(this.DelayOut);
                        }

                        if (!string.IsNullOrEmpty(this.SecondActivePaletteName))
                        {
                            this.DualValue = string.Format("{0} [{1}]", this.SecondActivePaletteName, this.FormatTime(this.FadeOut));
                        }
                        else
                        {
                            this.DualValue = this.FormatTime(this.FadeOut);
                        }
                    }
                    else
                    {
                        this.Value = this.Virtual ? EmptyControlText : this.FormatTime(this.DelayOut);
                        this.DualValue = this.Virtual ? EmptyControlText : this.FormatTime(this.FadeOut);
                    }

                    this.DualMode = true;
                    break;

                // Shows the shape legend kept by OnShapeInfoUpdated, in single-line mode.
                case ControlDisplayStyles.Shapes:
                    this.Value = this.ShapesNames;

                    this.DualValue = string.Empty;
                    this.DualMode = false;
                    break;

                // Shows "Effect" or "-" depending on EffectAvailable, in single-line mode.
                case ControlDisplayStyles.Effects:
                    this.Value = this.EffectAvailable ? "Effect" : EmptyControlText;

                    this.DualValue = string.Empty;
                    this.DualMode = false;
                    break;

                // Uses the overridable FormatDelayTime and FormatFadeTime instead of FormatTime,
                // and does not consult Virtual.
                case ControlDisplayStyles.ProgrammerTimes:
                    if (this.ViewPaletteOption)
                    {
                        if (!string.IsNullOrEmpty(this.ActivePaletteName))
                        {
                            this.Value = string.Format("{0} [{1}]", this.ActivePaletteName, this.FormatDelayTime());
                        }
                        else
                        {
                            this.Value = this.FormatDelayTime();
                        }

                        if (!string.IsNullOrEmpty(this.SecondActivePaletteName))
                        {
                            this.DualValue = string.Format("{0} [{1}]", this.SecondActivePaletteName, this.FormatFadeTime());
                        }
                        else
                        {
                            this.DualValue = this.FormatFadeTime();
                        }
                    }
                    else
                    {
                        this.Value = this.FormatDelayTime();
                        this.DualValue = this.FormatFadeTime();
                    }

                    this.DualMode = true;
                    break;

                default:
                    // Any style not listed above goes to this hook, which throws unless
                    // overridden.
                    this.UpdateDisplayValueForUnsupportedDisplaySyle();
                    break;
            }

            this.UpdateDualActiveFlags();
        }

        /// <summary>
        /// Derived classes that add display styles override this to fill Value themselves.
        /// </summary>
        protected virtual void UpdateDisplayValueForUnsupportedDisplaySyle()
        {
            throw new ObvolinExpertPanelException("Control Display Style is not supported");
        }

        /// <summary>
        /// Set by FormatTime: false for follow, like-timing and other non-time values, true for a
        /// real time.
        /// </summary>
        public bool IsNumericValue
        {
            get { return this.numericValue; }
            set
            {
                if (this.numericValue != value)
                {
                    this.numericValue = value;
                    this.OnPropertyChanged("IsNumericValue");
                }
            }
        }

        /// <summary>
        /// Only notifies. This class never sets it.
        /// </summary>
        public bool IsTrackedValue
        {
            get { return this.isTrackedValue; }
            set
            {
                if (this.isTrackedValue != value)
                {
                    this.isTrackedValue = value;
                    this.OnPropertyChanged("IsTrackedValue");
                }
            }
        }

        /// <summary>
        /// Defaults for the formatting hooks: an empty level, and "-" for both programmer times.
        /// </summary>
        protected virtual string FormatLevel()
        {
            return string.Empty;
        }

        protected virtual string FormatFadeTime()
        {
            return EmptyControlText;
        }

        protected virtual string FormatDelayTime()
        {
            return EmptyControlText;
        }

        /// <summary>
        /// A time of type ObvolinTime is rendered through AcwTimeSpan.ToString and marked numeric.
        /// Any other type is marked non-numeric and mapped to text: follow becomes "[Off]",
        /// like-timing becomes "[On]", and everything else becomes "-".
        /// </summary>
        private string FormatTime(AcwTimeSpan time)
        {
            if (time.TimeType != AcwTimeUsage.ObvolinTime)
            {
                this.IsNumericValue = false;

                switch (time.TimeType)
                {
                    case AcwTimeUsage.ObvolinTimeFollow:
                        return OffControlText;

                    case AcwTimeUsage.ObvolinTimeLikeTiming:
                        return OnControlText;

                    default:
                        return EmptyControlText;
                }
            }
            else
            {
                this.IsNumericValue = true;
                return time.ToString(!this.TimeCodeDisplayMode, string.Empty);
            }
        }

        #region PROGRAMMER

        /// <summary>
        /// Public, static and writable. The palette setters treat an id equal to its current value
        /// the same as 0, meaning no palette.
        /// </summary>
        public static int ProgrammerId = 288;

        #endregion PROGRAMMER

        #region VIRTUAL

        /// <summary>
        /// Raises no notification and triggers no refresh. A change shows up at the next
        /// UpdateDisplayValue.
        /// </summary>
        public bool Virtual
        {
            get { return this.virtualControl; }
            set
            {
                this.virtualControl = value;
            }
        }

        #endregion VIRTUAL

        /// <summary>
        /// Clears ShapeInfo first so its Updated subscription is removed, which also posts one last
        /// legend refresh. It then drops the controller, info and handle before the base class
        /// disposes.
        /// </summary>
        protected override void OnDispose()
        {
            this.ShapeInfo = null;
            this.ShapeController = null;
            this.ControlInfo = null;
            this.ControlHandle = null;

            base.OnDispose();
        }

        #endregion PRIVATE METHODS

        #region STATIC PROPERTIES

        /// <summary>
        /// Static table shared by all tiles, mapping each highlighted instance to the tick count of
        /// its latest highlight. Only HighlightControl writes to it in this class.
        /// </summary>
        public static Dictionary<ControlViewModelBase, int> ControlUpdateTime = new Dictionary<ControlViewModelBase, int>();
        /// <summary>
        /// Backing field for Allowed. It starts false, so no tile is highlighted until Allowed is
        /// switched on.
        /// </summary>
        private static bool allowed = false;

        #endregion STATIC PROPERTIES
    }
}
