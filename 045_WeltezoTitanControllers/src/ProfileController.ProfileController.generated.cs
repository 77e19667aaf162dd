/*
 * Holds the menu-bound property fields behind ProfileController's profile ids and legends. The
 * run, program and previous-run ids are distributed properties whose defaults are the Run, Program
 * and Theatre factory ids.
 */
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public partial class ProfileController
    {
        /// <summary>
        /// The coerce callback turns 0 into the Program factory id, so setting 0 makes Program the
        /// current profile.
        /// </summary>
        [MenuProperty("CurrentProfileId")] private readonly MenuProperty<int> currentProfileIdProperty = new MenuProperty<int>(0) { IsStatic = true, CoerceCallback = value => (value == 0) ? (int)FactoryProfiles.Program : value };
        [MenuProperty("CurrentProfileLegend")] private readonly MenuProperty<string> currentProfileLegendProperty = new MenuProperty<string>(string.Empty);
        [MenuProperty("EditProfileName")] private readonly MenuProperty<string> editProfileName = new MenuProperty<string>(string.Empty);
        [MenuProperty("SelectedProfileId")] private readonly MenuProperty<int> selectedProfileIdProperty = new MenuProperty<int>(0);
        [MenuProperty("SelectedProfileLegend")] private readonly MenuProperty<string> SelectedProfileLegendProperty = new MenuProperty<string>(string.Empty);
        /// <summary>
        /// These defaults match the fallbacks that DeleteProfile applies, and LoadProfiles resets
        /// run and program back to them.
        /// </summary>
        [MenuProperty("RunModeProfileId")] private readonly DistributedProperty<int> runModeProfileId = new DistributedProperty<int>((int)FactoryProfiles.Run);
        [MenuProperty("ProgramModeProfileId")] private readonly DistributedProperty<int> programModeProfileId = new DistributedProperty<int>((int)FactoryProfiles.Program) { DisplayName = "Selected Key Profile" };
        [MenuProperty("PreviousRunProfileId")] private readonly DistributedProperty<int> previousRunProfileId = new DistributedProperty<int>((int)FactoryProfiles.Theatre);
        [MenuProperty("PreviousRunProfileLegend")] private readonly MenuProperty<string> preiousRunProfileNameProperty = new MenuProperty<string>(string.Empty);
        [MenuProperty("SelectedHandle")]
        private readonly MenuProperty<Handle> selectedHandle = new MenuProperty<Handle>(null);
    }
}
