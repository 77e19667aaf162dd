/*
 * Shows a key frame transition as a tree element with no menu properties of its own; its Name
 * comes from the source's TypeId, and Update swaps the source element.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class KeyFrameTransitionViewModel : PixelMapElementViewModel
    {
        public KeyFrameTransitionViewModel(EffectInfoBase source, PixelMapElementViewModel parent)
            : base(source, parent)
        {
        }

        /// <summary>
        /// An empty sequence, so this element contributes no editable properties.
        /// </summary>
        internal override IEnumerable<KeyValuePair<EffectInfoBase, MenuProperty>> GetSourceProperties()
        {
            return Enumerable.Empty<KeyValuePair<EffectInfoBase, MenuProperty>>();
        }

        protected KeyFrameTransitionInfo Element
        {
            get
            {
                // Only the runtime type is checked; null passes through.
                return (KeyFrameTransitionInfo)Source;
            }
        }

        /// <summary>
        /// A null source keeps the previous Name; the base handling runs after the name is set.
        /// </summary>
        protected override void OnSourceElementChanged()
        {
            if (Source != null)
            {
                Name = Source.TypeId;
            }

            base.OnSourceElementChanged();
        }

        internal void Update(KeyFrameTransitionInfo transitionInfo)
        {
            Source = transitionInfo;
        }
    }
}
