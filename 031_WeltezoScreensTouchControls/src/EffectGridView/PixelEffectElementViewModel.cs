/*
 * A row view model for the pixel-effect grid. It sets indentation and parent by the kind of info:
 * effect 0, layer 1, element 2, animation 3. An effect row is its own parent, marking it as the
 * top level. The name of a block effect gets a "Stop " prefix, so an effect named Fade shows as
 * "Stop Fade". Any other kind of info leaves Indentation and Parent unchanged.
 */
using System.Collections.Generic;
using Weltezo.Screens.Gdi;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    public class PixelEffectElementViewModel : EffectGridElementViewModel
    {
        /// <summary>
        /// The group ids go to the base; PixelEffectView passes them only for effect rows and null
        /// for the rest.
        /// </summary>
        public PixelEffectElementViewModel(EffectInfoBase componentInfo, PixelEffectElementViewModel parent, int numberOfWheels, ContextExecutor scriptExecutor, IEnumerable<int> groupIds)
            : base(componentInfo, parent, numberOfWheels, scriptExecutor, groupIds)
        {
        }

        protected override void SetIndentation(EffectInfoBase componentInfo, EffectGridElementViewModel parent)
        {
            if (componentInfo is EffectInfo)
            {
                Indentation = 0;
                this.Parent = this; // Effect is always the top level so use as reference as top level
                if (((EffectInfo)componentInfo).BlockEffect)
                {
                    Name = "Stop " + Name;
                }
            }
            else if (componentInfo is LayerInfo)
            {
                Indentation = 1;
                Parent = parent;
            }
            else if (componentInfo is ElementInfo)
            {
                Indentation = 2;
                Parent = parent;
            }
            else if (componentInfo is AnimationInfo)
            {
                Indentation = 3;
                Parent = parent;
            }
        }
    }
}
