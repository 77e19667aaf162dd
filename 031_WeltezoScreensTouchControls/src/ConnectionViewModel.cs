namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.General.WpfControlLibrary;

    /// <summary>
    /// A connection drawn on the TitanNet settings screen between a DMX line and the node that
    /// renders it.
    /// </summary>
    public class ConnectionViewModel : ViewModelBase
    {
        private DmxLineViewModel line;
        private TitanNetNodeViewModel node;

        public DmxLineViewModel Line
        {
            get { return line; }
            set
            {
                if (line != value)
                {
                    line = value;
                    OnPropertyChanged(nameof(Line));
                }
            }
        }

        public TitanNetNodeViewModel Node
        {
            get { return node; }
            set
            {
                if (node != value)
                {
                    node = value;
                    OnPropertyChanged(nameof(Node));
                }
            }
        }
    }
}
