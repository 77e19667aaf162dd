/*
 * Hosts an on-screen keyboard window as a single shared instance. It switches between typing keys,
 * a freehand scribble pad, a keyword-filtered icon library, a network icon list and a file import
 * view. Show and hide commands come in two ways: through a watched per-user registry value whose
 * changes the registry monitor reports, or directly through UpdateVisibility when registry
 * monitoring is off. Both paths end in UpdateKeyboard, which moves the work onto the UI thread and
 * acts only when the command differs from LastCommand. The focused field's text and caret are read
 * from the same registry key, shown in a preview box, and used to drive auto-shift. Drawn or
 * picked icons are passed on by setting the icon library's TransferIcon and then simulating an F24
 * key press.
 */
using System;
using System.Windows;
using Weltezo.General.WpfControlLibrary;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using System.Windows.Ink;
using System.Windows.Threading;
using Weltezo.General.Utilities;
using Microsoft.Win32;
using System.Linq;
using System.IO;

namespace Weltezo.Keyboard
{
    public partial class KeyboardView : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The same shell key appears in two forms: this one is relative to HKEY_CURRENT_USER for
        /// Registry.CurrentUser.OpenSubKey in UpdateVisibility, while the next one carries the root
        /// name that the static Registry.GetValue and Registry.SetValue methods need.
        /// </summary>
        private const string ShellRegistryKey = @"Software\Weltezo\Shell";
        private const string showHideRegistryKey = @"HKEY_CURRENT_USER\Software\Weltezo\Shell";
        /// <summary>
        /// Holds a KeyboardOpenCommands stored as an integer. UpdateFromRegistry reads it on every
        /// change notification, and UpdateVisibility writes it.
        /// </summary>
        private const string showHideRegistryValue = @"VirtualKeyboardVisible";
        /// <summary>
        /// Capacity of the Back/Forward keyword history. When the list is full, the oldest entry is
        /// dropped before a new one is added at the head.
        /// </summary>
        private const int LibraryKeywordHistorySize = 20;
        private VirtualKeyboard virtualKeyboard;
        /// <summary>
        /// Guards both lazy creation in Instance and teardown in the static Dispose, so the two
        /// cannot interleave.
        /// </summary>
        private static object lockObject = new object();
        private static KeyboardView instance = null;
        /// <summary>
        /// Static and read in the constructor, so it must be set before the first Instance access
        /// to decide whether a registry monitor is created at all.
        /// </summary>
        private static bool monitorRegistry = true;
        private RegistryMonitor registryMonitor;
        /// <summary>
        /// True only when UpdateKeyboard itself showed the window from a show command; cleared on
        /// every hide. Close and the non-auto branch hide the window only while this is set, so a
        /// window opened by ToggleVisibility or the user stays open.
        /// </summary>
        private bool shownAutomatically;
        /// <summary>
        /// Result of the last CheckForPhysicalKeyboard scan. AutoShowEnabled is rewritten only when
        /// this value flips.
        /// </summary>
        private bool physicalKeyboardDetected;
        /// <summary>
        /// Defaults to Close, the zero member. UpdateKeyboard ignores a command equal to this, and
        /// IsVisibleChanged reads it to decide whether to report ShellOpen or ShellClosed.
        /// </summary>
        private KeyboardOpenCommands LastCommand;
        private IconWatcher networkIconWatcher;

        /// <summary>
        /// The numeric values are what gets stored in the registry: Close is 0 and ToggleVisibility
        /// is 7, in declaration order. Reordering or inserting members changes the meaning of
        /// values already written.
        /// </summary>
        public enum KeyboardOpenCommands
        {
            Close,
            ShowAuto,
            ShowForcePicture,
            ShowText,
            ShowFileImport,
            /// <summary>
            /// ShellOpen and ShellClosed are reported by this window when its visibility changes.
            /// UpdateKeyboard has no case for them, so receiving one only updates LastCommand.
            /// </summary>
            ShellOpen,
            ShellClosed,
            ToggleVisibility,
        }

