/*
 * Wraps a DirectoryInfo as a browser item. Each time Info changes, Name and ItemPath are copied
 * from the directory's name and full path, or both are set to empty when Info is null.
 */
using System.IO;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaFolderViewModel : MediaItemViewModel
    {
        private DirectoryInfo info;

        public DirectoryInfo Info
        {
            get { return info; }
            set
            {
                // Assigning the same instance again does not refresh the item.
                if (info != value)
                {
                    info = value;
                    OnInfoUpdated();
                }
            }
        }

        protected override void OnInfoUpdated()
        {
            if (Info != null)
            {
                this.Name = Info.Name;
                this.ItemPath = Info.FullName;
            }
            else
            {
                this.Name = string.Empty;
                this.ItemPath = string.Empty;
            }
        }
    }
}
