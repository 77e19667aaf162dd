/*
 * Holds one main content object and two alternative ones of the same reference type, and raises a
 * property change for whichever slot is assigned. Because TContent is constrained to classes, the
 * != checks compare references, so assigning the same instance again raises nothing.
 */
namespace Weltezo.Screens.Touch
{
    public class DualContent<TContent> : Weltezo.General.WpfControlLibrary.ViewModelBase where TContent : class
    {
        private TContent content;
        public TContent Content
        {
            get { return content; }
            set
            {
                if (content != value)
                {
                    content = value;
                    OnPropertyChanged("Content");
                }
            }
        }

        private TContent dual1Content;
        public TContent Dual1Content
        {
            get { return dual1Content; }
            set
            {
                if (dual1Content != value)
                {
                    dual1Content = value;
                    OnPropertyChanged("Dual1Content");
                }
            }
        }

        private TContent dual2Content;
        public TContent Dual2Content
        {
            get { return dual2Content; }
            set
            {
                if (dual2Content != value)
                {
                    dual2Content = value;
                    OnPropertyChanged("Dual2Content");
                }
            }
        }

        public DualContent() { }

        /// <summary>
        /// Assigns through the property, so the change notification also fires during construction.
        /// </summary>
        public DualContent(TContent content){
            Content = content;            
        }
    }
}
