// Stand-in for NewTek NDI's WPF ReceiveView, which cannot be had here: a control that would show
// the video of the source it is connected to. It holds the connection settings and reports their
// changes; no video arrives here, so it shows nothing.
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace NewTek.NDI.WPF
{
    public class ReceiveView : Control, INotifyPropertyChanged, IDisposable
    {
        private Source connectedSource;
        private bool isTallyEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public Source ConnectedSource
        {
            get { return connectedSource; }
            set
            {
                if (connectedSource != value)
                {
                    connectedSource = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectedSource)));
                }
            }
        }

        public bool IsTallyEnabled
        {
            get { return isTallyEnabled; }
            set
            {
                if (isTallyEnabled != value)
                {
                    isTallyEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTallyEnabled)));
                }
            }
        }

        public void Dispose()
        {
            ConnectedSource = null;
        }
    }
}
