/*
 * Hosts an external visualiser process inside the console's window and keeps its theatre patch in
 * step with the fixture patch. Fixture events and menu actions hand open, close, patch-merge and
 * import work to a background InvokeQueue, so that work runs off the caller's thread. accessLock
 * serialises opening, closing, patch merging, show save and show load. The patch moves through one
 * temp CSV file: it is written before launch, refreshed by Export, merged with fixture data,
 * handed back with Import, and stored Base64-encoded in the show XML. OpenVisualiser must find a
 * window before HostVisualiser can reparent it, and ShowVisualiserTheatre keeps the theatre
 * between sessions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Visualiser;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Visualiser")]
    public class VisualiserController : Controller
    {
        /// <summary>
        /// Monitor lock over visualiserControl, visualiserApplication, ShowVisualiserTheatre and
        /// the patch file. C# lock is re-entrant, so UpdatePatchFile can call UpdatePatch(patch)
        /// while it already holds the lock.
        /// </summary>
        private object accessLock = new object();
        /// <summary>
        /// Background queue that runs open, close, patch refresh and Import at below-normal
        /// priority, so callers don't block on the external process.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// Fixtures subscribes the fixture events and Reset wipes the theatre while no visualiser
        /// is attached. The queue is started only after registration and reset have finished.
        /// </summary>
        public VisualiserController(FixtureController fixtures)
        {
            Fixtures = fixtures;

            workQueue.UnhandledException += new UnhandledExceptionEventHandler(workQueue_UnhandledException);

            RegisterInterfaces();
            Reset();
            workQueue.Start(ThreadPriority.BelowNormal);
        }

        /// <summary>
        /// Exceptions raised by queued work arrive here and are logged at error level.
        /// </summary>
        void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Visualiser.Controller", this);
        }

        protected override void RefreshProperties()
        {
        }

        //properties
        FixtureController fixtures;
        public FixtureController Fixtures
        {
            get { return fixtures; }
            // The delete, patch, repatch and exchange events are subscribed only when a controller
            // is supplied. A null value leaves this controller without fixture-driven updates.
            private set
            {
                fixtures = value;

                if (fixtures != null)
                {
                    fixtures.FixtureDeleted += new EventHandler<FixtureHandlesDeletedEventArgs>(fixtures_FixtureDeleted);
                    fixtures.FixturesPatched += new EventHandler<Handles.EventArgs<AcwClientId>>(fixtures_FixturesPatched);
                    fixtures.FixtureRepatched += new EventHandler<FixtureRepatchedEventArgs>(fixtures_FixtureRepatched);
                    fixtures.FixtureExchanged += new EventHandler<Handles.EventArgs<IEnumerable<int>>>(fixtures_FixtureExchanged);
                }
            }
        }

        /// <summary>
        /// Theatre patch kept while no visualiser is running. It is filled on close and from show
        /// XML, written to PatchFile before launch and at show start, and cleared by Wipe and by
        /// show loading.
        /// </summary>
        VisualiserPatch showVisualiserTheatre;
        public VisualiserPatch ShowVisualiserTheatre
        {
            get { return showVisualiserTheatre; }
            private set { showVisualiserTheatre = value; }
        }



        /// <summary>
        /// Patch, repatch and exchange events all queue UpdatePatch under the same key 1, so the
        /// merge runs on the queue thread rather than on the thread that raised the event.
        /// </summary>
        private void fixtures_FixturesPatched(object sender, Handles.EventArgs<AcwClientId> e)
        {
            workQueue.UniqueInvoke(1, new VoidHandler(UpdatePatch));
        }

        /// <summary>
        /// Deletions go straight to the running visualiser because UpdatePatch only adds and
        /// updates entries; it never removes fixtures that are missing from the fixture list.
        /// </summary>
        private void fixtures_FixtureDeleted(object sender, FixtureHandlesDeletedEventArgs e)
        {
            if (visualiserControl != null && AutoUpdate)
            {
                foreach (FixtureHandle handle in e.Handles)
                {
                    visualiserControl.DeleteFixture(handle.FixtureId);
                }
            }
        }

        private void fixtures_FixtureRepatched(object sender, FixtureRepatchedEventArgs e)
        {
            workQueue.UniqueInvoke(1, new VoidHandler(UpdatePatch));
        }

        private void fixtures_FixtureExchanged(object sender, Handles.EventArgs<IEnumerable<int>> e)
        {
            workQueue.UniqueInvoke(1, new VoidHandler(UpdatePatch));
        }

        [MenuProperty("Visible", false)]
        readonly MenuProperty<bool> visualiserVisible = new MenuProperty<bool>(false);
        public bool Visible
        {
            get { return visualiserVisible.Value; }
            set { visualiserVisible.Value = value; }
        }

        public string VisualiserApplicationPath
        {
            get
            {
                // A missing BaseDir value falls back to an empty string, which gives the bare
                // relative name vis.exe. When the file is absent the property returns an empty
                // string, so File.Exists in OpenVisualiser is false and no launch happens.
                string uri = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Visualiser", "BaseDir", string.Empty) as string;
                uri = Path.Combine(uri ?? string.Empty, "vis.exe");

                if (File.Exists(uri))
                {
                    return uri;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string PatchFile
        {
            get
            {
                // One temp-folder file is shared by launch, Export, patch merging, closing and
                // show save.
                return Path.Combine(Path.GetTempPath(), "ObvolinVisPatch.csv");
            }
        }

        /// <summary>
        /// Win32 GetWindowLong indexes for the normal and extended window styles. The WS_ values
        /// are the style bits that ApplyHostingStyle clears or sets.
        /// </summary>
        const int GWL_STYLE = -16;

        const int GWL_EXSTYLE = -20;

        const uint WS_CHILD = 0x40000000;
        const uint WS_BORDER = 0x800000;
        const uint WS_THICKFRAME = 0x00040000;
        const uint WS_DLGFRAME = 0x00400000;
        const uint WS_EX_WINDOWEDGE = 0x00000100;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        Process visualiserApplication;

        VisualiserRemoteControl visualiserControl;

        /// <summary>
        /// Queues OpenVisualiser and then calls notifyOpened with null. The callback isn't told
        /// whether the open succeeded, so a caller learns that only by checking for the window
        /// afterwards.
        /// </summary>
        public void BeginOpenVisualiser(WaitCallback notifyOpened)
        {
            workQueue.Invoke(new VoidHandler(delegate()
            {
                OpenVisualiser();

                if (notifyOpened != null)
                {
                    notifyOpened(null);
                }
            }));
        }

        public bool OpenVisualiser()
        {
            bool ready = false;

            lock (accessLock)
            {
                // A window of the visualiser's class that already exists is reused without
                // starting a process. A new process is launched only when no such window is found.
                IntPtr mainWindowHandle = GetMainWindowHandle();
                if (mainWindowHandle == IntPtr.Zero)
                {
                    if (File.Exists(VisualiserApplicationPath))
                    {
                        // Before launch, the patch file is written from the stored theatre,
                        // refreshed with current fixtures when AutoUpdate is on. With no stored
                        // theatre it is written from a new patch, so the process starts with the
                        // current rig.
                        if (ShowVisualiserTheatre != null)
                        {
                            if (AutoUpdate)
                            {
                                UpdatePatch(ShowVisualiserTheatre);
                            }

                            ShowVisualiserTheatre.Save(PatchFile);
                        }
                        else
                        {
                            NewPatchFile(PatchFile);
                        }

                        visualiserApplication = new Process();
                        visualiserApplication.StartInfo.FileName = VisualiserApplicationPath;
                        // The path is quoted, so a temp path that contains spaces stays a single
                        // argument.
                        visualiserApplication.StartInfo.Arguments = string.Format(@"-embed -csv ""{0}""", PatchFile);

                        // Exited is raised only when EnableRaisingEvents is true.
                        visualiserApplication.EnableRaisingEvents = true;
                        visualiserApplication.Exited += new EventHandler(visualiserApplication_Exited);

                        visualiserApplication.Start();

                        // Waits at most one second for the process to go idle. The window lookup
                        // after that can still fail; then no remote control is created and the
                        // method returns false.
                        visualiserApplication.WaitForInputIdle(1000);

                        mainWindowHandle = GetMainWindowHandle();
                    }
                }

                if (mainWindowHandle != IntPtr.Zero)
                {
                    // The stored Mode and View properties are pushed to the new remote control, so
                    // the visualiser matches the console's menu state.
                    visualiserControl = new VisualiserRemoteControl(mainWindowHandle);

                    SetMode(this.Mode);
                    SetView(this.View);

                    ApplyHostingStyle();
                }

                ready = mainWindowHandle != IntPtr.Zero;
            }

            return ready;
        }

        private void ApplyHostingStyle()
        {
            IntPtr handle = GetMainWindowHandle();

            if (handle != IntPtr.Zero)
            {
                // GetWindowLong returns an int, and the unchecked casts keep all 32 bits even when
                // the top bit is set. The thick frame, border and dialog frame are cleared and
                // WS_CHILD is added so the window can sit frameless inside a host; then the
                // window-edge extended bit is removed.
                uint style = unchecked((uint)GetWindowLong(handle, GWL_STYLE));

                style &= ~(WS_THICKFRAME | WS_BORDER | WS_DLGFRAME);

                SetWindowLong(handle, GWL_STYLE, unchecked((int)(style | WS_CHILD)));

                style = unchecked((uint)GetWindowLong(handle, GWL_EXSTYLE));

                style &= ~(WS_EX_WINDOWEDGE);

                SetWindowLong(handle, GWL_EXSTYLE, unchecked((int)(style)));
            }
        }

        /// <summary>
        /// Reparents the visualiser window into hostWindowHandle, shows it with command 1 and sets
        /// Visible. With no window it returns a HandleRef that wraps IntPtr.Zero and leaves Visible
        /// unchanged.
        /// </summary>
        public System.Runtime.InteropServices.HandleRef HostVisualiser(IntPtr hostWindowHandle)
        {
            IntPtr handle = GetMainWindowHandle();

            if (handle != IntPtr.Zero)
            {
                SetParent(handle, hostWindowHandle);

                ShowWindow(handle, 1);

                Visible = true;
            }

            return new System.Runtime.InteropServices.HandleRef(new object(), handle);
        }

        public void BeginCloseVisualiser(WaitCallback notifyClosed)
        {
            workQueue.Invoke(new VoidHandler(delegate()
            {
                CloseVisualiser();
                if (notifyClosed != null)
                {
                    notifyClosed(null);
                }
            }));
        }

        public void CloseVisualiser()
        {
            try
            {
                lock (accessLock)
                {
                    // Before closing, the theatre is exported and read back from PatchFile into
                    // ShowVisualiserTheatre. Edits made in the visualiser then survive for the
                    // next open or show save.
                    if (visualiserControl != null)
                    {
                        VisualiserPatch thisPatch = new VisualiserPatch();

                        visualiserControl.Export();

                        thisPatch.Load(PatchFile);

                        this.ShowVisualiserTheatre = thisPatch;

                        visualiserControl.Close();
                    }

                    // The lock is held for up to 30 seconds during this wait, so patch merges and
                    // show saves block until it ends. A process still running after that is killed
                    // and a warning is logged.
                    if (visualiserApplication != null && !visualiserApplication.WaitForExit(30 * 1000))
                    {
                        ExceptionManager.LogException(new TimeoutException("Timed out waiting for Visualiser to exit after 30 seconds"), TraceEventType.Warning);
                        visualiserApplication.Kill();
                    }

                    // These fields are cleared even when no process was tracked, as happens when
                    // an existing window was reused.
                    this.Visible = false;
                    visualiserControl = null;
                    visualiserApplication = null;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and not rethrown. When a step fails, the state
                // reset later in the lock is skipped and the fields keep their values.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Process.Exited fires on a thread-pool thread, whether the user quit or Kill ended the
        /// process. Routing it through BeginCloseVisualiser runs the cleanup on the queue thread.
        /// </summary>
        void visualiserApplication_Exited(object sender, EventArgs e)
        {
            BeginCloseVisualiser(null);
        }

        public IntPtr GetMainWindowHandle()
        {
            // Matches on the window class only, so any open instance is found, including one this
            // controller did not start.
            return FindWindow("TvisRun", null);
        }

        /// <summary>
        /// Round trip with the running visualiser: Export, merge fixture data into PatchFile, then
        /// Import. Nothing happens when no visualiser is attached or AutoUpdate is off.
        /// </summary>
        public void UpdatePatch()
        {
            lock (accessLock)
            {
                if (visualiserControl != null && AutoUpdate)
                {
                    visualiserControl.Export();
                    UpdatePatchFile(PatchFile);
                    visualiserControl.Import();
                }
            }
        }

        /// <summary>
        /// With AutoUpdate off, the file holds an empty patch.
        /// </summary>
        private void NewPatchFile(string filename)
        {
            VisualiserPatch patch = new VisualiserPatch();
            if (AutoUpdate)
            {
                UpdatePatch(patch);
            }
            patch.Save(filename);
        }

        /// <summary>
        /// An existing file is loaded first so known fixtures keep their stored positions; a
        /// missing file starts from an empty patch. After the merge the file is rewritten.
        /// </summary>
        public void UpdatePatchFile(string filename)
        {
            VisualiserPatch patch;

            lock (accessLock)
            {
                patch = new VisualiserPatch();

                if (File.Exists(filename))
                {
                    patch.Load(filename);
                }

                UpdatePatch(patch);

                patch.Save(filename);
            }
        }

        public void UpdatePatch(VisualiserPatch patch)
        {
            lock (accessLock)
            {
                // Iterates over a copy of the handle list instead of the controller's returned
                // collection.
                foreach (FixtureHandle fixtureHandle in new List<FixtureHandle>(fixtures.GetAllFixtureHandles(false)))
                {
                    FixtureStateInfo fi = fixtureHandle.Info;
                    // Handles without state info are skipped, and any patch entries for them stay
                    // unchanged.
                    if (fi != null)
                    {
                        VisualiserFixture vf;
                        bool newFixture = false;
                        if (!patch.TryFindFixture(fi, out vf))
                        {
                            vf = new VisualiserFixture();
                            newFixture = true;
                        }

                        // The handle number combines page and index; for example, page 2 and index
                        // 5 give 205.
                        vf.Handle = fixtureHandle.Index + (fixtureHandle.Page * 100);
                        vf.Id = fixtureHandle.Info.FixtureInfo.Id;
                        vf.DmxUniverse = fi.DmxAddress.Universe;
                        vf.DmxAddress = fi.DmxAddress.Address;
                        vf.DmxChannels = fi.ChannelCount;
                        vf.PersonalityReference = fi.VisualiserReference;

                        // The pending-dimmer fields are reset to -1 on each merge, so an entry
                        // whose fixture no longer has a pending dimmer loses its old address. When
                        // several dimmer addresses exist, only the first is copied.
                        vf.PendingDimmerUniverse = -1;
                        vf.PendingDimmerAddress = -1;

                        if (fi.HasPendingDimmer)
                        {
                            List<DmxAssignment> dimmerAddresses = this.Fixtures.GetFixtureDimmerAddresses(fixtureHandle);

                            if (dimmerAddresses.Count > 0)
                            {
                                DmxAssignment dmxAssignment = dimmerAddresses.First();
                                vf.PendingDimmerUniverse = dmxAssignment.Universe;
                                vf.PendingDimmerAddress = dmxAssignment.Address;
                            }
                        }

                        // Only new entries are positioned by handle, so existing fixtures keep the
                        // placement stored in the patch.
                        if (newFixture)
                        {
                            vf.PositionByHandle();
                            patch.Add(vf);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Pulls mode and view from the running visualiser into the menu properties, the reverse of
        /// SetMode and SetView.
        /// </summary>
        [MenuAction("RefreshControl", typeof(VoidHandler))]
        public void RefreshControl()
        {
            if (visualiserControl != null)
            {
                this.Mode = visualiserControl.Mode;
                this.View = visualiserControl.TheatreView;
            }
        }

        /// <summary>
        /// Drops the stored theatre and starts a new theatre in a running visualiser; Reset calls
        /// this.
        /// </summary>
        [MenuAction("Theatre.Wipe", typeof(VoidHandler))]
        public void Wipe()
        {
            this.ShowVisualiserTheatre = null;

            if (visualiserControl != null)
            {
                visualiserControl.NewTheatre();
            }
        }

        /// <summary>
        /// Kept in the Provider property store rather than a field, so the value outlives a
        /// visualiser session and OpenVisualiser can reapply it.
        /// </summary>
        public VisualiserRemoteControl.VisualiserModes Mode
        {
            get
            {
                return (VisualiserRemoteControl.VisualiserModes)Provider.GetPropertyValue("Windows.Visualiser.Mode");
            }
            set
            {
                Provider.SetProperty("Windows.Visualiser.Mode", value);
            }
        }

        private delegate void SetModeHandler(VisualiserRemoteControl.VisualiserModes mode);
        [MenuAction("SetMode", typeof(SetModeHandler))]
        public void SetMode(VisualiserRemoteControl.VisualiserModes mode)
        {
            if (visualiserControl != null)
            {
                visualiserControl.Mode = mode;
            }
        }

        public VisualiserRemoteControl.VisualiserViews View
        {
            get
            {
                return (VisualiserRemoteControl.VisualiserViews)Provider.GetPropertyValue("Windows.Visualiser.View");
            }
            set
            {
                Provider.SetProperty("Windows.Visualiser.View", value);
            }
        }

        private delegate void SetViewHandler(VisualiserRemoteControl.VisualiserViews view);
        [MenuAction("SetView", typeof(SetViewHandler))]
        public void SetView(VisualiserRemoteControl.VisualiserViews view)
        {
            if (visualiserControl != null)
            {
                visualiserControl.TheatreView = view;
            }
        }

        [MenuAction("Theatre.New", typeof(VoidHandler))]
        public void New()
        {
            if (visualiserControl != null)
            {
                visualiserControl.FileNew();
            }
        }

        [MenuAction("Theatre.Save", typeof(VoidHandler))]
        public void Save()
        {
            if (visualiserControl != null)
            {
                visualiserControl.FileSaveAs();
            }
        }

        [MenuAction("Theatre.Open", typeof(VoidHandler))]
        public void Open()
        {
            if (visualiserControl != null)
            {
                visualiserControl.FileOpen();
            }
        }

        public bool AutoUpdate
        {
            get
            {
                // Read from the property store on each use, so a change takes effect at the next
                // merge, deletion or show start.
                return Provider.GetPropertyBoolean("Windows.Visualiser.AutoUpdate");
            }
        }

        [MenuAction("EnableRendering", typeof(BooleanHandler))]
        public void EnableRendering(bool enable)
        {
            if (visualiserControl != null)
            {
                visualiserControl.RenderingEnabled = enable;
            }
        }

        #region XML

        public override string XmlNodeName
        {
            get { return "visualiserController"; }
        }

        /// <summary>
        /// The element is always closed in finally, even if export or reading fails. The theatre
        /// child is written only when a visualiser runs, which exports to PatchFile, or when a
        /// theatre is stored and saved there; its content is the Base64 of the file's ASCII bytes.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);

            try
            {
                lock (accessLock)
                {
                    if (visualiserControl != null || ShowVisualiserTheatre != null)
                    {
                        if (visualiserControl != null)
                        {
                            visualiserControl.Export();
                        }
                        else
                        {
                            ShowVisualiserTheatre.Save(PatchFile);
                        }

                        if (File.Exists(PatchFile))
                        {
                            using (TextReader tr = File.OpenText(PatchFile))
                            {
                                writer.WriteElementString("theatre", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(tr.ReadToEnd())));
                            }
                        }
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        public override bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            // Clears the stored theatre before handing off to the base loader.
            this.ShowVisualiserTheatre = null;
            return base.Load(doc, info, out titanUpdated);
        }

        /// <summary>
        /// A theatre element is Base64-decoded into a stream and loaded. Without one, the stored
        /// theatre becomes null. titanUpdated is always false here.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            lock (accessLock)
            {
                VisualiserPatch patch = null;
                XmlNode child = node.SelectSingleNode("theatre/text()");
                if (child != null)
                {
                    patch = new VisualiserPatch();
                    MemoryStream ms = new MemoryStream();
                    byte[] buffer = Convert.FromBase64String(child.Value);
                    ms.Write(buffer, 0, buffer.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    patch.Load(ms);
                }

                this.ShowVisualiserTheatre = patch;
            }
        }

        public override void Reset()
        {
            lock (accessLock)
            {
                RefreshProperties();
                Wipe();
            }
        }

        /// <summary>
        /// After show initialisation, the stored theatre is refreshed from the fixture list when
        /// AutoUpdate is on and written to PatchFile. A running visualiser is then told through the
        /// queue to Import it.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            if (ShowVisualiserTheatre != null)
            {
                if (AutoUpdate)
                {
                    UpdatePatch(ShowVisualiserTheatre);
                }

                ShowVisualiserTheatre.Save(PatchFile);

                if (visualiserControl != null)
                {
                    workQueue.Invoke(new VoidHandler(visualiserControl.Import));
                }
            }
        }

        #endregion

        #region Disposable

        private bool disposed = false;

        /// <summary>
        /// The queue is disposed only on the first explicit dispose. disposed is set and base
        /// disposal runs even if disposing the queue throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !disposed)
                {
                    workQueue.Dispose();
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
