/*
 * Adapts a ParametricLinearKeyFrameTransitionInfo to the visual-parameters interface of a WPF
 * control. The four double properties read straight through to the current info with no caching.
 * Both PropertyChanged and ElementChanged on the info are relayed as one ParameterChanged event
 * with EventArgs.Empty, and disposing detaches from the info.
 */
using System;
using System.Windows;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper.Info.Shapes;
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal sealed class ParametricLinearKeyFrameInfoAdapter
        : General.WpfControlLibrary.IParametricLinearTransitionVisualParameters, IDisposable
    {
        private ParametricLinearKeyFrameTransitionInfo info;

        public event EventHandler ParameterChanged;

        internal ParametricLinearKeyFrameInfoAdapter(ParametricLinearKeyFrameTransitionInfo transitionInfo)
        {
            this.Info = transitionInfo;
        }

        /// <summary>
        /// Setting Info to null unsubscribes both handlers; afterwards the four getters throw
        /// NullReferenceException. A second Dispose does nothing because the setter ignores an
        /// unchanged value.
        /// </summary>
        public void Dispose()
        {
            this.Info = null;
        }

        /// <summary>
        /// No null check, so these throw NullReferenceException whenever Info is null.
        /// </summary>
        public double Ceiling { get { return Info.Ceiling; } }
        public double Floor { get { return Info.Floor; } }
        public double TransitionMidPoint { get { return Info.TransitionMidPoint; } }
        public double TransitionWidth { get { return Info.TransitionWidth; } }

        /// <summary>
        /// Assigning the current info returns early, which keeps the handlers from being attached
        /// twice; otherwise the old info is detached before the new one is attached.
        /// </summary>
        public ParametricLinearKeyFrameTransitionInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                if (info == value)
                {
                    return;
                }

                if (info != null)
                {
                    info.PropertyChanged -= OnInfoPropertyChanged;
                    info.ElementChanged -= OnInfoPropertyChanged;
                }

                info = value;

                if (info != null)
                {
                    info.PropertyChanged += OnInfoPropertyChanged;
                    info.ElementChanged += OnInfoPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Sender and arguments are dropped, so listeners cannot tell which of the two source
        /// events fired.
        /// </summary>
        private void OnInfoPropertyChanged(object sender, EventArgs eArgs)
        {
            OnParameterChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises with this adapter as sender; with no subscribers nothing happens.
        /// </summary>
        private void OnParameterChanged(EventArgs eArgs)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, eArgs);
            }
        }
    }
}
