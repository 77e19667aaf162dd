using System;
using System.IO;
using Weltezo.Keyboard;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// 041 (WPF, not run here): the image browser's start folders, which decide the drive tab shown and the
    /// fallback to the pictures folder.
    /// </summary>
    public class KeyboardTests
    {
        [Fact]
        public void StartFolderHoldsItselfAndTheFoldersBelowOnly()
        {
            var pictures = new BaseDirectoryItem("/home/user/Pictures/", "Local Images", DriveType.Fixed);
            Assert.True(pictures.IsRootOf(new Uri("/home/user/Pictures")));
            Assert.True(pictures.IsRootOf(new Uri("/home/user/Pictures/Show/a.png")));
            Assert.False(pictures.IsRootOf(new Uri("/home/user/Pictures2")));
            Assert.False(pictures.IsRootOf(null));
        }
    }
}
