using System;
using System.IO;
using Weltezo.General.IconLibrary;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Keyboard
{
    /// <summary>
    /// An item of the keyboard's lists that can be ticked.
    /// </summary>
    public abstract class SelectableItem : ViewModelBase
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }

    /// <summary>
    /// A scribble icon in one of the keyboard's icon lists; in delete mode it can be selected.
    /// </summary>
    public class ImageLibraryItem : SelectableItem
    {
        public ImageLibraryItem(ScribbleIcon icon)
        {
            Icon = icon;
        }

        public ScribbleIcon Icon { get; }
    }

    /// <summary>
    /// A place the image browser starts from: the pictures folder or a removable, network or CD drive.
    /// </summary>
    public class BaseDirectoryItem : SelectableItem
    {
        private readonly string name;

        public BaseDirectoryItem(string path, string name, DriveType driveType)
        {
            Path = new Uri(path);
            this.name = name;
        }

        public BaseDirectoryItem(DriveInfo drive)
            : this(drive.RootDirectory.FullName, drive.Name, drive.DriveType)
        {
        }

        public Uri Path { get; }

        /// <summary>
        /// True for this folder and any folder below it.
        /// </summary>
        public bool IsRootOf(Uri path)
        {
            if (path == null)
            {
                return false;
            }
            string root = Path.LocalPath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return (path.LocalPath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
