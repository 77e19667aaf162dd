/*
 * Draws one group handle as a GDI tile. UpdateStateInfo shows the group name, or "Group" when the
 * name is empty, together with the user number and the number of fixture IDs in the group. Layout
 * and drawing run the base steps first and then add the fixture count in a strip at the bottom
 * right.
 */
using System;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers;
using System.Windows.Forms;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.ExceptionHandling;
using System.Drawing;
using Weltezo.Screens.Gdi.Properties;
using Weltezo.Titan.Controllers.Info;
using System.Linq;


namespace Weltezo.Screens.Gdi.Hud
{
    public class GroupHandleRenderer : HandleRenderer
    {
        protected RectangleF fixtureNumberRectangle;
        protected float fixtureNumberHeight;
        protected StringFormat fixtureNumberFormat;

        protected Font FixtureNumberFont { get { return SmallFont; } }
        protected virtual float FixtureNumberWidthProportion { get { return 1 - UserNumberWidthProportion; } }

        /// <summary>
        /// FixtureNumberFont is SmallFont, so its height is re-read here for
        /// SetFixtureNumberRectangle.
        /// </summary>
        protected override void SmallFontChanged()
        {
            base.SmallFontChanged();
            fixtureNumberHeight = FixtureNumberFont.GetHeight();
        }

        protected string FixtureNumber { get { return fixtureNumber; } set { fixtureNumber = value; } }

        protected string fixtureNumber = "";

        public GroupHandleRenderer(Handle handle, Control parentControl)
            :
            base(handle, parentControl)
        {
            this.SetBackgroundImage(Resources.GroupIcon);
            this.normalBackgroundColor = GetColorFromConfig("GroupBackgroundColour", 17, 37, 46);

            this.fixtureNumberFormat = new StringFormat(StringFormat.GenericTypographic);
            this.fixtureNumberFormat.Alignment = StringAlignment.Center;
            this.fixtureNumberFormat.LineAlignment = StringAlignment.Far;
        }

        /// <summary>
        /// This is a hard cast, so binding any handle other than a GroupHandle throws
        /// InvalidCastException when the property is read.
        /// </summary>
        protected GroupHandle GroupHandle { get { return (GroupHandle)BoundHandle; } }

        public override void UpdateStateInfo()
        {
            GroupStateInfo info = GroupHandle.Info;

            // When info or GroupInfo is null, the old legend, user number and count stay in place.
            // Enabled is still synced.
            if (info != null && info.GroupInfo != null)
            {
                if (info.GroupInfo.Name == "")
                {
                    this.Legend = "Group";
                }
                else
                {
                    this.Legend = info.GroupInfo.Name;
                }

                this.UserNumber = info.GroupInfo.UserNumber.ToString();
                // Count() enumerates the IDs. For example, 12 IDs show "12".
                this.FixtureNumber = info.GroupInfo.FixtureIds.Count().ToString();
            }

            this.Enabled = BoundHandle.Enabled;
        }

        protected override void ConfigureClientRectangle(RectangleF clientRectangle)
        {
            base.ConfigureClientRectangle(clientRectangle);
            SetFixtureNumberRectangle(clientRectangle);
        }

        protected virtual void SetFixtureNumberRectangle(RectangleF ClientRectangle)
        {
            // For example, with width 100 and a proportion of 0.6, the strip starts at X + 40, is
            // 60 wide, and sits one small-font line above the bottom.
            fixtureNumberRectangle = new RectangleF(
                ClientRectangle.X + ClientRectangle.Width - ClientRectangle.Width * FixtureNumberWidthProportion,
                ClientRectangle.Y + ClientRectangle.Height - fixtureNumberHeight,
                ClientRectangle.Width * FixtureNumberWidthProportion, 
                fixtureNumberHeight);
        }

        protected override void DoDrawing(Graphics graphics)
        {
            base.DoDrawing(graphics);
            DrawFixtureNumber(graphics);
        }

        protected virtual void DrawFixtureNumber(Graphics graphics)
        {
            // The count is shown only together with the user number, under the same drawUserNumber
            // flag.
            if (this.drawUserNumber)
            {
                graphics.DrawString(this.FixtureNumber, this.FixtureNumberFont, this.foregroundBrush,
                    this.fixtureNumberRectangle,
                    this.fixtureNumberFormat);
            }
        }

    }
}
