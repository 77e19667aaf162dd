/*
 * Maps a key frame, or a key frame's transition, to the visual that draws its transition curve,
 * choosing it by the transition's type id. Any other item, a missing transition, an unknown type
 * id or an exception while building the visual gives a NullTransitionVisual.
 */
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal sealed class TransitionVisualSelector : ITransitionVisualSelector
    {
        public TransitionVisual GetTransitionVisual(object item)
        {
            // A KeyFrameInfo is resolved to its transition; any other object is tried as a
            // transition itself and becomes null if it is not one.
            var keyframe = item as KeyFrameInfo;
            if(keyframe != null)
            {
                return GetVisualFromTransitionInfo(keyframe.Transition);
            }
            else
            {
                return GetVisualFromTransitionInfo(item as KeyFrameTransitionInfo);
            }
        }

        static TransitionVisual GetVisualFromTransitionInfo(KeyFrameTransitionInfo transitionInfo)
        {
            try
            {
                if(transitionInfo != null)
                {
                    switch(transitionInfo.TypeId)
                    {
                        case "LinearTransition":
                            return new LinearTransitionVisual();
                        case "ParametricLinearTransition":
                            // The cast throws if the info is not parametric linear, and the catch
                            // below turns that into a null visual.
                            return new ParametricLinearTransitionVisual(new ParametricLinearKeyFrameInfoAdapter((ParametricLinearKeyFrameTransitionInfo) transitionInfo));
                        case "EaseTransition":
                        // Ease and EaseBoth share one bounded visual; Bounce uses the same visual
                        // with Resolution 30, and an info that is not bounded leaves Info null.
                        case "EaseBothTransition":
                            return new BoundedTransitionVisual
                            {
                                Info = transitionInfo as BoundedKeyFrameTransitionInfo
                            };
                        case "BounceTransition":
                            return new BoundedTransitionVisual
                            {
                                Resolution = 30,
                                Info = transitionInfo as BoundedKeyFrameTransitionInfo
                            };
                        default:
                            return new NullTransitionVisual();
                    }
                }
            }
            catch
            {
                return new NullTransitionVisual();
            }
            // Reached only for a null transition, since every other path returns or throws inside
            // the switch.
            return new NullTransitionVisual();
        }
    }
}
