/*
 * Hosts a single trigger visual whose class follows the group type of the bound TriggerModel, and
 * keeps that visual drawn as the model changes. Setting TriggerModel moves the PropertyChanged
 * subscription to the new model and then rebuilds or reuses the visual; later notifications are
 * brought onto the UI thread and either redraw the visual or, for a TriggerGroupType change, swap
 * its class. The first instance constructed copies brushes and a geometry from resources into
 * static fields of the visual classes, and ArrangeOverride keeps the visual's RenderSize equal to
 * the arranged size.
 */
using Weltezo.Screens.Touch.Controls.Timeline.Visuals;
using Weltezo.Titan.Controllers.Info;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class TimelineTriggerElement : FrameworkElement
    {
        /// <summary>
        /// Holds at most one visual, because the old TriggerVisual is removed before a new one is
        /// added.
        /// </summary>
        private VisualCollection visualChildren;

        public TimelineTriggerElement()
        {
            this.visualChildren = new VisualCollection(this);
            // The static flag makes the lookup run once per process, from the first instance, and
            // it is set first, so missing resources are not looked up again; the element has no
            // parent yet, so only application and theme resources are reachable.
            if (!foundResources)
            {
                foundResources = true;
                this.LocateResources();
            }
        }

        /// <summary>
        /// A missing key or a resource of another type leaves the field null through the as cast;
        /// selectedTriggerBrush feeds both the selected and the active brush.
        /// </summary>
        private void LocateResources()
        {
            TimelineTriggerVisual.DefaultDarkForegroundBrush = this.TryFindResource("defaultDarkForegroundBrush") as Brush;
            TimelineTriggerVisual.DefaultForegroundBrush = this.TryFindResource("defaultForegroundColour") as Brush;
            TimelineTriggerVisual.DefaultBackgroundBrush = this.TryFindResource("defaultTriggerBrush") as Brush;
            TimelineTriggerVisual.DefaultSelectedBrush = this.TryFindResource("selectedTriggerBrush") as Brush;
            TimelineTriggerVisual.DefaultHighlightBrush = this.TryFindResource("handleHighlighted") as Brush;
            TimelineTriggerVisual.DefaultActiveBrush = this.TryFindResource("selectedTriggerBrush") as Brush;
            TimelineTriggerVisual.DefaultBorderBrush = this.TryFindResource("defaultBorderBrush") as Brush;
            TimelineTriggerVisual.DefaultSelectedBorderBrush = this.TryFindResource("selectedTriggerBorderBrush") as Brush;
            TimelineTriggerVisual.DefaultHighlightBorderBrush = this.TryFindResource("highlightedTriggerBorderBrush") as Brush;
            TimelinePlaybackTriggerVisual.PlaybackTriggerBackgroundBrush = this.TryFindResource("greenCueHandleBackgroundBrush") as Brush;
            TimelinePlaybackTriggerVisual.PlaybackTriggerSelectedBackgroundBrush = this.TryFindResource("fixtureInEditorButtonPressedInBrush") as Brush;
            TimelinePlaybackTriggerVisual.PlaybackTriggerActiveBackgroundBrush = this.TryFindResource("activeGreenCueHandleBackgroundBrush") as Brush;
            TimelineWaitForGoTriggerVisual.WaitForGoGeometry = this.TryFindResource("waitForGoTriggerGeometry") as Geometry;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(Int32 index)
        {
            if (index < 0 || index >= this.visualChildren.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return this.visualChildren[index];
        }

        private static bool foundResources = false;

        public TimelineTriggerGroupViewModel TriggerModel
        {
            get { return (TimelineTriggerGroupViewModel)this.GetValue(TriggerModelProperty); }
            set { this.SetValue(TriggerModelProperty, value); }
        }

        public static readonly DependencyProperty TriggerModelProperty = DependencyProperty.Register("TriggerModel", typeof(TimelineTriggerGroupViewModel), typeof(TimelineTriggerElement), new FrameworkPropertyMetadata(null, OnTriggerModelChanged));

        private static void OnTriggerModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineTriggerElement owner = (TimelineTriggerElement)d;

            TimelineTriggerGroupViewModel oldModel = (TimelineTriggerGroupViewModel)e.OldValue;
            // By the time the callback runs, TriggerModel already returns the new value.
            TimelineTriggerGroupViewModel newModel = owner.TriggerModel;

            owner.OnTriggerModelChanged(oldModel, newModel);
        }

        protected virtual void OnTriggerModelChanged(TimelineTriggerGroupViewModel oldModel, TimelineTriggerGroupViewModel newModel)
        {
            // Unhooking the old model first means it stops redrawing this element once replaced.
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= this.TriggerModel_PropertyChanged;
            }

            if (newModel != null)
            {
                newModel.PropertyChanged += this.TriggerModel_PropertyChanged;
            }

            OnTriggerModelChanged();
        }

        protected void OnTriggerModelChanged()
        {
            // The base visual class is used for a null model, null group info or any other group
            // type.
            Type type = typeof(TimelineTriggerVisual);

            if (this.TriggerModel != null && this.TriggerModel.TriggerGroupInfo != null)
            {
                switch (this.TriggerModel.TriggerGroupInfo.TriggerGroupType)
                {
                    case TimelineTriggerTypes.Playback:
                        type = typeof(TimelinePlaybackTriggerVisual);
                        break;
                    case TimelineTriggerTypes.WaitForGo:
                        type = typeof(TimelineWaitForGoTriggerVisual);
                        break;
                }
            }

            // A new visual is made only when the class must change; otherwise the instance is kept
            // and just given the model.
            if (this.TriggerVisual == null || this.TriggerVisual.GetType() != type)
            {
                if (this.TriggerVisual != null)
                {
                    // Removed from the visual children before the TriggerVisual setter disposes
                    // it.
                    this.visualChildren.Remove(this.TriggerVisual);
                }

                // Each of the three classes needs a public parameterless constructor; RenderSize
                // is copied because ArrangeOverride only reaches the visual present during layout.
                this.TriggerVisual = (TimelineTriggerVisual)Activator.CreateInstance(type);
                this.TriggerVisual.Model = this.TriggerModel;
                this.TriggerVisual.RenderSize = this.RenderSize;
                this.visualChildren.Add(this.TriggerVisual);
            }
            else
            {
                this.TriggerVisual.Model = this.TriggerModel;
            }

            // An empty property name isn't "TriggerGroupType", so this redraws the visual without
            // re-entering the type check.
            this.OnTriggerModelPropertyChanged(String.Empty);
        }

        private void TriggerModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // The model may raise events on another thread; there the handling is queued with
            // BeginInvoke and runs later, while on the UI thread it runs at once.
            if (this.Dispatcher.CheckAccess())
            {
                this.OnTriggerModelPropertyChanged(e.PropertyName);
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.OnTriggerModelPropertyChanged(e.PropertyName);
                }));
            }
        }

        protected virtual void OnTriggerModelPropertyChanged(String propertyName)
        {
            // Notifications before any visual exists are ignored.
            if (this.TriggerVisual != null)
            {
                if (propertyName == "TriggerGroupType")
                {
                    this.OnTriggerModelChanged();
                }
                else
                {
                    this.TriggerVisual.Render();
                }
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.TriggerVisual != null)
            {
                // Each arrange passes the final size on, so the visual draws across the arranged
                // area.
                this.TriggerVisual.RenderSize = finalSize;
            }
            return finalSize;
        }

        private TimelineTriggerVisual TriggerVisual
        {
            get { return this.triggerVisual; }
            set
            {
                // Only a different instance disposes the replaced visual; assigning the same one
                // does nothing.
                if (this.triggerVisual != value)
                {
                    if (this.triggerVisual != null)
                    {
                        this.triggerVisual.Dispose();
                    }
                    this.triggerVisual = value;
                }
            }
        }

        private TimelineTriggerVisual triggerVisual;
    }
}
