/*
 * Builds and fills the view model, binds it as the data context, and uses its version title as the
 * window caption.
 */
using System.Windows;
using Weltezo.Titan;
using Weltezo.TitanMedia;

namespace TitanServer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            ViewModel = new MainWindowViewModel();
            ViewModel.Fill();
            
            DataContext = ViewModel;

            // This is read after Fill because the title stays empty until Fill has run.
            this.Title = ViewModel.TitanTitle;
        }

        public MainWindowViewModel ViewModel { get; set; }
    }
}
