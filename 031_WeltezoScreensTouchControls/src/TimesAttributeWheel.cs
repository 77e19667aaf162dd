/*
 * Shows one fixture attribute's fade and delay times on a touch wheel and keeps that display in
 * step with the attribute. Assigning FixtureAttribute subscribes to the attribute's fade and delay
 * events. It also seeds both spans, the programmer flags and the function caption. Clearing it
 * unsubscribes and resets the wheel. Event callbacks are re-posted to the dispatcher before they
 * touch dependency properties. The span setters and the TimeCodeDisplayMode setter all go through
 * GetAcwTimeSpanDisplay, so the text properties follow the stored span and the current time-code
 * flag.
 */
using System.Windows;
using System.Windows.Input;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
    public class TimesAttributeWheel : AttributeWheelBase
    {
        /// <summary>
        /// Type id returned by TypeId and handed by TimesAttributeWheelView to OnApplyTemplateBase.
        /// </summary>
        public const string ItemTypeId = "TimesWheel";

        public override string TypeId { get { return ItemTypeId; } }

        public static readonly DependencyProperty EditDelayProperty =
            DependencyProperty.Register("EditDelay", typeof(bool), typeof(TimesAttributeWheel), new PropertyMetadata(false));

        public static readonly DependencyProperty AttributeFadeDisplayProperty =
            DependencyProperty.Register("AttributeFadeDisplay", typeof(string), typeof(TimesAttributeWheel), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AttributeFadeInProgrammerProperty =
            DependencyProperty.Register("AttributeFadeInProgrammer", typeof(bool), typeof(TimesAttributeWheel), new PropertyMetadata(false));

        public static readonly DependencyProperty AttributeDelayDisplayProperty =
            DependencyProperty.Register("AttributeDelayDisplay", typeof(string), typeof(TimesAttributeWheel), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AttributeDelayInProgrammerProperty =
            DependencyProperty.Register("AttributeDelayInProgrammer", typeof(bool), typeof(TimesAttributeWheel), new PropertyMetadata(false));

        public static readonly DependencyProperty AttributeTimesDisplayProperty =
            DependencyProperty.Register("AttributeTimesDisplay", typeof(string), typeof(TimesAttributeWheel), new PropertyMetadata(string.Empty));

        static TimesAttributeWheel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimesAttributeWheel), new FrameworkPropertyMetadata(typeof(TimesAttributeWheel)));
        }

        public TimesAttributeWheel()
        {
        }

        /// <summary>
        /// Attribute whose fade and delay events this wheel listens to; change it only through
        /// FixtureAttribute so the handlers move with it.
        /// </summary>
        protected IFixtureAttribute fixtureAttribute;

        /// <summary>
        /// Starts as Master through the implicit conversion from AcwTimeUsage; the initializer does
        /// not run the setter, so AttributeFadeDisplay keeps its empty default until the first
        /// assignment.
        /// </summary>
        private AcwTimeSpan attributeFade = AcwTimeUsage.Master;

        public AcwTimeSpan AttributeFade
        {
            get { return attributeFade; }
            // Storing the span and recomputing its text in one step keeps AttributeFadeDisplay
            // current; writing the field directly would skip that.
            set
            {
                attributeFade = value;
                AttributeFadeDisplay = GetAcwTimeSpanDisplay(attributeFade);
            }
        }

        /// <summary>
        /// Maps a span to text by usage type. Per-fixture, fixed and time-code spans are formatted
        /// by AcwTimeSpan.ToString with the inverted time-code flag and "s". Full, Disabled, Song
        /// and Master read Global, so a Master fade shows Global whatever TimeCodeDisplayMode is.
        /// Any other TimeType leaves the empty string.
        /// </summary>
        private string GetAcwTimeSpanDisplay(AcwTimeSpan attributeTime)
        {
            string displayValue = string.Empty;
            switch (attributeTime.TimeType)
            {
                case AcwTimeUsage.NotDefined:
                case AcwTimeUsage.Fixture:
                case AcwTimeUsage.FixtureFixed:
                case AcwTimeUsage.TimeCode:
                    displayValue = attributeTime.ToString(!TimeCodeDisplayMode, "s");
                    break;
                case AcwTimeUsage.Full:
                case AcwTimeUsage.Disabled:
                case AcwTimeUsage.Song:
                case AcwTimeUsage.Master:
                    displayValue = "Global";
                    break;
            }
            return displayValue;
        }

        public bool EditDelay
        {
            get { return (bool)GetValue(EditDelayProperty); }
            set { SetValue(EditDelayProperty, value); }
        }

        public string AttributeFadeDisplay
        {
            get { return (string)GetValue(AttributeFadeDisplayProperty); }
            set { SetValue(AttributeFadeDisplayProperty, value); }
        }

        public bool AttributeFadeInProgrammer
        {
            get { return (bool)GetValue(AttributeFadeInProgrammerProperty); }
            set { SetValue(AttributeFadeInProgrammerProperty, value); }
        }

        /// <summary>
        /// Backing span for the delay; like the fade, it starts as Master without running its
        /// setter.
        /// </summary>
        private AcwTimeSpan attributeDelay = AcwTimeUsage.Master;

        public AcwTimeSpan AttributeDelay
        {
            get { return attributeDelay; }
            set
            {
                attributeDelay = value;
                AttributeDelayDisplay = GetAcwTimeSpanDisplay(attributeDelay);
            }
        }

        public string AttributeDelayDisplay
        {
            get { return (string)GetValue(AttributeDelayDisplayProperty); }
            set { SetValue(AttributeDelayDisplayProperty, value); }
        }

        public bool AttributeDelayInProgrammer
        {
            get { return (bool)GetValue(AttributeDelayInProgrammerProperty); }
            set { SetValue(AttributeDelayInProgrammerProperty, value); }
        }

        public string AttributeTimesDisplay
        {
            get { return (string)GetValue(AttributeTimesDisplayProperty); }
            set { SetValue(AttributeTimesDisplayProperty, value); }
        }

        /// <summary>
        /// Handlers are detached from the old attribute before the field changes, so it stops
        /// updating this wheel, and are then attached to the new one. Assigning the same instance
        /// does nothing, and null resets the wheel.
        /// </summary>
        public IFixtureAttribute FixtureAttribute
        {
            get { return fixtureAttribute; }
            set
            {
                if (fixtureAttribute != value)
                {
                    if (fixtureAttribute != null)
                    {
                        fixtureAttribute.FadeChanged -= fixtureAttribute_FadeChanged;
                        fixtureAttribute.DelayChanged -= fixtureAttribute_DelayChanged;
                    }
                    fixtureAttribute = value;
                    if (fixtureAttribute != null)
                    {
                        fixtureAttribute.FadeChanged += fixtureAttribute_FadeChanged;
                        fixtureAttribute.DelayChanged += fixtureAttribute_DelayChanged;
                        AttributeName = fixtureAttribute.Name;

                        // The fade is taken from the attribute only when a fade object exists and
                        // FadeInProgrammer is set. A Master span still clears the flag: a
                        // programmer fade of type Master shows Global with
                        // AttributeFadeInProgrammer false.
                        if (fixtureAttribute.Fade != null && fixtureAttribute.FadeInProgrammer)
                        {
                            AttributeFade = fixtureAttribute.Fade.Time;
                            AttributeFadeInProgrammer = !(fixtureAttribute.Fade.Time.TimeType == AcwTimeUsage.Master);
                        }
                        else
                        {
                            AttributeFade = AcwTimeUsage.Master;
                            AttributeFadeInProgrammer = false;
                        }

                        // Same rule for delay, except that the fallback is Disabled rather than
                        // Master; both render as Global.
                        if (fixtureAttribute.Delay != null && fixtureAttribute.DelayInProgrammer)
                        {
                            AttributeDelay = fixtureAttribute.Delay.Time;
                            AttributeDelayInProgrammer = !(fixtureAttribute.Delay.Time.TimeType == AcwTimeUsage.Master);
                        }
                        else
                        {
                            AttributeDelay = AcwTimeUsage.Disabled;
                            AttributeDelayInProgrammer = false;
                        }
                        // Reads SelectedFunction.Name, so an assigned attribute needs a selected
                        // function.
                        AttributeTimesDisplay = fixtureAttribute.SelectedFunction.Name;
                    }
                    else
                    {
                        ResetWheel();
                    }
                }
            }
        }

        /// <summary>
        /// The fade event may be raised on another thread. The new span is posted to the dispatcher
        /// at Background priority because dependency properties must be set on the UI thread.
        /// </summary>
        private void fixtureAttribute_FadeChanged(object sender, AttributeTimeEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new AttributeTimeHandler(OnAttributeFadeChanged), e.Time);
        }

        /// <summary>
        /// Marks the fade as in the programmer unless the span is Master, then stores it. A
        /// FixtureFixed span is replaced by a span converted from the bare FixtureFixed usage. Both
        /// branches assign through AttributeFade, which refreshes the display text.
        /// </summary>
        private void OnAttributeFadeChanged(AcwTimeSpan attributeTime)
        {
            AttributeFadeInProgrammer = !(attributeTime.TimeType == AcwTimeUsage.Master);
            if (attributeTime.TimeType == AcwTimeUsage.FixtureFixed)
                AttributeFade = AcwTimeUsage.FixtureFixed;
            else
                AttributeFade = attributeTime;
        }

        private void fixtureAttribute_DelayChanged(object sender, AttributeTimeEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new AttributeTimeHandler(OnAttributeDelayChanged), e.Time);
        }

        /// <summary>
        /// Delay counterpart of OnAttributeFadeChanged, with the same Master and FixtureFixed
        /// rules.
        /// </summary>
        private void OnAttributeDelayChanged(AcwTimeSpan attributeTime)
        {
            AttributeDelayInProgrammer = !(attributeTime.TimeType == AcwTimeUsage.Master);
            if (attributeTime.TimeType == AcwTimeUsage.FixtureFixed)
                AttributeDelay = AcwTimeUsage.FixtureFixed;
            else
                AttributeDelay = attributeTime;
        }

        /// <summary>
        /// Typed signature that lets Dispatcher.BeginInvoke pass the span as the callback's single
        /// argument.
        /// </summary>
        public delegate void AttributeTimeHandler(AcwTimeSpan attributeTime);

        /// <summary>
        /// After the base reset, both spans return to Master, shown as Global. Both programmer
        /// flags clear and the function caption empties.
        /// </summary>
        protected override void OnResetWheel()
        {
            base.OnResetWheel();
            AttributeFade = AcwTimeUsage.Master;
            AttributeDelay = AcwTimeUsage.Master;

            AttributeFadeInProgrammer = false;
            AttributeDelayInProgrammer = false;
            AttributeTimesDisplay = string.Empty;
        }

        private bool timeCodeDisplayMode = false;

        /// <summary>
        /// The display strings are cached text, not computed on read, so a change reformats both of
        /// them at once; an unchanged value skips the work.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            get { return timeCodeDisplayMode; }
            set
            {
                if (timeCodeDisplayMode != value)
                {
                    timeCodeDisplayMode = value;
                    AttributeDelayDisplay = GetAcwTimeSpanDisplay(AttributeDelay);
                    AttributeFadeDisplay = GetAcwTimeSpanDisplay(AttributeFade);
                }
            }
        }

        /// <summary>
        /// Clearing FixtureAttribute after the base dispose detaches both handlers, so the
        /// attribute no longer references this wheel, and resets the shown values.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            FixtureAttribute = null;
        }
    }
}
