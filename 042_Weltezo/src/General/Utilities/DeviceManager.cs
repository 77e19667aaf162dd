using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Extended to support HID device management for the purposes of touchscreen (stich) control.
/// </summary>
namespace Weltezo.General.Utilities
{
    // DOC: https://docs.microsoft.com/en-us/windows/desktop/api/setupapi/
    // DOC: https://docs.microsoft.com/en-us/windows/desktop/api/dbt/ns-dbt-_dev_broadcast_deviceinterface_a
    // DOC: https://docs.microsoft.com/en-us/windows/desktop/api/dbt/ns-dbt-_dev_broadcast_hdr

    /// <summary>
    /// Provides device management for the purpose of monitoring or directly manipulating USB devices.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "Class is intentionally kept internal only for this library's purpose.")]
    public class DeviceManager
    {
        /// <summary>
        /// Compare window messages against this value before passing wParam and lParam to
        /// InterpretDeviceChangeMessage.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;

        // source: https://docs.microsoft.com/en-us/windows-hardware/drivers/install/guid-devinterface-keyboard
        // source: https://docs.microsoft.com/en-us/windows-hardware/drivers/install/guid-devinterface-mouse
        // source: https://docs.microsoft.com/en-us/windows-hardware/drivers/install/guid-devinterface-hid
        // source: https://docs.microsoft.com/en-us/windows-hardware/drivers/install/guid-devinterface-monitor
        public static readonly Guid KeyboardClassGuid = new Guid(0x4d36e96b, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);
        public static readonly Guid MouseClassGuid = new Guid(0x4d36e96f, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);
        public static readonly Guid HidClassGuid = new Guid(0x745a17a0, 0x74d3, 0x11d0, 0xb6, 0xfe, 0x00, 0xa0, 0xc9, 0x0f, 0x57, 0xda);
        public static readonly Guid MonitorClassGuid = new Guid(0x4d36e96e, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);
        public static readonly Guid HidDeviceInterfaceGuid = new Guid(0x4d1e55b2, 0xf16f, 0x11cf, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30);
        public static readonly Guid MonitorDeviceInterfaceGuid = new Guid(0xe6f07b5f, 0xee97, 0x4a90, 0xb0, 0x76, 0x33, 0xf5, 0x7b, 0xf4, 0xea, 0xa7);

        // Source: https://docs.microsoft.com/en-us/previous-versions/windows/hardware/design/dn642101(v=vs.85)#hid
        public static readonly string TouchscreenHidHardwareId = "hid_device_up:000d_u:0004";

        #region Public methods

        /// <summary>
        /// Checks that a device with the given hardware ID is currently installed.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="hardwareId">The hardware ID of the device, as provided by Windows.</param>
        /// <param name="connected">Whether to check only for connected devices.</param>
        /// <returns>True if the device is present, false if not.</returns>
        public static bool IsDeviceInstalled(Guid guid, string hardwareId, bool connected = true)
        {
            // Substring match against lowercased hardware IDs, so hardwareId must be lowercase.
            // Any stops at the first match, which disposes the enumeration.
            return GetDeviceList(guid, connected).Select(kvp => kvp.Value).Any(id => id.Contains(hardwareId));
        }

        /// <summary>
        /// Checks for a given list of Hardware IDs whether they are currently installed.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="hardwareIds">The hardware IDs of the devices, as provided by Windows.</param>
        /// <param name="connected">Whether to check only for connected devices.</param>
        /// <returns>Dictionary of hardware IDs, indicating with a "True" whether the device is present on the system, and a false otherwise.</returns>
        public static Dictionary<string, bool> FindDevices(Guid guid, IEnumerable<string> hardwareIds, bool connected = true)
        {
            // Materialized once so that the native enumeration runs a single time rather than once
            // per requested ID.
            var devices = GetDeviceList(guid, connected).Select(kvp => kvp.Value).ToList();

            // Distinct prevents ToDictionary from throwing when the same ID is passed twice. Each
            // ID is matched by substring against lowercased hardware IDs, so IDs must be
            // lowercase.
            return hardwareIds.Distinct().ToDictionary(x => x, x => devices.Any(id => id.Contains(x)));
        }

