/*
 * Holds the display settings for a group of handle LEDs and builds the per-handle LED views that
 * read them. Settings arrive as menu properties, either all together through OnPropertiesChanged
 * or one at a time through OnPropertiesChildChanged. Both handlers write the same fields and then
 * call InvalidateViews. Renderers such as LedHandleRenderer and BarGraphHandleRenderer read the
 * level properties as brightness for the empty, disabled, lowlit, programmer, selected and active
 * states. ShowHalo and OccupiedLedColour choose the colour, and ShowMimics lets live levels
 * replace the fixed ones.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class LedHandleGroupView : HardwareHandleGroupView, IHardwareGroupRenderer
    {
        #region Private/Pretected Members

        private bool showMimics = false;
        private const string ShowMimicsPropertyId = "ShowMimics";

        private HandleHaloView showHalo = HandleHaloView.None;
        private const string ShowHaloPropertyId = "ShowHalo";

        private AcwColour occupiedLedColour = new AcwColour(255, 255, 0, 0);
        private const string OccupiedLedColourPropertyId = "OccupiedLedColour";

        /// <summary>
        /// These defaults apply until properties override them. LedHandleRenderer compares
        /// SelectedLevel against zero to decide whether mimics take the place of the selection
        /// level.
        /// </summary>
        private float emptyLevel = 0.0f;
        private float disabledLevel = 0.01f; // Never off so the console looks on
        private float lowlightLevel = 0.06f;
        private float programmerLevel = 0.25f;
        private float selectedLevel = 1.00f;
        private float highlightLevel = 1.00f;

        #endregion // Private/Pretected Members

        #region Public Members

        public LedHandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage, int startIndex, HardwareGroup.InputSocket outputRenderSocket)
            : base(controller, group, page, followCurrentPage, startIndex, outputRenderSocket)
        {
        }

        public override void Dispose()
        {
            // The finally block makes base.Dispose run even if disposing the renderer description
            // throws. The reference is cleared so that a second Dispose call skips it.
            try
            {
                if (this.RendererDescription != null)
                {
                    this.RendererDescription.Dispose();
                    this.RendererDescription = null;
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        internal override void CreateAllViews(int handlesAcrossWidth)
        {
            // Builds one view per physical handle position, each bound to handle index i +
            // StartIndex on this group's page. With width 4 and StartIndex 10, the views cover
            // indices 10 to 13 and are stored in array slots 0 to 3. HandleViews is assigned only
            // after every view exists.
            HandleObserver.HandleView[] handleViews = new HandleObserver.HandleView[handlesAcrossWidth];
            for (int i = handlesAcrossWidth - 1; i >= 0; i--)
            {
                handleViews[i] = new LedHandleView(this, this.Page, i + this.StartIndex, this.FollowCurrentPage, this.programmers);
            }

            this.HandleViews = handleViews;
        }

        public bool ShowMimics
        {
            get { return this.showMimics; }
            set { this.showMimics = value; }
        }

        public HandleHaloView ShowHalo
        {
            get { return this.showHalo; }
            set { this.showHalo = value; }
        }

        public AcwColour OccupiedLedColour
        {
            get { return this.occupiedLedColour; }
            set { this.occupiedLedColour = value; }
        }

        public float EmptyLevel
        {
            get { return emptyLevel; }
            set { emptyLevel = value; }
        }

        public float DisabledLevel
        {
            get { return disabledLevel; }
            set { disabledLevel = value; }
        }

        public float LowlightLevel
        {
            get { return lowlightLevel; }
            set { lowlightLevel = value; }
        }

        public float ProgrammerLevel
        {
            get { return programmerLevel; }
            set { programmerLevel = value; }
        }

        public float SelectedLevel
        {
            get { return selectedLevel; }
            set { selectedLevel = value; }
        }

        /// <summary>
        /// Stored in highlightLevel. The property id ActiveLevel sets it in both property handlers.
        /// </summary>
        public float ActiveLevel
        {
            get { return highlightLevel; }
            set { highlightLevel = value; }
        }

        #endregion // Public Members

        #region Public Overrides

        protected override void OnPropertiesChildChanged(ActionParameterChangedEventArgs e)
        {
            // Only the changed property is applied. Unknown ids reach the default case but still
            // invalidate the views below. The casts for the first three ids throw
            // InvalidCastException if the parameter holds a different type.
            switch (e.PropertyId)
            {
                case ShowMimicsPropertyId:
                    this.ShowMimics = (bool)e.Parameter.Value;
                    break;

                case ShowHaloPropertyId:
                    this.ShowHalo = (HandleHaloView)e.Parameter.Value;
                    break;

                case OccupiedLedColourPropertyId:
                    this.OccupiedLedColour = (AcwColour)e.Parameter.Value;
                    break;

                case "EmptyLevel":
                    this.EmptyLevel = ParseFloatProperty(e.Parameter);
                    break;

                case "DisabledLevel":
                    this.DisabledLevel = ParseFloatProperty(e.Parameter);
                    break;

                case "LowlightLevel":
                    this.LowlightLevel = ParseFloatProperty(e.Parameter);
                    break;

                case "ProgrammerLevel":
                    this.ProgrammerLevel = ParseFloatProperty(e.Parameter);
                    break;

                case "SelectedLevel":
                    this.SelectedLevel = ParseFloatProperty(e.Parameter);
                    break;

                case "ActiveLevel":
                    this.ActiveLevel = ParseFloatProperty(e.Parameter);
                    break;

                default:
                    break;

            }

            this.InvalidateViews();
        }

        protected override void OnPropertiesChanged()
        {
            // Properties missing from the collection leave their current value, so defaults or
            // earlier settings survive a partial property set. When Properties is null, nothing is
            // updated and the views are not invalidated.
            if (this.Properties != null)
            {
                ActionParameter param;
                if (this.Properties.TryGetValue(ShowMimicsPropertyId, out param))
                {
                    this.ShowMimics = (bool)param.Value;
                }
                if (this.Properties.TryGetValue(ShowHaloPropertyId, out param))
                {
                    this.ShowHalo = (HandleHaloView)param.Value;
                }
                if (this.Properties.TryGetValue(OccupiedLedColourPropertyId, out param))
                {
                    this.OccupiedLedColour = (AcwColour)param.Value;
                }
                if (this.Properties.TryGetValue("EmptyLevel", out param))
                {
                    this.EmptyLevel = ParseFloatProperty(param);
                }
                if (this.Properties.TryGetValue("DisabledLevel", out param))
                {
                    this.DisabledLevel = ParseFloatProperty(param);
                }
                if (this.Properties.TryGetValue("ProgrammerLevel", out param))
                {
                    this.ProgrammerLevel = ParseFloatProperty(param);
                }
                if (this.Properties.TryGetValue("SelectedLevel", out param))
                {
                    this.SelectedLevel = ParseFloatProperty(param);
                }
                if (this.Properties.TryGetValue("ActiveLevel", out param))
                {
                    this.ActiveLevel = ParseFloatProperty(param);
                }
                if (this.Properties.TryGetValue("LowlightLevel", out param))
                {
                    this.LowlightLevel = ParseFloatProperty(param);
                }

                this.InvalidateViews();
            }
        }

        /// <summary>
        /// Accepts three forms. An int is widened, so 1 becomes 1.0. A string is parsed with the
        /// invariant culture, so "0.25" reads the same under any machine locale. Anything else must
        /// be a boxed float: any other boxed type, such as a double, makes the final unboxing cast
        /// throw InvalidCastException. An unparsable string throws FormatException.
        /// </summary>
        private float ParseFloatProperty(ActionParameter param)
        {
            if (param.Value is int)
            {
                return (int)param.Value;
            }
            if (param.Value is string)
            {
                return float.Parse((string)param.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return (float)param.Value;
        }

        #endregion // Public Overrides
    }
}
