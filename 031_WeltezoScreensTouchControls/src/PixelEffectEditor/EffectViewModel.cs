/*
 * Root node of the effect editor tree. A PixelMapEffectHandle supplies a state-info object, and
 * when that object reports Updated (possibly off the UI thread) the node moves to its dispatcher,
 * takes the info's current effect as Source and renames itself as a mask or pixel-map effect.
 * Changing Source rebuilds the children: a video overlay effect becomes the only child, otherwise
 * animations are followed by layers, and FillChild inserts a fresh node where a position flips
 * between animation and layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Screens.Touch.Controls.TextViewModel;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class EffectViewModel : EffectElementViewModel, IEffectEditorTreeItemViewModel, IContextExecutorContainer
    {
        public EffectViewModel()
            : base(null, null)
        {
            Name = "Pixel Map Effect";
        }

        /// <summary>
        /// A handle that is not a PixelMapEffectHandle becomes null through the as-cast, which
        /// clears both EffectHandle and Info.
        /// </summary>
        public Handle Handle { get => EffectHandle; set => EffectHandle = value as PixelMapEffectHandle; }

        public StateInfo StateInfo => effectStateInfo;

        public EffectInfoBase EffectSource => Effect;

        /// <summary>
        /// Every instance returns the same string, so all effect nodes share one reuse id.
        /// </summary>
        public string ReuseId => nameof(PixelMapEffectHandle);

        private PixelMapEffectHandle effectHandle;
        public PixelMapEffectHandle EffectHandle
        {
            get => effectHandle;
            set
            {
                if (effectHandle != value)
                {
                    effectHandle = value;

                    if (effectHandle != null)
                    {
                        Info = effectHandle.Info;
                    }
                    else
                    {
                        Info = null;
                    }
                }
            }
        }

        private PixelMapEffectStateInfo effectStateInfo;
        public PixelMapEffectStateInfo Info
        {
            get => effectStateInfo;
            set
            {
                if (effectStateInfo != value)
                {
                    // Unsubscribe from update events for effect state info.
                    if (effectStateInfo != null)
                    {
                        effectStateInfo.Updated -= effectStateInfo_Updated;
                    }

                    effectStateInfo = value;

                    // Hook up any new events for new effect state info.
                    if (effectStateInfo != null)
                    {
                        effectStateInfo.Updated += effectStateInfo_Updated;
                    }

                    OnEffectInfoChanged();
                }
            }
        }

        private void effectStateInfo_Updated(object sender, EventArgs e)
        {
            // When Updated is raised off the dispatcher's thread, OnEffectInfoChanged is queued
            // asynchronously and does not run inside the handler.
            if (Dispatcher.CheckAccess())
            {
                OnEffectInfoChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnEffectInfoChanged));
            }
        }

        private void OnEffectInfoChanged()
        {
            if (Info != null)
            {
                // Update assigns Source, and the children are rebuilt only when a different effect
                // object is supplied.
                Update(Info.EffectInfo.Effect);
                // The name is set after Update because the base OnSourceElementChanged overwrites
                // Name with the source's TypeId.
                Name = Info.EffectInfo.Effect.BlockEffect ? " Mask Effect" : "Pixel Map Effect";
            }
        }

        protected EffectInfo Effect => (EffectInfo)Source;

        protected override void SynchroniseChildren()
        {
            if (Effect is var effect && effect != null)
            {
                //  Special case for animation/drawing.
                if (effect.GetVideoEffect() is VideoOverlayVisualEffect videoEffect && videoEffect != null)
                {
                    SynchroniseChildren(videoEffect.ToEnumerable());
                }
                else
                {
                    // Animations come first and layers after them, so a change in the animation
                    // count can turn a layer position into an animation position; FillChild deals
                    // with that.
                    SynchroniseChildren(Effect?.Animations.Concat<EffectInfoBase>(Effect.Layers));
                }
            }
            else
            {
                SynchroniseChildren((IEnumerable<EffectInfoBase>) null);
            }
        }

        protected override void FillChild<T>(int index, T element)
        {
            // Example: children [A1, L1] and new sources [A1, A2, L1]; at index 1 the child holds
            // a LayerInfo while the element is an AnimationInfo, so a new node for A2 is inserted
            // there, giving [A1, A2, L1], and at index 2 L1 is then refilled in place.
            if ((Children[index].Source is LayerInfo && element is AnimationInfo)
                || (Children[index].Source is AnimationInfo && element is LayerInfo))
            {
                // This guy has changed from an animation to a layer or vice versa and will need to be re-generated in such a way that
                // it can be synchronised.
                var child = CreateViewModel(element);
                child.SetMenuSystem(MenuEvents, IconController, WheelCount);
                Children.Insert(index, child);
            }
            else
            {
                base.FillChild(index, element);
            }
        }

        protected override PixelMapElementViewModel CreateViewModel(EffectInfoBase element)
        {
            // Any source that is not an AnimationInfo is cast to LayerInfo.
            return (element is AnimationInfo)
                ? (PixelMapElementViewModel)new EffectAnimationViewModel(element, this)
                : new EffectLayerViewModel((LayerInfo)element, this);
        }

        // Shred the handle contents, it needs to be disposed explicitly on this object only.
        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing the handle sets Info to null, which detaches effectStateInfo_Updated from
            // the state info.
            EffectHandle = null;
        }
    }
}
