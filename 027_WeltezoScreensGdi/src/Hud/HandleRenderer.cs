/*
 * Draws one handle's tile with GDI+. The tile has a vertical gradient background coloured by the
 * handle's state, an optional icon, a user-number strip along the bottom and a centred legend, and
 * it is dimmed when the handle is disabled. The public constructor reads font names, minimum sizes
 * and colours from the application settings, then UpdateStateInfo copies the handle's description
 * and enabled flag and recolours the gradient. SetClientRectangle must run before drawing shows
 * anything sized to the tile: it splits the area for double-info mode, rebuilds the brush,
 * rescales the fonts and lays out the legend, number and icon rectangles. DrawControl and
 * SelectedStateChanged hold disposeLock and return early after Dispose, while backBrushLock guards
 * every replacement or use of the gradient brush.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Diagnostics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.Utilities;
using System.Configuration;
using System.Collections.Generic;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Gdi.Hud
{
    public class HandleRenderer : IDisposable, IGdiHandleRenderer, IHandleRenderer
    {
        #region Constants
        protected const string BigFontDefaultName = "Gill Sans MT";
        protected const float BigFontDefaultSize = 7.5f;
        #endregion

        #region Fields
        protected string bigFontName;
        protected float bigFontMinSize;
        protected Font bigFont;
        /// <summary>
        /// Starts at 1 and is replaced by the line spacing of each font assigned through BigFont.
        /// </summary>
        protected float bigFontHeight = 1f;
        #endregion

        #region Constants
        protected const string SmallFontDefaultName = "Gill Sans MT";
        protected const float SmallFontDefaultSize = 7f;
        #endregion

        #region Fields
        protected float smallFontMinSize;
        protected string smallFontName;
        protected Font smallFont;
        protected Handle handle;
        /// <summary>
        /// These stay Empty under the protected constructor; only the public constructor fills them
        /// from configuration.
        /// </summary>
        protected Color normalBackgroundColor = Color.Empty;
        protected Color selectedBackgroundColour = Color.Empty;
        protected Color activeBackgroundColour = Color.Empty;
        protected Color highlightBackgroundColour = Color.Empty;
        protected Color foregroundColour = Color.Empty;

        private Image backgroundImage;
        private RectangleF backgroundImageRectangle;

        /// <summary>
        /// Laid out by SetLegendRectangle; a zero height, as before any layout, makes DrawLegend
        /// skip the text.
        /// </summary>
        protected RectangleF legendRectangle;
        protected StringFormat legendFormat;

        protected RectangleF userNumberRectangle;
        protected float userNumberHeight;
        protected StringFormat userNumberFormat;
        /// <summary>
        /// Set only by SetUserNumberRectangle: true when the area is taller than 1.8 user-number
        /// heights.
        /// </summary>
        protected bool drawUserNumber;

        
        /// <summary>
        /// Pairs with the 0.86 offset in SetLevelBarRectangle, so the bar fills the right-most 14%
        /// of the tile's width.
        /// </summary>
        protected const float levelBarWidth = 0.14f;
        protected RectangleF levelBarRectangle;
        /// <summary>
        /// The public constructor replaces this with a brush in the configured foreground colour.
        /// </summary>
        protected SolidBrush foregroundBrush = new SolidBrush(Color.White);
        protected Brush levelBarBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// Black at alpha 180 of 255, painted over the whole tile by DrawEnabled when Enabled is
        /// false, so disabled handles look darkened.
        /// </summary>
        protected Brush enabledBrush = new SolidBrush(Color.FromArgb(180, Color.Black));

        protected ColorBlend backBlend = new ColorBlend();
        protected LinearGradientBrush backBrush;
        /// <summary>
        /// SetBackgroundBrush replaces backBrush and SelectedStateChanged recolours it, possibly
        /// while DrawBackground is filling with it. Every one of these steps takes this lock.
        /// </summary>
        protected object backBrushLock = new object();

        protected bool doubleInfoMode;

        /// <summary>
        /// Static, so it is shared by every renderer and keyed by setting name. The first lookup of
        /// an id fixes its colour for the process, including the defaults that the first caller
        /// passed.
        /// </summary>
        protected static Dictionary<string, Color> colourConfigCache = new Dictionary<string, Color>();
        protected static object colourCacheLock = new object();

        #endregion

        protected delegate void SetImageHandler(Image source);

        #region Properties
        protected Font BigFont
        {
            get { return bigFont; }
            set
            {
                bigFont = value;
                BigFontChanged();
            }
        }
        /// <summary>
        /// Caches the new font's line spacing whenever BigFont is assigned; subclasses may override
        /// to react to font changes.
        /// </summary>
        protected virtual void BigFontChanged()
        {
            bigFontHeight = BigFont.GetHeight();
        }

        protected Font SmallFont
        {
            get { return smallFont; }
            set
            {
                smallFont = value;
                SmallFontChanged();
            }
        }

        /// <summary>
        /// UserNumberFont is SmallFont, so each small-font change resizes userNumberHeight, which
        /// drives the double-info test and the legend and number layout.
        /// </summary>
        protected virtual void SmallFontChanged()
        {
            userNumberHeight = UserNumberFont.GetHeight();
        }

        /// <summary>
        /// Highlighted wins first. A preview selection then overrides the real state: Selected
        /// gives the selected colour and DeSelected gives the normal colour even when the handle is
        /// selected. After that come Selected, then Active, then normal. With no handle, the colour
        /// comes from the "EmptyHandleBackgroundColour" setting, which defaults to opaque black.
        /// </summary>
        protected virtual Color BackgroundColour
        {
            get
            {
                Handle handle = this.BoundHandle;
                if (handle != null)
                {
                    if (handle.Highlighted)
                        return highlightBackgroundColour;
                    else if (handle.PreviewSelected == PreviewState.Selected)
                        return selectedBackgroundColour;
                    else
                    if (handle.PreviewSelected == PreviewState.DeSelected)
                        return normalBackgroundColor;
                    else if (handle.Selected)
                        return selectedBackgroundColour;
                    else if (handle.Active)
                        return activeBackgroundColour;
                    else return normalBackgroundColor;
                }

                return GetColorFromConfig("EmptyHandleBackgroundColour", 0, 0, 0);
            }

        }
        public virtual Handle BoundHandle { get { return handle; } }
        public AcwHandleLocation BoundLocation { get; }
        public IEnumerable<Handle> AllHandles { get { return BoundHandle.ToEnumerable(); } }

        protected Image BackgroundImage
        {
            get { return backgroundImage; }
            private set { backgroundImage = value; }
        }

        /// <summary>
        /// Any value of the "UseBackgroundIcons" setting enables icons, since only its absence is
        /// tested. Without the setting, the current image is left unchanged.
        /// </summary>
        protected void SetBackgroundImage(Image source)
        {
            if (ConfigurationManager.AppSettings["UseBackgroundIcons"] != null)
                SetBackground(source, false);
        }

        /// <summary>
        /// Copies the source into a new bitmap that takes its resolution from the parent control's
        /// Graphics, so later draws do not depend on the caller's image. A null source clears the
        /// icon.
        /// </summary>
        protected void SetBackground(Image source, bool stretch)
        {
            if (source != null)
            {
                Bitmap bg = null;
                if (stretch)
                {
                    // When the tile has no area yet, bg stays null, so a stretched call clears the
                    // image.
                    if (FullRectangle.Width > 0 && FullRectangle.Height > 0)
                    {
                        bg = new Bitmap((int)FullRectangle.Width, (int)FullRectangle.Height, GetGraphicsObject());
                        Graphics g = Graphics.FromImage(bg);
                        ImageAttributes imgAttrib = new ImageAttributes();
                        // Only the 64 by 64 pixel top-left region of the source is scaled to the
                        // tile. For example, a 120 by 60 tile scales it by 1.875 across and 0.9375
                        // down.
                        g.DrawImage(source,
                            new Rectangle(0, 0, (int)FullRectangle.Width, (int)FullRectangle.Height),
                            new Rectangle(0, 0, 64, 64),
                            GraphicsUnit.Pixel);
                    }
                }
                else
                {
                    // Unstretched, the copy keeps the source's own pixel size.
                    bg = new Bitmap(source.Width, source.Height, GetGraphicsObject());
                    Graphics g = Graphics.FromImage(bg);
                    g.DrawImage(source, 0, 0, source.Width, source.Height);
                }
                this.BackgroundImage = bg;
            }
            else
            {
                this.BackgroundImage = null;
            }
        }

        

        protected RectangleF BackgroundImageRectangle
        {
            get { return backgroundImageRectangle; }
            set { backgroundImageRectangle = value; }
        }

        protected Font LegendFont
        {
            get { return BigFont; }
        }

        protected Font UserNumberFont
        {
            get { return SmallFont; }
        }
        /// <summary>
        /// Fraction of the tile's width given to the user-number box; 0.5 puts it in the left half.
        /// Subclasses may override it.
        /// </summary>
        protected virtual float UserNumberWidthProportion { get { return 0.5f; } }

        protected float level;
        protected float Level
        {
            get { return level; }
            set { level = value; }
        }

        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        #endregion

        #region Fields

        protected string legend;
        protected string userNumber;
        private Control parentControl;

        protected RectangleF FullRectangle;
        protected RectangleF FirstHalfRectangle;
        protected RectangleF SecondHalfRectangle;

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Sets only the parent control. Fonts, string formats, colours and backBrush are left
        /// unset, so a subclass using this constructor must create them before layout, recolouring
        /// or drawing.
        /// </summary>
        protected HandleRenderer(Control parentControl)
        {
            ParentControl = parentControl;
        }

        public HandleRenderer(Handle handle, Control parentControl)
        {
            this.handle = handle;
            ParentControl = parentControl;

            bigFontName = ConfigurationManager.AppSettings["BigFontName"];
            
            // Only an empty setting value falls back to BigFontDefaultName.
            if (bigFontName == "")
                bigFontName = BigFontDefaultName;
            
            // Parsed with the invariant culture so "7.5" reads the same under any locale. A
            // missing or unparsable value gives 7.5 points, and this size is later the floor used
            // by SetFontSizes.
            if (!float.TryParse(ConfigurationManager.AppSettings["BigFontMinSize"], NumberStyles.Any, CultureInfo.InvariantCulture, out bigFontMinSize))
                bigFontMinSize = BigFontDefaultSize;

            // Assigning through the property runs BigFontChanged so the height cache matches the
            // font.
            BigFont = new Font(bigFontName, bigFontMinSize, GraphicsUnit.Point);

            smallFontName = ConfigurationManager.AppSettings["SmallFontName"];
            if (smallFontName == "")
                smallFontName = SmallFontDefaultName;
            if (!float.TryParse(ConfigurationManager.AppSettings["SmallFontMinSize"], NumberStyles.Any, CultureInfo.InvariantCulture, out smallFontMinSize))
                smallFontMinSize = SmallFontDefaultSize;

            // Going through SmallFont sets userNumberHeight before any layout reads it.
            SmallFont = new Font(smallFontName, smallFontMinSize, GraphicsUnit.Point);

            Legend = "";

            // Copying GenericTypographic avoids the extra padding GDI+ adds around text. The
            // legend is centred both ways, while the user number is centred across and aligned to
            // the bottom.
            legendFormat = new StringFormat(StringFormat.GenericTypographic);
            legendFormat.Alignment = StringAlignment.Center;
            legendFormat.LineAlignment = StringAlignment.Center;

            userNumberFormat = new StringFormat(StringFormat.GenericTypographic);
            userNumberFormat.Alignment = StringAlignment.Center;
            userNumberFormat.LineAlignment = StringAlignment.Far;

            // The defaults apply only when a setting is missing or unreadable as an HTML colour,
            // and each result is cached per id for the process.
            normalBackgroundColor = GetColorFromConfig("NormalBackgroundColour", 50, 50, 50);
            selectedBackgroundColour = GetColorFromConfig("SelectedHandleBackgroundColour", 50, 50, 80);
            activeBackgroundColour = GetColorFromConfig("ActiveHandleBackgroundColour", 50, 80, 50);
            highlightBackgroundColour = GetColorFromConfig("HighlightedHandleBackgroundColour", 80, 50, 50);
            foregroundColour = GetColorFromConfig("ForegroundColour", 255, 255, 255);
            foregroundBrush = new SolidBrush(foregroundColour);

            // The 1 by 1 area only gives backBrush a value; SetClientRectangle rebuilds it over
            // the real area through SetDoubleInfoMode.
            SetBackgroundBrush(new RectangleF(0, 0, 1, 1));    // create suitable fill brush for full client area

            // Virtual, so a subclass override runs here before that subclass's own constructor
            // body.
            UpdateStateInfo();
        }

        /// <summary>
        /// The two gradient end colours passed here are replaced by the four-stop
        /// InterpolationColors, which set the actual vertical shading.
        /// </summary>
        protected virtual void SetBackgroundBrush(RectangleF rect)
        {
            lock (backBrushLock)
            {
                backBrush = new LinearGradientBrush(rect, BackgroundColour, BackgroundColour, LinearGradientMode.Vertical);
                backBrush.InterpolationColors = GetBackgroundColourGradient(BackgroundColour);
            }
        }

        /// <summary>
        /// Returns a four-stop blend from top to bottom. Normal grey (50,50,50) gives (70,70,70) at
        /// 0, (50,50,50) at 0.1 and 0.6, and (30,30,30) at 1. Selected blue (50,50,80) gives
        /// (80,80,106), (32,32,52), (27,27,44) and (17,17,28) at 0, 0.2, 0.7 and 1.
        /// </summary>
        protected virtual ColorBlend GetBackgroundColourGradient(Color sourceColour)
        {
            ColorBlend backBlend = new ColorBlend(4);
            if (BoundHandle != null && BoundHandle.Selected)
            {
                backBlend.Positions = new float[] { 0, 0.2f, 0.7f, 1 };
                backBlend.Colors = GetSelectedBackgroundColourList(sourceColour);
            }
            else
            {
                backBlend.Positions = new float[] { 0, 0.1f, 0.6f, 1 };
                backBlend.Colors = GetBackgroundColourList(sourceColour);

            }
            return backBlend;
        }

        protected virtual Color[] GetBackgroundColourList(Color sourceColour)
        {
            return new Color[]
            {
                ColorProduct(sourceColour, Color.White, 0.9f),
                sourceColour,
                sourceColour,
                ColorProduct(sourceColour, Color.Black, 0.6f),
            };
        }

        protected virtual Color[] GetSelectedBackgroundColourList(Color sourceColour)
        {
            return new Color[]
            {
                ColorProduct(sourceColour, Color.White, 0.85f),
                ColorProduct(sourceColour, Color.Black, 0.65f),
                ColorProduct(sourceColour, Color.Black, 0.55f),
                ColorProduct(sourceColour, Color.Black, 0.35f),
            };
        }

        /// <summary>
        /// Blends each channel, alpha included, as A times the factor plus B times one minus the
        /// factor, truncated to int. For example, 50 blended with white at 0.9 gives 45 + 25.5,
        /// which truncates to 70. Callers here pass factors from 0.35 to 0.9, which keep every
        /// channel within 0 to 255.
        /// </summary>
        protected Color ColorProduct(Color colourA, Color colourB, float colourAFactor)
        {
            return Color.FromArgb(
                (int)(colourA.A * colourAFactor + colourB.A * (1 - colourAFactor)),
                (int)(colourA.R * colourAFactor + colourB.R * (1 - colourAFactor)),
                (int)(colourA.G * colourAFactor + colourB.G * (1 - colourAFactor)),
                (int)(colourA.B * colourAFactor + colourB.B * (1 - colourAFactor)));
        }

        /// <summary>
        /// The three-channel overload defaults to full opacity (255).
        /// </summary>
        protected virtual Color GetColorFromConfig(string id, int defaultRed, int defaultGreen, int defaultBlue)
        {
            return GetColorFromConfig(id, 255, defaultRed, defaultGreen, defaultBlue);
        }

        protected virtual Color GetColorFromConfig(string id, int defaultAlpha, int defaultRed, int defaultGreen, int defaultBlue)
        {
            Color result = Color.Empty;
            lock (colourCacheLock)
            {
                // The whole check-read-store sequence runs under the lock, so concurrent renderers
                // read each setting into the cache once.
                if (!colourConfigCache.TryGetValue(id, out result))
                {
                    try
                    {
                        // A value FromHtml cannot parse throws, and the exception is logged rather
                        // than passed on, leaving the result Empty.
                        result = ColorTranslator.FromHtml(ConfigurationManager.AppSettings[id]);

                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Error);
                    }

                    // Empty means nothing usable was read, so the default colour is built and
                    // cached in its place.
                    if (result == Color.Empty)
                    {
                        result = Color.FromArgb(defaultAlpha, defaultRed, defaultGreen, defaultBlue);
                    }
                    colourConfigCache[id] = result;
                }
            }
            return result;
        }

        protected string Legend
        {
            get { return legend; }
            set { legend = value; }
        }
        protected virtual string UserNumber
        {
            get { return userNumber; }
            set { userNumber = value; }
        }

        protected Control ParentControl
        {
            get { return parentControl; }
            private set { parentControl = value; }
        }

        /// <summary>
        /// Each call creates a new Graphics for the parent control, and returns null when no parent
        /// was given.
        /// </summary>
        protected Graphics GetGraphicsObject()
        {
            if (ParentControl != null)
            {
                return ParentControl.CreateGraphics();
            }

            return null;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// With no handle, the legend is blank and Enabled is true, so empty tiles are never
        /// darkened. The call to SelectedStateChanged then brings the gradient into line with the
        /// handle's current state.
        /// </summary>
        public virtual void UpdateStateInfo()
        {
            if (BoundHandle != null)
            {
                Legend = BoundHandle.Description;
                Enabled = BoundHandle.Enabled;
            }
            else
            {
                Legend = "";
                Enabled = true;
            }
            SelectedStateChanged();

        }
        public void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = default(HandleFaderMode?))
        {

        }

        protected object disposeLock = new object();
        protected bool disposed;

        /// <summary>
        /// Recolours the existing brush without changing its rectangle, and does nothing after
        /// Dispose. Wherever both locks are held in this class, disposeLock is taken before
        /// backBrushLock.
        /// </summary>
        public void SelectedStateChanged()
        {
            lock(disposeLock)
            {
                if (disposed)
                {
                    return;
                }

                lock (backBrushLock)
                {
                    backBrush.InterpolationColors = GetBackgroundColourGradient(BackgroundColour);
                }
            }
        }

        /// <summary>
        /// Holding disposeLock stops Dispose from freeing brushes and fonts mid-draw. The disabled
        /// overlay is painted last, so it darkens everything DoDrawing produced, including subclass
        /// additions.
        /// </summary>
        public virtual void DrawControl(Graphics graphics)
        {
            lock (disposeLock)
            {
                if (disposed)
                {
                    return;
                }
                DoDrawing(graphics);
                DrawEnabled(graphics);
            }
        }

        /// <summary>
        /// Order sets the layering: background, then icon, then user number, with the legend on
        /// top.
        /// </summary>
        protected virtual void DoDrawing(Graphics graphics)
        {
            DrawBackground(graphics);
            DrawBackgroundImage(graphics);
            DrawUserNumber(graphics);
            DrawLegend(graphics);
        }

        protected virtual void DrawBackground(Graphics graphics)
        {
            lock (backBrushLock)
            {
                graphics.FillRectangle(backBrush, FullRectangle);
            }
        }

        protected virtual void DrawEnabled(Graphics graphics)
        {
            if (!Enabled)
                graphics.FillRectangle(enabledBrush, FullRectangle);
        }

        protected virtual void DrawBackgroundImage(Graphics graphics)
        {
            if (BackgroundImage == null)
            {
                return;
            }
            // The icon is scaled to the whole tile rather than drawn at its own size.
            graphics.DrawImage(BackgroundImage, FullRectangle);
        }

        protected virtual void DrawLegend(Graphics graphics)
        {
            if (legendRectangle.Height > 0)
            {
                graphics.DrawString(Legend, LegendFont, foregroundBrush, legendRectangle, legendFormat);
            }
        }

        protected virtual void DrawUserNumber(Graphics graphics)
        {
            if (drawUserNumber)
            {
                graphics.DrawString(UserNumber, UserNumberFont, foregroundBrush, userNumberRectangle, userNumberFormat);
            }
        }

        protected virtual void DrawLevelBar(Graphics graphics)
        {
            // Fills upward from the bar's bottom edge in proportion to Level. For example, with
            // the bar at Y 0, height 100 and Level 0.25, it fills from Y 75 with height 25. The
            // base DoDrawing does not call this; subclasses such as MemoryHandleRenderer do.
            graphics.FillRectangle(levelBarBrush, levelBarRectangle.X, levelBarRectangle.Y + levelBarRectangle.Height * (1 - Level), levelBarRectangle.Width, levelBarRectangle.Height * Level);
        }

        /// <summary>
        /// SetDoubleInfoMode runs first, using the previous userNumberHeight, and sets
        /// FullRectangle. SetFontSizes then rescales the fonts from FullRectangle, which updates
        /// userNumberHeight, so ConfigureClientRectangle lays out with the new height. The whole
        /// rectangle, not the halves, is what gets laid out.
        /// </summary>
        public virtual void SetClientRectangle(RectangleF clientRectangle)
        {
            SetDoubleInfoMode(clientRectangle);
            SetFontSizes(FullRectangle);
            ConfigureClientRectangle(clientRectangle);
        }

        protected virtual void ConfigureClientRectangle(RectangleF ClientRectangle)
        {
            SetBackgroundImageRectangle(FullRectangle);
            SetLegendRectangle(ClientRectangle);
            SetUserNumberRectangle(ClientRectangle);
        }

        /// <summary>
        /// The shorter side times 0.11 (small) or 0.12 (big) is used directly as a point size,
        /// raised to the configured minimum. For example, a 200 by 100 tile gives 11 and 12 points,
        /// while 120 by 60 gives 6.6 and 7.2, which are raised to the default minimums of 7 and
        /// 7.5.
        /// </summary>
        private void SetFontSizes(RectangleF FullRectangle)
        {
            float minRect = FullRectangle.Width < FullRectangle.Height ? FullRectangle.Width : FullRectangle.Height;
            float sSize = minRect * 0.110f;
            if (sSize < smallFontMinSize)
                sSize = smallFontMinSize;
            SmallFont = new Font(smallFontName, sSize, GraphicsUnit.Point);

            float lSize = minRect * 0.120f;
            if (lSize < bigFontMinSize)
                lSize = bigFontMinSize;
            BigFont = new Font(bigFontName, lSize, GraphicsUnit.Point);

        }

        /// <summary>
        /// Both splits need the height to exceed two user-number heights. A tall narrow tile (width
        /// under 0.7 of the height) splits top and bottom; a wide short one (height under 0.4 of
        /// the width) splits left and right. With userNumberHeight 15, a 50 by 100 tile gives
        /// halves of 50 by 50 at Y 0 and 50, and a 200 by 60 tile gives halves of 100 by 60 at X 0
        /// and 100.
        /// </summary>
        protected virtual void SetDoubleInfoMode(RectangleF ClientRectangle)
        {
            FullRectangle = ClientRectangle;
            FirstHalfRectangle = ClientRectangle;
            SecondHalfRectangle = ClientRectangle;
            if (ClientRectangle.Height > (userNumberHeight * 2)
                && ClientRectangle.Width < (ClientRectangle.Height * 0.7f))
            {
                doubleInfoMode = true;
                FirstHalfRectangle.Height = FirstHalfRectangle.Height * 0.5F;
                SecondHalfRectangle.Height = SecondHalfRectangle.Height * 0.5F;
                SecondHalfRectangle.Y += FirstHalfRectangle.Height;
            }
            else if (ClientRectangle.Height > (userNumberHeight * 2)
                && ClientRectangle.Height < (ClientRectangle.Width * 0.4f))
            {
                doubleInfoMode = true;
                FirstHalfRectangle.Width = FirstHalfRectangle.Width * 0.5F;
                SecondHalfRectangle.Width = SecondHalfRectangle.Width * 0.5F;
                SecondHalfRectangle.X += FirstHalfRectangle.Width;
            }
            else
            {
                doubleInfoMode = false;
            }
            // Rebuilt so the gradient spans the new full area instead of the previous one.
            SetBackgroundBrush(FullRectangle);
        }

        /// <summary>
        /// Places the icon in the top-right corner, inset by 1 pixel. For example, a 32 by 32 icon
        /// in a tile spanning X 0 to 120 lands at X 87, Y 1. Nothing is set when there is no image.
        /// </summary>
        protected virtual void SetBackgroundImageRectangle(RectangleF ClientRectangle)
        {
            if (BackgroundImage == null)
            {
                return;
            }
            BackgroundImageRectangle = new RectangleF(
                ClientRectangle.Right - BackgroundImage.Width - 1,
                ClientRectangle.Y + 1,
                BackgroundImage.Width,
                BackgroundImage.Height);
        }

        /// <summary>
        /// Uses the same 1.8 test as SetUserNumberRectangle to leave room for the number strip. It
        /// then trims 5% of the width from each side and adds 4 above and below. For example, a 100
        /// by 60 tile with userNumberHeight 15 gives height 45, which becomes X 5, width 90, Y -4
        /// and height 53.
        /// </summary>
        protected virtual void SetLegendRectangle(RectangleF ClientRectangle)
        {
            legendRectangle = new RectangleF(
                ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width,
                ClientRectangle.Height - (ClientRectangle.Height > (userNumberHeight * 1.8) ? userNumberHeight : 0));
            legendRectangle.Inflate(-ClientRectangle.Width * 0.05f, 4);
        }

        /// <summary>
        /// The strip sits along the bottom edge, one userNumberHeight tall and starting at the
        /// tile's left. For example, a 100 by 60 tile with height 15 and the default proportion
        /// gives X 0, Y 45, width 50, narrowed to X 1, width 48 by the Inflate.
        /// </summary>
        protected virtual void SetUserNumberRectangle(RectangleF ClientRectangle)
        {
            if (ClientRectangle.Height > (userNumberHeight * 1.8))
            {
                drawUserNumber = true;
                userNumberRectangle = new RectangleF(ClientRectangle.X,
                    ClientRectangle.Y + ClientRectangle.Height - userNumberHeight,
                    ClientRectangle.Width * UserNumberWidthProportion,
                    userNumberHeight);
            }
            else
            {
                drawUserNumber = false;
            }
            userNumberRectangle.Inflate(-1, 0);
        }
        /// <summary>
        /// Covers the right-most 14% of the tile at full height. At 90 degrees, the gradient runs
        /// top to bottom from the high colour to the low colour, both at alpha 150 by default. A
        /// new brush is built on each call.
        /// </summary>
        protected virtual void SetLevelBarRectangle(RectangleF ClientRectangle)
        {
            levelBarRectangle = new RectangleF(ClientRectangle.X + ClientRectangle.Width * 0.86f, ClientRectangle.Y, ClientRectangle.Width * levelBarWidth, ClientRectangle.Height);
            levelBarBrush = new LinearGradientBrush(levelBarRectangle,
                GetColorFromConfig("InsensityBarHighColour", 150, 255, 206, 61),
                GetColorFromConfig("InsensityBarLowColour", 150, 153, 73, 0),
                90.0f, false);
        }

        /// <summary>
        /// Setting disposed under disposeLock lets a draw or recolour already in progress finish
        /// first; later calls return without touching the freed brushes and fonts.
        /// </summary>
        public virtual void Dispose()
        {
            lock(disposeLock)
            {
                disposed = true;
                if (foregroundBrush != null)
                    foregroundBrush.Dispose();
                if (levelBarBrush != null)
                    levelBarBrush.Dispose();
                if (BigFont != null)
                    BigFont.Dispose();
                if (SmallFont != null)
                    SmallFont.Dispose();
                if (enabledBrush != null)
                    enabledBrush.Dispose();
                if (backBrush != null)
                    backBrush.Dispose();
            }
        }

        

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Checks run in order and the first match wins; any other handle type gets a plain
        /// HandleRenderer. A null handle gets an EmptyHandleRenderer. A fixture handle also passes
        /// its controller's programmer controller to the renderer.
        /// </summary>
        public static IGdiHandleRenderer GetHandleRenderer(Handle handle, Control parentControl)
        {
            if (handle == null)
                return new EmptyHandleRenderer(handle, parentControl);
            if (handle is FixtureHandle)
            {
                ProgrammerController programmerController = ((FixtureHandle)handle).Controller.Programmers;
                return new FixtureHandleRenderer(handle, parentControl, programmerController);
            }
            if (handle is MemoryHandle)
                return new MemoryHandleRenderer(handle, parentControl);
            if (handle is ChaseHandle)
                return new ChaseHandleRenderer(handle, parentControl);
            if (handle is CueListHandle)
                return new CueListHandleRenderer(handle, parentControl);
            if (handle is GroupHandle)
                return new GroupHandleRenderer(handle, parentControl);
            if (handle is PaletteHandle)
                return new PaletteHandleRenderer(handle, parentControl);
            if (handle is MacroHandle)
                return new UserMacroHandleRenderer(handle, parentControl);
            if (handle is ChaseUnfoldHandle)
                return new ChaseUnfoldHandleRenderer(handle, parentControl);
            if (handle is CueListUnfoldHandle)
                return new CueListUnfoldHandleRenderer(handle, parentControl);
            return new HandleRenderer(handle, parentControl);
        }

        #endregion
    }
}
