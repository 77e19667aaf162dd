/*
 * Narrows a show file browser to 3D object shows. Drives come from Show.GetDrives(true), only
 * versions of type Object3DShow are listed, and ImportAvailable becomes true when the selected
 * version's information has that type.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System.Collections.Generic;
    using Weltezo.Acw.Titan.Show;
    using static Weltezo.Titan.Controllers.ShowController;

    public class CaptureShowBrowserViewModel : ShowFileBrowserViewModelBase
    {
        private bool importAvailable;

        protected override IEnumerable<TitanShowFileDirectory> GetDrives()
        {
            return Show.GetDrives(true);
        }

        public bool ImportAvailable
        {
            get
            {
                return importAvailable;
            }
            set
            {
                if (importAvailable != value)
                {
                    importAvailable = value;
                    OnPropertyChanged("ImportAvailable");
                }
            }
        }

        protected override void OnSelectedVersionChange(AcwPathDeviceKey value)
        {
            base.OnSelectedVersionChange(value);

            // Reads SelectedVersion after the base handler has run; a version with no information
            // leaves import unavailable.
            var information = GetVersionInformation(SelectedVersion);
            ImportAvailable = information != null && information.FileType == AcwTitanShowFileType.Object3DShow;
        }

        protected override bool IsInFileTypesToDisplay(AcwShowVersionInformation version)
        {
            return version.FileType == AcwTitanShowFileType.Object3DShow;
        }
    }
}
