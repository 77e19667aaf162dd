/*
 * Shows one fixture attribute as a vertical scrolling list of its functions, with the selected
 * function in a framed box in the middle. The editor and the wheel index pick which attribute is
 * shown, and the attribute's selected function index picks the highlighted entry. Changing Editor
 * or AttributeIndex, or a wheel assignment change from the editor, runs UpdateAttributeAssignment.
 * That sets Attribute, which rehooks the attribute's events and sets SelectedIndex. SelectedIndex
 * in turn sets SelectedItem, which hooks the function's ValueChanged. Each of these events ends in
 * Invalidate, so the list is drawn again with current data.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using System.Drawing;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Gdi
{
    /// <summary>
    /// This control provides a vertical scroll wheel for assigning fixture attributes
    /// </summary>
    [LayoutControl("FixtureAttributeControl")]
    public class WheelFixtureAttributeScroll : ScreenControl
    {
        /// <summary>
        /// These handlers are created once and kept, so the delegate removed is the same instance
        /// that was added.
        /// </summary>
        private EventHandler rangeChangedCallback;
        private EventHandler programmerChangedCallback;
        private EventHandler<EventArgs<bool>> selectedFunctionChangedCallback;
        private EventHandler filteredFunctionsChangedCallback;
        private EditorController editor;
        private int attribtueIndex;
        private IFixtureAttribute attribute;
        private bool moreAttributesExist;
        private int selectedIndex;
        private FixtureFunction selectedItem;

        /// <summary>
        /// Create new scroller control
        /// </summary>
        public WheelFixtureAttributeScroll()
        {
            rangeChangedCallback = SelectedItem_RangeValueChanged;
            programmerChangedCallback = attribute_ProgrammerChanged;
            selectedFunctionChangedCallback = attribute_SelectedFunctionChanged;
            filteredFunctionsChangedCallback = attribute_FilteredFunctionsChanged;
            InitializeComponent();
        }

        // Extract properties
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                ActionParameter parameter;
                // Editor is applied before WheelIndex; each assignment that changes the value
                // re-resolves the attribute.
                if (Properties.TryGetValue("Editor", out parameter))
                {
                    Editor = parameter.Value as EditorController;
                }
                if (Properties.TryGetValue("WheelIndex", out parameter))
                {
                    AttributeIndex = (int)parameter.Value;
                }
                if (Properties.TryGetValue("MoreAttributesToShow", out parameter))
                {
                    // The value must be a boxed bool, or the cast throws InvalidCastException.
                    MoreAttributesExist = (bool)parameter.Value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="EditorController"/> that will expose the attribute
        /// </summary>
        public EditorController Editor
        {
            get
            {
                return editor;
            }
            set
            {
                if (editor != value)
                {
                    if (editor != null)
                    {
                        // The old editor's wheel assignment event is unhooked before switching, so
                        // it stops updating this control.
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged -= editor_WheelAssignmentChanged;
                    }
                    editor = value;
                    if (editor != null)
                    {
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged += editor_WheelAssignmentChanged;
                    }
                    UpdateAttributeAssignment();
                }
            }
        }

        void editor_WheelAssignmentChanged(object sender, EventArgs e)
        {
            UpdateAttributeAssignment();
        }


        /// <summary>
        /// Updates the value of the <see cref="Attribute"/>, based on the <see cref="AttributeIndex"/>
        /// and <see cref="Editor"/> properties
        /// </summary>
        private void UpdateAttributeAssignment()
        {
            if (Editor != null)
            {
                // Any non-null wheel attribute that is not an IFixtureAttribute yields null
                // through the as cast, and the control then shows no attribute.
                Attribute = Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(AttributeIndex) as IFixtureAttribute;
            }
            else
            {
                Attribute = null;
            }
        }

        /// <summary>
        /// Gets or sets the index into the editor's wheel attribute list
        /// </summary>
        public int AttributeIndex
        {
            get
            {
                return this.attribtueIndex;
            }
            set
            {
                if (this.attribtueIndex != value)
                {
                    this.attribtueIndex = value;
                    UpdateAttributeAssignment();
                }
            }
        }


        /// <summary>
        /// Gets or sets the fixture attribute shown by the wheel
        /// </summary>
        public IFixtureAttribute Attribute
        {
            get
            {
                return this.attribute;
            }
            set
            {
                if (this.attribute != value)
                {
                    // All three handlers are removed from the old attribute before switching, so
                    // only the current attribute drives this control.
                    if (this.attribute != null)
                    {
                        this.attribute.ProgrammerChanged -= this.programmerChangedCallback;
                        this.attribute.SelectedFunctionChanged -= this.selectedFunctionChangedCallback;
                        this.attribute.FilteredFunctionsChanged -= this.filteredFunctionsChangedCallback;
                    }

                    this.attribute = value;

                    if (this.attribute != null)
                    {
                        this.attribute.ProgrammerChanged += this.programmerChangedCallback;
                        this.attribute.SelectedFunctionChanged += this.selectedFunctionChangedCallback;
                        this.attribute.FilteredFunctionsChanged += this.filteredFunctionsChangedCallback;
                        // Takes the attribute's own selection, which also updates SelectedItem
                        // when that index is in range.
                        SelectedIndex = this.attribute.SelectedFunctionIndex;
                    }
                    else
                    {
                        // With no attribute, the index, the more-attributes arrow and the tracked
                        // function are all reset; SelectedIndex alone would leave the old function
                        // hooked.
                        SelectedIndex = 0;
                        MoreAttributesExist = false;
                        SelectedItem = null;
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to indicate if more attributes exist. If set to <c>True</c> a drawn
        /// arrow will hint that their are more attributes to be seen
        /// </summary>
        public bool MoreAttributesExist
        {
            get { return this.moreAttributesExist; }
            set
            {
                if (this.moreAttributesExist != value)
                {
                    this.moreAttributesExist = value;
                    Invalidate();
                }
            }
        }

        private void attribute_ProgrammerChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        void attribute_FilteredFunctionsChanged(object sender, EventArgs e)
        {
            // A changed function list can move the selection, so the index is re-read from the
            // attribute.
            SelectedIndex = this.attribute.SelectedFunctionIndex;
        }

        void attribute_SelectedFunctionChanged(object sender, EventArgs e)
        {
            SelectedIndex = this.attribute.SelectedFunctionIndex;
        }

        /// <summary>
        /// Gets or sets the selected effect cursor
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                // The index is stored even when out of range; in that case SelectedItem keeps the
                // last valid function and its ValueChanged hook.
                this.selectedIndex = value;
                var attribute = Attribute;
                if (attribute != null)
                {
                    if (SelectedIndex >= 0 && SelectedIndex < attribute.Functions.Count)
                    {
                        SelectedItem = attribute.Functions[SelectedIndex];
                    }
                }
                // Repaints on every assignment, even when the index is unchanged.
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the fixture attribute function currently selected
        /// </summary>
        public FixtureFunction SelectedItem
        {
            get
            {
                // A live lookup wins when the index is in range; otherwise the last stored
                // function is returned.
                var attribute = Attribute;
                if (attribute != null)
                {
                    if (SelectedIndex >= 0 && SelectedIndex < attribute.Functions.Count)
                    {
                        return attribute.Functions[SelectedIndex];
                    }
                }
                return this.selectedItem;
            }
            private set
            {
                // There is no equality check, so assigning the same function unhooks and rehooks
                // it and still leaves exactly one subscription.
                if (this.selectedItem != null)
                {
                    this.selectedItem.ValueChanged -= this.rangeChangedCallback;
                }

                this.selectedItem = value;

                if (this.selectedItem != null)
                {
                    this.selectedItem.ValueChanged += this.rangeChangedCallback;
                }
            }
        }


        void SelectedItem_RangeValueChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        #region Drawing Stuff

        private int itemLines = 2;
        public int ItemLines
        {
            get
            {
                return this.itemLines;
            }
            set
            {
                this.itemLines = value;
            }
        }

        private Rectangle ItemArea
        {
            get
            {
                // One item slot is ItemLines font lines high and inset by one pixel from each
                // side.
                return new Rectangle(1, 0, Width - 2, Font.Height * ItemLines);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        public void Draw(Graphics g)
        {
            SetGraphicsProperties(g);
            var format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            var limit = ItemArea;

            var title = new Rectangle(0, 0, Width, Font.Height);
            g.FillRectangle(Brushes.Black, title);
            if (MoreAttributesExist)
            {
                // A small white triangle pointing right at the end of the title bar, drawn while
                // MoreAttributesExist is true.
                g.FillPolygon(Brushes.White, new PointF[]
                {
                    new PointF(title.Right - 5, title.Top + 1),
                    new PointF(title.Right - 5, title.Bottom - 2),
                    new PointF(title.Right - 1, title.Top + title.Height / 2)
                });
            }

            // Centres one item slot vertically in the space below the title.
            int vOffset = (Height - title.Height) / 2 - (limit.Height / 2);
            limit.Offset(0, vOffset + title.Height);

            // Inflating by zero copies the centred slot; this copy becomes the framed box around
            // the selected entry.
            var rect = Rectangle.Inflate(limit, 0, 0);

            // work out how many entries we can draw from the selected index we have to be
            var itemCount = (Height - title.Height - limit.Y) / limit.Height;
            // Below the centre, there can be no more slots than entries below the selected index.
            // For example, with a height of 55, a font height of 10 and 2 item lines, the slot is
            // 20 high and sits at y = 22, so itemCount = (55 - 10 - 22) / 20 = 1; with
            // selectedIndex 0, it drops to 0.
            if (this.selectedIndex - itemCount < 0)
            {
                itemCount = this.selectedIndex;
            }
            // move to origin
            limit.Offset(0, itemCount * limit.Height);

            // With no attribute, only the title bar and the empty frame are drawn.
            var attribute = Attribute;
            if (attribute != null)
            {
                // When the level is in the context programmer, the selected box is filled black
                // and its caption drawn white.
                if (attribute.LevelInContextProgrammer)
                {
                    // draw on black
                    g.FillRectangle(Brushes.Black, rect);
                }
                // paint header
                g.DrawString(attribute.Name, Font, Brushes.White, title);
                var selectedItem = SelectedItem;

                // paint values
                var entriesToDraw = this.selectedIndex - itemCount;
                // Drawing starts below the centre and moves up one slot per entry, so higher
                // indices appear above. For example, with selectedIndex 3 and itemCount 1, entry 2
                // is drawn at y = 42 and entry 3 at y = 22; entry 4 would be at y = 2, which is
                // under the title, so the loop stops.
                for (int i = entriesToDraw; i < attribute.Functions.Count && limit.Y >= title.Height; i++)
                {
                    // With no selected function, nothing is written, but the loop still steps
                    // through the slots.
                    if (selectedItem != null)
                    {
                        string caption = attribute.Functions[i].GetCaption(false);
                        Brush brush = Brushes.Black;

                        // An off level shows "OFF" on the selected entry and blanks the others.
                        if (attribute.LevelOff)
                        {
                            if (i == selectedIndex)
                                caption = "OFF";
                            else
                                caption = "";
                        }

                        // This check runs after the off check, so if both are set, "ON" is shown.
                        if (attribute.LevelOn)
                        {
                            if (i == selectedIndex)
                                caption = "ON";
                            else
                                caption = "";
                        }

                        if (attribute.LevelInContextProgrammer && i == selectedIndex)
                        {
                            brush = Brushes.White;

                        }

                        g.DrawString(caption, Font, brush, limit, format);
                    }
                    // Moves up one slot, toward the title; the loop condition stops once a slot
                    // would overlap the title bar.
                    limit.Offset(0, -limit.Height);
                }
            }


            // Frames the centred selection box last, so it stays visible over any black fill.
            g.DrawRectangle(Pens.Black, rect);
        }

        #endregion

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            // Clearing Editor also sets Attribute to null, which unhooks the attribute's events
            // and the selected function's ValueChanged.
            Editor = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WheelFixtureAttributeScroll
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(2, 0, 1, 0);
            this.Name = "WheelScroll";
            this.Size = new System.Drawing.Size(54, 55);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
