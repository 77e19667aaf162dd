// Stand-in for NewTek NDI's Finder, which cannot be had here: it would list the NDI streams that
// announce themselves on the network. There is no NDI runtime here, so its list stays empty.
using System;
using System.Collections.ObjectModel;

namespace NewTek.NDI
{
    public class Finder : IDisposable
    {
        public Finder(bool showLocalSources)
        {
            if (!NDIlib.IsInitialised)
            {
                throw new InvalidOperationException("NDIlib.initialize must succeed before a Finder is made.");
            }
        }

        public ObservableCollection<Source> Sources { get; } = new ObservableCollection<Source>();

        public void Dispose()
        {
            Sources.Clear();
        }
    }
}