        /// <summary>
        /// Switch between registry-driven visibility and direct calls. It is consulted by the
        /// constructor, UpdateVisibility and IDisposable.Dispose.
        /// </summary>
        public static bool MonitorRegistry
        {
            get { return monitorRegistry; }
            set { monitorRegistry = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Full and mini layouts keep separate stored positions, chosen by Position. Flipping this
        /// setting therefore moves the window to the other layout's saved point, kept on the screen
        /// the window is currently on.
        /// </summary>
        public bool MiniMode
        {
            get { return Properties.Settings.Default.MiniMode; }
            set
            {
                // Stored first so that LeftPosition and TopPosition below already read the slot of
                // the newly selected layout.
                Properties.Settings.Default.MiniMode = value;
                // oldScreen comes from the window's actual top-left; newScreen comes from the new
                // layout's stored point.
                var oldScreen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)this.Left, (int)this.Top));
                var newScreen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)this.LeftPosition, (int)this.TopPosition));

                // Example: the window sits at Left 100 on a screen with origin 0, and the new
                // layout was saved at X 2020 on a screen with origin 1920. The new X becomes 2020
                // - 1920 + 0 = 100, the same offset on the current screen. Position writes the new
                // layout's slot because MiniMode has already changed.
                if (oldScreen.Bounds != newScreen.Bounds)
                {
                    this.Position = new System.Windows.Point(this.LeftPosition - newScreen.Bounds.X + oldScreen.Bounds.X, this.TopPosition - newScreen.Bounds.Y + oldScreen.Bounds.Y);
                }

                // Left and Top notifications are raised too, because both are derived from
                // MiniMode and any bound window coordinates must re-read them.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(MiniMode)));
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(LeftPosition)));
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TopPosition)));
                }
            }
        }

        /// <summary>
        /// Setting the current mode again does nothing. The new mode is saved to settings before
        /// any refresh, so it persists even if a refresh throws. Exceptions are logged as errors
        /// and the change notification is still raised.
        /// </summary>
        public KeyboardMode KeyboardMode
        {
            get { return Properties.Settings.Default.KeyboardMode; }
            set
            {
                if (value != Properties.Settings.Default.KeyboardMode)
                {
                    Properties.Settings.Default.KeyboardMode = value;
                    try
                    {
                        switch (value)
                        {
                            case KeyboardMode.Library:
                                // Queued at idle priority, so the keyword list is rebuilt after
                                // the mode switch has been rendered.
                                this.RefreshLibraryAsync();
                                break;
                            case KeyboardMode.NetworkLibrary:
                                this.RefreshNetworkLibraryAsync();
                                // Besides refreshing the local history and network lists, this
                                // raises the RefreshIconLibrary event through IconWatcher.
                                IconWatcher.Signal(IconEvents.RefreshIconLibrary);
                                break;
                        }

                        // A fresh watcher is created on each switch into NetworkLibrary. Any other
                        // mode assigns null, and the NetworkIconWatcher setter then unsubscribes
                        // and disposes the previous watcher.
                        this.NetworkIconWatcher = (value == KeyboardMode.NetworkLibrary ? new IconWatcher(IconEvents.NewIcon) : null);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(KeyboardMode)));
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes whichever stored point matches the current MiniMode. It raises no
        /// change notification itself; LeftPosition and TopPosition do that.
        /// </summary>
        public System.Windows.Point Position
        {
            get
            {
                return (this.MiniMode ? Properties.Settings.Default.PositionMini : Properties.Settings.Default.Position);
            }
            set
            {
                if (this.MiniMode)
                {
                    Properties.Settings.Default.PositionMini = value;
                }
                else
                {
                    Properties.Settings.Default.Position = value;
                }
            }
        }

        /// <summary>
        /// Replaces only X and keeps the stored Y of the current layout's slot.
        /// </summary>
        public double LeftPosition
        {
            get { return this.Position.X; }
            set
            {
                this.Position = new System.Windows.Point(value, this.Position.Y);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(LeftPosition)));
                }
            }
        }

        /// <summary>
        /// Replaces only Y and keeps the stored X of the current layout's slot.
        /// </summary>
        public double TopPosition
        {
            get { return this.Position.Y; }
            set
            {
                this.Position = new System.Windows.Point(this.Position.X, value);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TopPosition)));
                }
            }
        }

        /// <summary>
        /// A saved user preference that CheckForPhysicalKeyboard also overwrites when keyboard
        /// presence changes: it is turned off when a started keyboard is found and on when none is.
        /// </summary>
        public bool AutoShowEnabled
        {
            get { return Properties.Settings.Default.AutoShow; }
            set
            {
                Properties.Settings.Default.AutoShow = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(AutoShowEnabled)));
                }
            }
        }

        /// <summary>
        /// One tooltip shared by all key buttons for the enlarged key preview. Its style is
        /// assigned in the constructor.
        /// </summary>
        private ToolTip buttonToolTip = new ToolTip();

        #region Constructor/Destructor
        #region Singleton
        /// <summary>
        /// Created on first access under lockObject. A WPF window belongs to the Dispatcher of the
        /// thread that creates it, so the first access must come from the UI thread that will run
        /// it.
        /// </summary>
        public static KeyboardView Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new KeyboardView();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Call with destroy the singleton, to be used when shutting down the the application
        /// </summary>
        public static void Dispose()
        {
            // The explicit IDisposable.Dispose is reached only through the cast, because this
            // static method has the same name. Clearing the field afterwards means a later
            // Instance access builds a new window.
            lock (lockObject)
            {
                if (instance != null)
                {
                    ((IDisposable)instance).Dispose();
                    instance = null;
                }
            }
        }
        #endregion Singleton

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private KeyboardView()
            : base()
        {
            InitializeComponent();

            // The keyboard logic object is a XAML resource of this window, so it can only be
            // looked up after InitializeComponent.
            this.virtualKeyboard = (VirtualKeyboard)this.FindResource("virtualKeyboard");

            if (KeyboardView.MonitorRegistry)
            {
                try
                {
                    // Writes 0, which is KeyboardOpenCommands.Close and matches LastCommand's
                    // default, so the registry and the window start out agreeing.
                    // Registry.SetValue also creates the key if it is missing, which
                    // UpdateVisibility relies on because OpenSubKey returns null for a missing
                    // key.
                    Registry.SetValue(KeyboardView.showHideRegistryKey, KeyboardView.showHideRegistryValue, 0);
                    this.registryMonitor = new RegistryMonitor(KeyboardView.showHideRegistryKey);
                    // Asks the monitor for value-change notifications only.
                    this.registryMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
                    this.registryMonitor.RegChanged += new EventHandler(registryMonitor_RegChanged);
                    // The handler can run off the UI thread. UpdateKeyboard and UpdateFocusText
                    // each check access and re-queue themselves on the Dispatcher.
                    this.registryMonitor.Start();
                }
                catch (Exception ex)
                {
                    // Failing to set up monitoring is logged as a warning only. The window still
                    // works, but it no longer follows registry commands.
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
            }

            // Index 0 always holds the most recently left keyword.
            this.LibraryKeywordHistory = new List<string>(KeyboardView.LibraryKeywordHistorySize);
            // -1 means the user is not browsing back; 0 or more is the history index being shown
            // after Back.
            this.LibraryKeywordHistoryPosition = -1;
            this.buttonToolTip.Style = (Style)this.FindResource("KeyPreviewToolTipStyle");

            // May flip AutoShowEnabled on startup when a started keyboard is present.
            this.CheckForPhysicalKeyboard();
            // Applies the default stroke width to the pad's brush and eraser, since the
            // property-changed callback does not run for the default value.
            this.UpdateDrawingAttributes();
        }

        /// <summary>
        /// Stops and releases the registry monitor when monitoring is on, so no further change
        /// events reach this window.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (KeyboardView.MonitorRegistry)
            {
                if (this.registryMonitor != null)
                {
                    this.registryMonitor.Dispose();
                    this.registryMonitor = null;
                }
            }
        }

        private void registryMonitor_RegChanged(object sender, EventArgs e)
        {
            this.UpdateFromRegistry();
        }

        /// <summary>
        /// Reads the visibility command, defaulting to Close when the value is absent, then the
        /// focused text, caret and selection. If a value has an unexpected type or the key is
        /// missing, a cast throws and the rest of the update is skipped and logged at Information
        /// level.
        /// </summary>
        private void UpdateFromRegistry()
        {
            try
            {
                // Update visibility
                var showHideValue = (KeyboardOpenCommands)Registry.GetValue(KeyboardView.showHideRegistryKey, KeyboardView.showHideRegistryValue, KeyboardOpenCommands.Close);
                this.UpdateKeyboard(showHideValue);

                // Update Focused Text
                var focusedText = (string)Registry.GetValue(KeyboardView.showHideRegistryKey, "VirtualKeyboardText", null);
                // Caret and selection default to 0 when absent. A null text still disables the
                // preview box in UpdateFocusText.
                var cursorPos = (int)Registry.GetValue(KeyboardView.showHideRegistryKey, "VirtualKeyboardCursorPos", 0);
                var selectionLength = (int)Registry.GetValue(KeyboardView.showHideRegistryKey, "VirtualKeyboardSelectionLength", 0);
                this.UpdateFocusText(focusedText, cursorPos, selectionLength);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
            }
        }

        /// <summary>
        /// With monitoring on, the command is only written to the registry, and the resulting
        /// change notification drives UpdateKeyboard. Example: ToggleVisibility shows the window
        /// and calls this with ShellOpen, which writes 5; the monitor fires;
        /// UpdateKeyboard(ShellOpen) then only sets LastCommand. Without monitoring, the command is
        /// applied directly.
        /// </summary>
        public void UpdateVisibility(KeyboardOpenCommands showHideValue)
        {
            if (KeyboardView.MonitorRegistry)
            {
                try
                {
                    // Opens the relative shell key with query and set rights. The result is null
                    // when the key does not exist.
                    var key = Registry.CurrentUser.OpenSubKey(KeyboardView.ShellRegistryKey, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.QueryValues | System.Security.AccessControl.RegistryRights.SetValue);
                    if (key != null)
                    {
                        // If you don't have permission to access, we would rather let an exception be thrown and logged than silently fail
                        var ctrl = key.GetValue(KeyboardView.showHideRegistryValue, null);
                        // Writes only when the value already exists, so this path never creates
                        // it. Skipping an equal value avoids a redundant write and its change
                        // notification.
                        if (ctrl != null && (KeyboardOpenCommands)ctrl != showHideValue)
                        {
                            key.SetValue(KeyboardView.showHideRegistryValue, (int)showHideValue);
                        }
                    }
                }
                catch (System.Security.SecurityException se)
                {
                    // Only SecurityException is caught here. Any other exception from opening or
                    // writing reaches the caller.
                    ExceptionManager.LogException(new System.ApplicationException("Unable to access the Titan Shell virtual keyboard visibility.", se), TraceEventType.Warning);
                }
            }
            else
            {
                this.UpdateKeyboard(showHideValue);
            }
        }

        /// <summary>
        /// Signature used to re-queue UpdateKeyboard on the Dispatcher.
        /// </summary>
        private delegate void UpdateVisibilityHandler(KeyboardOpenCommands showHideValue);
        /// <summary>
        /// Off the UI thread, the call is queued with BeginInvoke and returns before it runs. On
        /// the UI thread, a command equal to LastCommand is ignored. With monitoring on, hiding the
        /// window reports ShellClosed back through the registry, which moves LastCommand away from
        /// a prior ShowAuto so the next ShowAuto acts again.
        /// </summary>
        private void UpdateKeyboard(KeyboardOpenCommands showHideValue)
        {
            try
            {
                if (this.CheckAccess())
                {
                    if (showHideValue != this.LastCommand)
                    {
                        this.LastCommand = showHideValue;

                        switch (showHideValue)
                        {
                            case KeyboardOpenCommands.ShowAuto: // Only used by Physical Keyboards
                            case KeyboardOpenCommands.ShowForcePicture: // Only used by Titan Incremental button
                            case KeyboardOpenCommands.ShowText: // Never injected from Titan
                            case KeyboardOpenCommands.ShowFileImport: // Never injected from Titan
                                // Every show command first archives the pad's current strokes and
                                // loads the pending TransferIcon into the pad.
                                IconType iconType = this.LoadWorkingScribbleIcon();
                                if (showHideValue == KeyboardOpenCommands.ShowForcePicture)
                                {
                                    // A transfer icon without strokes opens the library. A null
                                    // transfer icon (None) or one with strokes opens the scribble
                                    // pad.
                                    this.KeyboardMode = (iconType == IconType.NoStrokes ? KeyboardMode.Library : KeyboardMode.ScribblePad);
                                }
                                else if (showHideValue == KeyboardOpenCommands.ShowText)
                                {
                                    this.KeyboardMode = KeyboardMode.Keyboard;
                                }
                                else if (showHideValue == KeyboardOpenCommands.ShowFileImport)
                                {
                                    this.KeyboardMode = KeyboardMode.Import; 
                                }

                                // ShowAuto or ShowText with auto-show off hides the window, but
                                // only if it was auto-shown. ShowForcePicture, ShowFileImport, or
                                // any show command with auto-show on shows a hidden window and
                                // marks it as auto-shown.
                                if ((showHideValue != KeyboardOpenCommands.ShowForcePicture &&
                                     showHideValue != KeyboardOpenCommands.ShowFileImport &&
                                    !this.AutoShowEnabled))
                                {
                                    // This handles the F22 workaround (Titan fires if you incrementally update the reatroactive icon name)
                                    if (this.shownAutomatically)
                                    {
                                        this.Hide();
                                    }
                                }
                                else if (!this.IsVisible)
                                {
                                    // This handles showing the keyboard if your preference is to auto-show, or explicitly to display the window
                                    this.shownAutomatically = true;
                                    this.Show();
                                }
                                break;
                            case KeyboardOpenCommands.ToggleVisibility: // Used by the Shell to force the visibility
                                // Show here does not set shownAutomatically, so a later Close
                                // command leaves the toggled-open window visible.
                                if (!this.IsVisible)
                                {
                                    this.Show();
                                    this.UpdateVisibility(KeyboardOpenCommands.ShellOpen);
                                }
                                else
                                {
                                    this.Hide();
                                    this.UpdateVisibility(KeyboardOpenCommands.ShellClosed);
                                }
                                break;
                            case KeyboardOpenCommands.Close: // Used occasionally on Pro Titan, but more regularly by our custom physcial keyboard driver
                                // Example: auto-show is off and the mode is Keyboard, so Close
                                // leaves the window open. In ScribblePad mode with the window
                                // auto-shown, Close hides it.
                                if ((this.KeyboardMode != KeyboardMode.Keyboard || this.AutoShowEnabled) && this.shownAutomatically)
                                {
                                    // This handles hiding the keyboard in auto-show, or explicilty even if you changed it to non-auto-show (but not if this is the case and the Scribble Pad is injecting)
                                    this.Hide();
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Re-runs this method on the UI thread with the same command, where the
                    // LastCommand check then applies.
                    this.Dispatcher.BeginInvoke(new UpdateVisibilityHandler(this.UpdateKeyboard), showHideValue);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        private delegate void UpdateFocusTextHandler(string text, int cursorPos, int selectionLength);
        /// <summary>
        /// Mirrors the focused field into the preview box. Input is valid only when text is
        /// non-null, both numbers are non-negative and cursorPos + selectionLength does not exceed
        /// the text length. For "ab", caret 2 with selection 0 is valid; caret 2 with selection 1
        /// gives 3 &gt; 2, so the box is disabled and keeps its old text.
        /// </summary>
        public void UpdateFocusText(string text, int cursorPos, int selectionLength)
        {
            try
            {
                if (this.CheckAccess())
                {
                    if (text == null ||
                        cursorPos < 0 ||
                        selectionLength < 0 ||
                        cursorPos + selectionLength > text.Length)
                    {
                        this.focusTextBox.IsEnabled = false;
                    }
                    else
                    {
                        this.focusTextBox.IsEnabled = true;
                        this.focusTextBox.Text = text;
                        this.focusTextBox.SelectionStart = cursorPos;
                        this.focusTextBox.SelectionLength = selectionLength;

                        // Auto-shift decides caps from the character before the caret. For "Hi "
                        // with caret 3 that character is a space, so caps turns on; with caret 2
                        // it is 'i', so caps turns off. Because cursorPos never exceeds the text
                        // length here, cursorPos - 1 is always a real index.
                        if (this.IsVisible && this.virtualKeyboard.AutoShift)
                        {
                            if (cursorPos > 0)
                            {
                                this.virtualKeyboard.CapsLock = char.IsWhiteSpace(text.ElementAtOrDefault(cursorPos - 1));
                            }
                            else
                            {
                                // At caret 0, caps turns on only if the selection reaches the end
                                // of the text, as with empty text or the whole text selected.
                                this.virtualKeyboard.CapsLock = (cursorPos + selectionLength >= text.Length);
                            }
                        }
                    }
                }
                else
                {
                    // Queued on the UI thread with the same arguments, so the preview box is only
                    // touched by its owning thread.
                    this.Dispatcher.BeginInvoke(new UpdateFocusTextHandler(this.UpdateFocusText), text, cursorPos, selectionLength);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        #endregion Constructor/Destructor

        /// <summary>
        /// Runs once the window has a native handle, which device-notification registration and the
        /// message hook both need. It also loads any TransferIcon that is already pending into the
        /// pad.
        /// </summary>
        private void KeyboardView_Loaded(object sender, RoutedEventArgs e)
        {
            NativeWin32.SetWindowNonFocusable(this);
            this.ListenForPhysicalKeyboard();
            this.LoadWorkingScribbleIcon();
        }

        #region Physical Keyboard Detection
        /// <summary>
        /// Registers this window for keyboard-class device-interface notifications and hooks
        /// WndProc, so plugging or unplugging a device triggers a new CheckForPhysicalKeyboard
        /// scan. Failures are logged and leave detection at the startup result.
        /// </summary>
        private void ListenForPhysicalKeyboard()
        {
            try
            {
                // Valid here because Loaded runs after the window's handle has been created.
                var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                var parameters = new NativeWin32.DEV_BROADCAST_DEVICEINTERFACE(NativeWin32.KeyboardClassGuid);
                NativeWin32.RegisterDeviceNotification(windowHandle, ref parameters, NativeWin32.DEVICE_NOTIFY_WINDOW_HANDLE);
                System.Windows.Interop.HwndSource.FromHwnd(windowHandle).AddHook(this.WndProc);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        // Thanks http://www.stackoverflow.com/questions/4375869/registering-for-device-notification-with-hkl-or-guid-keyboardclass
        private void CheckForPhysicalKeyboard()
        {
            // Scans present keyboard-class devices and stops at the first one whose device node
            // has the STARTED flag. AutoShowEnabled changes only when the result differs from the
            // last scan: unplugging the last started keyboard turns auto-show on. Because
            // physicalKeyboardDetected starts false, a first scan that finds no keyboard leaves
            // the saved preference untouched.
            try
            {
                var deviceInfoSet = NativeWin32.SetupDiGetClassDevs(ref NativeWin32.KeyboardClassGuid, null, IntPtr.Zero, NativeWin32.DIGCF_PRESENT);
                bool isEnabled = false;

                // SetupDiGetClassDevs returns INVALID_HANDLE_VALUE, which is -1, on failure. Only
                // a positive handle is enumerated and freed.
                if (deviceInfoSet.ToInt64() > 0)
                {
                    var deviceInfoData = new NativeWin32.SP_DEVINFO_DATA();
                    // SetupAPI requires cbSize to be set before SP_DEVINFO_DATA is passed to
                    // SetupDiEnumDeviceInfo.
                    deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                    // SetupDiEnumDeviceInfo returns false once the index passes the last device,
                    // which ends the loop.
                    for (uint i = 0; NativeWin32.SetupDiEnumDeviceInfo(deviceInfoSet, i, ref deviceInfoData); i++)
                    {
                        isEnabled = ((NativeWin32.CM_Get_DevNode_Status(deviceInfoData.DevInst) & NativeWin32.DN.STARTED) != 0);

                        if (isEnabled)
                        {
                            break;
                        }
                    }

                    // Frees the device information list whether or not a started keyboard was
                    // found.
                    NativeWin32.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }

                if (isEnabled != this.physicalKeyboardDetected)
                {
                    this.physicalKeyboardDetected = isEnabled;
                    this.AutoShowEnabled = !this.physicalKeyboardDetected;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        private const int WM_DEVICECHANGE = 0x0219;       // device change event  
        private const int DBT_DEVICEARRIVAL = 0x8000;  // system detected a new device        
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;  // device is gone
        /// <summary>
        /// Handles only device arrival and removal broadcasts that carry data. It reads them as a
        /// device-interface structure and rescans when the device path begins with the HID prefix.
        /// handled is never set and zero is returned, so other hooks and default processing still
        /// see every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_DEVICECHANGE && lParam != IntPtr.Zero)
                {
                    if ((int)wParam == DBT_DEVICEARRIVAL || (int)wParam == DBT_DEVICEREMOVECOMPLETE)
                    {
                        var deviceName = ((NativeWin32.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(NativeWin32.DEV_BROADCAST_DEVICEINTERFACE))).dbcc_name;

                        // Just an HID event, then re-check for physical keyboards
                        if (deviceName.StartsWith(@"\\?\HID"))
                        {
                            this.CheckForPhysicalKeyboard();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }

            return IntPtr.Zero;
        }
        #endregion Physical Keyboard Detection

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The base handler runs first so normal mouse processing happens before dragging.
            base.OnMouseLeftButtonDown(e);

            // A press on any part of the window except the scribble pad drags the window, which
            // keeps ink input on the pad.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed && e.Source != this.scribblePad) // Allow multi-touch to scribble and drag
            {
                this.DragMove();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Because closing is cancelled, the single instance survives and Instance can show it
            // again. Hiding also fires IsVisibleChanged, which saves settings.
            base.OnClosing(e);
            e.Cancel = true; // Don't actually close, but when the Dispatcher shutsdown, this window gets soft-closed, so it won't block shutdown
            this.Hide(); // Hide, don't close
        }

        /// <summary>
        /// On hide: reports ShellClosed unless the last command already was Close or ShellClosed,
        /// clears the auto-shown flag, releases held keys and saves settings. On show: turns caps
        /// on under auto-shift, reports ShellOpen if the last command was a close, and refreshes
        /// the list for the current library mode.
        /// </summary>
        private void KeyboardView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (!(bool)e.NewValue)
                {
                    if (this.LastCommand != KeyboardOpenCommands.Close && this.LastCommand != KeyboardOpenCommands.ShellClosed)
                    {
                        this.UpdateVisibility(KeyboardOpenCommands.ShellClosed);
                    }
                    this.shownAutomatically = false;
                    this.virtualKeyboard.ReleaseStickyKeys();
                    Properties.Settings.Default.Save();
                }
                else
                {
                    if (this.virtualKeyboard.AutoShift)
                    {
                        this.virtualKeyboard.CapsLock = true;
                    }
                    if (this.LastCommand == KeyboardOpenCommands.Close || this.LastCommand == KeyboardOpenCommands.ShellClosed)
                    {
                        this.UpdateVisibility(KeyboardOpenCommands.ShellOpen);
                    }

                    // Make sure our library is up to date if we display it
                    if (this.KeyboardMode == KeyboardMode.Library)
                    {
                        this.RefreshLibraryAsync();
                    }
                    if (this.KeyboardMode == KeyboardMode.NetworkLibrary)
                    {
                        this.RefreshNetworkLibraryAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }
            
        #region Keyboard Input
        /// <summary>
        /// The button's CommandParameter text names the key passed to the virtual keyboard. Buttons
        /// without a parameter do nothing.
        /// </summary>
        private void Button_PressAndRelease(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            if (button != null && button.CommandParameter != null)
            {
                var key = button.CommandParameter.ToString();
                this.virtualKeyboard.PressAndRelease(key);
            }
        }

        /// <summary>
        /// Same key lookup as press-and-release, but the key is held down by the virtual keyboard
        /// instead of released.
        /// </summary>
        private void Button_PressAndHold(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            if (button != null && button.CommandParameter != null)
            {
                var key = button.CommandParameter.ToString();
                this.virtualKeyboard.PressAndHold(key);
            }
        }

        /// <summary>
        /// Shows an enlarged preview of the key under a pressed pointer. The label comes from a
        /// string ToolTip, otherwise string Content, otherwise the character mapped from
        /// CommandParameter. When the left button is not pressed, the preview closes.
        /// </summary>
        private void Button_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            if (button != null && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Check the mouse actually has moved over the button
                if (button.InputHitTest(e.GetPosition(button)) != null)
                {
                    // Capturing the mouse keeps MouseMove arriving at this button after the
                    // pointer leaves it, so the hit test above can detect the exit and release the
                    // capture.
                    button.CaptureMouse();
                    var keyCharacter = string.Empty;

                    if (button.ToolTip is string)
                    {
                        keyCharacter = button.ToolTip.ToString().Trim();
                    }
                    else if (button.Content is string)
                    {
                        keyCharacter = button.Content.ToString().Trim();
                    }
                    else if (button.CommandParameter is string)
                    {
                        keyCharacter = this.virtualKeyboard.GetKeyCharacter(button.CommandParameter.ToString());
                    }

                    // The preview reopens only when it is closed or shows a different label, so
                    // moving within one key does not restart it.
                    if (!String.IsNullOrEmpty(keyCharacter) && (!this.buttonToolTip.IsOpen || (String)this.buttonToolTip.Content != keyCharacter))
                    {
                        this.buttonToolTip.Content = keyCharacter;
                        this.buttonToolTip.FontFamily = button.FontFamily;
                        // Preview text is drawn at twice the key's font size, raised 40 units
                        // above the key in mini mode and 60 in full mode.
                        this.buttonToolTip.FontSize = button.FontSize * 2;
                        this.buttonToolTip.PlacementTarget = button;
                        this.buttonToolTip.VerticalOffset = (this.MiniMode ? -40 : -60);
                        this.buttonToolTip.IsOpen = true;

                        // 2014-08-10: Ensure the tooltip is closed when the keyboard is released over another item
                        var timer = new DispatcherTimer();
                        // After 3 seconds, the preview closes only if it still targets this
                        // button, so a newer key's preview stays open. Each timer stops itself
                        // after one tick.
                        timer.Interval = new TimeSpan(0, 0, 3);
                        timer.Tick += new EventHandler((timerSender, timerArgs) =>
                        {
                            if (this.buttonToolTip.PlacementTarget == button)
                            {
                                this.buttonToolTip.IsOpen = false;
                            }
                            ((DispatcherTimer)timerSender).Stop();
                            timer = null;
                        });
                        timer.IsEnabled = true;
                    }
                }
                else
                {
                    button.ReleaseMouseCapture();
                }
            }
            else
            {
                this.buttonToolTip.IsOpen = false;
            }
        }
        #endregion Keyboard Input

        #region UI Event Handlers
        private void Button_Hide(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Held keys are released before the layout swap, so no key stays down on keys that are
        /// about to disappear.
        /// </summary>
        private void Button_MiniMode(object sender, RoutedEventArgs e)
        {
            this.virtualKeyboard.ReleaseStickyKeys();
            this.MiniMode = !this.MiniMode;
        }

        private void Button_AutoShow(object sender, RoutedEventArgs e)
        {
            this.AutoShowEnabled = !this.AutoShowEnabled;
        }

        private void Button_KeyboardKey(object sender, RoutedEventArgs e)
        {
            this.KeyboardMode = KeyboardMode.Keyboard;
        }

        private void Button_ScribblePad(object sender, RoutedEventArgs e)
        {
            this.KeyboardMode = KeyboardMode.ScribblePad;
        }

        private void Button_Library(object sender, RoutedEventArgs e)
        {
            this.KeyboardMode = KeyboardMode.Library;
        }

        private void Button_Import(object sender, RoutedEventArgs e)
        {
            this.KeyboardMode = KeyboardMode.Import;
        }

        private void Button_NetworkLibrary(object sender, RoutedEventArgs e)
        {
            this.KeyboardMode = KeyboardMode.NetworkLibrary;
        }

        private void Button_CapsLock(object sender, RoutedEventArgs e)
        {
            // Caps lock and auto-shift are switched together by the virtual keyboard.
            this.virtualKeyboard.ToggleCapsLockAndAutoShift();
        }
        #endregion UI Event Handlers

        #region Scribble Pad Tools
        private void Button_ScribblePen(object sender, RoutedEventArgs e)
        {
            this.SelectPen();
        }

        /// <summary>
        /// The pen tip draws ink, and the inverted end (the stylus eraser) erases by point.
        /// </summary>
        private void SelectPen()
        {
            this.scribblePad.EditingMode = InkCanvasEditingMode.Ink;
            this.scribblePad.EditingModeInverted = InkCanvasEditingMode.EraseByPoint;
        }

        private void Button_ScribbleEraser(object sender, RoutedEventArgs e)
        {
            this.scribblePad.EditingMode = InkCanvasEditingMode.EraseByPoint;
            // Pen button (when pressed) will be to pop as a true eraser so your strokes disappear 
            // (alternatively, this could be another EraseByPoint, or even turn off as in previous version)
            this.scribblePad.EditingModeInverted = InkCanvasEditingMode.EraseByStroke; 
        }

        /// <summary>
        /// Removes all strokes and returns to the pen, so the cleared pad is ready for drawing.
        /// </summary>
        private void Button_ScribbleClear(object sender, RoutedEventArgs e)
        {
            this.scribblePad.Strokes.Clear();
            this.SelectPen();
        }
        #endregion Scribble Pad Tools

        #region Brush Attributes
        /// <summary>
        /// Opens the stroke-width menu anchored to its own button.
        /// </summary>
        private void BrushStrokeSelect_Click(object sender, RoutedEventArgs e)
        {
            this.BrushStrokeSelectContextMenu.PlacementTarget = this.BrushStrokeSelect;
            this.BrushStrokeSelectContextMenu.IsOpen = true;
        }

        private void StrokeThin_Click(object sender, RoutedEventArgs e)
        {
            // Thin brush width of 4. UpdateDrawingAttributes applies it through the property
            // callback.
            this.InkStrokeWidth = 4;
        }

        private void StrokeThick_Click(object sender, RoutedEventArgs e)
        {
            // Thick brush width of 65, applied the same way.
            this.InkStrokeWidth = 65;
        }

        /// <summary>
        /// Opens the colour menu anchored to its own button.
        /// </summary>
        private void BrushColourSelect_Click(object sender, RoutedEventArgs e)
        {
            this.BrushColourSelectContextMenu.PlacementTarget = this.BrushColourSelect;
            this.BrushColourSelectContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The default width is 40.0 / 4 = 10. Each change calls UpdateDrawingAttributes.
        /// </summary>
        public static readonly DependencyProperty InkStrokeWidthProperty = DependencyProperty.Register(
            "InkStrokeWidth",
            typeof(double),
            typeof(KeyboardView),
            new UIPropertyMetadata(40.0/4, KeyboardView.InkStrokeWidthChanged)); // Note: 65/16 in the Titan has a diameter of 40
        public double InkStrokeWidth
        {
            get { return (double)GetValue(InkStrokeWidthProperty); }
            set { SetValue(InkStrokeWidthProperty, value); }
        }
        public static void InkStrokeWidthChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var v = sender as KeyboardView;
            if (v != null)
            {
                v.UpdateDrawingAttributes();
            }
        }

        /// <summary>
        /// Width and height are set equal for a round tip, and the eraser gets the same diameter so
        /// it matches the brush size. The constructor calls this after InitializeComponent, when
        /// the pad exists.
        /// </summary>
        protected void UpdateDrawingAttributes()
        {
            this.scribblePad.DefaultDrawingAttributes.Width = this.InkStrokeWidth;
            this.scribblePad.DefaultDrawingAttributes.Height = this.InkStrokeWidth;
            this.scribblePad.EraserShape = new EllipseStylusShape(this.InkStrokeWidth, this.InkStrokeWidth);
        }

        /// <summary>
        /// The default colour is opaque white. Each change recolours the pad's brush.
        /// </summary>
        public static readonly DependencyProperty InkStrokeColourProperty = DependencyProperty.Register(
            "InkStrokeColour",
            typeof(System.Windows.Media.Color),
            typeof(KeyboardView),
            new UIPropertyMetadata(System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF), KeyboardView.InkStrokeColourChanged));
        public System.Windows.Media.Color InkStrokeColour
        {
            get { return (System.Windows.Media.Color)GetValue(InkStrokeColourProperty); }
            set { SetValue(InkStrokeColourProperty, value); }
        }
        public static void InkStrokeColourChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var v = sender as KeyboardView;
            // After recolouring, the pen is reselected, so the next stroke uses the new colour
            // instead of erasing.
            if (v != null && v.scribblePad != null)
            {
                v.scribblePad.DefaultDrawingAttributes.Color = v.InkStrokeColour;
                v.SelectPen();
            }
        }

        #endregion Brush Attributes

        #region Scribble Pad Icon save/load to/from library
        /// <summary>
        /// Shortcut to the shared icon library singleton, used for history, library queries and
        /// TransferIcon.
        /// </summary>
        private IconLibrary IconLibrary
        {
            get { return IconLibrary.Instance; }
        }

        /// <summary>
        /// Turns the pad's strokes into an icon, places it in TransferIcon, archives it (only if
        /// the pad changed) and presses F24. Library picks and single-file imports use the same
        /// TransferIcon-then-F24 sequence.
        /// </summary>
        private void Button_ScribbleEnter(object sender, RoutedEventArgs e)
        {
            try
            {
                var icon = this.IconLibrary.CreateFromStrokeCollection(this.scribblePad.Strokes);
                this.IconLibrary.TransferIcon = icon;
                this.AddIconToHistoryAndRefreshAsync(icon);
                this.virtualKeyboard.PressAndRelease("F24");
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// None means no transfer icon was pending or loading failed. NoStrokes and WithStrokes
        /// describe a pending icon.
        /// </summary>
        private enum IconType
        {
            None,
            NoStrokes,
            WithStrokes,
        }

        /// <summary>
        /// First archives the current drawing, which is kept only if ScribblePadChanged is set. It
        /// then loads TransferIcon into the pad and restores width and colour from its last stroke,
        /// so new strokes match. Setting the colour also reselects the pen when the colour changes.
        /// </summary>
        private IconType LoadWorkingScribbleIcon()
        {
            try
            {
                // If there are existing strokes, add that stroke to the history list
                if (this.scribblePad.Strokes.Count > 0)
                {
                    this.AddIconToHistoryAndRefreshAsync(this.IconLibrary.CreateFromStrokeCollection(this.scribblePad.Strokes));
                }

                var icon = this.IconLibrary.TransferIcon;

                if (icon != null)
                {
                    if (icon.Strokes != null && icon.Strokes.Count > 0)
                    {
                        // A new collection holding the icon's strokes: later pad edits do not add
                        // to or remove from the icon's own collection, though the Stroke objects
                        // themselves are shared.
                        this.scribblePad.Strokes = new System.Windows.Ink.StrokeCollection(icon.Strokes);
                        var lastStroke = this.scribblePad.Strokes.Last();
                        this.InkStrokeWidth = lastStroke.DrawingAttributes.Width;
                        this.InkStrokeColour = lastStroke.DrawingAttributes.Color;
                        return IconType.WithStrokes;
                    }
                    else
                    {
                        this.scribblePad.Strokes.Clear();
                        return IconType.NoStrokes;
                    }
                }

                // No pending transfer icon leaves an empty pad.
                this.scribblePad.Strokes.Clear();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
            }

            return IconType.None;
        }
   
        #endregion Scribble Pad Icon save/load to/from library

        #region Update events from Shell
        /// <summary>
        /// Set when a stroke is drawn or erased and cleared after archiving, so an unchanged
        /// drawing is not added to history again.
        /// </summary>
        private bool ScribblePadChanged
        {
            get;
            set;
        }

        private void scribblePad_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            this.ScribblePadChanged = true;
        }

        private void scribblePad_StrokeErased(object sender, RoutedEventArgs e)
        {
            this.ScribblePadChanged = true;
        }
        #endregion Update events from Shell

        #region Library
        /// <summary>
        /// The collection created in the metadata is the one cleared and refilled in place. Nothing
        /// here assigns a new collection.
        /// </summary>
        public static readonly DependencyProperty LibraryIconsProperty =
            DependencyProperty.Register("LibraryIcons", typeof(ObservableCollection<ImageLibraryItem>), typeof(KeyboardView),
                new UIPropertyMetadata(new ObservableCollection<ImageLibraryItem>()));

        public ObservableCollection<ImageLibraryItem> LibraryIcons
        {
            get { return (ObservableCollection<ImageLibraryItem>)GetValue(LibraryIconsProperty); }
            set { SetValue(LibraryIconsProperty, value); }
        }

        /// <summary>
        /// Shows GetHistory in reverse order and is rebuilt by RefreshLibraryIcons and
        /// RefreshNetworkLibrary.
        /// </summary>
        public static readonly DependencyProperty HistoryIconsProperty =
            DependencyProperty.Register("HistoryIcons", typeof(ObservableCollection<ImageLibraryItem>), typeof(KeyboardView),
                new UIPropertyMetadata(new ObservableCollection<ImageLibraryItem>()));

        public ObservableCollection<ImageLibraryItem> HistoryIcons
        {
            get { return (ObservableCollection<ImageLibraryItem>)GetValue(HistoryIconsProperty); }
            set { SetValue(HistoryIconsProperty, value); }
        }

        /// <summary>
        /// Rebuilt by RefreshNetworkLibrary from icons tagged "Network".
        /// </summary>
        public static readonly DependencyProperty NetworkIconsProperty =
            DependencyProperty.Register("NetworkIcons", typeof(ObservableCollection<ImageLibraryItem>), typeof(KeyboardView),
                new UIPropertyMetadata(new ObservableCollection<ImageLibraryItem>()));

        public ObservableCollection<ImageLibraryItem> NetworkIcons
        {
            get { return (ObservableCollection<ImageLibraryItem>)GetValue(NetworkIconsProperty); }
            set { SetValue(NetworkIconsProperty, value); }
        }

        /// <summary>
        /// Sorted keyword list with "Imported" moved to the top, rebuilt by RefreshLibrary.
        /// </summary>
        public static readonly DependencyProperty LibraryKeywordsProperty =
            DependencyProperty.Register("LibraryKeywords", typeof(ObservableCollection<string>), typeof(KeyboardView),
                new UIPropertyMetadata(new ObservableCollection<string>()));

        public ObservableCollection<string> LibraryKeywords
        {
            get { return (ObservableCollection<string>)GetValue(LibraryKeywordsProperty); }
            set { SetValue(LibraryKeywordsProperty, value); }
        }

        /// <summary>
        /// Each change queues RefreshLibraryIcons at idle priority through
        /// OnCurrentLibraryKeywordChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentLibraryKeywordProperty =
            DependencyProperty.Register("CurrentLibraryKeyword", typeof(string), typeof(KeyboardView),
                new UIPropertyMetadata(string.Empty, OnCurrentLibraryKeywordChanged));

        public string CurrentLibraryKeyword
        {
            get { return (string)GetValue(CurrentLibraryKeywordProperty); }
            set { SetValue(CurrentLibraryKeywordProperty, value); }
        }

        /// <summary>
        /// Parameterless signature used for every idle-priority refresh queued on the Dispatcher.
        /// </summary>
        private delegate void VoidHandler();
        private delegate void StringHandler(string index);
        /// <summary>
        /// Queued at ApplicationIdle, so the rebuild waits until pending input and rendering are
        /// done.
        /// </summary>
        private void RefreshLibraryAsync()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidHandler(this.RefreshLibrary));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the keyword list in sorted order. If no keyword is current, the first sorted
        /// one becomes current, which queues an icon refresh. Example: Zoo, Imported, Animals sort
        /// to Animals, Imported, Zoo, and Animals becomes current; moving Imported then gives
        /// Imported, Animals, Zoo, with Animals still current.
        /// </summary>
        private void RefreshLibrary()
        {
            try
            {
                this.LibraryKeywords.Clear();

                foreach (var keyword in this.IconLibrary.GetKeywordList().OrderBy(str => str))
                {
                    this.LibraryKeywords.Add(keyword);
                    if (string.IsNullOrEmpty(this.CurrentLibraryKeyword))
                    {
                        this.CurrentLibraryKeyword = keyword;
                    }
                }

                // Force "Imported" to be at the top of the list (which is after sorting it, coming after "A")
                if (this.LibraryKeywords.Contains("Imported"))
                {
                    this.LibraryKeywords.Move(this.LibraryKeywords.IndexOf("Imported"), 0);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Replacing the watcher unsubscribes and disposes the old one, then subscribes and starts
        /// the new one. Assigning the current instance does nothing.
        /// </summary>
        public IconWatcher NetworkIconWatcher
        {
            get
            {
                return this.networkIconWatcher;
            }
            set
            {
                if (this.networkIconWatcher != value)
                {
                    if (this.networkIconWatcher != null)
                    {
                        this.networkIconWatcher.IconsChanged -= networkIconWatcher_IconsChanged;
                        this.networkIconWatcher.Dispose();
                    }

                    this.networkIconWatcher = value;

                    if (this.networkIconWatcher != null)
                    {
                        this.networkIconWatcher.IconsChanged += networkIconWatcher_IconsChanged;
                        this.networkIconWatcher.Start();
                    }
                }
            }
        }

        private void networkIconWatcher_IconsChanged(object sender, EventArgs e)
        {
            // Dispatcher.BeginInvoke may be called from any thread, so the refresh runs on the UI
            // thread wherever IconsChanged is raised.
            this.RefreshNetworkLibraryAsync();
        }

        private void RefreshNetworkLibraryAsync()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidHandler(this.RefreshNetworkLibrary));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the history list and the "Network"-tagged icon list. Inserting each history
        /// icon at index 0 reverses GetHistory's order: A, B, C display as C, B, A.
        /// </summary>
        private void RefreshNetworkLibrary()
        {
            try
            {
                this.HistoryIcons.Clear();
                        
                foreach (var icon in this.IconLibrary.GetHistory())
                {
                    this.HistoryIcons.Insert(0, new ImageLibraryItem(icon));
                }

                this.NetworkIcons.Clear();

                foreach (var icon in this.IconLibrary.GetTagIcons("Network", true, false, false))
                {
                    this.NetworkIcons.Add(new ImageLibraryItem(icon));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Keywords the user has left, most recent first. Back and Forward move through it using
        /// LibraryKeywordHistoryPosition.
        /// </summary>
        private List<string> LibraryKeywordHistory
        {
            get;
            set;
        }

        private int LibraryKeywordHistoryPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Records the keyword being left. When browsing back, entries 0 through the current
        /// position are dropped first. Example: [C,B,A] at position 2 (showing A) removes three
        /// entries, leaving [A] after the insert. A full list drops its oldest entry, but only when
        /// the new keyword differs from the head.
        /// </summary>
        private void AddLibraryKeywordToHistory(string keyword)
        {
            if (this.LibraryKeywordHistory != null)
            {
                if (this.LibraryKeywordHistoryPosition != -1)
                {
                    this.LibraryKeywordHistory.RemoveRange(0, this.LibraryKeywordHistoryPosition + 1);
                    this.LibraryKeywordHistoryPosition = -1;
                }

                // Below capacity, duplicates are allowed, including a repeat of the head.
                if (this.LibraryKeywordHistory.Count < KeyboardView.LibraryKeywordHistorySize)
                {
                    this.LibraryKeywordHistory.Insert(0, keyword);
                }
                else if (this.LibraryKeywordHistory[0] != keyword)
                {
                    this.LibraryKeywordHistory.RemoveAt(this.LibraryKeywordHistory.Count -1 );
                    this.LibraryKeywordHistory.Insert(0, keyword);
                }
            }
        }

        /// <summary>
        /// Only queues RefreshLibraryIcons at idle priority, so several keyword changes in a row
        /// each queue their own refresh.
        /// </summary>
        private static void OnCurrentLibraryKeywordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                KeyboardView view = (KeyboardView)d;
                view.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidHandler(view.RefreshLibraryIcons));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Adds to history only when the pad changed since the last archive. The list refresh is
        /// queued at idle priority on the Dispatcher.
        /// </summary>
        private void AddIconToHistoryAndRefreshAsync(ScribbleIcon icon)
        {
            try
            {
                if (this.ScribblePadChanged)
                {
                    this.IconLibrary.AddToHistory(icon);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidHandler(this.RefreshLibraryIcons));
                    this.ScribblePadChanged = false; // done this way so that if this thread gets pre-empted from this point on, we don't lose the ScribblePadChanged signal
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the history list (reversed from GetHistory) and the library list of factory and
        /// user icons whose Tags contain the current keyword exactly. An empty keyword leaves the
        /// library list empty.
        /// </summary>
        private void RefreshLibraryIcons()
        {
            try
            {
                this.HistoryIcons.Clear();
                
                foreach (var icon in this.IconLibrary.GetHistory())
                {
                    this.HistoryIcons.Insert(0, new ImageLibraryItem(icon));
                }

                this.LibraryIcons.Clear();

                string keyword = this.CurrentLibraryKeyword;
                if (!string.IsNullOrEmpty(keyword))
                {
                    foreach (var icon in this.IconLibrary.GetFactoryAndUserLibraryIcons().Where(x => x.Tags.Contains(keyword)))
                    {
                        this.LibraryIcons.Add(new ImageLibraryItem(icon));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Uses the data item under the click. In normal mode, the icon is sent through
        /// TransferIcon and F24. In delete mode, only "Imported" icons toggle their selection;
        /// clicks under other keywords do nothing.
        /// </summary>
        private void LibraryList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.OriginalSource is FrameworkElement)
                {
                    ImageLibraryItem item = ((FrameworkElement)e.OriginalSource).DataContext as ImageLibraryItem;
                    if (item != null)
                    {
                        if (!this.LibraryInDeleteMode)
                        {
                            this.IconLibrary.TransferIcon = item.Icon;
                            this.virtualKeyboard.PressAndRelease("F24");
                        }
                        else if (CurrentLibraryKeyword == "Imported")
                        {
                            item.IsSelected = !item.IsSelected;
                            this.SelectedItemsCount = LibraryIcons.Where(l => l.IsSelected).Count();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Records the keyword being left before switching to the clicked one. Dispatcher.Invoke
        /// runs it synchronously, so history is updated first. Leaving "Imported" also ends delete
        /// mode, since selection for deletion only works there.
        /// </summary>
        private void LibraryKeywordList_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement clicked = e.OriginalSource as FrameworkElement;

            if (clicked != null)
            {
                var keyword = clicked.DataContext as string;
                if (keyword != null)
                {
                    this.Dispatcher.Invoke(new StringHandler(this.AddLibraryKeywordToHistory), this.CurrentLibraryKeyword);
                    this.CurrentLibraryKeyword = keyword;
                    if (this.CurrentLibraryKeyword != "Imported")
                    {
                        this.LibraryInDeleteMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Delete mode for the library list. Turning it off clears every selection through
        /// OnLibraryInDeleteModeChanged.
        /// </summary>
        public bool LibraryInDeleteMode
        {
            get { return (bool)GetValue(LibraryInDeleteModeProperty); }
            set { SetValue(LibraryInDeleteModeProperty, value); }
        }

        public static readonly DependencyProperty LibraryInDeleteModeProperty =
            DependencyProperty.Register("LibraryInDeleteMode", typeof(bool), typeof(KeyboardView),
                new UIPropertyMetadata(false, OnLibraryInDeleteModeChanged));

        private static void OnLibraryInDeleteModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            KeyboardView lib = sender as KeyboardView;
            if (lib != null)
            {
                // Only the switch to false acts; entering delete mode keeps selections as they
                // are.
                if (!(bool)e.NewValue)
                {
                    lib.ClearSelectedItems();
                }
            }
        }

        /// <summary>
        /// Deselects each shown library icon, setting SelectedItemsCount to 0 as it goes.
        /// </summary>
        private void ClearSelectedItems()
        {
            foreach (var item in this.LibraryIcons)
            {
                item.IsSelected = false;
                this.SelectedItemsCount = 0;
            }
        }

        /// <summary>
        /// Imports each chosen file as an icon tagged "Imported" and adds it to the user library. A
        /// file such as ".png" has an empty name without extension, so the full file name is used
        /// instead. Exactly one file is also sent straight on through TransferIcon and F24. The
        /// view then switches to the Imported library.
        /// </summary>
        private void ImageBrowser_ImagesSelected(object sender, ImagesSelectedEventArgs e)
        {
            try
            {
                if (e != null && e.Images != null)
                {
                    ScribbleIcon lastIcon = null;
                    foreach (Uri imagePath in e.Images)
                    {
                        // Create and import icons
                        lastIcon = IconLibrary.CreateFromBitmapImage(imagePath.LocalPath);
                        lastIcon.Name = Path.GetFileNameWithoutExtension(imagePath.LocalPath);
                        if (String.IsNullOrEmpty(lastIcon.Name))
                        {
                            lastIcon.Name = Path.GetFileName(imagePath.LocalPath);
                        }
                        lastIcon.Tags = new List<string> { "Imported" };
                        IconLibrary.AddToUserLibrary(lastIcon);
                    }

                    // Exactly one image triggers the direct send. With several, they are only
                    // added to the library.
                    if (e.Images.Count() == 1)
                    {
                        // One imported icon sent directly back to titan
                        IconLibrary.TransferIcon = lastIcon;
                        this.virtualKeyboard.PressAndRelease("F24");
                    }

                    // Display as a library
                    this.KeyboardMode = KeyboardMode.Library;
                    this.CurrentLibraryKeyword = "Imported";
                    // Setting the keyword queues a refresh only when the keyword actually changes.
                    // This explicit refresh covers the case where "Imported" was already current.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidHandler(this.RefreshLibraryIcons));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Steps back to an older keyword. Example: history [B,A], position -1, current C. C is
        /// inserted, giving [C,B,A], and position -1 + 2 = 1 shows B, skipping the entry just
        /// inserted. Another Back shows A at position 2. A further Back stays on A, because 3 is
        /// not less than the count.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (this.LibraryKeywordHistory != null && this.LibraryKeywordHistory.Count > 0)
            {
                if (this.LibraryKeywordHistoryPosition == -1)
                {
                    this.LibraryKeywordHistory.Insert(0, this.CurrentLibraryKeyword);
                    this.LibraryKeywordHistoryPosition += 2;
                }
                else if (this.LibraryKeywordHistoryPosition + 1 < this.LibraryKeywordHistory.Count)
                {
                    this.LibraryKeywordHistoryPosition++;
                }

                this.CurrentLibraryKeyword = this.LibraryKeywordHistory[this.LibraryKeywordHistoryPosition];
            }
        }

        /// <summary>
        /// Steps toward newer keywords. Example: [C,B,A] at position 1 (B) moves to 0 and shows C.
        /// Forward at 0 sets position -1 and removes the head entry without changing the keyword,
        /// since C, the keyword Back inserted, is already current.
        /// </summary>
        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            if (this.LibraryKeywordHistory != null)
            {
                if (this.LibraryKeywordHistoryPosition > 0)
                {
                    this.LibraryKeywordHistoryPosition--;
                    this.CurrentLibraryKeyword = this.LibraryKeywordHistory[this.LibraryKeywordHistoryPosition];
                }
                else if (this.LibraryKeywordHistoryPosition == 0)
                {
                    this.LibraryKeywordHistoryPosition--;
                    this.LibraryKeywordHistory.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Toggles delete mode. Turning it off clears selections through the property callback.
        /// </summary>
        private void StartDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.LibraryInDeleteMode == false)
            {
                this.LibraryInDeleteMode = true;
            }
            else
            {
                this.LibraryInDeleteMode = false;
            }
        }

        /// <summary>
        /// selectedIcons is a lazy query that is re-evaluated each time it is used. The icons are
        /// deleted from the library first, then removed from the list and disposed, and the recount
        /// afterwards is 0.
        /// </summary>
        private void ConfirmDelete_Click(object sender, RoutedEventArgs e)
        {
            var selectedIcons = this.LibraryIcons.Where(i => i.IsSelected);

            this.IconLibrary.DeleteIcons(selectedIcons.Select(i => i.Icon));

            // Convert to an Array so we don't modify the collection we are enumerating through
            foreach (var icon in selectedIcons.ToArray())
            {
                this.LibraryIcons.Remove(icon);
                icon.Dispose();
            }

            this.SelectedItemsCount = LibraryIcons.Where(l => l.IsSelected).Count();
        }

        /// <summary>
        /// Number of selected library icons. It is registered without metadata, so it starts at 0,
        /// the default for int.
        /// </summary>
        public int SelectedItemsCount
        {
            get { return (int)GetValue(SelectedItemsCountProperty); }
            set { SetValue(SelectedItemsCountProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsCountProperty = DependencyProperty.Register(
          "SelectedItemsCount",
          typeof(int),
          typeof(KeyboardView));
        #endregion Library
    }
}
