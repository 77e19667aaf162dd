/*
 * Turns a DriveInfo into a list entry for a media browser. Assigning a different Info calls
 * OnInfoUpdated, which builds a two-line Name, copies the drive type into DriveIcon and sets
 * ItemPath to the drive's root directory. Name and ItemPath come from the MediaItemViewModel base.
 */
using System.IO;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaDriveViewModel
        : MediaItemViewModel
    {
        private DriveInfo info;

        private DriveType driveIcon;

        public DriveInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                if (info != value)
                {
                    info = value;
                    OnInfoUpdated();
                }
            }
        }

        public DriveType DriveIcon
        {
            get
            {
                return driveIcon;
            }
            set
            {
                if (driveIcon != value)
                {
                    driveIcon = value;
                    OnPropertyChanged("DriveIcon");
                }
            }
        }

        /// <summary>
        /// Only Fixed drives are called "Internal Drive", and their volume label is left out when
        /// empty. Every other drive type gets "Removable Drive" and the label is always inserted,
        /// so an empty label on "E:\" gives "Removable Drive\n (E:\)".
        /// </summary>
        protected override void OnInfoUpdated()
        {
            if (Info != null)
            {
                if (Info.DriveType == DriveType.Fixed)
                {
                    if (!string.IsNullOrEmpty(Info.VolumeLabel))
                    {
                        Name = string.Format("Internal Drive\n{0} ({1})", Info.VolumeLabel, Info.Name);
                    }
                    else
                    {
                        Name = string.Format("Internal Drive\n({0})", Info.Name);
                    }
                    
                }
                else
                {
                    Name = string.Format("Removable Drive\n{0} ({1})", Info.VolumeLabel, Info.Name);
                }

                DriveIcon = Info.DriveType;
                ItemPath = Info.RootDirectory.FullName;
            }
            else
            {
                // With no drive, every derived value is reset so the entry shows blank.
                Name = string.Empty;
                DriveIcon = DriveType.Unknown;
                ItemPath = string.Empty;
            }
        }
    }
}
