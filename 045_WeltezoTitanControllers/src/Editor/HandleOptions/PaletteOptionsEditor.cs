/*
 * Edits the option of the selected palette handles that controls firing nested palettes. A user
 * change writes the boolean to the FirePalettes playback property of each filtered palette in one
 * queued action. Writes made under Owner credentials are ignored.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    [MenuProvider("HandleOptions.Palettes")]
    public class PaletteOptionsEditor : BaseOptionsEditor<Handles.Custom.PaletteHandle, PaletteStateInfo>
    {
        #region Constants

        private const string ProviderName = "HandleOptions.Palettes";

        #endregion

        #region Properties

        public const string FireNestedPalettesPropertyId = ProviderName + ".FireNestedPalettes";
        [MenuProperty("FireNestedPalettes")] private readonly MenuProperty<bool> fireNestedPalettesProperty;

        /// <summary>
        /// Set once, in the constructor, from the playback controller passed in. The base
        /// constructor does not receive it.
        /// </summary>
        protected PlaybackController Playbacks { get; private set; }

        /// <summary>
        /// Looked up through Playbacks on each access, so it must not be read before the
        /// constructor assigns Playbacks.
        /// </summary>
        protected ICueLibrary CueLibrary
        {
            get { return Playbacks.TitanCueLibrary; }
        }

        #endregion

        #region IMenuProvider

        protected override string Name
        {
            get { return ProviderName; }
        }

        #endregion

        #region Release Properties

        protected IpcgbesMask ReleaseMask { get; set; }

        #endregion

        #region Construction

        public PaletteOptionsEditor(PlaybackController playbackController, Handles.HandleController handleController)
            : base(handleController)
        {
            // The checkbox starts out checked.
            fireNestedPalettesProperty = new MenuProperty<bool>(true)
                                             {
                                                 DisplayName = "Fire Nested Palettes"
                                             };

            Playbacks = playbackController;

            RegisterInterfaces();
        }

        #endregion

        #region BaseOptionsEditor

        protected override void FillFilteredHandles()
        {
            // Only palette handles among the selection are kept. FilteredItems in the handler is
            // drawn from this set.
            FilteredHandles = GetHandlesOfType<Handles.Custom.PaletteHandle>(AllSelectedHandles);
        }

        #endregion

        public bool FireNestedPalettes
        {
            get { return fireNestedPalettesProperty.Value; }
            set { fireNestedPalettesProperty.Value = value; }
        }

        [MenuPropertyChanged("FireNestedPalettes", "Set Fire Nested Palettes")]
        protected void FireNestedPalettes_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Null args or an Owner author queues nothing, so only other authors write to the
            // palettes.
            if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
            {
                QueueAction(
                    token =>
                        {
                            foreach (var palette in FilteredItems)
                            {
                                // Written per palette by PaletteInfo.Id as a playback property,
                                // not a cue property. The current FireNestedPalettes value is read
                                // when the action runs.
                                CueLibrary.SetPlaybackPropertyValue(token, palette.PaletteInfo.Id, new TitanProperty<PlaybackProperties>("FirePalettes", FireNestedPalettes));
                            }

                            // Cleared after the loop, once every palette shares the same value.
                            fireNestedPalettesProperty.MixedValues = false;
                        });
            }
        }
    }
}
