/*
 * Draws a labelled level meter. At the top is a black title band with the control's text. In the
 * middle is a stack of black bars whose count follows the level's position between MinLevel and
 * MaxLevel. At the bottom a line shows that position as a percentage or shows the raw level. Text
 * and ShowPercentage come from the layout through OnPropertiesChanged, and the three levels come
 * one at a time through OnPropertyChanged; each level setter repaints only when its value changes.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Menus.Keyboard;

namespace Weltezo.Screens.Gdi.Screen
{
    [LayoutControl("WheelLevelView")]
    public partial class WheelLevelView : ScreenControl
    {
        /// <summary>
        /// The range defaults to 0..1, so an unconfigured Level reads directly as a fraction.
        /// </summary>
        private float minValue = 0;
        private float maxValue = 1;
        private float level;

        public WheelLevelView()
        {
            InitializeComponent();
            // Percentage display stays on unless the layout's ShowPercentage property turns it
            // off.
            this.ShowPercentage = true;
        }
       
        public float MinLevel
        {
            get { return minValue; }
            set
            {
                if (this.minValue != value)
                {
                    this.minValue = value;
                    Invalidate();
                }
            }
        }
        public float MaxLevel
        {
            get { return maxValue; }
            set
            {
                if (this.maxValue != value)
                {
                    this.maxValue = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Unlike the level setters, this setter does not invalidate, so a change shows at the next
        /// repaint.
        /// </summary>
        public bool ShowPercentage { get; set; }
        public float Level
        {
            get { return level; }
            set
            {
                if (this.level != value)
                {
                    this.level = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (this.Properties != null)
            {
                if (this.Properties.ContainsKey("Text"))
                {
                    this.Text = this.Properties["Text"].Value as string;
                    Invalidate();
                }
                // The flag changes only when the property can be read as a boolean; otherwise the
                // current setting stays.
                bool showPercentage;
                if (TryGetPropertyBoolean("ShowPercentage", out showPercentage))
                {
                    this.ShowPercentage = showPercentage;
                }
            }
        }

        protected override void OnPropertyChanged(string propertyId)
        {
            base.OnPropertyChanged(propertyId);
            float value;
            // Each level is reread only when its own property id changes. A value that cannot be
            // read as a float leaves the current level in place.
            switch (propertyId)
            {
                case "MinLevel":
                    if (TryGetPropertyFloat("MinLevel", out value))
                        this.MinLevel = value;
                    break;
                case "MaxLevel":
                    if (TryGetPropertyFloat("MaxLevel", out value))
                        this.MaxLevel = value;
                    break;
                case "Level":
                    if (TryGetPropertyFloat("Level", out value))
                        this.Level = value;
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        /// <summary>
        /// Printing uses the same drawing as the screen, so the output matches what is displayed.
        /// </summary>
        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        public void Draw(Graphics g)
        {
            SetGraphicsProperties(g);

            // The title takes one font height at the top and the readout one font height at the
            // bottom; the wheel gets the space between them.
            Rectangle titleRect = new Rectangle(0, 0, Width, Font.Height);
            Rectangle levelRect = new Rectangle(0, Height - Font.Height, Width, Font.Height);
            Rectangle wheelRect = new Rectangle( 0, titleRect.Bottom, Width, levelRect.Y - titleRect.Bottom);
            g.FillRectangle(Brushes.Black, titleRect);
            g.DrawString(this.Text, this.Font, Brushes.White, titleRect);
            // This is the level's position in the range, clamped to 0..1, and a zero-width range
            // shows the midpoint. Example: min 0, max 200 and level 50 give 0.25, shown as "25%";
            // level 250 clamps to 1.
            float difference = (maxValue == minValue) ? .5f : Math.Max(Math.Min((level - minValue) / (maxValue - minValue), 1), 0);
            StringFormat centre = new StringFormat();
            centre.Alignment = StringAlignment.Center;

            g.DrawString(this.ShowPercentage ? difference.ToString("0%") : Level.ToString(), this.Font, Brushes.Black, levelRect, centre);
            // Each bar is one eleventh of the wheel height. The first bar sits just above the
            // readout and later bars stack upward, each inset 6 px at the sides and 2 px at top
            // and bottom.
            int stepHeight = wheelRect.Height / 11;
            Rectangle steps = new Rectangle(levelRect.X, levelRect.Y, Width, stepHeight);
            steps.Offset(0, -stepHeight);
            steps.Inflate(-6, -2);
            // One bar is drawn per started tenth. A fraction of 0.35 draws at 0.35, 0.25, 0.15 and
            // 0.05, giving four bars; a fraction of 0 draws none.
            while (difference > 0)
            {
                g.FillRectangle(Brushes.Black, steps);
                difference -= .1f;
                steps.Offset(0, -stepHeight);
            }
        }
    }
}
