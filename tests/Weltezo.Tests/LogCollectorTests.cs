/*
 * Drives the log collector's MainForm through reflection on its private fields and methods. Test
 * files are written under a fresh temporary root with chosen write times. Tree nodes are added
 * either by FindDirectories on a folder or by AddNode with a FileCollectInfo. Collect then passes
 * the checked nodes to CollectLogFiles with the output folder dialog set to root/out. Each test
 * checks the sorted entry names of the one Logs_*.zip that results.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Log_Collector;
using Xunit;

namespace Weltezo.Tests
{
    public class LogCollectorTests
    {
        /// <summary>
        /// MainForm's members used here are all private instance members, so this one set of flags
        /// serves the field lookup and every method lookup.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly MainForm form = new MainForm();

        private T Field<T>(string name) => (T)typeof(MainForm).GetField(name, Private).GetValue(this.form);

        /// <summary>
        /// Returns what AddNode returns; with duplicateCheck true, a null result means the node was
        /// not added.
        /// </summary>
        private TreeNode AddNode(string name, FileCollectInfo info, bool duplicateCheck = false) =>
            (TreeNode)typeof(MainForm).GetMethod("AddNode", Private).Invoke(this.form, new object[] { null, info, true, name, false, duplicateCheck });

        /// <summary>
        /// Each file holds its own relative name and gets the given last write time, which the
        /// date-range filter reads.
        /// </summary>
        private string File(string name, DateTime written)
        {
            var path = Path.Combine(this.root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, name);
            System.IO.File.SetLastWriteTime(path, written);
            return path;
        }

        /// <summary>Collects the checked nodes as the Go button does and lists the zip's entries.</summary>
        private string[] Collect()
        {
            var output = Directory.CreateDirectory(Path.Combine(this.root, "out")).FullName;
            this.Field<FolderBrowserDialog>("folderBrowserDialog1").SelectedPath = output;
            // Nodes.Find with an empty key and searchAllChildren true matches nodes with an empty
            // Name at any depth; only the checked ones are collected.
            var nodes = this.Field<TreeView>("tvCollectItems").Nodes.Find(string.Empty, true).Where(n => n.Checked).ToArray();
            typeof(MainForm).GetMethod("CollectLogFiles", Private).Invoke(this.form, new object[] { nodes });
            // Single() fails if collecting made no zip or more than one.
            using (var zip = new ZipFile(Directory.GetFiles(output, "Logs_*.zip").Single()))
            {
                return zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
            }
        }

        [Fact]
        public void CollectingZipsTheLogFoldersFound()
        {
            this.File("logs/Panel/panel.log", DateTime.Now);
            this.File("logs/Panel/Old/old.log", DateTime.Now);
            this.File("logs/Weltezo/Shell/shell.txt", DateTime.Now);
            // as the log directory from the registry is searched
            typeof(MainForm).GetMethod("FindDirectories", Private, null, new[] { typeof(string) }, null).Invoke(this.form, new object[] { Path.Combine(this.root, "logs") });

            // Entries are named relative to the searched folder: Panel's Old subfolder is kept,
            // but the Weltezo level above Shell does not appear.
            Assert.Equal(new[] { "Panel/Old/old.log", "Panel/panel.log", "Shell/shell.txt" }, this.Collect());
        }

        [Fact]
        public void CollectingKeepsToTheDateRangeAndPattern()
        {
            var today = DateTime.Today;
            this.File("range/first.log", today.AddDays(-7).AddMinutes(10));
            this.File("range/midnight.log", today);
            this.File("range/before.log", today.AddDays(-8));
            this.File("range/after.log", today.AddMinutes(1));
            this.File("range/other.txt", today.AddDays(-2));
            this.File("export/new.log", today.AddDays(-3));
            this.Field<DateTimePicker>("dateTimePickerFrom").Value = today.AddDays(-7).AddHours(14);
            // first.log, at 00:10 seven days ago, is expected even though that is before 14:00.
            // midnight.log, at exactly 00:00 today, is expected, but after.log a minute later is
            // not. So the range runs from the start of the From day to the midnight that ends the
            // To day, and before.log falls outside it.
            this.Field<DateTimePicker>("dateTimePickerTo").Value = today.AddDays(-1).AddHours(9);

            // other.txt is within the dates but fails the \.log$ pattern, so it is left out
            // everywhere.
            var range = new FileCollectInfo(Path.Combine(this.root, "range"), @"\.log$");
            this.AddNode("Ranged", range);
            // With IgnoreDateRange set, All expects all four .log files, including before.log and
            // after.log.
            this.AddNode("All", new FileCollectInfo(range.DirectoryInfo, @"\.log$") { IgnoreDateRange = true });
            // the same folder and rules are listed once
            Assert.Null(this.AddNode("All", new FileCollectInfo(range.DirectoryInfo.FullName, @"\.log$") { IgnoreDateRange = true }, true));
            // a callback folder is kept before it exists and is filled when collected
            var export = Path.Combine(this.root, "pending");
            // The callback moves export to pending at collection time; new.log is three days old,
            // which is inside the range, so it is kept.
            this.AddNode("Export", new FileCollectInfo(export, info => Directory.Move(Path.Combine(this.root, "export"), export)));

            Assert.Equal(new[] { "All/after.log", "All/before.log", "All/first.log", "All/midnight.log", "Export/new.log", "Ranged/first.log", "Ranged/midnight.log" }, this.Collect());
        }
    }
}
