/*
 * Tests the parts of the icon library that need no WPF: the bounded, de-duplicated history queue
 * with its file, and the base library's history, seen through a small subclass. Library points the
 * base at a fresh temporary root and resolves Get only for ids in Known. That lets a test decide
 * which icons still count as present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Weltezo.General.IconLibrary;
using Xunit;

namespace Weltezo.Tests
{
    // ScribbleIcon and IconLibrary hold WPF types (PresentationCore), which Mono cannot load, so
    // these cover the icon library's parts that need no WPF: the history and the watcher names.
    public class IconLibraryTests
    {
        /// <summary>
        /// Each test gets a unique folder, so history files from other tests or runs cannot be
        /// picked up.
        /// </summary>
        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "icons-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        class Icon : IScribbleIcon
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public List<string> Tags { get; set; }
            public string DirectoryPath { get; set; }
        }

        class Library : IconLibraryBase<Icon>
        {
            public static string Root;
            public readonly HashSet<string> Known = new HashSet<string>();
            /// <summary>
            /// InitializeLibraryPaths reads the static Root, so a test sets Root before each new
            /// Library(). The archive folder is created here, and the history file is then expected
            /// in it.
            /// </summary>
            protected override void InitializeLibraryPaths(string rootPath = "")
            {
                base.InitializeLibraryPaths(Root);
                Directory.CreateDirectory(ArchivePath);
            }
            /// <summary>
            /// Only ids in Known resolve, and any other id gives null, as for an icon that no
            /// longer exists.
            /// </summary>
            public override Icon Get(string id, bool useWork, bool useUser, bool useFactory) => Known.Contains(id) ? new Icon { Id = id } : null;
            public override IEnumerable<Icon> GetTagIcons(string tag, bool useWork, bool useUser, bool useFactory) => null;
        }

        [Fact]
        public void HistoryKeepsTheNewestDistinctIdsAndReloadsFromItsFile()
        {
            var file = Path.Combine(NewFolder(), "History.xml");
            var history = new IconHistoryList { Length = 3, Filename = file };
            // With Length 3, a repeated id moves to the newest end and the oldest entry is
            // dropped: a,b,c, then b,c,a, then c,a,d.
            foreach (var id in new[] { "a", "b", "c", "a", "d" })
                history.Enqueue(id);
            Assert.Equal(new[] { "c", "a", "d" }, history);
            // No Length is set here, yet the same three ids come back, so the file holds the list
            // as it was saved.
            var reloaded = new IconHistoryList { Filename = file };
            reloaded.Load();
            Assert.Equal(new[] { "c", "a", "d" }, reloaded);
        }

        [Fact]
        public void UnreadableHistoryFileIsDeletedAndReported()
        {
            var file = Path.Combine(NewFolder(), "History.xml");
            // Truncated XML that cannot be parsed.
            File.WriteAllText(file, "<history><item>");
            Assert.Throws<ApplicationException>(() => new IconHistoryList { Filename = file }.Load());
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void LibraryHistoryIsSavedInTheArchiveAndSkipsIconsThatAreGone()
        {
            Library.Root = NewFolder();
            var library = new Library();
            library.Known.Add("kept");
            // "gone" is not in Known, so GetHistory skips it after reopening.
            library.AddToHistory(new Icon { Id = "gone" });
            library.AddToHistory(new Icon { Id = "kept" });
            Assert.True(File.Exists(Path.Combine(Library.Root, "Archive", "History.xml")));
            var reopened = new Library();
            reopened.Known.Add("kept");
            reopened.ReloadHistory();
            Assert.Equal(new[] { "kept" }, reopened.GetHistory().Select(i => i.Id));
        }
    }
}
