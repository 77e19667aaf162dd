/*
 * Item view model for one attribute function button. It follows the function's value changes and
 * the swatch updates of a FixtureFunction, and turns them into a caption, a range value and a
 * frozen swatch bitmap. Event handlers queue their work on the dispatcher of the constructing
 * thread. Selected and Programmer together give Highlight. Assigning null to Function, which
 * disposal does, drops both subscriptions.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System.IO;
using System.Windows.Media.Imaging;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl
{
    public class UniversalAttributeFunctionViewModel : General.WpfControlLibrary.ViewModelBase
    {
        System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        public UniversalAttributeFunctionViewModel()
        {
            Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }
        private AttributeFunction functionInfo;
        /// <summary>
        /// Swapping the function moves the ValueChanged subscription and refreshes name, caption
        /// and value. FillSwatchInfo runs in every case, so a null function or one that is not a
        /// FixtureFunction clears the swatch.
        /// </summary>
        public AttributeFunction Function
        {
            get => functionInfo;
            set
            {
                if (functionInfo != value)
                {
                    if (functionInfo != null)
                    {
                        functionInfo.ValueChanged -= functionInfo_ValueChanged;
                    }

                    functionInfo = value;

                    if (functionInfo != null)
                    {
                        functionInfo.ValueChanged += functionInfo_ValueChanged;

                        Name = Function.Name;

                        SetValues();
                    }

                    FillSwatchInfo(functionInfo as FixtureFunction);


                    OnPropertyChanged("Function");
                }
            }
        }

        private void FillSwatchInfo(FixtureFunction functionInfo)
        {
            if (functionInfo != null)
            {
                this.SwatchInfo = functionInfo.SwatchInfo;
                LoadSwatch();
            }
            else
            {
                this.SwatchInfo = null;
                LoadSwatch();
            }
        }

        private SwatchStateInfo swatchStateInfo;

        /// <summary>
        /// Moves the Updated subscription whenever the swatch info object changes; when the same
        /// object is assigned again, nothing happens.
        /// </summary>
        protected SwatchStateInfo SwatchInfo
        {
            get { return swatchStateInfo; }
            set { if (this.swatchStateInfo != value)
                {
                    if(swatchStateInfo != null)
                    {
                        swatchStateInfo.Updated -= SwatchInfo_Updated;

                    }
                    this.swatchStateInfo = value;

                    if(swatchStateInfo != null)
                    {
                        swatchStateInfo.Updated += SwatchInfo_Updated;

                    }

                } }
        }

        private void SwatchInfo_Updated(object sender, System.EventArgs e)
        {
            Dispatcher.BeginInvoke((Menus.VoidHandler)LoadSwatch);
        }

        /// <summary>
        /// Builds a new bitmap from the swatch bytes, or sets Swatch to null if any part is
        /// missing. OnLoad reads the whole stream during EndInit, and Freeze makes the image
        /// read-only so it can be used on other threads.
        /// </summary>
        private void LoadSwatch()
        {
            BitmapImage image = null;

            FixtureFunction fixtureFunction = Function as FixtureFunction;

            if (SwatchInfo != null && SwatchInfo.Swatch != null && SwatchInfo.Swatch.Data != null && fixtureFunction != null)
            {


                image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(fixtureFunction.SwatchInfo.Swatch.Data);
                image.EndInit();
                image.Freeze();
            }

            Swatch = image;
        }

        void functionInfo_ValueChanged(object sender, System.EventArgs e)
        {
            Dispatcher.BeginInvoke((Menus.VoidHandler)SetValues);
        }


        /// <summary>
        /// Selected items show the function's caption and other items show the plain name. Range
        /// functions also copy their current value. When Function is null nothing changes, so a
        /// DisplayString set directly, such as the Off/Frozen placeholder, stays.
        /// </summary>
        protected virtual void SetValues()
        {
            if (Function != null)
            {
                if (Selected)
                {
                    DisplayString = Function.GetCaption(false);
                }
                else
                {
                    DisplayString = Name;
                }

                RangeAttributeFunction r = Function as RangeAttributeFunction;

                if (r != null)
                {
                    Value = r.RangeValue;
                }
            }
        }

        private float rangeValue;

        /// <summary>
        /// Range value in the same units the control's drag uses, where 250 px equals 1.0; the
        /// control reads it as the start value of a drag.
        /// </summary>
        public float Value
        {
            get { return rangeValue; }
            set { if (this.rangeValue != value) { this.rangeValue = value; OnPropertyChanged("Value"); } }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { if (this.name != value) { this.name = value; OnPropertyChanged("Name"); } }
        }

        private string display;
        public string DisplayString
        {
            get { return display; }
            set { if (this.display != value) { this.display = value; OnPropertyChanged("DisplayString"); } }
        }

        private bool selected;

        /// <summary>
        /// Highlight is recalculated here and in Programmer, so it always equals programmer
        /// &amp;&amp; selected. SetValues runs again because the caption depends on selection.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;

                    this.Highlight = programmer && selected;

                    SetValues();
                    OnPropertyChanged("Selected");
                }
            }
        }
        private bool programmer;

        public bool Programmer
        {
            get { return programmer; }
            set
            {
                if (this.programmer != value)
                {
                    this.programmer = value;
                    this.Highlight = programmer && selected;

                    OnPropertyChanged("Programmer");
                }
            }
        }
        private bool abprogrammer;

        /// <summary>
        /// Only reported through change notification; unlike Programmer it has no effect on
        /// Highlight.
        /// </summary>
        public bool ABProgrammer
        {
            get { return abprogrammer; }
            set
            {
                if (this.abprogrammer != value)
                {
                    this.abprogrammer = value;

                    OnPropertyChanged("ABProgrammer");
                }
            }
        }
        private bool highlight;

        public bool Highlight
        {
            get { return highlight; }
            set
            {
                if (this.highlight != value)
                {
                    this.highlight = value;

                    OnPropertyChanged("Highlight");
                }
            }
        }

        private BitmapImage swatch;
        public BitmapImage Swatch
        {
            get { return swatch; }
            set { if (this.swatch != value) { this.swatch = value; OnPropertyChanged("Swatch"); } }
        }


        /// <summary>
        /// Setting Function to null unsubscribes from value changes and, through FillSwatchInfo,
        /// from swatch updates.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            this.Function = null;
        }
    }

}
