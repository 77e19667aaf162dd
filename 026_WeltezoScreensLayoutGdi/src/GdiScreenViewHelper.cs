using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using Weltezo.Screens.Layout.Stack;
using System.Windows.Forms.Design;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// GdiScreenViewHelper implements much of the common code for both the Form
    /// and Control implementations of the GdiScreenView screens.
    /// </summary>
    internal class GdiScreenViewHelper : ScreenViewHelper<Control, ScreenPanel,ScreenPanel>
    {
        /// <summary>
        /// Delegate for setting the screen layout.  If a non TLP based layout is required, then 
        /// replace the panel/table layout creation code in the ScreenLayoutStart, ScreenLayoutEnd, 
        /// ScreenLayoutRow, and ScreenLayoutColumn methods.
        /// </summary>
        private Action ScreenLayoutDelegate;

        /// <summary>
        /// Initialises the GdiScreenViewHelper
        /// </summary>
        /// <param name="parent">The parent being helped</param>
        internal GdiScreenViewHelper(ScreenView parent)
            : base(parent)
        {
            // Held in a field so SetScreenLayout can hand the same action to the UI
            // synchronization context on every request.
            ScreenLayoutDelegate = DoSetScreenLayout;
        }

        protected ScreenView GdiParent
        {
            get
            {
                return parent as ScreenView;
            }
        }

        /// <summary>
        /// Invalidation event delegate
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        void ScreenLayoutView_Invalidated(object sender, InvalidateEventArgs e)
        {
            // Invalidating any child control redraws the whole screen.
            GdiParent.RedrawScreen();
        }

        /// <summary>
        /// Set the current screen layout to the currently defined Screen Layout Info
        /// </summary>
        public override void SetScreenLayout()
        {
            // Ensure we only set the layout for screens that have not been disposed
            if (!GdiParent.IsDisposed)
            {

                // Layout requests can arrive from any thread, so the work is handed to the view's
                // UI synchronization context. The disposal check is made only when the request is
                // made.
                GdiParent.BeginInvokeOnUiSynchronizationContextIfRequired(ScreenLayoutDelegate);
            }
        }

        /// <summary>
        /// Desktop specific implementation of GetTag extracting the ScreenLayoutControl Id from the controls Tag
        /// </summary>
        /// <param name="control">The control with the tag information</param>
        /// <returns>The ScreenLayoutControl Id if present; otherwise null</returns>
        protected override Guid? GetTag(Control control)
        {
            if (control.Tag != null)
            {
                // Only SetTag writes Tag here, and always as a Guid. A non-null tag of any other
                // type would throw InvalidCastException.
                return (Guid)control.Tag;
            }
            return null;
        }

        protected override void DoSetScreenLayout()
        {
            // Layout is suspended while the base adds and removes children, so the screen is laid
            // out once at ResumeLayout. Invalidate then forces a repaint.
            GdiParent.SuspendLayout();
            base.DoSetScreenLayout();
            GdiParent.ResumeLayout();
            GdiParent.Invalidate();
        }

        /// <summary>
        /// Updates the specified ScreenView as required by the current ScreenLayoutInfo
        /// </summary>
        /// <param name="screenViewControl">The parent control holding a Screen (Form or Control)</param>
        /// <param name="parentNode">The parent ScreenLayoutInfo node</param>
        protected override void UpdateScreenView(ScreenLayoutInfoNode parentNode, Control screenViewControl, ScreenLayoutSection content)
        {
            ScreenView targetScreenView = screenViewControl as ScreenView;
            // The section's content lives in the view's first child. A view with no children is
            // skipped.
            if (targetScreenView != null && targetScreenView.Controls.Count > 0)
            {
                UpdateLayoutSection(content, parentNode.FirstChild(), targetScreenView.Controls[0]);
            }
        }


        protected override void ClearControlContent(Control parentControl)
        {
            // A ScreenView keeps its identity: its children are disposed first, because Clear only
            // detaches them. Any other control is disposed itself, and null is ignored.
            if (parentControl is ScreenView)
            {
                var screen = parentControl as ScreenView;
                foreach (var c in parentControl.Controls)
                {
                    (c as Control).Dispose();
                }
                screen.Controls.Clear();
            }
            else
            {
                if (parentControl != null)
                {
                    parentControl.Dispose();
                }
            }
        }

        protected override Control UpdateControlContent(Control parentControl, Control newControl)
        {
            // For a ScreenView, the new control becomes a child and the view is returned.
            // Otherwise the new control replaces the old one and is the return value.
            if (parentControl is ScreenView)
            {
                (parentControl as ScreenView).Controls.Add(newControl);
            }
            else
            {
                parentControl = newControl;
            }

            return parentControl;
        }

        protected override void ClearPanelLayoutStyleInfo(ScreenPanel panel, PanelOrientation orientation)
        {
            // Horizontal panels stack children down rows in column 0, so their sizes are row
            // styles. Vertical panels place children across columns in row 0.
            if (orientation == PanelOrientation.Row)
            {
                panel.RowStyles.Clear();
            }
            else
            {
                panel.ColumnStyles.Clear();
            }
        }

        protected override Control GetPanelChild(ScreenPanel panel, PanelOrientation orientation, int index)
        {
            if (orientation == PanelOrientation.Row)
            {
                // Reads ScreenPanel's own cell map and returns null for an empty cell.
                return panel.GetControlAtPosition(0, index);
            }
            else
            {
                return panel.GetControlAtPosition(index, 0);
            }
        }

        protected override void SetPanelRowStyle(ScreenPanel panel, int index, ScreenLayoutRow row)
        {
            // Styles are appended and index is not used, so rows must be set in order after the
            // styles are cleared.
            panel.RowStyles.Add(new RowStyleWrapper(row.GetStyle(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex)));
        }

        protected override void RemovePanelChild(ScreenPanel panel, Control control)
        {
            panel.Remove(control);
        }

        protected override bool ArePanelColumnsReadOnly(ScreenPanel panel)
        {
            return false;
        }

        protected override void SetColumnStyle(ScreenPanel panel, int index, ScreenLayoutColumn column)
        {
            // Appended like row styles: columns must be set in order after
            // ClearPanelLayoutStyleInfo.
            panel.ColumnStyles.Add(new ColumnStyleWrapper(column.GetStyle(CurrentMenuLayoutExtension, ScreenGroup, ScreenIndex)));
        }

        protected override global::System.Windows.Forms.Control CreateErrorPlaceholderControl(ScreenLayoutRegion region, string errorMessage)
        {
            Label newControl = new Label();
            // Text priority: the explicit message first, then the region id, then a fixed note for
            // a null region.
            if (!String.IsNullOrEmpty(errorMessage))
            {
                newControl.Text = errorMessage;
            }
            else if (region != null)
            {
                newControl.Text = "Error\n" + region.Id + "\nHas No Definition";
            }
            else
            {
                newControl.Text = "Error\nNull region\nUse the Empty Control";
            }
            // AutoSize off so the label keeps the size given by its layout rather than shrinking
            // to its text.
            newControl.AutoSize = false;
            newControl.BackColor = System.Drawing.Color.Black;
            newControl.ForeColor = System.Drawing.Color.White;
            newControl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            newControl.BorderStyle = BorderStyle.FixedSingle;
            return newControl;
        }

        protected override void SetMargin(ScreenLayoutRegion region, Control control)
        {
            // Every region control fills its cell.
            control.Dock = DockStyle.Fill;
            if (!String.IsNullOrEmpty(region.Margin))
            {
                PaddingConverter converter = new PaddingConverter();
                // Parsed with the invariant culture, so values are comma-separated on any machine.
                // "5" gives 5 on every side. "4,2,4,2" gives left 4, top 2, right 4, bottom 2. Any
                // other count throws.
                control.Margin = ((Padding)(converter.ConvertFromString(null, CultureInfo.InvariantCulture, region.Margin)));
            }
            else
            {
                // No margin means zero, not the WinForms default of 3.
                control.Margin = new Padding(0);
            }
        }

        protected override void SetRowColumnSpan(ScreenLayoutSection section, Control control)
        {
        }

        protected override void SetTag(Control control, Guid guid)
        {
            control.Tag = guid;
        }

        protected override void AddContentToPanel(ScreenPanel panel, PanelOrientation orientation, int index, Control contentControl)
        {
            if (orientation == PanelOrientation.Row)
            {
                // Must use the same column/row convention as GetPanelChild: horizontal is (0,
                // index), vertical is (index, 0).
                panel.Add(contentControl, 0, index);
            }
            else
            {
                panel.Add(contentControl, index, 0);
            }
        }

        protected override ScreenPanel CreatePanel()
        {
            // Zero padding, zero margin and no cell borders, so nested panels add no spacing of
            // their own.
            return new ScreenPanel
            {
                Padding = new Padding(0),
                Margin = new Padding(0),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None,
                AutoSize = true,
                Dock = DockStyle.Fill
            };
        }

        protected override ScreenPanel CreateScroll(Control content, ScrollBarVisibility verticalScroll, ScrollBarVisibility horizontalScroll)
        {
            // A one-cell panel around the content that scrolls unless both directions are
            // disabled.
            ScreenPanel scroll = CreatePanel();
            scroll.AutoScroll = verticalScroll != ScrollBarVisibility.Disabled || horizontalScroll != ScrollBarVisibility.Disabled;
            if (content != null)
            {
                scroll.Add(content, 0, 0);
            }
            return scroll;
        }

        protected override IScreenControl CreateStackRegionControl(IScreenControl screenControl, ScreenLayoutStackRegion stackRegion)
        {
            // GDI screens have no floating windows; the region shows the error placeholder.
            throw new EllaLinException("Stack regions are not shown on GDI screens: " + stackRegion.StackId);
        }

        protected override void PrepareNewControl(ScreenLayoutControl layoutControl, IScreenControl screenControl)
        {
            base.PrepareNewControl(layoutControl, screenControl);

            ((Control)screenControl).Invalidated += new InvalidateEventHandler(ScreenLayoutView_Invalidated);
        }
    }
}