        public static string FindDeviceInterface(Guid guid, IEnumerable<string> hardwareIds, bool connected = true, bool sort = false)
        {
            // Returns null when nothing matches. In the unsorted case it stops enumerating after
            // the first match.
            return FindDeviceInterfaces(guid, hardwareIds, connected, sort).FirstOrDefault();
        }

        public static IEnumerable<string> FindDeviceInterfaces(Guid guid, IEnumerable<string> hardwareIds, bool connected = true, bool sort = false)
        {
            var devices = GetDeviceInterfaceList(guid, connected);

            if (sort)
            {
                var sortedDevices = devices.ToArray();
                Array.Sort(sortedDevices);

                // Results are grouped in the order of hardwareIds and sorted alphabetically within
                // each group. Distinct drops a path that matches more than one ID.
                return hardwareIds.SelectMany(hardwareId => sortedDevices.Where(device => device.Contains(hardwareId))).Distinct();
            }

            // Unsorted results keep enumeration order, and each path appears at most once however
            // many IDs it matches.
            return devices.Where(device => hardwareIds.Any(hardwareId => device.Contains(hardwareId)));
        }

        /// <summary>
        /// Gets a collection of devices and their hardware IDs currently present on the system.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="connected">Whether to check only for connected devices.</param>
        /// <returns>Collection of instance ID and hardware ID pairs. Instance IDs are used as keys.</returns>
        public static ILookup<string, string> GetDevices(Guid guid, bool connected = true)
        {
            // A lookup is used because one instance ID carries several hardware IDs.
            return GetDeviceList(guid, connected).ToLookup(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Removes (uninstalls) all devices whose instance ID contains the given instance ID.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="instanceId">The ID of the instance to remove. To find the instance ID, hover over the instance in device management.</param>
        /// <returns>True on success, false on any error.</returns>
        public static bool RemoveDevice(Guid guid, string instanceId)
        {
            // Removal uses global scope. Matching follows the same substring rule as Run.
            return Run(guid, instanceId, RemoveDevice);
        }

        /// <summary>
        /// Enables or disables all devices whose instance ID contains the given instance ID.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="instanceId">The ID of the instance to change. To find the instance ID, hover over the instance in device management.</param>
        /// <param name="enable">True to enable the device, false to disable.</param>
        /// <returns>True on success, false on any error.</returns>
        public static bool EnableDevice(Guid guid, string instanceId, bool enable = true)
        {
            // DICS.ENABLE and DICS.DISABLE are applied with global scope, so the change covers all
            // hardware profiles.
            return Run(guid, instanceId, (s, d) => ChangeDeviceProperty(s, d, enable ? DICS.ENABLE : DICS.DISABLE));
        }

        /// <summary>
        /// Restarts all devices whose instance ID contains the given instance ID.
        /// </summary>
        /// <param name="guid">The GUID of the device category.</param>
        /// <param name="instanceId">The ID of the instance to restart. To find the instance ID, hover over the instance in device management.</param>
        /// <returns>True on success, false on any error.</returns>
        public static bool RestartDevice(Guid guid, string instanceId)
        {
            // PROPCHANGE asks the class installer to stop and restart the device so that changed
            // settings take effect.
            return Run(guid, instanceId, (s, d) => ChangeDeviceProperty(s, d, DICS.PROPCHANGE));
        }

        /// <summary>
        /// Rescans the current system for any new or changed devices.
        /// </summary>
        /// <returns>A value indicating whether the operation was successful.</returns>
        public static bool RescanDevices()
        {
            uint root;

            // A null device ID locates the root of the device tree, so the rescan below covers the
            // whole tree. A return of 0 means success.
            if (CM_Locate_DevNode_Ex(out root, null, 0, IntPtr.Zero) != 0)
            {
                return false;
            }

            return CM_Reenumerate_DevNode_Ex(root, CM_REENUMERATE.NORMAL, IntPtr.Zero) == 0;
        }

        /// <summary>
        /// Gets the device instance ID for the parent of the given instance.
        /// </summary>
        /// <param name="instanceId">The device instance ID to check.</param>
        /// <returns>The parent device's instance ID, converted to lowercase, or null on error.</returns>
        public static string GetDeviceParent(string instanceId)
        {
            uint deviceInstance;

            if (CM_Locate_DevNode_Ex(out deviceInstance, instanceId, 0, IntPtr.Zero) != 0)
            {
                return null;
            }

            uint id;

            if (CM_Get_Parent(out id, deviceInstance, 0) != 0)
            {
                return null;
            }

            // The buffer holds 0x400 characters. The result is lowercased to match the IDs
            // produced elsewhere in this class.
            var parentId = new StringBuilder(0x400);
            CM_Get_Device_ID(id, parentId, 0x400, 0);
            return parentId.ToString().ToLower();
        }

        /// <summary>
        /// Gets the description of the device port for the given device instance ID.
        /// </summary>
        /// <param name="instanceId">The device instance ID to check.</param>
        /// <returns>The reported location information for the device, or null if it could not be found.</returns>
        public static string GetDeviceLocation(string instanceId)
        {
            return GetDeviceProperty<string>(instanceId, SPDRP.LOCATION_INFORMATION);
        }

        /// <summary>
        /// Walks a device path from hub to hub to find all USB hub port information for a device instance ID.
        /// </summary>
        /// <param name="instanceId">The device instance ID to check.</param>
        /// <returns>An enumerable collection of all the hub port information for the given instance.</returns>
        public static IEnumerable<string> GetUsbDeviceLocations(string instanceId)
        {
            while (!string.IsNullOrEmpty(instanceId))
            {
                // Only the starting ID must already be lowercase for this prefix test. Every
                // parent ID comes back lowercased from GetDeviceParent. Locations are yielded
                // nearest hub first.
                if (instanceId.StartsWith("usb\\"))
                {
                    var location = GetDeviceLocation(instanceId);

                    if (!string.IsNullOrEmpty(location) && location.StartsWith("Port_"))
                    {
                        yield return location;
                    }
                }

                // The walk ends when a node has no parent or the lookup fails, because
                // GetDeviceParent then returns null.
                instanceId = GetDeviceParent(instanceId);
            }
        }

        public static bool RegisterDeviceNotification(IntPtr windowHandle, Guid guid)
        {
            var notificationFilter = new DEV_BROADCAST_DEVICEINTERFACE(guid);
            // Flags 0 asks for notifications to be sent to the given window handle. Returns false
            // if registration fails.
            return RegisterDeviceNotification(windowHandle, ref notificationFilter, 0) != IntPtr.Zero;
        }

        public static DeviceChangeType InterpretDeviceChangeMessage(IntPtr wParam, IntPtr lParam, out string deviceString)
        {
            // A wParam outside the enum is still returned as its raw value. In that case
            // deviceString stays null.
            var type = (DeviceChangeType)(int)wParam;
            deviceString = null;

            if (Enum.IsDefined(typeof(DeviceChangeType), type))
            {
                if (lParam != IntPtr.Zero)
                {
                    // The header is read first because lParam may point at other broadcast
                    // structures that are smaller than the interface one. The full struct is read
                    // only once the type shows it is an interface notification.
                    var hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));

                    if (hdr.dbcc_devicetype == DBT_DEVTYP.DEVICEINTERFACE)
                    {
                        var DeviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                        deviceString = DeviceInterface.dbcc_name.ToLower();
                    }
                }
            }

            return type;
        }

