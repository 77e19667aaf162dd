/*
 * Decides which effect-grid rows are key frames and gives key-frame rows an icon and a legend. The
 * converter returns true only for a KeyFrameShapeElementViewModel whose ComponentInfo is a
 * KeyFrameInfo. The view model sets row depth from the component type. For key frames it watches
 * the icon-id property, resolves an icon through IconController, listens to that icon's Updated
 * event, and on the dispatcher thread refreshes IconSource and Legend. The legend text is shown
 * only when no icon image is available.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class ComponentIsKeyFrameElementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var keyFrameElementViewModel = value as KeyFrameShapeElementViewModel;
            if (keyFrameElementViewModel != null)
            {
                var keyFrameInfo = keyFrameElementViewModel.ComponentInfo as KeyFrameInfo;
                if(keyFrameInfo != null)
                {
                    return true;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so any binding that tries to write back fails here.
            throw new Exception("Can't convert back");
        }
    }

    public class KeyFrameShapeElementViewModel : EffectGridElementViewModel
    {
        /// <summary>
        /// Captured from the thread that runs the constructor, so every icon refresh is queued to
        /// that thread.
        /// </summary>
        private readonly Dispatcher Dispatcher;

        /************ Icon **************/

        private WpfIconController iconController;

        public WpfIconController IconController
        {
            get
            {
                return iconController;
            }
            set
            {
                // A newly supplied controller re-runs the icon lookup. During construction it is
                // still null, so no icon is resolved then.
                if (value != iconController)
                {
                    iconController = value;
                    IconId_ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        private MenuProperty<int> iconIdProperty;

        /// <summary>
        /// Swapping the property moves the ValueChanged subscription to the new instance. Setting
        /// null, as OnDispose does, also drops the icon info and its Updated subscription.
        /// </summary>
        private MenuProperty<int> IconIdProperty
        {
            get
            {
                return iconIdProperty;
            }
            set
            {
                if (value != iconIdProperty)
                {
                    if (iconIdProperty != null)
                    {
                        iconIdProperty.ValueChanged -= IconId_ValueChanged;
                    }

                    iconIdProperty = value;

                    if (iconIdProperty != null)
                    {
                        iconIdProperty.ValueChanged += IconId_ValueChanged;
                    }
                    else
                    {
                        IconInfo = null;
                    }

                    IconId_ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        void IconId_ValueChanged(object sender, EventArgs e)
        {
            if (IconController != null)
            {
                // Remember: IconId is the Icon actual Id in the Console here
                KeyFrameInfo info = ComponentInfo as KeyFrameInfo;

                // The id is read from ComponentInfo, not from the property that raised the event.
                // An id of 0 or less means no icon, so any previous icon info is cleared.
                if (info != null && info.IconId > 0)
                {
                    IconInfo = IconController.GetIconInfo(info.IconId) as WpfIconStateInfo;
                }
                else
                {
                    IconInfo = null;
                }
            }
            else
            {
                IconInfo = null;
            }
        }

        private WpfIconStateInfo iconInfo;

        private WpfIconStateInfo IconInfo
        {
            get
            {
                return iconInfo;
            }
            set
            {
                // Each real change, including to null, moves the Updated subscription and
                // schedules a refresh, so IconSource and Legend follow the new icon.
                if (iconInfo != value)
                {
                    if (iconInfo != null)
                    {
                        iconInfo.Updated -= IconInfo_Updated;
                    }

                    iconInfo = value;

                    if (iconInfo != null)
                    {
                        iconInfo.Updated += IconInfo_Updated;
                    }
                    else
                    {
                        IconSource = null;
                    }

                    Dispatcher.BeginInvoke(new VoidHandler(OnIconUpdated), new object[] { });
                }
            }
        }

        void IconInfo_Updated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(OnIconUpdated), new object[] { });
        }

        /// <summary>
        /// When icon data is present, the image replaces the text and Legend is emptied. Otherwise
        /// the key frame's own legend is shown, or nothing for other component types.
        /// </summary>
        void OnIconUpdated()
        {
            if (IconInfo != null && IconInfo.IconData != null)
            {
                IconSource = iconInfo.IconData.ImageSource;
                Legend = string.Empty;
            }
            else
            {
                IconSource = null;
                Legend = ComponentInfo is KeyFrameInfo ? ((KeyFrameInfo)ComponentInfo).Legend : string.Empty;
            }
        }

        private string legend = string.Empty;

        public string Legend
        {
            get
            {
                // A separator is added for display: a stored legend "Intro" reads ": Intro", while
                // null, empty or whitespace reads as empty.
                if(!string.IsNullOrWhiteSpace(legend))
                {
                    return ": " + legend;
                }

                return string.Empty;
            }
            set
            {
                if (this.legend != value)
                {
                    legend = value;
                    OnPropertyChanged("Legend");
                }
            }
        }

        private ImageSource iconSource;

        public ImageSource IconSource
        {
            get
            {
                return iconSource;
            }
            set
            {
                if (iconSource != value)
                {
                    iconSource = value;
                    OnPropertyChanged("IconSource");
                }
            }
        }

        /// <summary>
        /// Dropping the icon-id property unhooks both event subscriptions before the base disposal
        /// runs.
        /// </summary>
        protected override void OnDispose()
        {
            IconIdProperty = null;
            base.OnDispose();
        }

        public KeyFrameShapeElementViewModel(EffectInfoBase componentInfo, KeyFrameShapeElementViewModel parent, int numberOfWheels, ContextExecutor scriptExecutor)
            : base(componentInfo, parent, numberOfWheels, scriptExecutor, null)
        {
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs inside the base constructor, before this class's constructor body assigns
        /// Dispatcher. Depth follows component type: super shape 0, key-frame shape 1, key frame 2,
        /// transition 3. Any other type keeps the base's indentation and parent.
        /// </summary>
        protected override void SetIndentation(EffectInfoBase componentInfo, EffectGridElementViewModel parent)
        {
            if (componentInfo is Weltezo.Titan.PixelMapper.Info.Shapes.SuperShapeInfo)
            {
                this.Indentation = 0;
                // A super shape is the top of its tree, so it is made its own Parent.
                this.Parent = this;
            }
            else if (componentInfo is Weltezo.Titan.PixelMapper.Info.Shapes.KeyFrameShapeInfo)
            {
                this.Indentation = 1;
                Parent = parent;
            }
            else if (componentInfo is Weltezo.Titan.PixelMapper.Info.Shapes.KeyFrameInfo)
            {
                this.Indentation = 2;
                Parent = parent;
                this.Legend = ((Weltezo.Titan.PixelMapper.Info.Shapes.KeyFrameInfo)componentInfo).Legend;
                // Only key frames hook up the icon-id property, which keeps IconSource and the
                // icon-driven Legend current.
                this.IconIdProperty = ((Weltezo.Titan.PixelMapper.Info.Shapes.KeyFrameInfo)componentInfo).IconIdProperty;
            }
            else if (componentInfo is Weltezo.Titan.PixelMapper.Info.Shapes.KeyFrameTransitionInfo)
            {
                this.Indentation = 3;
                Parent = parent;
            }
        }
    }
}
