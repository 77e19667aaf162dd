/*
 * Picks the timeline visual that draws a key frame's transition, keyed on the transition's TypeId
 * string. GetDrawingVisual takes the KeyFrameInfo item and hands its Transition to
 * GetVisualFromTransitionInfo, which builds the matching visual and passes it the TypeId and the
 * shared VisualPen. A null transition, an unknown id or any exception during construction each end
 * in a KeyFrameTimelineNullTransitionVisual, so that method returns a visual in every case.
 * IsVisualCorrectType lets a caller check whether a visual it already holds was made for the same
 * TypeId.
 */
using System.ComponentModel;
using System.Windows.Media;
using Weltezo.Screens.Touch.Controls.Timeline.KeyFrame.Visuals;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls
{
    internal sealed class KeyFrameTimelineTransitionVisualSelector : IKeyFrameVisualSelector
    {
        #region Implementation of IKeyFrameVisualSelector, ITimelineVisualSelector

        /// <summary>
        /// The item is expected to be a KeyFrameInfo; only its Transition is used to choose the
        /// visual.
        /// </summary>
        public ITimelineKeyFrameVisual GetDrawingVisual(object item)
        {
            KeyFrameInfo keyFrame = item as KeyFrameInfo;
            return GetVisualFromTransitionInfo(keyFrame.Transition);
        }

        /// <summary>
        /// False when there is no visual; otherwise the two TypeId strings are compared for
        /// equality. For example, "EaseTransition" against "EaseBothTransition" gives false, even
        /// though both map to the same visual class.
        /// </summary>
        internal static bool IsVisualCorrectType(KeyFrameTransitionInfo item, ITimelineKeyFrameVisual existingVisual)
        {
            if (existingVisual == null)
            {
                return false;
            }
            else
            {
                return item.TypeId == existingVisual.TypeId;
            }
        }

        ITimelineVisual ITimelineVisualSelector.GetDrawingVisual(object item)
        {
            return GetDrawingVisual(item);
        }
        #endregion

        #region Implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region VisualPen
        /// <summary>
        /// Defaults to a solid red pen 4 units thick. The pen is read as each visual is built, and
        /// the selector keeps no list of visuals to update later.
        /// </summary>
        private Pen visualPen = new Pen(new SolidColorBrush(Colors.Red), 4);

        [Bindable(true)]
        public Pen VisualPen
        {
            get
            {
                return visualPen;
            }

            set
            {
                // Raises PropertyChanged only when a different reference is assigned.
                if (visualPen != value)
                {
                    visualPen = value;
                    OnPropertyChanged("VisualPen");
                }
            }
        }
        #endregion

        private ITimelineKeyFrameVisual GetVisualFromTransitionInfo(KeyFrameTransitionInfo keyFrameTransitionInfo)
        {
            try
            {
                if (keyFrameTransitionInfo != null)
                {
                    switch (keyFrameTransitionInfo.TypeId)
                    {
                        case "LinearTransition":
                            return new KeyFrameTimelineLinearTransitionVisual { TypeId = keyFrameTransitionInfo.TypeId, VisualPen = this.VisualPen };
                        case "ParametricLinearTransition":
                            // The info goes to the constructor, whose Info setter casts it to
                            // ParametricLinearKeyFrameTransitionInfo; an info of another type
                            // throws, and the catch below handles it.
                            return new KeyFrameTimelineParametricLinearTransitionVisual(keyFrameTransitionInfo) { TypeId = keyFrameTransitionInfo.TypeId, VisualPen = this.VisualPen };
                        // Both ease kinds share one visual class; the as cast leaves Info null if
                        // the info is not a BoundedKeyFrameTransitionInfo.
                        case "EaseTransition":
                        case "EaseBothTransition":
                            return new KeyFrameTimelineBoundedTransitionVisual { Info = keyFrameTransitionInfo as BoundedKeyFrameTransitionInfo, VisualPen = this.VisualPen, TypeId = keyFrameTransitionInfo.TypeId };
                        case "BounceTransition":
                            // Same visual class as the ease kinds, with Resolution set to 60.
                            return new KeyFrameTimelineBoundedTransitionVisual { Resolution = 60, Info = keyFrameTransitionInfo as BoundedKeyFrameTransitionInfo, VisualPen = this.VisualPen, TypeId = keyFrameTransitionInfo.TypeId };
                        default:
                            // Unknown ids still get the TypeId and pen, so IsVisualCorrectType
                            // matches a later transition with the same unknown id.
                            return new KeyFrameTimelineNullTransitionVisual { VisualPen = this.VisualPen, TypeId = keyFrameTransitionInfo.TypeId };
                    }
                }
                else
                {
                    // With no transition, the result is a bare null visual with neither TypeId nor
                    // pen.
                    return new KeyFrameTimelineNullTransitionVisual();
                }
            }
            catch
            {
                // Any exception thrown while building a visual is swallowed and replaced by a bare
                // null visual.
                return new KeyFrameTimelineNullTransitionVisual();
            }
        }

        #region OnPropertyChanged
        private void OnPropertyChanged(string propertyId)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyId));
            }
        }
        #endregion
    }
}
