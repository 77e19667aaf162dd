/*
 * Presents one fixture function as a button in a lookup control: Fill copies the function's name
 * into Legend and attaches its swatch info, whose updates are turned into a frozen BitmapImage
 * exposed through Swatch. Property setters raise change notification only when the value actually
 * changes. The LookupControl click handlers read Function and InProgrammer to decide whether to
 * release the control or set this function, and then flip InProgrammer.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl
{
    /// <summary>
    /// View model meant to display a FixtureAttributeFunction in a colour palette.
    /// </summary>
    public class LookupControlFunctionViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured from the constructing thread, so swatch rebuilds triggered by Updated run on
        /// that thread's dispatcher.
        /// </summary>
        private Dispatcher Dispatcher;
        private string legend = string.Empty;
        private bool showLegend = true;
        private bool isCurrent = false;
        private bool inProgrammer = false;

        public LookupControlFunctionViewModel()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void OnDispose()
        {
            SwatchInfo = null;
            base.OnDispose();
        }

        public virtual string LookupModelType
        {
            get
            {
                return "Base";
            }
        }

        public IconController Icons { get; set; }

        /// <summary>
        /// A plain field with no notification; OnSwatchInfoUpdated requires it, so it must be set
        /// before SwatchInfo, as Fill does.
        /// </summary>
        public FixtureFunction Function;

        public string Legend
        {
            get { return legend; }
            set
            {
                if (legend != value)
                {
                    legend = value;
                    OnPropertyChanged("Legend");
                }
            }
        }

        public bool IsCurrent
        {
            get { return isCurrent; }
            set
            {
                if (isCurrent != value)
                {
                    isCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }

        public bool InProgrammer
        {
            get { return inProgrammer; }
            set
            {
                if (inProgrammer != value)
                {
                    inProgrammer = value;
                    OnPropertyChanged("InProgrammer");
                }
            }
        }

        public bool ShowLegend
        {
            get { return showLegend; }
            set
            {
                if (showLegend != value)
                {
                    showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        private SwatchStateInfo swatchInfo;
        public SwatchStateInfo SwatchInfo
        {
            get { return swatchInfo; }
            set
            {
                if (swatchInfo != value)
                {
                    // The old swatch is unhooked before the swap so only the current one can
                    // trigger rebuilds.
                    if(swatchInfo != null)
                    {
                        swatchInfo.Updated -= SwatchInfo_Updated;
                    }
                    swatchInfo = value;
                    if(swatchInfo != null)
                    {
                        swatchInfo.Updated += SwatchInfo_Updated;
                    }
                    // Rebuilds at once on every swap, so assigning null clears the image.
                    OnSwatchInfoUpdated();
                }
            }
        }

        private void SwatchInfo_Updated(object sender, System.EventArgs e)
        {
            // Queued asynchronously on the captured dispatcher, whichever thread raises Updated.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                OnSwatchInfoUpdated();
            }));
        }

        private void OnSwatchInfoUpdated()
        {
            BitmapImage image = null;
            
            // All four must be present; otherwise Swatch becomes null.
            if (SwatchInfo != null && SwatchInfo.Swatch != null && SwatchInfo.Swatch.Data != null && Function != null)
            {
                image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, and Freeze makes the image
                // immutable so it can be used from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new System.IO.MemoryStream(Function.SwatchInfo.Swatch.Data);
                image.EndInit();
                image.Freeze();

            }
            Swatch = image;
        }

        private BitmapImage swatch;
        public BitmapImage Swatch
        {
            get { return swatch; }
            set
            {
                if (swatch != value)
                {
                    swatch = value;
                    OnPropertyChanged("Swatch");
                }
            }
        }

        /// <summary>
        /// Overridden by LibraryFileFunctionViewModel without calling this version.
        /// </summary>
        public virtual void Fill(FixtureFunction function)
        {
            Function = function;

            if (Function != null)
            {
                Legend = Function.Name;
                SwatchInfo = Function.SwatchInfo;
            }
            else
            {
                // Only the legend is cleared here; SwatchInfo and Swatch keep their previous
                // values.
                Legend = string.Empty;
            }
        }
    }
}
