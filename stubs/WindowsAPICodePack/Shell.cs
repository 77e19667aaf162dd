// Stand-in for the Windows API Code Pack's shell objects (Microsoft.WindowsAPICodePack.Shell), which is not served
// here. Written from the caller in 041 ImageImportSelector: a file's shell object and its thumbnail. The thumbnail is
// the image file itself, decoded at thumbnail size; a file that is no image has none.
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public enum ShellThumbnailFormatOption
    {
        /// <summary>Only a real thumbnail, never the file type's icon.</summary>
        ThumbnailOnly,
    }

    public class ShellObject
    {
        private ShellObject(string path)
        {
            Thumbnail = new ShellThumbnail(path);
        }

        /// <summary>The shell's thumbnails exist from Windows Vista (NT 6) on.</summary>
        public static bool IsPlatformSupported => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        public static ShellObject FromParsingName(string parsingName)
        {
            if (!File.Exists(parsingName) && !Directory.Exists(parsingName))
                throw new ArgumentException("No shell item " + parsingName, nameof(parsingName));
            return new ShellObject(parsingName);
        }

        public ShellThumbnail Thumbnail { get; }
    }

    public class ShellThumbnail
    {
        private const int ThumbnailWidth = 256;
        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        /// <summary>Throws when the file has no thumbnail (it is no image that decodes).</summary>
        public BitmapSource BitmapSource
        {
            get
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.DecodePixelWidth = ThumbnailWidth;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path);
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
