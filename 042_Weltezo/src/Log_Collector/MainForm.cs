/*
 * Builds a checkable tree of folders that hold diagnostic files, then packs the files of the
 * checked folders into one timestamped zip in a folder the user picks. MainForm_Load fills
 * tvCollectItems from registry values, application-data folders, temp folders and crash-dump
 * locations. Each node's Tag is a FileCollectInfo holding a folder, a file-name regex, a flag that
 * skips the date filter, and in some cases a callback that first generates the folder's contents.
 * btnCollect_Click gathers the checked nodes and runs CollectLogFiles on a worker task.
 * UpdateProgress and OnCollectLogFilesComplete carry progress and the outcome back to the UI
 * thread.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using Weltezo.General.Utilities;
using Weltezo.Diagnostics;

using Microsoft.Win32;
namespace Log_Collector
{
  public class MainForm : Form
  {
    /// <summary>
    /// Replaced with a new source on each collect run, and cancelled by btnClose_Click; only the
    /// Task constructor receives its token.
    /// </summary>
    CancellationTokenSource cancellationSource;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Runs from 0 to 100 units per selected node during a collect, and is hidden otherwise.
    /// </summary>
    private ProgressBar prgCollect;
    /// <summary>
    /// SelectedPath is the output folder for the zip; CollectLogFiles reads it from the worker task
    /// after the dialog has closed.
    /// </summary>
    private FolderBrowserDialog folderBrowserDialog1;
    private Panel pnlOptions;
    /// <summary>
    /// Each node's Tag, when set, is the FileCollectInfo that CollectLogFiles processes; grouping
    /// nodes have no Tag.
    /// </summary>
    private TreeView tvCollectItems;
    private Panel pnlButtons;
    private Button btnOptions;
    private Button btnCollect;
    private Button btnClose;
    private DateTimePicker dateTimePickerFrom;
    private Label label2;
    private DateTimePicker dateTimePickerTo;
    private Label label1;

    public MainForm()
    {
      this.InitializeComponent();

      // The current directory is the fallback output folder; SearchForDrives may replace it with a
      // removable drive.
      this.folderBrowserDialog1.SelectedPath = Environment.CurrentDirectory;
      this.SearchForDrives();
    }

    /// <summary>
    /// Chooses the first ready removable drive other than A: and B:, preferring its Documents
    /// folder; for example E:\ with an existing E:\Documents gives E:\Documents. Any exception is
    /// swallowed, so the dialog keeps the current directory.
    /// </summary>
    private void SearchForDrives()
    {
      try
      {
        foreach (var drive in DriveInfo.GetDrives())
        {
          if (drive.RootDirectory.FullName != @"A:\" &&
              drive.RootDirectory.FullName != @"B:\" &&
              drive.IsReady &&
              drive.DriveType == DriveType.Removable)
          {
            var path = Path.Combine(drive.RootDirectory.FullName, "Documents");
            this.folderBrowserDialog1.SelectedPath = Directory.Exists(path) ? path : drive.RootDirectory.FullName;
            break;
          }
        }
      }
      catch
      {
      }
    }

    private TreeNode AddRootNode(FileCollectInfo info)
    {
      // A null collection makes AddNode use the tree's top level; the node starts checked and its
      // subfolders are scanned.
      return this.AddNode(null, info, true);
    }

    /// <summary>
    /// Returns null and adds nothing when info or its folder is null, when the folder is missing
    /// and no callback could create it, or when checkForDuplicate finds a sibling with the same
    /// text whose Tag is equal by FileCollectInfo.Equals. Otherwise the node is appended to the end
    /// of nodes; order is fixed later by the tree-wide Sort in MainForm_Load.
    /// </summary>
    private TreeNode AddNode(TreeNodeCollection nodes, FileCollectInfo info, bool selected = true, string nodeName = null, bool findSubDirectories = true, bool checkForDuplicate = false)
    {
      if (info?.DirectoryInfo == null) { return null; }
      // Folders filled by a callback may not exist until Compile runs during collection, so only
      // callback-free entries must already exist.
      if (!info.HasCompileCallback)
      {
        // No processing callback, ensure we can access it directly
        if (!info.DirectoryInfo.Exists)
        {
          // If not no work to do!
          return null;
        }
      }
      // If root node then use Tree's Nodes collection
      if (nodes == null)
      {
        nodes = this.tvCollectItems.Nodes;
      }
      // If a specific name is required use that otherwise use the folder name
      if (string.IsNullOrEmpty(nodeName))
      {
        nodeName = info.DirectoryInfo.Name;
      }
      if (checkForDuplicate)
      {
        // If asked to, ensure there isn't already a matching @node in the collection
        if (nodes.Cast<TreeNode>().Any(n => n.Text == nodeName && info.Equals(n.Tag)))
        {
          // We have so return without making any changes
          return null;
        }
      }
      // Create the new @node
      var node = new TreeNode(nodeName);
      // Assign the *folder* to the @node Tag property - this holds the full file path and options for collection
      node.Tag = info;
      // Set the state to the @selected value
      node.Checked = selected;
      // Add this new @node to end of the collection
      nodes.Add(node);
      // Look for any subdirectories to this item and add the appropriate number of child nodes
      if (findSubDirectories)
      {
        // Returns at once for a folder that does not exist yet, so callback nodes get no children
        // here.
        this.FindDirectories(node);
      }
      // And return this new @node
      return node;
    }

    /// <summary>
    /// Turns each subfolder of path into a checked root node; a subfolder named "Weltezo" is not
    /// added itself, and its own subfolders are added at the top level instead. A missing path adds
    /// nothing; access errors reach the caller, which catches them.
    /// </summary>
    private void FindDirectories(string path)
    {
      var dir = new DirectoryInfo(path);
      if (dir.Exists)
      {
        foreach (var subdir in dir.GetDirectories())
        {
          if (subdir.Name == "Weltezo")
          {
            // Bypass any top level Weltezo folder to avoid superfluous choices
            this.FindDirectories(subdir.FullName);
          }
          else
          {
            // Add a new @node for each one (and their child directories) via AddDirectory do its thing!
            this.AddRootNode(new FileCollectInfo(subdir));
          }
        }
      }
    }

    private void FindDirectories(TreeNode node)
    {
      // Nodes without a FileCollectInfo Tag, or whose folder is absent, get no children.
      if (!(node.Tag is FileCollectInfo info) || info.DirectoryInfo == null || !info.DirectoryInfo.Exists)
      {
        return;
      }
      // Add a new @node for each folder and sub-folder
      foreach (var subdir in info.DirectoryInfo.GetDirectories())
      {
        // Children inherit the parent's file regex, except under a parent with the text "Titan",
        // where the regex matches any name that does not contain "ThumbnailLibrary.xml".
        var subnode = new TreeNode(subdir.Name)
        {
          Tag = new FileCollectInfo(subdir, node.Text == "Titan" ? @"^((?!ThumbnailLibrary\.xml).)*$" : info.FileRegExp)
        };
        // A child starts checked only when its parent is checked, except under "Icon Library" and
        // for folders named "Thumbnails". The AfterCheck cascade is not yet attached during
        // loading, so these values stay as set.
        if (node.Checked && node.Text != "Icon Library" && subnode.Text != "Thumbnails")
        {
          subnode.Checked = true;
        }
        // Children are added directly rather than through AddNode, so no existence or duplicate
        // check applies to them.
        node.Nodes.Add(subnode);

        // The recursion covers the whole subtree, so a deep folder tree gives one node per folder.
        this.FindDirectories(subnode);
      }
    }

    private void AddTitanEntries(string titanDir, string showDataDir)
    {
      try
      {
        // Each base directory comes from the argument, then from a registry value, then from a
        // guessed default path.
        if (string.IsNullOrEmpty(titanDir))
        {
          // Attempt to obtain from implementation registry
          titanDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Weltezo\Desk\FactorySettings", "BaseDir", null) as string;
          if (string.IsNullOrEmpty(titanDir))
          {
            // If all else fails just take a best guess
            titanDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Weltezo", "Titan");
          }
        }
        if (string.IsNullOrEmpty(showDataDir))
        {
          // Attempt to obtain from implementation registry
          showDataDir = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Weltezo\Titan", "ShowData", null) as string;
          if (string.IsNullOrEmpty(showDataDir))
          {
            // If all else fails just take a best guess
            showDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Titan", "Shows");
          }
        }

        // attempt to read token root directory from user libraries location
        var libDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries", "FixtureLibraryPath", null) as string;

        // When the registry gives a library path, tokens are taken from its sibling "Tokens"
        // folder instead of this default.
        var tokensDir = Path.Combine(titanDir, "Tokens"); ;
        if (!string.IsNullOrEmpty(libDir))
        {
          // Example: a library path of C:\Lib\Fixtures resolves through "..\Tokens" to
          // C:\Lib\Tokens.
          tokensDir = Path.GetFullPath(Path.Combine(libDir, "..", "Tokens"));
        }

        // The root node is added when any of the three folders exists; the AddNode calls below
        // then skip whichever child folders are missing.
        if (Directory.Exists(titanDir) || Directory.Exists(showDataDir) || Directory.Exists(tokensDir))
        {
          // Add them using defined base dirs
          var titanRootNode = new TreeNode("Titan");
          // The root node has no Tag, so CollectLogFiles collects nothing for it; it only groups
          // and cascades checks.
          titanRootNode.Checked = true;
          this.tvCollectItems.Nodes.Add(titanRootNode);

          this.AddNode(titanRootNode.Nodes, new FileCollectInfo(Path.Combine(titanDir, "Report")));
          this.AddNode(titanRootNode.Nodes, new FileCollectInfo(Path.Combine(titanDir, "ShowData")));
          this.AddNode(titanRootNode.Nodes, new FileCollectInfo(showDataDir));
          this.AddNode(titanRootNode.Nodes, new FileCollectInfo(Path.Combine(titanDir, "User")), true, "User Settings");
          // The Log folder appears twice with complementary regexes: names beginning with the
          // prefix (checked) and all other names (unchecked), so the two children never collect
          // the same file.
          if (Directory.Exists(Path.Combine(titanDir, "Log")))
          {
            var titanLogsNode = titanRootNode.Nodes.Add("Logs");
            titanLogsNode.Checked = true;
            this.AddNode(titanLogsNode.Nodes, new FileCollectInfo(Path.Combine(titanDir, "Log"), "^ObvolinTalk.*"), true, "ObvolinTalk");
            this.AddNode(titanLogsNode.Nodes, new FileCollectInfo(Path.Combine(titanDir, "Log"), "^(?!ObvolinTalk).*"), false, "Other");
          }
          // Scan temp folder for any databases which may have been left over from a crash
          var fileCollectionTempDir = Path.Combine(Path.GetTempPath(), @"Titan");
          if (Directory.Exists(fileCollectionTempDir))
          {
            // findSubDirectories is false, so only top-level files in the temp folder that match
            // one of the four name prefixes are collected.
            this.AddNode(titanRootNode.Nodes, new FileCollectInfo(fileCollectionTempDir, @"^DfeShowData.*|^DfeUndoData.*|^TitanShowData.*|^TitanUndoData.*"), true, "Databases", false);
          }
          // Add fixture and channel tokens folder (@with fixmap files only and no date range)
          this.AddNode(titanRootNode.Nodes, new FileCollectInfo(tokensDir, @"\.atf$")
          {
            IgnoreDateRange = true
          });
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Deletion errors are swallowed, but CreateDirectory runs outside the try, so a failure to
    /// create the folder reaches the caller.
    /// </summary>
    private void ClearAndCreateDirectory(string path)
    {
      try
      {
        if (Directory.Exists(path))
        {
          Directory.Delete(path, true);
          // Polls up to 30 times at 100 ms, for at most about 3 seconds, until the path is gone,
          // so CreateDirectory does not run against a folder that is still being removed.
          for (int i = 0; i < 30; i++)
          {
            if (!Directory.Exists(path)) break;
            Thread.Sleep(100); // Wait 0.1 sec
          }
        }
      }
      catch
      {
      }
      Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Copy a file to the destination directory and set its last write time to now
    /// </summary>
    /// <param name="sourceFileName">The file to be copied</param>
    /// <param name="destinationFolder">The destination folder</param>
    private void CopyAndTouch(string sourceFileName, string destinationFolder)
    {
      var destFile = Path.Combine(destinationFolder, Path.GetFileName(sourceFileName));
      File.Copy(sourceFileName, destFile, true);
      // The zip entry time comes from LastWriteTime, so the copy records when it was collected
      // rather than the source's time.
      File.SetLastWriteTime(destFile, DateTime.Now);
    }
    /// <summary>
    /// Compile callback for the event-log node: it empties its temp folder, then copies the
    /// Application and System log files named by the registry "File" values. Registry.GetValue
    /// returns the given default path when the value is absent. Any exception stops the remaining
    /// copies silently.
    /// </summary>
    private void CopyEventLogs(FileCollectInfo info)
    {
      try
      {
        var destinationFolder = info.DirectoryInfo.FullName;
        this.ClearAndCreateDirectory(destinationFolder);
        string sourceFile = null;
        sourceFile = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Eventlog\Application", "File", @"%SystemRoot%\system32\config\AppEvent.Evt") as string;
        if (!string.IsNullOrWhiteSpace(sourceFile))
        {
          this.CopyAndTouch(sourceFile, destinationFolder);
        }
        sourceFile = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Eventlog\System", "File", @"%SystemRoot%\system32\config\SysEvent.Evt") as string;
        if (!string.IsNullOrWhiteSpace(sourceFile))
        {
          this.CopyAndTouch(sourceFile, destinationFolder);
        }
        // The extra text file is looked for at the root of the drive that holds the last event-log
        // path.
        sourceFile = Path.Combine(Path.GetPathRoot(sourceFile), @"RecoveryCD.txt");
        if (File.Exists(sourceFile))
        {
          this.CopyAndTouch(sourceFile, destinationFolder);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Setting a child's Checked raises AfterCheck again for that child, so a check or uncheck
    /// spreads through the whole subtree; parent nodes are never updated.
    /// </summary>
    private void tvCollectItems_AfterCheck(object sender, TreeViewEventArgs e)
    {
      foreach(var node in e.Node.Nodes)
      {
        ((TreeNode)node).Checked = e.Node.Checked;
      }
    }

    /// <summary>
    /// Nodes built from text alone have an empty Name, so Find(string.Empty, true) returns every
    /// node at every level, which is then filtered to the checked ones. A checked folder and its
    /// checked subfolder become separate work items; each collects only its own top-level files, so
    /// no file is zipped twice.
    /// </summary>
    private void btnCollect_Click(object sender, EventArgs e)
    {
      // Select all checked items
      var nodes = this.tvCollectItems.Nodes.Find(string.Empty, true).Where(n => n.Checked).ToArray();
      if (nodes.Length == 0)
      {
        return;
      }
      // Cancelling the folder dialog leaves the form unchanged and starts no work.
      if (this.folderBrowserDialog1.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      this.pnlButtons.Enabled = false;
      this.pnlOptions.Enabled = false;

      this.prgCollect.Value = 0;
      // Each node gets 100 progress units; for example, 5 checked nodes give a maximum of 500.
      this.prgCollect.Maximum = nodes.Length * 100;
      this.prgCollect.Visible = true;

      this.cancellationSource = new CancellationTokenSource();
      // The task is created unstarted so the continuation can be attached before it runs;
      // ContinueWith with no options runs after success, fault or cancellation alike.
      var collectTask = new Task(this.CollectLogFiles, nodes, this.cancellationSource.Token);
      collectTask.ContinueWith(this.OnCollectLogFilesComplete);
      collectTask.Start();
    }
    void CollectLogFiles(object state)
    {
      if (!(state is TreeNode[] nodes))
      {
        return;
      }
      // Define targetDir for output file
      var targetDir = this.folderBrowserDialog1.SelectedPath;
      // The name combines the machine name and the local time to the second, so runs in different
      // seconds never overwrite each other.
      var zipFileName = $"Logs_{Environment.MachineName}_{DateTime.Now.ToString("yyyyMMdd-HHmmss")}.zip";
      // Build file path name with date and time
      var zipFile = Path.Combine(targetDir, zipFileName);
      // The upper bound is midnight after the To date, so the whole To day is included; with the
      // default From of 7 days ago, files from the 8 calendar days up to today qualify.
      DateTime logsFrom = this.dateTimePickerFrom.Value.Date, logsTo = this.dateTimePickerTo.Value.Date + TimeSpan.FromDays(1);

      // Starting at -1 lets the pre-increment give 0 for the first node, so node n starts at
      // n×100.
      var itemCount = -1;

      using (var zipOut = new ZipOutputStream(File.Create(zipFile)))
      {
        try
        {
          // Zip file
          zipOut.SetLevel(9);
          foreach (var selectedNode in nodes)
          {
            this.UpdateProgress(++itemCount * 100);
            if (selectedNode.Checked)
            {
              FileCollectInfo info;
              if ((info = selectedNode.Tag as FileCollectInfo) != null && info.DirectoryInfo != null)
              {
                // The callback generates the folder's contents, and Refresh then runs because
                // DirectoryInfo caches Exists from its first read, which may have been before the
                // folder was created.
                if (info.HasCompileCallback)
                {
                  info.Compile();
                }
                info.DirectoryInfo.Refresh();
                if (info.DirectoryInfo.Exists)
                {
                  FileInfo[] files;
                  try
                  {
                    // Get all files in the current folder
                    files = info.DirectoryInfo.GetFiles();
                  }
                  catch (UnauthorizedAccessException)
                  {
                    // An unreadable folder is skipped without advancing its progress share; the
                    // next node's starting value moves the bar past it.
                    continue;
                  }

                  // Now see if any of the logs are in the date range
                  // Copy files matching any one or more file @patterns defined in the collect data
                  if (files.Length != 0)
                  {
                    var pattern = new Regex(info.FileRegExp, RegexOptions.Compiled);
                    double progress = 0;
                    // Example: 4 files give 25 units each, and progress advances for every file,
                    // matched or not, so a node ends at 100.
                    var increment = 100.0 / files.Length;
                    foreach (FileInfo file in files)
                    {
                      if (pattern.IsMatch(file.Name))
                      {
                        // Nodes whose contents are generated or undated set IgnoreDateRange, so
                        // every matching file is included.
                        if (info.IgnoreDateRange || (file.LastWriteTime >= logsFrom && file.LastWriteTime <= logsTo))
                        {
                          // Name file with path (trim off root!)
                          var zipEntry = new ZipEntry($"{selectedNode.FullPath}\\{file.Name}")
                          {
                            // Backdate file with date logged
                            DateTime = file.LastWriteTime,
                            ExternalFileAttributes = (int)file.Attributes
                          };

                          // The entry name uses the node's tree path, joined by the TreeView path
                          // separator (a backslash by default), so the zip mirrors the tree, for
                          // example Root\Child\app.log.
                          try
                          {
                            zipOut.PutNextEntry(zipEntry);
                            // Stream the file contents to the zip stream
                            var input = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            // FileShare.ReadWrite lets the file be read while another process
                            // still has it open for writing.
                            input.CopyTo(zipOut);
                            input.Close();
                          }
                          catch (IOException exc)
                          {
                            // Include the problem file name as part of the running exception display
                            throw new IOException($"Unable to access file: {zipEntry.Name}.\n\nPlease shutdown the software then try again.", exc);
                          }
                        }
                      }
                      // The per-file progress is truncated to int, so the bar moves in whole units
                      // within this node's 100.
                      progress += increment;
                      this.UpdateProgress((itemCount * 100) + ((int)progress));
                    }
                  }
                }
              }
            }
          }
        }
        finally
        {
          // Now close zip as well as the original file handle
          zipOut.Finish();
          // The finally block finishes the zip even when an exception is propagating, so the zip
          // written up to that point is kept on disk.
          zipOut.Close();
        }
      }
    }

    void UpdateProgress(int progress)
    {
      // BeginInvoke posts the update without blocking the worker.
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new Action<int>(this.UpdateProgress), progress);
      }
      else
      {
        // ProgressBar.Value throws when set above Maximum, so the value is clamped.
        this.prgCollect.Value = Math.Min(progress, this.prgCollect.Maximum);
      }
    }

    void OnCollectLogFilesComplete(Task task)
    {
      if (this.InvokeRequired)
      {
        // The continuation runs on a pool thread, so all UI work is re-posted to the form's
        // thread.
        this.BeginInvoke(new Action<Task>(this.OnCollectLogFilesComplete), task);
      }
      else
      {
        this.prgCollect.Visible = false;
        this.pnlOptions.Enabled = true;
        this.pnlButtons.Enabled = true;

        // Task.Exception is an AggregateException, so its InnerException carries the message
        // thrown inside CollectLogFiles, such as the file name from the IOException.
        if (task.IsFaulted)
        {
          var message = "An error occurred while trying to copy log files.";
          if(task.Exception != null && task.Exception.InnerException != null)
          {
            message += "\r\n\r\n" + task.Exception.InnerException.Message;
          }
          else if(task.Exception != null)
          {
            message += "\r\n\r\n" + task.Exception.Message;
          }
          MessageBox.Show(
            message,
            "Log Collector Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else if(task.IsCompleted)
        {
          MessageBox.Show("Complete", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
    }

    private void btnOptions_Click(object sender, EventArgs e)
    {
      this.pnlOptions.Visible = !this.pnlOptions.Visible;
      // Client height becomes the bottom of whichever panel is lowest, plus 10; for example 41 +
      // 263 + 10 = 314 when expanded, and 12 + 23 + 10 = 45 when collapsed, which matches the
      // designer size.
      this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, (this.pnlOptions.Visible ? this.pnlOptions.Bottom : this.pnlButtons.Bottom) + 10);
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      if (this.cancellationSource != null)
      {
        // Cancel only signals the token; it does not interrupt a task that is already running.
        this.cancellationSource.Cancel();
      }
      this.Close();
    }
    /// <summary>
    /// Each source is wrapped in its own try, so one failing source does not stop the others. All
    /// nodes are added, then the tree is sorted, and only then is the check cascade attached.
    /// </summary>
    private void MainForm_Load(object sender, EventArgs e)
    {
      // Start by clearing the collect list
      this.tvCollectItems.Nodes.Clear();

      // Obtain log location from registry
      try
      {
        // An absent or blank registry value skips this source without error.
        var logDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Weltezo", "LogDirectory", null) as string;
        if (!string.IsNullOrWhiteSpace(logDir))
        {
          this.FindDirectories(logDir);
        }
      }
      catch
      {
      }

      // Search for any log folders
      try
      {
        this.FindDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Weltezo"));
      }
      catch
      {
      }

      try
      {
        this.FindDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Weltezo"));
      }
      catch
      {
      }

      try
      {
        this.FindDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Weltezo"));
      }
      catch
      {
      }

      // Scan for Titan logs
      this.AddTitanEntries(null, null);

      // Copy & Paste system event log files into temporary location for later copy
      try
      {
        var logDir = Path.Combine(Path.GetTempPath(), @"Windows Event Logs");
        // The folder lives under the temp path and may not exist yet; the callback makes AddNode
        // accept it, and CopyEventLogs recreates it on each collect.
        var node = this.AddRootNode(new FileCollectInfo(logDir, this.CopyEventLogs)
        {
          IgnoreDateRange = true
        });

        // Crash dumps, reports and blue-screen files nest under the event-log node, so unchecking
        // that node clears them all once the cascade is attached.
        AddCrashDumps(node.Nodes);
      }
      catch
      {
      }

      // Export hardware probe logs
      try
      {
        var hardwareDiagDir = Path.Combine(Path.GetTempPath(), @"Hardware Diagnostics");
        // The hardware node's folder is emptied and rewritten by ExportHardwareLogs during each
        // collect.
        var hardwareDiagnosticsNode = this.AddRootNode(new FileCollectInfo(hardwareDiagDir, this.ExportHardwareLogs)
        {
          IgnoreDateRange = true
        });

        var networkDiagDir = Path.Combine(Path.GetTempPath(), @"Network Information");
        // The network node uses its own temp folder, so clearing the hardware folder does not
        // remove it, and it starts unchecked because selected is false.
        this.AddNode(hardwareDiagnosticsNode.Nodes, new FileCollectInfo(networkDiagDir, this.ExportNetworkLogs)
        {
          IgnoreDateRange = true
        }, false);
      }
      catch
      {
      }

      try
      {
        // Export codemeter logs
        var logDir = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WIBU-SYSTEMS\CodeMeter\Server\CurrentVersion", "LogPath", null) as string) ?? @"C:\ProgramData\CodeMeter\Logs";
        // If the registry value is missing, the default path is used; checkForDuplicate stops a
        // second root node with the same text and an equal Tag.
        if (Directory.Exists(logDir))
        {
          this.AddNode(null, new FileCollectInfo(logDir), true, "CodeMeter", true, true);
        }
      }
      catch
      {
      }

      try
      {
        // Sort collect nodes
        this.tvCollectItems.Sort();
      }
      catch
      {
      }

      // Default logs from to 7 days ago
      this.dateTimePickerFrom.Value = DateTime.Today - TimeSpan.FromDays(7);
      // The To picker defaults to now; CollectLogFiles uses only its date.
      this.dateTimePickerTo.Value = DateTime.Now;

      // Attached last, so the Checked values set while the tree was built do not cascade to child
      // nodes.
      this.tvCollectItems.AfterCheck += new TreeViewEventHandler(this.tvCollectItems_AfterCheck);
    }

    /// <summary>
    /// Compile callback for the network node: it clears the folder and writes netstat.xml. Errors
    /// from the exporter are swallowed, so the root element is still closed and the file is still
    /// produced.
    /// </summary>
    private void ExportNetworkLogs(FileCollectInfo info)
    {
      var directory = info.DirectoryInfo.FullName;
      ClearAndCreateDirectory(directory);
      using (var writer = new XmlTextWriter(Path.Combine(directory, "netstat.xml"), Encoding.UTF8))
      {
        writer.Formatting = Formatting.Indented;
        writer.WriteStartDocument();
        writer.WriteStartElement("netStat");
        try
        {
          NetworkManager.ExportXml(writer);
        }
        catch
        {
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// Compile callback for the hardware node: it clears the folder and then writes several files
    /// in turn. Each probe runs in its own try, so one failing probe leaves the others' output in
    /// token.atf.
    /// </summary>
    private void ExportHardwareLogs(FileCollectInfo info)
    {
      var directory = info.DirectoryInfo.FullName;
      ClearAndCreateDirectory(directory);
      ServiceController processControl = null;
      try
      {
        // The service is started only if it is not already running, and it is waited on for up to
        // 1 second.
        processControl = new ServiceController("Weltezo Expert Usb");
        if (processControl != null && processControl.Status != ServiceControllerStatus.Running)
        {
          processControl.Start();
          processControl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(1));
        }
        else
        {
          // The controller is kept only when this method started the service, so the final step
          // stops just a service this method started.
          processControl = null;
        }
      }
      catch
      {
        processControl = null;
      }

      // Writes a root element containing a single "data" element, into which each exporter writes
      // its own output.
      using (var dataWriter = new XmlTextWriter(Path.Combine(directory, "token.atf"), Encoding.UTF8) { Formatting = Formatting.Indented })
      {
        dataWriter.WriteStartDocument();
        dataWriter.WriteStartElement("obvolinToken");
        dataWriter.WriteStartElement("data");
        try
        {
          HardwareProbe.ExportDevices(dataWriter);
        }
        catch
        {
        }
        try
        {
          HardwareProbe.ExportSMARTData(dataWriter);
        }
        catch
        {
        }
        try
        {
          UsbExpertProbe.ExportXml(dataWriter);
        }
        catch
        {
        }
        try
        {
          HardwareProbe.ExportBIOSInformation(dataWriter);
        }
        catch
        {
        }
        try
        {
          HardwareProbe.ExportNetworkAdapters(dataWriter);
        }
        catch
        {
        }
        try
        {
          HardwareProbe.ExportPhysicalMemoryInfo(dataWriter);
        }
        catch
        {
        }
        try
        {
          HardwareProbe.ExportComputerSystemInformation(dataWriter);
        }
        catch
        {
        }
        dataWriter.WriteEndElement();
        dataWriter.WriteEndElement();
        dataWriter.WriteEndDocument();
      }

      try
      {
        // Add an export of the current authenticator log
        var authenticatorPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Authenticator.exe");
        // The export is run only when the executable exists in the Windows folder.
        if (File.Exists(authenticatorPath))
        {
          var logFilePath = Path.Combine(info.DirectoryInfo.FullName, "Authenticator.atf");
          // Note: Requires admin privilages to complete!!
          var startInfo = new ProcessStartInfo(authenticatorPath, $"/export:\"{logFilePath}\"") { WindowStyle = ProcessWindowStyle.Hidden };
          using (var process = Process.Start(startInfo))
          {
            // The process is given 20 seconds and is then killed; the file it was writing may be
            // left incomplete.
            if (!process.WaitForExit(20000)) // Wait 20 seconds
            {
              process.Kill();
            }
          }
        }
      }
      catch
      {
      }

      try
      {
        // Collect codemeter DUST log
        var exePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WIBU-SYSTEMS\CodeMeter\Server\CurrentVersion", "ExePath", null) as string;
        // The ExePath registry value is treated as a directory that holds the command-line tool.
        if (!string.IsNullOrEmpty(exePath) && Directory.Exists(exePath))
        {
          var cmuDustPath = Path.Combine(exePath, "cmu32.exe");
          if (File.Exists(cmuDustPath))
          {
            var cmuDustItem = Path.Combine(info.DirectoryInfo.FullName, "CmDust-Result.log");
            // Note: Do NOT run as administrator - not allowed!!
            var startInfo = new ProcessStartInfo(cmuDustPath, $"--cmdust --file \"{cmuDustItem}\"") { WindowStyle = ProcessWindowStyle.Hidden };
            using (var process = Process.Start(startInfo))
            {
              // The same 20 second limit and kill apply here as for the export above.
              if (!process.WaitForExit(20000)) // Wait 20 seconds
              {
                process.Kill();
              }
            }
          }
        }
      }
      catch
      {
      }

      try
      {
        // Stops the service only if this method started it; errors when stopping are swallowed.
        if (processControl != null)
        {
          // Stop 
          processControl.Stop();
          processControl = null;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// All three steps share one try, so a failure in an earlier step skips the later ones. The exe
    /// name set from the first step lets AddCrashReports preselect matching reports.
    /// </summary>
    private void AddCrashDumps(TreeNodeCollection parentCollection)
    {
      try
      {
        var obvolinExes = AddApplicationCrashDumps(parentCollection);
        AddCrashReports(parentCollection, obvolinExes);
        AddBlueScreenDumps(parentCollection);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Gathers the Windows Error Reporting LocalDumps folders from the 64-bit registry view (the
    /// global DumpFolder and each per-process subkey), plus the user and system-profile CrashDumps
    /// folders. It adds one unchecked-by-default child per exe with dumps, and returns the set of
    /// exe file names that are treated as known.
    /// </summary>
    private HashSet<string> AddApplicationCrashDumps(TreeNodeCollection parentCollection)
    {
      // Copies crash dumps from application crash dump locations
      HashSet<string> obvolinExes;
      using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
      {
        // Collect *global* dump folder (note: process specific settings will override this global setting!!
        using (var dumpKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps"))
        {
          // Define known process dump locations
          obvolinExes = new HashSet<string>
            {
              dumpKey?.GetValue("DumpFolder") as string,
              Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps"),
              Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"config\systemprofile\AppData\Local\CrashDumps")
            };
          // If the global DumpFolder value is missing the set holds null; Directory.Exists(null)
          // returns false, so the filter below drops it.
          if (dumpKey != null)
          {
            // Collect the process specific dump locations
            foreach (var subKeyName in dumpKey.GetSubKeyNames())
            {
              using (var subKey = dumpKey?.OpenSubKey(subKeyName))
              {
                var dumpFolder = subKey?.GetValue("DumpFolder") as string;
                if (dumpFolder != null)
                {
                  obvolinExes.Add(dumpFolder);
                }
              }
            }
          }
        }
      }
      // Next discover dmp files
      var obvolinExesRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Weltezo");
      // Indexes every .exe file name under the vendor folder in Program Files (x86), searching all
      // subfolders; if that folder is absent the index starts empty.
      var obvolinExesIndex = new HashSet<string>(Directory.Exists(obvolinExesRoot) ? Directory.EnumerateFiles(obvolinExesRoot, @"*.exe", SearchOption.AllDirectories).Select(f => Path.GetFileName(f)) : Enumerable.Empty<string>());
      var exeRegex = new Regex(@"\.[^.]+\.dmp$", RegexOptions.Compiled);
      // The regex removes the last ".<segment>.dmp" from each path, so C:\d\app.exe.1234.dmp
      // becomes C:\d\app.exe; Distinct then merges repeated dumps of the same exe in the same
      // folder.
      var dmpNames = obvolinExes.Where(d => Directory.Exists(d)).SelectMany(d => Directory.EnumerateFiles(d, @"*.dmp")).Select(f => exeRegex.Replace(f, string.Empty)).Distinct();

      TreeNode dmpNode = null;
      bool itemSelected = false;
      foreach (var dmpName in dmpNames)
      {
        // The "Crash Dumps" node is created only when at least one dump exists.
        if (dmpNode == null)
        {
          // Create initial node if required
          parentCollection.Add(dmpNode = new TreeNode("Crash Dumps"));
        }

        var exeName = Path.GetFileName(dmpName);
        var exePath = Path.GetDirectoryName(dmpName);
        // An exe counts as known if it is in the index, or if its dump folder path contains either
        // literal name; it is then added to the index so that AddCrashReports also matches its
        // reports.
        var superset = obvolinExesIndex.Contains(exeName);
        if (!superset)
        {
          // A possible custom exe branch so check the exe file directory
          if (exePath.Contains("Weltezo") || exePath.Contains("Titan"))
          {
            obvolinExesIndex.Add(exeName);
            superset = true;
          }
        }

        itemSelected |= superset;
        // The regex anchors the escaped exe name and requires a .dmp ending, so app.exe gives
        // ^app\.exe.*\.dmp$ and collects every dump of that exe in its folder, without subfolders.
        this.AddNode(dmpNode.Nodes, new FileCollectInfo(exePath, @"^" + Regex.Escape(exeName) + @".*\.dmp$"), superset, exeName, false);
      }
      if (itemSelected)
      {
        // The parent is checked when any child is checked; the cascade is not yet attached, so
        // unknown children stay unchecked.
        dmpNode.Checked = true;
      }
      return obvolinExesIndex;
    }

    /// <summary>
    /// Looks in the ReportQueue and ReportArchive folders under ProgramData\Microsoft\Windows\WER.
    /// Report folders are grouped per exe, each group is checked only when its exe is in the known
    /// set, and each report folder collects its .wer files.
    /// </summary>
    private void AddCrashReports(TreeNodeCollection parentCollection, HashSet<string> obvolinExes)
    {
      // Copy application crash reports from saved locations
      var crashReportsTaskField = new[] { "ReportQueue", "ReportArchive" };
      var reportDirs = crashReportsTaskField.Select(d => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\WER", d)).Where(d => Directory.Exists(d));
      if (reportDirs.Any())
      {
        // Keys are exe names cut to 16 characters, so matching against the name part of a report
        // folder uses at most its first 16 characters.
        var projectNames = obvolinExes.ToLookup(s => (s.Length > 16 ? s.Substring(0, 16) : s), s => s);
        // Splits a folder name into five underscore-separated parts, with the greedy second part
        // taking everything before the last three; for example AppCrash_app.exe_ab_cd_ef gives
        // "app.exe". Kernel reports group under "Kernel", and names that do not match keep their
        // full path as the key.
        var reportRegex = new Regex(@"^([^_]+)_(.+)_([^_]+)_([^_]+)_([^_]+)$", RegexOptions.Compiled);
        var reportNames = reportDirs.SelectMany(Directory.EnumerateDirectories).ToLookup(d =>
        {
          var m = reportRegex.Match(Path.GetFileName(d));
          return !m.Success ? d : (m.Groups[1].Value == "Kernel" ? "Kernel" : m.Groups[2].Value);
        });

        TreeNode crashNode = null;
        bool itemSelected = false;
        foreach (var reportName in reportNames)
        {
          if (crashNode == null)
          {
            // Create initial node if required
            parentCollection.Add(crashNode = new TreeNode("Reports"));
          }
          // An ILookup returns an empty sequence for a missing key, so an unknown exe gives null
          // here, leaving the node unchecked and labelled with the key.
          var exeName = projectNames[reportName.Key].FirstOrDefault();
          var superset = !string.IsNullOrEmpty(exeName);
          itemSelected |= superset;
          var reportTypeNode = new TreeNode(exeName ?? reportName.Key) { Checked = superset };
          crashNode.Nodes.Add(reportTypeNode);
          foreach (var reportPath in reportName)
          {
            this.AddNode(reportTypeNode.Nodes, new FileCollectInfo(reportPath, @"\.wer$"), superset, null, false);
          }
        }
        if (itemSelected)
        {
          // The "Reports" parent is checked when at least one exe group was known.
          crashNode.Checked = true;
        }
      }
    }

    /// <summary>
    /// Reads the CrashControl key; RegistryKey.GetValue expands environment variables in expandable
    /// string values, so the paths can be tested directly. If the value is absent, the default in
    /// the Windows folder is used.
    /// </summary>
    private void AddBlueScreenDumps(TreeNodeCollection parentCollection)
    {
      // Copy blue screen errors info from registry settings
      var crashControl = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\CrashControl");
      if (crashControl == null) { return; }
      TreeNode dumpsNode = null;
      // Creates the checked "Blue Screen" node only on first use, so it appears only when a dump
      // file or minidump folder exists.
      TreeNodeCollection GetDumpsNodes()
      {
        if (dumpsNode == null)
        {
          parentCollection.Add(dumpsNode = new TreeNode("Blue Screen") { Checked = true });
        }
        return dumpsNode.Nodes;
      }
      var dumpPath = crashControl.GetValue("DumpFile") as string ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "MEMORY.DMP");
      if (File.Exists(dumpPath))
      {
        // The escaped file name is used unanchored, so any file in the folder whose name contains
        // it matches.
        this.AddNode(GetDumpsNodes(), new FileCollectInfo(Path.GetDirectoryName(dumpPath), Regex.Escape(Path.GetFileName(dumpPath))), true, "Dump File", false);
      }
      var miniDumpPath = crashControl.GetValue("MinidumpDir") as string ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Minidump");
      if (Directory.Exists(miniDumpPath))
      {
        // Minidumps are collected from the folder's top level only, because findSubDirectories is
        // false.
        this.AddNode(GetDumpsNodes(), new FileCollectInfo(miniDumpPath, @"\.dmp$"), true, "Mini Dumps", false);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        // Disposes the designer-created components along with the form.
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a fixed 292×45 dialog that shows only the button row, with the options panel hidden
    /// until btnOptions_Click expands it. Enter triggers Go and Esc triggers Exit through
    /// AcceptButton and CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.prgCollect = new System.Windows.Forms.ProgressBar();
      this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
      this.pnlOptions = new System.Windows.Forms.Panel();
      this.label2 = new System.Windows.Forms.Label();
      this.dateTimePickerTo = new System.Windows.Forms.DateTimePicker();
      this.label1 = new System.Windows.Forms.Label();
      this.dateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
      this.tvCollectItems = new System.Windows.Forms.TreeView();
      this.pnlButtons = new System.Windows.Forms.Panel();
      this.btnOptions = new System.Windows.Forms.Button();
      this.btnClose = new System.Windows.Forms.Button();
      this.btnCollect = new System.Windows.Forms.Button();
      this.pnlOptions.SuspendLayout();
      this.pnlButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // prgCollect
      // 
      this.prgCollect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.prgCollect.Location = new System.Drawing.Point(0, 0);
      this.prgCollect.Name = "prgCollect";
      this.prgCollect.Size = new System.Drawing.Size(268, 23);
      this.prgCollect.TabIndex = 1;
      this.prgCollect.Visible = false;
      // 
      // folderBrowserDialog1
      // 
      this.folderBrowserDialog1.Description = "Please select the folder to save the collected log files in a compressed zip file" +
".";
      // 
      // pnlOptions
      // 
      this.pnlOptions.Controls.Add(this.label2);
      this.pnlOptions.Controls.Add(this.dateTimePickerTo);
      this.pnlOptions.Controls.Add(this.label1);
      this.pnlOptions.Controls.Add(this.dateTimePickerFrom);
      this.pnlOptions.Controls.Add(this.tvCollectItems);
      this.pnlOptions.Location = new System.Drawing.Point(12, 41);
      this.pnlOptions.Name = "pnlOptions";
      this.pnlOptions.Size = new System.Drawing.Size(268, 263);
      this.pnlOptions.TabIndex = 6;
      this.pnlOptions.Visible = false;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(135, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(23, 13);
      this.label2.TabIndex = 9;
      this.label2.Text = "To:";
      // 
      // dateTimePickerTo
      // 
      this.dateTimePickerTo.Location = new System.Drawing.Point(135, 16);
      this.dateTimePickerTo.Name = "dateTimePickerTo";
      this.dateTimePickerTo.Size = new System.Drawing.Size(133, 20);
      this.dateTimePickerTo.TabIndex = 8;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(33, 13);
      this.label1.TabIndex = 7;
      this.label1.Text = "From:";
      // 
      // dateTimePickerFrom
      // 
      this.dateTimePickerFrom.Location = new System.Drawing.Point(0, 16);
      this.dateTimePickerFrom.Name = "dateTimePickerFrom";
      this.dateTimePickerFrom.Size = new System.Drawing.Size(133, 20);
      this.dateTimePickerFrom.TabIndex = 6;
      // 
      // tvCollectItems
      // 
      this.tvCollectItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tvCollectItems.CheckBoxes = true;
      this.tvCollectItems.Location = new System.Drawing.Point(0, 42);
      this.tvCollectItems.Name = "tvCollectItems";
      this.tvCollectItems.Size = new System.Drawing.Size(268, 221);
      this.tvCollectItems.TabIndex = 5;
      // 
      // pnlButtons
      // 
      this.pnlButtons.Controls.Add(this.prgCollect);
      this.pnlButtons.Controls.Add(this.btnOptions);
      this.pnlButtons.Controls.Add(this.btnClose);
      this.pnlButtons.Controls.Add(this.btnCollect);
      this.pnlButtons.Location = new System.Drawing.Point(12, 12);
      this.pnlButtons.Name = "pnlButtons";
      this.pnlButtons.Size = new System.Drawing.Size(268, 23);
      this.pnlButtons.TabIndex = 7;
      // 
      // btnOptions
      // 
      this.btnOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOptions.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.btnOptions.Location = new System.Drawing.Point(0, 0);
      this.btnOptions.Name = "btnOptions";
      this.btnOptions.Size = new System.Drawing.Size(75, 23);
      this.btnOptions.TabIndex = 2;
      this.btnOptions.Text = "&Options";
      this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
      // 
      // btnClose
      // 
      this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnClose.Location = new System.Drawing.Point(193, 0);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 23);
      this.btnClose.TabIndex = 1;
      this.btnClose.Text = "E&xit";
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnCollect
      // 
      this.btnCollect.Location = new System.Drawing.Point(97, 0);
      this.btnCollect.Name = "btnCollect";
      this.btnCollect.Size = new System.Drawing.Size(75, 23);
      this.btnCollect.TabIndex = 0;
      this.btnCollect.Text = "&Go";
      this.btnCollect.Click += new System.EventHandler(this.btnCollect_Click);
      // 
      // MainForm
      // 
      this.AcceptButton = this.btnCollect;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnClose;
      this.ClientSize = new System.Drawing.Size(292, 45);
      this.Controls.Add(this.pnlOptions);
      this.Controls.Add(this.pnlButtons);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Log Collector";
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.pnlOptions.ResumeLayout(false);
      this.pnlOptions.PerformLayout();
      this.pnlButtons.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
