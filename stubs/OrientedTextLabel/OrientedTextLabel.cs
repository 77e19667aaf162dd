// Stand-in for the outside CustomControl.OrientAbleTextControls library (not served by NuGet):
// a Label that draws its text turned per TextOrientation, TextDirection and RotationAngle, with
// an optional border. Only the members 027 uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControl.OrientAbleTextControls
{
    public enum Direction { None, Regular, Clockwise }

    public enum Orientation { Horizontal, Rotate0Degree, Rotate }

    public class OrientedTextLabel : Label
    {
        public Direction TextDirection { get; set; }

        public Orientation TextOrientation { get; set; }

        /// <summary>Degrees the text turns when TextOrientation is Rotate.</summary>
        public double RotationAngle { get; set; }

        public bool DrawBorder { get; set; }

        /// <summary>Degrees the text is drawn at: RotationAngle clockwise, the other way for any other direction.</summary>
        public float Angle
        {
            get
            {
                if (TextOrientation != Orientation.Rotate) return 0f;
                return (float)(TextDirection == Direction.Clockwise ? RotationAngle : -RotationAngle);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float angle = Angle;
            if (angle % 360f == 0f)
                base.OnPaint(e);
            else
            {
                bool quarter = Math.Abs(Math.Round(angle / 90f)) % 2 == 1;
                float w = quarter ? Height : Width, h = quarter ? Width : Height;
                e.Graphics.TranslateTransform(Width / 2f, Height / 2f);
                e.Graphics.RotateTransform(angle);
                using (var brush = new SolidBrush(ForeColor))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    e.Graphics.DrawString(Text, Font, brush, new RectangleF(-w / 2f, -h / 2f, w, h), format);
                e.Graphics.ResetTransform();
            }
            if (DrawBorder)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ForeColor, ButtonBorderStyle.Solid);
        }
    }
}
