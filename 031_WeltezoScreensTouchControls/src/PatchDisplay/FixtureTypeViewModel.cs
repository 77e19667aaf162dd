namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Titan.Controllers;

    /// <summary>
    /// A fixture type in the type lists and filters of the patch, channel, palette and show
    /// library screens. Id 0 (AllTypesInfo) is the entry for all types.
    /// </summary>
    public class FixtureTypeViewModel : ViewModelBase
    {
        public static readonly AcwFixtureModelInformation AllTypesInfo = new AcwFixtureModelInformation { Id = 0, Model = "All" };

        private AcwFixtureModelInformation info;
        private IFixtureTypeColourProvider colourProvider;

        public AcwFixtureModelInformation Info
        {
            get { return info; }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnPropertyChanged(nameof(Info));
                    OnPropertyChanged(nameof(Id));
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(Colour));
                }
            }
        }

        /// <summary>
        /// Gives each type its colour in the lists.
        /// </summary>
        public IFixtureTypeColourProvider ColourProvider
        {
            get { return colourProvider; }
            set
            {
                if (colourProvider != value)
                {
                    colourProvider = value;
                    OnPropertyChanged(nameof(Colour));
                }
            }
        }

        public int Id => info?.Id ?? 0;

        public string Name => info?.Model;

        public AcwColour Colour => info == null ? null : colourProvider?.GetFixtureTypeColour(info.Model);
    }
}
