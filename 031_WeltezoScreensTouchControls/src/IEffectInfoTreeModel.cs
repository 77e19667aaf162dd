/*
 * Tree node over an effect info source, linked upward to its parent node.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Titan.PixelMapper.Info;

    internal interface IEffectInfoTreeModel
    {
        EffectInfoBase Source { get; }

        IEffectInfoTreeModel Parent { get; }
    }
}
