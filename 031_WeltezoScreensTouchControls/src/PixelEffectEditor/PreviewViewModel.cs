/*
 * Base class for the editor's preview panels. It holds the element view model being previewed,
 * follows that element's source info, and forwards the info's property changes to
 * OnInfoPropertyChanged on the dispatcher thread. Assigning ElementViewModel updates Info, which
 * moves the PropertyChanged subscription to the new source, and then calls Fill so subclasses
 * rebuild their state.
 */
using System.Windows.Threading;
using Weltezo.Menus;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    public class PreviewViewModel : ViewModelBase
    {
        public PreviewViewModel()
        {
            // Captures the dispatcher of the thread that constructs this object; info changes are
            // marshalled to it.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher Dispatcher { get; set; }

        internal PixelMapElementViewModel ElementViewModel
        {
            get { return this.editingEffect; }
            set
            {
                // There is no equality check, so assigning the same element again still refreshes
                // Info and calls Fill.
                this.editingEffect = value;
                if (editingEffect != null)
                {
                    this.Info = editingEffect.Source;
                }
                else
                {
                    this.Info = null;
                }

                this.Fill();
            }
        }

        public EffectInfoBase Info
        {
            get { return this.info; }
            protected set
            {
                if (this.info != value)
                {
                    if (this.info != null)
                    {
                        this.info.PropertyChanged -= new System.EventHandler<ActionParameterChangedEventArgs>(info_PropertyChanged);
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.PropertyChanged += new System.EventHandler<ActionParameterChangedEventArgs>(info_PropertyChanged);
                    }
                    this.OnPropertyChanged("Info");
                }
            }
        }

        private void info_PropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.OnInfoPropertyChanged(e);
            }
            else
            {
                // The event arguments are queued with the call so the override receives them on
                // the dispatcher thread.
                this.Dispatcher.BeginInvoke(new System.Action<ActionParameterChangedEventArgs>(this.OnInfoPropertyChanged), e);
            }
        }

        internal virtual void OnInfoPropertyChanged(ActionParameterChangedEventArgs e)
        {

        }
        protected virtual void Fill()
        {
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clearing the element after base disposal drops the info subscription and runs Fill
            // once more with no element.
            ElementViewModel = null;
        }

        /// <summary>
        /// Reading TypeId on a subclass that does not override it throws NotImplementedException.
        /// </summary>
        public virtual string TypeId { get { throw new System.NotImplementedException("Should be overwritten"); } }

        private EffectInfoBase info;

        private PixelMapElementViewModel editingEffect;
    }
}
