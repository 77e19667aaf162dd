namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using NewTek.NDI;

    /// <summary>
    /// The one NDI finder the screens share. Each screen that searches for streams subscribes; the
    /// finder is made for the first subscriber and disposed after the last one leaves, and
    /// NdiFinderDisposed tells the screens so they can drop their results. FoundSources lists the
    /// streams the current finder has found. GetTargetFrameRate gives the frame rate the video
    /// views should draw at for the machine's present processor load.
    /// </summary>
    public class NdiHelper
    {
        private static readonly Lazy<NdiHelper> instance = new Lazy<NdiHelper>(() => new NdiHelper());
        private readonly object finderLock = new object();
        private Finder finder;
        private int subscribers;
        private PerformanceCounter cpuCounter;

        public const int FullFrameRate = 30;
        public const int ReducedFrameRate = 15;

        /// <summary>Processor load (percent) above which the views draw at the reduced rate.</summary>
        public const float BusyProcessorLoad = 75f;

        private NdiHelper()
        {
        }

        public static NdiHelper Instance => instance.Value;

        public event EventHandler NdiFinderDisposed;

        public bool HasFinderInstance
        {
            get
            {
                lock (finderLock)
                {
                    return finder != null;
                }
            }
        }

        /// <summary>The current finder's streams; an empty list while there is no finder.</summary>
        public ObservableCollection<Source> FoundSources
        {
            get
            {
                lock (finderLock)
                {
                    return finder?.Sources ?? new ObservableCollection<Source>();
                }
            }
        }

        public void SubscribeToFinder()
        {
            lock (finderLock)
            {
                subscribers++;
                if (finder == null)
                {
                    finder = new Finder(true);
                }
            }
        }

        public void UnsubscribeFromFinder()
        {
            Finder disposed = null;
            lock (finderLock)
            {
                if (subscribers > 0 && --subscribers == 0 && finder != null)
                {
                    disposed = finder;
                    finder = null;
                }
            }

            if (disposed != null)
            {
                disposed.Dispose();
                NdiFinderDisposed?.Invoke(this, EventArgs.Empty);
            }
        }

        public int GetTargetFrameRate()
        {
            try
            {
                if (cpuCounter == null)
                {
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                }

                return cpuCounter.NextValue() > BusyProcessorLoad ? ReducedFrameRate : FullFrameRate;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is PlatformNotSupportedException)
            {
                // No processor counter on this machine: draw at the full rate.
                return FullFrameRate;
            }
        }
    }
}
