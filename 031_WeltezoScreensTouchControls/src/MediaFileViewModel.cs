/*
 * Turns one FileInfo into a media list entry. Assigning a different Info calls OnInfoUpdated,
 * which copies the name, byte length, last write time, formatted size, image flag and full path
 * into bindable properties. IsSelected and IsConflicting are UI flags set from outside. Nothing in
 * this class computes them, and each notifies only on a real change.
 */
using System;
using System.IO;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaFileViewModel
        : MediaItemViewModel
    {
        private FileInfo info;

        /// <summary>
        /// Stays at DateTime.MinValue until a file is assigned.
        /// </summary>
        DateTime modifiedTime = DateTime.MinValue;

        string fileSizeText = string.Empty;

        /// <summary>
        /// Starts as true, before any file has been checked.
        /// </summary>
        bool isImage = true;

        public FileInfo Info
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

        public DateTime ModifiedTime
        {
            get
            {
                return modifiedTime;
            }
            set
            {
                if (modifiedTime != value)
                {
                    modifiedTime = value;
                    OnPropertyChanged("ModifiedTime");
                }
            }
        }

        public string FileSizeText
        {
            get
            {
                return fileSizeText;
            }
            set
            {
                if (fileSizeText != value)
                {
                    fileSizeText = value;
                    OnPropertyChanged("FileSizeText");
                }
            }
        }

        public bool IsImage
        {
            get
            {
                return isImage;
            }
            set
            {
                if (isImage != value)
                {
                    isImage = value;
                    OnPropertyChanged("IsImage");
                }
            }
        }

        /// <summary>
        /// A plain field, so setting it raises no change notification. Bindings see the size only
        /// through FileSizeText.
        /// </summary>
        public ulong FileSize;

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool isConflicting;

        public bool IsConflicting
        {
            get
            {
                return isConflicting;
            }
            set
            {
                if (isConflicting != value)
                {
                    isConflicting = value;
                    OnPropertyChanged("IsConflicting");
                }
            }
        }

        protected override void OnInfoUpdated()
        {
            if (Info != null)
            {
                Name = Info.Name;
                // FileInfo.Length throws FileNotFoundException for a file that does not exist.
                // That exception escapes the Info setter after the field has already been changed.
                FileSize = (ulong) Info.Length;
                ModifiedTime = Info.LastWriteTime;
                // FileSize has to be assigned first because the size text is derived from it.
                FileSizeText = MediaHelper.GetFileSize(FileSize);
                IsImage = MediaHelper.IsImageFile(Info);
                ItemPath = Info.FullName;
            }
            else
            {
                // Clearing resets the name, the size and the path only. ModifiedTime and IsImage
                // keep the values from the last file.
                Name = string.Empty;
                FileSize = 0;
                FileSizeText = string.Empty;
                ItemPath = string.Empty;
            }
        }
    }
}
