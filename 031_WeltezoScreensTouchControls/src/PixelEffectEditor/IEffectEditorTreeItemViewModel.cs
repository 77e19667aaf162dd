/*
 * Tree item in the pixel effect editor. It binds a handle, exposes its state info and effect
 * source, tracks expansion and wheel count, and carries a ReuseId. It also accepts a menu system,
 * raises property changes, and is disposable.
 */
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    using System;
    using System.ComponentModel;
    using Weltezo.Screens.Touch.Controls.TextViewModel;
    using Titan.Controllers.Handles;
    using Titan.Controllers.Info;
    using Titan.PixelMapper.Info;

    internal interface IEffectEditorTreeItemViewModel : IContextExecutorContainer, IDisposable, INotifyPropertyChanged
    {
        Handle Handle { get; set; }

        StateInfo StateInfo { get; }

        EffectInfoBase EffectSource { get; }

        bool IsExpanded { get; set; }

        string ReuseId { get; }

        int WheelCount { get; set; }
    }
}
