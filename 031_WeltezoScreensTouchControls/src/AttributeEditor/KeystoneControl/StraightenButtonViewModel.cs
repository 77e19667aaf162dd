/*
 * A button view model whose click runs Straighten on its Parent, generic over the element type
 * that parent uses for its parts. Parent must be set before any click.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    public class StraightenButtonViewModel<ElementT> : ButtonViewModel
        where ElementT : struct
    {
        public BladeAndKeystoneBaseViewModel<ElementT> Parent { get; set; }

        internal override void Click()
        {
            Parent.Straighten();
        }
    }
}