        #endregion

        #region Private boilerplate methods

        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;

            public static SP_DEVINFO_DATA New()
            {
                // cbSize must be set before the first enumeration call. The same instance is then
                // reused and overwritten on each iteration.
                return new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(new SP_DEVINFO_DATA()) };
            }
        }

        private struct SP_CLASSINSTALL_HEADER
        {
            public int cbSize;
            public DI_FUNCTION InstallFunction;

            public SP_CLASSINSTALL_HEADER(DI_FUNCTION function)
            {
                // cbSize covers only this header, not the enclosing params struct, as SetupAPI
                // expects for class install params.
                cbSize = Marshal.SizeOf(typeof(SP_CLASSINSTALL_HEADER));
                InstallFunction = function;
            }
        }

        private struct SP_REMOVEDEVICE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public DICS_FLAG Scope;
            public int HwProfile;

            public SP_REMOVEDEVICE_PARAMS(DICS_FLAG scope, int hardwareProfile = 0)
            {
                ClassInstallHeader = new SP_CLASSINSTALL_HEADER(DI_FUNCTION.DIF_REMOVE);
                Scope = scope;
                HwProfile = hardwareProfile;
            }
        }

        private struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public DICS StateChange;
            public DICS_FLAG Scope;
            public int HwProfile;

            public SP_PROPCHANGE_PARAMS(DICS stateChange, DICS_FLAG scope, int hardwareProfile = 0)
            {
                ClassInstallHeader = new SP_CLASSINSTALL_HEADER(DI_FUNCTION.DIF_PROPERTYCHANGE);
                StateChange = stateChange;
                Scope = scope;
                HwProfile = hardwareProfile;
            }
        }

        private struct SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid interfaceClassGuid;
            public int flags;
            private UIntPtr reserved;

            public static SP_DEVICE_INTERFACE_DATA New()
            {
                return new SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf(new SP_DEVICE_INTERFACE_DATA()) };
            }
        }

        /// <summary>
        /// Pack = 1 keeps the path string directly after cbSize, so the byte offsets match the
        /// native layout the size checks below depend on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public uint cbSize;

            // This should really be a char[] but in order to make Marshal.SizeOf work we have to adjust the size dynamically
            // per https://stackoverflow.com/questions/10728644/properly-declare-sp-device-interface-detail-data-for-pinvoke
            // For non-Unicode we would need -2 here instead: [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (256 - 2))]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [Flags]
        private enum DIGCF : uint
        {
            DEFAULT = 0x00000001,
            PRESENT = 0x00000002,
            ALLCLASSES = 0x00000004,
            PROFILE = 0x00000008,
            DEVICEINTERFACE = 0x00000010
        }

        private enum DICS : uint
        {
            ENABLE = 0x00000001,
            DISABLE = 0x00000002,
            PROPCHANGE = 0x00000003,
            START = 0x00000004,
            STOP = 0x00000005
        }

        private enum DICS_FLAG : uint
        {
            GLOBAL = 0x00000001,
            CONFIGSPECIFIC = 0x00000002
        }

        [Flags]
        private enum DIOD : uint
        {
            INHERIT_CLASSDRVS = 0x00000002,
            CANCEL_REMOVE = 0x00000004
        }

        private enum DI_FUNCTION : uint
        {
            DIF_SELECTDEVICE = 0x00000001,
            DIF_INSTALLDEVICE = 0x00000002,
            DIF_ASSIGNRESOURCES = 0x00000003,
            DIF_PROPERTIES = 0x00000004,
            DIF_REMOVE = 0x00000005,
            DIF_FIRSTTIMESETUP = 0x00000006,
            DIF_FOUNDDEVICE = 0x00000007,
            DIF_SELECTCLASSDRIVERS = 0x00000008,
            DIF_VALIDATECLASSDRIVERS = 0x00000009,
            DIF_INSTALLCLASSDRIVERS = 0x0000000A,
            DIF_CALCDISKSPACE = 0x0000000B,
            DIF_DESTROYPRIVATEDATA = 0x0000000C,
            DIF_VALIDATEDRIVER = 0x0000000D,
            DIF_MOVEDEVICE = 0x0000000E,
            DIF_DETECT = 0x0000000F,
            DIF_INSTALLWIZARD = 0x00000010,
            DIF_DESTROYWIZARDDATA = 0x00000011,
            DIF_PROPERTYCHANGE = 0x00000012,
            DIF_ENABLECLASS = 0x00000013,
            DIF_DETECTVERIFY = 0x00000014,
            DIF_INSTALLDEVICEFILES = 0x00000015,
            DIF_UNREMOVE = 0x00000016,
            DIF_SELECTBESTCOMPATDRV = 0x00000017,
            DIF_ALLOW_INSTALL = 0x00000018,
            DIF_REGISTERDEVICE = 0x00000019,
            DIF_INSTALLINTERFACES = 0x00000020,
            DIF_DETECTCANCEL = 0x00000021,
            DIF_REGISTER_COINSTALLERS = 0x00000022,
            DIF_NULL = 0x00000000
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows-hardware/drivers/install/system-defined-device-setup-classes-available-to-vendors
        /// </summary>
        private enum SPDRP : int
        {
            /// <summary>
            /// DeviceDesc (R/W)
            /// </summary>
            DEVICEDESC,

            /// <summary>
            /// HardwareID (R/W)
            /// </summary>
            HARDWAREID,

            /// <summary>
            /// CompatibleIDs (R/W)
            /// </summary>
            COMPATIBLEIDS,

            UNUSED0,

            /// <summary>
            /// Service (R/W)
            /// </summary>
            SERVICE,

            UNUSED1,

            UNUSED2,

            /// <summary>
            /// Class (R--tied to ClassGUID)
            /// </summary>
            CLASS,

            /// <summary>
            /// ClassGUID (R/W)
            /// </summary>
            CLASSGUID,

            /// <summary>
            /// Driver (R/W)
            /// </summary>
            DRIVER,

            /// <summary>
            /// ConfigFlags (R/W)
            /// </summary>
            CONFIGFLAGS,

            /// <summary>
            /// Mfg (R/W)
            /// </summary>
            MFG,

            /// <summary>
            /// FriendlyName (R/W)
            /// </summary>
            FRIENDLYNAME,

            /// <summary>
            /// LocationInformation (R/W)
            /// </summary>
            LOCATION_INFORMATION,

            /// <summary>
            /// PhysicalDeviceObjectName (R)
            /// </summary>
            PHYSICAL_DEVICE_OBJECT_NAME,

            /// <summary>
            /// Capabilities (R)
            /// </summary>
            CAPABILITIES,

            /// <summary>
            /// UiNumber (R)
            /// </summary>
            UI_NUMBER,

            /// <summary>
            /// UpperFilters (R/W)
            /// </summary>
            UPPERFILTERS,

            /// <summary>
            /// LowerFilters (R/W)
            /// </summary>
            LOWERFILTERS,

            /// <summary>
            /// BusTypeGUID (R)
            /// </summary>
            BUSTYPEGUID,

            /// <summary>
            /// LegacyBusType (R)
            /// </summary>
            LEGACYBUSTYPE,

            /// <summary>
            /// BusNumber (R)
            /// </summary>
            BUSNUMBER,

            /// <summary>
            /// Enumerator (R)
            /// </summary>
            ENUMERATOR_NAME,

            /// <summary>
            /// Security (R/W, binary form)
            /// </summary>
            SECURITY,

            /// <summary>
            /// Security (W, SDS form)
            /// </summary>
            SECURITY_SDS,

            /// <summary>
            /// Device Type (R/W)
            /// </summary>
            DEVTYPE,

            /// <summary>
            /// Device is exclusive-access (R/W)
            /// </summary>
            EXCLUSIVE,

            /// <summary>
            /// Device Characteristics (R/W)
            /// </summary>
            CHARACTERISTICS,

            /// <summary>
            /// Device Address (R)
            /// </summary>
            ADDRESS,

            /// <summary>
            /// UiNumberDescFormat (R/W)
            /// </summary>
            UI_NUMBER_DESC_FORMAT,

            /// <summary>
            /// Device Power Data (R)
            /// </summary>
            DEVICE_POWER_DATA,

            /// <summary>
            /// Removal Policy (R)
            /// </summary>
            REMOVAL_POLICY,

            /// <summary>
            /// Hardware Removal Policy (R)
            /// </summary>
            REMOVAL_POLICY_HW_DEFAULT,

            /// <summary>
            /// Removal Policy Override (RW)
            /// </summary>
            REMOVAL_POLICY_OVERRIDE,

            /// <summary>
            /// Device Install State (R)
            /// </summary>
            INSTALL_STATE,

            /// <summary>
            /// Device Location Paths (R)
            /// </summary>
            LOCATION_PATHS,

            /// <summary>
            /// Base ContainerID (R)
            /// </summary>
            BASE_CONTAINERID
        }

        /// <summary>
        /// Structure for smart reenumeration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dbcc_size;

            [MarshalAs(UnmanagedType.U4)]
            public DBT_DEVTYP dbcc_devicetype;

            [MarshalAs(UnmanagedType.U4)]
            public int dbcc_reserved;

            public Guid dbcc_classguid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;

            public DEV_BROADCAST_DEVICEINTERFACE(Guid classGuid)
            {
                // dbcc_size is the full marshalled size, including the fixed-length name field.
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
                dbcc_devicetype = DBT_DEVTYP.DEVICEINTERFACE;
                dbcc_reserved = 0;
                dbcc_classguid = classGuid;
                dbcc_name = String.Empty;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_HDR
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dbcc_size;

            [MarshalAs(UnmanagedType.U4)]
            public DBT_DEVTYP dbcc_devicetype;

            [MarshalAs(UnmanagedType.U4)]
            public int dbcc_reserved;
        }

        // documented structures
        private enum DBT_DEVTYP
        {
            OEM = 0,
            DEVNODE = 1,
            VOLUME = 2,
            PORT = 3,
            NET = 4,
            DEVICEINTERFACE = 5,
            HANDLE = 6,
        }

        /// <summary>
        /// The values are the native codes carried in wParam with WM_DEVICECHANGE. Only these five
        /// are decoded.
        /// </summary>
        public enum DeviceChangeType
        {
            Arrival = 0x8000,
            QueryRemove = 0x8001,
            QueryRemoveFailed = 0x8002,
            RemovePending = 0x8003,
            RemoveComplete = 0x8004
        }

        private enum CM_REENUMERATE : uint
        {
            NORMAL = 0x00000000,
            SYNCHRONOUS = 0x00000001,
            RETRY_INSTALLATION = 0x00000002,
            ASYNCHRONOUS = 0x00000004
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, [MarshalAs(UnmanagedType.LPTStr)] string Enumerator, IntPtr hwndParent, DIGCF Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr hDevInfo, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, SPDRP Property, IntPtr PropertyRegDataType, StringBuilder PropertyBuffer, int PropertyBufferSize, IntPtr RequiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, SPDRP Property, IntPtr PropertyRegDataType, IntPtr PropertyBuffer, int PropertyBufferSize, IntPtr RequiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, IntPtr classInstallParams, int classInstallParamsSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiCallClassInstaller(DI_FUNCTION InstallFunction, IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int CM_Locate_DevNode_Ex(out uint devInst, string deviceId, uint flags, IntPtr hMachine);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int CM_Reenumerate_DevNode_Ex(uint devInst, CM_REENUMERATE ulFlags, IntPtr hMachine);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, out uint requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, IntPtr requiredSize, IntPtr deviceInfoData);

        [DllImport(@"user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipientHandle, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, uint flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiOpenDeviceInfo(IntPtr deviceInfoSet, string instanceId, IntPtr hwndParent, DIOD openFlags, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern int CM_Get_Parent(out uint parentDevInst, uint devInst, int flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int CM_Get_Device_ID(uint devInst, StringBuilder buffer, int bufferLen, int flags);

        private static bool RemoveDevice(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            var @params = new SP_REMOVEDEVICE_PARAMS(DICS_FLAG.GLOBAL);
            // The install function is read back from the header so that the call to the class
            // installer always matches the params just set.
            return SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, @params)
                && SetupDiCallClassInstaller(@params.ClassInstallHeader.InstallFunction, deviceInfoSet, ref deviceInfoData);
        }

        private static bool ChangeDeviceProperty(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, DICS stateChange)
        {
            var @params = new SP_PROPCHANGE_PARAMS(stateChange, DICS_FLAG.GLOBAL);
            return SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, @params)
                && SetupDiCallClassInstaller(@params.ClassInstallHeader.InstallFunction, deviceInfoSet, ref deviceInfoData);
        }

        /// <summary>
        /// The params are passed as object so that Marshal.SizeOf and StructureToPtr see the actual
        /// struct type, removal or property change. The unmanaged copy is freed once the call
        /// returns.
        /// </summary>
        private static bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, object classInstallParams)
        {
            var size = Marshal.SizeOf(classInstallParams);
            var ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(classInstallParams, ptr, true);
            var result = SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, ptr, size);
            Marshal.FreeHGlobal(ptr);
            return result;
        }

        /// <summary>
        /// The same GUID is used to build the set and to enumerate interfaces, so it must be an
        /// interface class GUID such as HidDeviceInterfaceGuid rather than a setup class GUID. The
        /// set stays open until the caller finishes or disposes the enumeration.
        /// </summary>
        private static IEnumerable<string> GetDeviceInterfaceList(Guid guid, bool connected)
        {
            var deviceInfoSet = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, DIGCF.DEVICEINTERFACE | (connected ? DIGCF.PRESENT : 0));

            if (deviceInfoSet != new IntPtr(-1))
            {
                try
                {
                    var devInfo = SP_DEVINFO_DATA.New();

                    for (uint j = 0; SetupDiEnumDeviceInfo(deviceInfoSet, j, ref devInfo); j++)
                    {
                        var interfaceData = SP_DEVICE_INTERFACE_DATA.New();

                        // The interface index restarts at 0 for each device. The loop stops at the
                        // first index the device does not have.
                        for (uint i = 0; SetupDiEnumDeviceInterfaces(deviceInfoSet, ref devInfo, ref guid, i, ref interfaceData); i++)
                        {
                            var path = GetDevicePath(deviceInfoSet, ref interfaceData);

                            if (!string.IsNullOrWhiteSpace(path))
                            {
                                // Paths are lowercased so that substring matches against lowercase
                                // hardware IDs succeed.
                                yield return path.ToLower();
                            }
                        }
                    }
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
        }

        private static string GetDevicePath(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA interfaceData)
        {
            uint requiredSize = 0;

            // The first call passes no buffer so that it fails and reports the size it needs. Only
            // that failing path goes on to read the path.
            if (!SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero))
            {
                // The detail struct marshals to 4 + 256 characters, which is 516 bytes with 2-byte
                // characters. A path needing more than that is skipped and the method returns null
                // for it.
                if (requiredSize > 0 && requiredSize <= Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA)))
                {
                    var interfaceDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                    // cbSize holds the native header size, not the whole marshalled struct,
                    // because SetupAPI checks it against that size. In a 32-bit process this is
                    // the fixed part plus one character, 6 with 2-byte characters. In a 64-bit
                    // process the native header is padded to 8.
                    interfaceDetailData.cbSize = IntPtr.Size == 8 ? 8u : (uint)(Marshal.SizeOf(interfaceDetailData.cbSize) + Marshal.SystemDefaultCharSize);

                    if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref interfaceDetailData, requiredSize, IntPtr.Zero, IntPtr.Zero))
                    {
                        return interfaceDetailData.DevicePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The enumeration is lazy. The buffer and the info set are released only when the caller
        /// finishes enumerating or disposes the enumerator, and the LINQ callers do one or the
        /// other.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetDeviceList(Guid guid, bool connected)
        {
            var devicesFound = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, connected ? DIGCF.PRESENT : 0);

            if (devicesFound != new IntPtr(-1))
            {
                var buffer = IntPtr.Zero;

                try
                {
                    var devInfo = SP_DEVINFO_DATA.New();

                    var bufferSize = 1024;

                    buffer = Marshal.AllocHGlobal(bufferSize);

                    for (uint j = 0; SetupDiEnumDeviceInfo(devicesFound, j, ref devInfo); j++)
                    {
                        var deviceInstanceId = new StringBuilder(0x400);
                        var size = 0;

                        SetupDiGetDeviceInstanceId(devicesFound, ref devInfo, deviceInstanceId, 0x400, out size);

                        var instanceString = deviceInstanceId.ToString().ToLower();

                        // This call binds to the ANSI overload declared with the IntPtr buffer, so
                        // the bytes are single-byte text and PtrToStringAnsi can read them. A list
                        // longer than the 1024-byte buffer makes the call fail, and that device
                        // yields no pairs.
                        if (SetupDiGetDeviceRegistryProperty(devicesFound, ref devInfo, SPDRP.HARDWAREID, IntPtr.Zero, buffer, bufferSize, IntPtr.Zero))
                        {
                            var hardwareIdPointer = buffer;

                            while (true)
                            {
                                var value = Marshal.PtrToStringAnsi(hardwareIdPointer);

                                if (string.IsNullOrEmpty(value))
                                {
                                    break;
                                }

                                yield return new KeyValuePair<string, string>(instanceString, value.ToLower());

                                // Hardware IDs arrive as a multi-string of ANSI bytes, so the
                                // pointer moves past the string and its terminating zero. For
                                // "abc\0de\0\0" it moves 4 bytes to "de", then 3 bytes to the
                                // final zero, which ends the loop.
                                hardwareIdPointer = new IntPtr(hardwareIdPointer.ToInt64() + value.Length + 1);

                                if (Marshal.ReadByte(hardwareIdPointer) == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }

                    SetupDiDestroyDeviceInfoList(devicesFound);
                }
            }
        }

        private static bool Run(Guid guid, string instanceId, Func<IntPtr, SP_DEVINFO_DATA, bool> action)
        {
            var success = false;
            // Flags 0 without PRESENT means devices of the class that are not connected are
            // enumerated and can be acted on as well.
            var deviceInfoSet = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, 0);

            if (deviceInfoSet != new IntPtr(-1))
            {
                try
                {
                    var deviceInfoData = SP_DEVINFO_DATA.New();

                    for (uint i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref deviceInfoData); i++)
                    {
                        var deviceInstanceId = new StringBuilder(0x400);
                        int size;

                        SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, deviceInstanceId, 0x400, out size);
                        
                        // Matching is by substring against a lowercased ID, so instanceId must be
                        // lowercase. Several devices may match, and the result is true if the
                        // action succeeded on at least one.
                        if (deviceInstanceId.ToString().ToLower().Contains(instanceId))
                        {
                            success |= action(deviceInfoSet, deviceInfoData);
                        }
                    }
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }

            return success;
        }

        private static IEnumerable<string> ReadStrings(IntPtr buffer)
        {
            while (true)
            {
                var str = Marshal.PtrToStringAnsi(buffer);

                if (string.IsNullOrEmpty(str))
                {
                    break;
                }

                yield return str;

                buffer = new IntPtr(buffer.ToInt64() + str.Length + 1);

                if (Marshal.ReadByte(buffer) == 0)
                {
                    break;
                }
            }
        }

        private static T GetDeviceProperty<T>(string instanceId, SPDRP property)
        {
            var guid = Guid.Empty;
            // An empty GUID with ALLCLASSES lets SetupDiOpenDeviceInfo below add a device of any
            // class to this set by instance ID.
            var deviceInfoSet = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, DIGCF.ALLCLASSES);

            if (deviceInfoSet == new IntPtr(-1))
            {
                return default(T);
            }

            var buffer = IntPtr.Zero;

            try
            {
                var deviceInfoData = SP_DEVINFO_DATA.New();

                if (!SetupDiOpenDeviceInfo(deviceInfoSet, instanceId, IntPtr.Zero, 0, ref deviceInfoData))
                {
                    return default(T);
                }

                var bufferSize = 1024;
                buffer = Marshal.AllocHGlobal(bufferSize);

                // Any failure to open the device or to read a property that fits in 1024 bytes
                // yields default(T), which is null for string.
                if (!SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, property, IntPtr.Zero, buffer, bufferSize, IntPtr.Zero))
                {
                    return default(T);
                }

                if (typeof(T) == typeof(string))
                {
                    // For a multi-string property this returns only the first entry.
                    return (T)(object)Marshal.PtrToStringAnsi(buffer);
                }

                if (typeof(T) == typeof(IEnumerable<string>))
                {
                    return (T)(object)ReadStrings(buffer);
                }

                // For any other T the raw property bytes are read as that struct, so T must match
                // the native layout of the property.
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }

                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
        }

        #endregion
    }
}
