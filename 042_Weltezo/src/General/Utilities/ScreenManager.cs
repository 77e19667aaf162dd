using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Weltezo.General.Utilities
{
	/// <summary>
	/// Provides p/invokes for the windows display management.
	/// </summary>
	public static partial class ScreenManager
	{
		#region Helper types

		/// <summary>
		/// Represents a winuser.h:DISPLAY_DEVICE structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct DISPLAY_DEVICE
		{
			[MarshalAs(UnmanagedType.U4)]
			public int cb;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DeviceName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceString;
			[MarshalAs(UnmanagedType.U4)]
			public DisplayDeviceStateFlags StateFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceID;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string DeviceKey;
		}

		/// <summary>
		/// Same as DISPLAY_DEVICE, just a little more managed-code friendly
		/// </summary>
		public class DisplayDevice : IDisplay
		{
			private uint? index;
			private string name;
			private string description;
			private bool active;
			private bool primary;

			public DisplayDevice()
			{ }

			public DisplayDevice(uint? index, string name, string description, bool active, bool primary)
			{
				Index = index;
				Name = name;
				Description = description;
				Active = active;
				Primary = primary;
			}

			public DisplayDevice(DisplayDevice source)
				: this(source.Index, source.Name, source.Description, source.Active, source.Primary)
			{ }

			internal DisplayDevice(uint? index, DISPLAY_DEVICE source)
				: this(index,
				source.DeviceName,
				source.DeviceString,
				(source.StateFlags & DisplayDeviceStateFlags.AttachedToDesktop) != 0,
				(source.StateFlags & DisplayDeviceStateFlags.PrimaryDevice) != 0)
			{ }

			public uint? Index
			{
				get { return index; }
				set { index = value; }
			}
			
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public string Description
			{
				get { return description; }
				set { description = value; }
			}

			public bool Active
			{
				get { return active; }
				set { active = value; }
			}

			public bool Primary
			{
				get { return primary; }
				set { primary = value; }
			}

			public override bool Equals(object obj)
			{
					if (base.Equals(obj))
						return true;

				var other = obj as DisplayDevice;
				if (other == null)
					return false;

				// Only the name makes this device unique
				return Name == other.Name;
			}

			public override int GetHashCode()
			{
				return Name == null
					? 0
					: Name.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format("{0} ({1})", Name, Active
					? (Primary ? "Primary" : "Normal")
					: "Disabled");
			}

			public static bool operator == (DisplayDevice a, DisplayDevice b)
			{
				return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
			}

			public static bool operator != (DisplayDevice a, DisplayDevice b)
			{
				return !(a == b);
			}
		}

		/// <summary>
		/// Represents the detailed information of a monitor.
		/// </summary>
		/// <remarks>
		/// This class is does not quite map 1:1 to any of the structures defined in WinGdi.h. The basic monitor
		/// device information is stored in the DISPLAY_DEVICE struct, but the id information which is required
		/// to distinguish between monitors is stored in part of the optional string portions of the structure.
		/// More device information is then stored in additional devices. This additional device information may
		/// or may not be present so it cannot be a listed here. Additionally, for monitor devices which have a
		/// display setting associated, such as desktop attached devices, there will be more hierarchical
		/// information as well.
		///
		/// So, in order to provide information relevant to the Screen Manager, this class will contain the
		/// objects from  all layers of the data structure provided by the p/invokes from EnumDisplayDevices.
		/// </remarks>
		public class MonitorDevice
		{
			/// <summary>
			/// This is constructed by pushing information from DISPLAY_DEVICE into this structure.
			/// </summary>
			internal MonitorDevice(DISPLAY_DEVICE monitorInfo)
			{
				// Parse throws ArgumentException when DeviceID does not start with a MONITOR
				// segment, so this constructor throws for such devices.
				Id = HardwareId.Parse(monitorInfo.DeviceID);
				Name = monitorInfo.DeviceName;
				Description = monitorInfo.DeviceString;
			}

			public MonitorDevice()
			{ }

			public MonitorDevice(MonitorDevice source)
			{
				Id = source.Id;
				Name = source.Name;
				Description = source.Description;
			}

			/// <summary>
			/// The Hardware ID of the monitor, serves to distinguish between monitors.
			/// </summary>
			public HardwareId Id { get; set; }

			/// <summary>
			/// Given name of the monitor.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// Description of the monitor in the database.
			/// </summary>
			public string Description { get; set; }

			/// <summary>
			/// Equality comparison. Strictly comparing the name of the device is on purpose and defines the device as unique.
			/// </summary>
			public override bool Equals(object obj)
			{
					if (base.Equals(obj))
						return true;

				var other = obj as MonitorDevice;
				if (other == null)
					return false;

				// Only the name makes this device unique
				return Name == other.Name;
			}

			/// <summary>
			/// Hash of the name of the device. This is on purpose and defines the device as unique.
			/// </summary>
			public override int GetHashCode()
			{
				return Name == null
					? 0
					: Name.GetHashCode();
			}

			/// <summary>
			/// Development friendly string.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0} ({1})", Name, Description);
			}

			public static bool operator == (MonitorDevice a, MonitorDevice b)
			{
				return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
			}

			public static bool operator != (MonitorDevice a, MonitorDevice b)
			{
				return !(a == b);
			}
			#region HardwareId

			/// <summary>
			/// This structure describes the hardware ID and unique software key of monitor devices. The ID and keys together can be
			/// used to uniquely identify a monitor device.
			/// </summary>
			/// <remarks>
			/// Examples:
			///    MONITOR\SEC12D3\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002
			///    MONITOR\PHL221C\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002
			///    MONITOR\LEN40C2\{4d36e96e-e325-11ce-bfc1-08002be10318}\0002
			///    MONITOR\AAC0003\0DE130
			///    
			/// MonitorDeviceId := MONITOR\{HardwareCode}\{ClassGuid}\{InstanceId}
			/// MonitorUniqueKey := {ClassGuid}\{InstanceId}
			/// </remarks>
			public class HardwareId
			{
				public HardwareId() { }

				/// <summary>
				/// The ID part of the string, directly following the root type. Everything in front of the Hardware ID is stripped.
				/// This part is used to identify the hardware vendor and the device.
				/// </summary>
				public string Id { get; set; }

				/// <summary>
				/// UUID of the device class. It defines the type of devices that the device is considered to belong to.
				/// </summary>
				public Guid ClassGuid { get; set; }

				/// <summary>
				/// An instance identifier of this device within it's class. Together with the ClassGuid, devices can be unique.
				/// </summary>
				public int? InstanceId { get; set; }

				/// <summary>
				/// The UID key of the monitor device, formatted with the usual curly braces.
				/// </summary>
				public string SoftwareKey
				{
					get
					{
						// Example: ClassGuid {4d36e96e-...} with InstanceId 2 gives
						// "{4d36e96e-...}\0002". An empty GUID or a missing instance gives an
						// empty string.
						return ClassGuid == Guid.Empty || !InstanceId.HasValue
							? string.Empty
							: string.Format("{0:B}\\{1:D4}", ClassGuid, InstanceId);
					}
				}

				/// <summary>
				/// Parses the monitor hardware ID as it is retrieved from EnumDisplayDevices.
				/// Will throw on failure.
				/// </summary>
				public static HardwareId Parse(string s)
				{
					HardwareId result;
					if (!TryParse(s, out result))
						throw new ArgumentException(string.Format("Unable to parse \"{0}\" as a hardware ID.", s), "s");
					return result;
				}

				/// <summary>
				/// Attempts to parse the monitor hardware ID as it is retrieved from EnumDisplayDevices.
				/// Returns false on failure, result will be null.
				/// </summary>
				public static bool TryParse(string s, out HardwareId result)
				{
					result = null;

					// Important Rules for a Hardware ID:
					// 1) It has to start with a {ROOT} part which is always the string "MONITOR" in capitals for Display Devices
					// 2) It has {ID} part following the {ROOT} part
					// 3) Only if the entry is "plugged in" it will have a {KEY} associated with it
					// 4) {KEY} consists of {CLASS UUID}\{INSTANCE}

					var parts = s.TrimEnd('\\').Split('\\');

					// The root is compared case-insensitively. At least a root and an Id segment
					// are required.
					if (parts.Length < 2 || !"MONITOR".Equals(parts[0], StringComparison.InvariantCultureIgnoreCase))
						return false;

					result = new HardwareId
					{
						Id = parts[1],
					};

					// monitors that are not "plugged in" wont have a class UUID to identify them. If they do
					// they will have a {KEY} associated.
					if (parts.Length > 2)
					{
						Guid guid;
						if (Guid.TryParse(parts[2], out guid))
							result.ClassGuid = guid;

						if (parts.Length > 3)
						{
							int instance;
							if (!int.TryParse(parts[3], out instance))
								return false;
							result.InstanceId = instance;
						}
					}

					return true;
				}

				public override bool Equals(object obj)
				{
					return EqualityHelper.EqualityHelper.Equals<HardwareId>(this, obj, (a, b) =>
						a.Id == b.Id && a.ClassGuid == b.ClassGuid && a.InstanceId == b.InstanceId);
				}

				public override int GetHashCode()
				{
					return EqualityHelper.EqualityHelper.GetHashCode<HardwareId>(this, h => h.Id.GetHashCode() ^ h.ClassGuid.GetHashCode() ^ h.InstanceId.GetValueOrDefault());
				}

				public static bool operator ==(HardwareId a, HardwareId b)
				{
					var refs = EqualityHelper.EqualityHelper.CheckReferences(a, b);
					return refs == null ? a.Equals(b) : refs.Value;
				}

				public static bool operator !=(HardwareId a, HardwareId b)
				{
					return !(a == b);
				}

				public override string ToString()
				{
					return string.Format("MONITOR\\{0}\\{1}", Id, SoftwareKey);
				}

				public static explicit operator HardwareId(string hardwareId)
				{
					return Parse(hardwareId);
				}

				public static explicit operator string(HardwareId hardwareId)
				{
					return hardwareId.ToString();
				}
			}

			#endregion

			#region Comparer

			/// <summary>
			/// Comparer which will compare monitors with certain names at top of any sorted order.
			/// This can be used when the device names are GUIDs.
			/// </summary>
			public class PrefixComparer : IComparer<HardwareId>, IComparer<MonitorDevice>, IComparer<IDisplay>, IDisposable
			{
				public PrefixComparer()
					: this(WeltezoPrefix, FujitsuLvdsPrefix, ArenaMiniPrefix)
				{ }

				public PrefixComparer(params string[] prefixes)
					: this(prefixes.AsEnumerable())
				{ }

				public const string WeltezoPrefix = @"AAA";
				public const string ArenaMiniPrefix = @"ADA";
				public const string FujitsuLvdsPrefix = @"AMD";

				private readonly System.Collections.Generic.List<string> prefixes;
				private IdComparer idComparer = new IdComparer();
				public PrefixComparer(IEnumerable<string> prefixes)
				{
					this.prefixes = prefixes.ToList();
				}

				public void Dispose()
				{
					idComparer.Dispose();
				}

				#region Interface implementations

				public int Compare(HardwareId x, HardwareId y)
				{
					if (x == y)
						return 0;
					// Null ids, for example devices without a monitor, sort after all others.
					if (x == null)
						return 1;
					if (y == null)
						return -1;

					// The index of the first matching prefix in the list sets the rank. For
					// example, with the default list, "AAA1" sorts before "AMD2", which sorts
					// before "ADA3", which sorts before "XYZ4".
					var xIdx = prefixes.FindIndex(p => x.Id.StartsWith(p));
					var yIdx = prefixes.FindIndex(p => y.Id.StartsWith(p));

					// Two ids with no known prefix compare equal, so a stable OrderBy keeps their
					// enumeration order.
					if (xIdx == -1 && yIdx == -1)
						return 0;

					if (xIdx != yIdx)
					{
						if (xIdx == -1)
							return 1;
						if (yIdx == -1)
							return -1;
						return xIdx - yIdx;
					}

					// Ids with the same prefix fall back to natural ordering of Id and then
					// InstanceId.
					return idComparer.Compare(x, y);
				}

				int IComparer<MonitorDevice>.Compare(MonitorDevice x, MonitorDevice y)
				{
					return Compare(x?.Id, y?.Id);
				}

				/// <summary>
				/// IComparer&lt;T&gt; is contravariant, so this implementation also serves as
				/// IComparer&lt;DisplayDevice&gt; and IComparer&lt;DisplayMonitor&gt;. Each
				/// comparison enumerates the first monitor of both displays again.
				/// </summary>
				int IComparer<IDisplay>.Compare(IDisplay x, IDisplay y)
				{
					return Compare(x?.GetMonitorDevice()?.Id, y?.GetMonitorDevice()?.Id);
				}

				#endregion
			}

			/// <summary>
			/// Comparer for MonitorDevice to sort by id
			/// </summary>
			public class IdComparer : IComparer<HardwareId>, IComparer<MonitorDevice>, IComparer<IDisplay>, IDisposable
			{
				public void Dispose()
				{
					stringComparer.Dispose();
				}

				#region Interface implementations

				public int Compare(HardwareId x, HardwareId y)
				{
					if (x == y)
						return 0;
					if (x == null)
						return 1;
					if (y == null)
						return -1;

					var idComp = stringComparer.Compare(x.Id, y.Id);
					// Nullable.Compare sorts a missing InstanceId before any value.
					return idComp == 0
						? Nullable.Compare(x.InstanceId, y.InstanceId)
						: idComp;
				}

				int IComparer<MonitorDevice>.Compare(MonitorDevice x, MonitorDevice y)
				{
					return Compare(x?.Id, y?.Id);
				}

				int IComparer<IDisplay>.Compare(IDisplay x, IDisplay y)
				{
					return Compare(x?.GetMonitorDevice()?.Id, y?.GetMonitorDevice()?.Id);
				}

				#endregion
				NaturalStringComparer stringComparer = new NaturalStringComparer();
			}

			#endregion
		}

		/// <summary>
		/// Represents DEVMODE structure
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		internal struct DEVMODE
		{
			private const Int32 CCHDEVICENAME = 32;
			private const Int32 CCHFORMNAME = 32;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
			public String dmDeviceName;
			public Int16 dmSpecVersion;
			public Int16 dmDriverVersion;
			public Int16 dmSize;
			public Int16 dmDriverExtra;
			[MarshalAs(UnmanagedType.U4)]
			public DM dmFields;
			public Int32 dmPositionX;
			public Int32 dmPositionY;
			[MarshalAs(UnmanagedType.U4)]
			public Rotation dmDisplayOrientation;
			public Int32 dmDisplayFixedOutput;
			public Int16 dmColor;
			public Int16 dmDuplex;
			public Int16 dmYResolution;
			public Int16 dmTTOption;
			public Int16 dmCollate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
			public String dmFormName;
			public Int16 dmLogPixels;
			public Int32 dmBitsPerPel;
			public Int32 dmPelsWidth;
			public Int32 dmPelsHeight;
			public Int32 dmDisplayFlags;
			public Int32 dmDisplayFrequency;
			public Int32 dmICMMethod;
			public Int32 dmICMIntent;
			public Int32 dmMediaType;
			public Int32 dmDitherType;
			public Int32 dmReserved1;
			public Int32 dmReserved2;
			public Int32 dmPanningWidth;
			public Int32 dmPanningHeight;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct RECT
		{
			public int left, top, right, bottom;

			public Rectangle ToRectangle()
			{
				return Rectangle.FromLTRB(left, top, right, bottom);
			}

			public static explicit operator Rectangle(RECT rect)
			{
				return rect.ToRectangle();
			}
		}

		public enum Rotation : int
		{
			/// <summary>
			/// These values are written directly into dmDisplayOrientation. DISPLAYCONFIG_ROTATION
			/// is numbered from 1, so the two enums cannot be cast into each other.
			/// </summary>
			[Description("Landscape")]
			D0 = 0,
			[Description("Portrait")]
			D90 = 1,
			[Description("Landscape (Flipped)")]
			D180 = 2,
			[Description("Portrait (Flipped)")]
			D270 = 3
		}

		/// <summary>
		/// Same as DEVMODE, just a little more managed-code friendly
		/// </summary>
		public partial class DisplaySettings
		{
			private int? width;
			private int? height;
			private int? frequency;
			private int? bpp;
			private int? x;
			private int? y;

			public DisplaySettings()
			{
			}

			public DisplaySettings(int? width = null, int? height = null, int? frequency = null, int? bpp = null, Rotation? rotation = null, int? x = null, int? y = null)
			{
				Width = width;
				Height = height;
				Frequency = frequency;
				Bpp = bpp;
				Rotation = rotation;
				X = x;
				Y = y;
			}

			public DisplaySettings(int? width, int? height, int? frequency, int? bpp, bool? rotated, int? x, int? y)
				: this(width, height, frequency, bpp, ToRotation(rotated), x, y)
			{ }

			public DisplaySettings(DisplaySettings source)
				: this(source.Width, source.Height, source.Frequency, source.Bpp, source.Rotation, source.X, source.Y)
			{ }

			internal DEVMODE GetDevMode()
			{
				var result = new DEVMODE
				{
					dmSize = (short)Marshal.SizeOf(typeof(DEVMODE)),
				};

				// We can only update what has been set, so specify the dmFields member based on what's set
				result.dmFields = 0;
				// Only fields that have a value are flagged in dmFields, so
				// ChangeDisplaySettingsEx leaves every other property of the mode as it is.
				if (width.HasValue)
				{
					result.dmFields |= DM.PELSWIDTH;
					result.dmPelsWidth = width.Value;
				}

				if (height.HasValue)
				{
					result.dmFields |= DM.PELSHEIGHT;
					result.dmPelsHeight = height.Value;
				}

				if (frequency.HasValue)
				{
					result.dmFields |= DM.DISPLAYFREQUENCY;
					result.dmDisplayFrequency = frequency.Value;
				}

				if (bpp.HasValue)
				{
					result.dmFields |= DM.BITSPERPEL;
					result.dmBitsPerPel = bpp.Value;
				}

				if (Rotation != null)
				{
					result.dmFields |= DM.DISPLAYORIENTATION;
					result.dmDisplayOrientation = Rotation.Value;
				}

				// A position is sent only when both X and Y are set.
				if (Position != null)
				{
					result.dmFields |= DM.POSITION;
					result.dmPositionX = x.Value;
					result.dmPositionY = y.Value;
				}
				return result;
			}

			/// <summary>
			/// Some predefined settings for the popular Weltezo consoles
			/// </summary>
			public static DisplaySettings TouchScreen1280Rotated
			{
				get { return new DisplaySettings(1280, 800, null, 32, true, null, null); }
			}

			public static DisplaySettings TouchScreen1280
			{
				get { return new DisplaySettings(1280, 800, null, 32, false, null, null); }
			}

			public static DisplaySettings TouchScreen1366Rotated
			{
				get { return new DisplaySettings(1366, 768, null, 32, true, null, null); }
			}

			public static DisplaySettings TouchScreen1366
			{
				get { return new DisplaySettings(1366, 768, null, 32, false, null, null); }
			}

			public static DisplaySettings TouchScreen800
			{
				get { return new DisplaySettings(800, 480, null, 32, false, null, null); }
			}

			public static DisplaySettings TouchScreen1920
			{
				get { return new DisplaySettings(1920, 1080, bpp: 32); }
			}

			public static DisplaySettings TouchScreen1280Portrait
			{
				// Width and height are given in the rotated orientation, 800 wide by 1280 high,
				// together with D90.
				get { return new DisplaySettings(800, 1280, bpp: 32, rotation: ScreenManager.Rotation.D90); }
			}

			public static DisplaySettings DefaultExternalScreen
			{
				get { return new DisplaySettings(1024, 768, null, 32, false, null, null); }
			}

			public static DisplaySettings DetachScreen
			{
				// Zero width and height with a position at the origin is the mode DetachScreen
				// sends to take a device off the desktop.
				get { return new DisplaySettings(0, 0, x: 0, y: 0); }
			}

			// Easier to understand as we are mentally changed to working with the Rotation enum. Could be removed at some stage with versioning in mind.
			[Obsolete("This property has been superseded by the Rotation property.")]
			public bool? Rotated
			{
				get { return ToBoolean(Rotation); }
				set { Rotation = ToRotation(value); }
			}

			public int? Width { get { return width; } set { width = value; } }
			public int? Height { get { return height; } set { height = value; } }
			public int? Frequency { get { return frequency; } set { frequency = value; } }
			public int? Bpp { get { return bpp; } set { bpp = value; } }
			public ScreenManager.Rotation? Rotation { get; set; }
			public int? X { get { return x; } set { x = value; } }
			public int? Y { get { return y; } set { y = value; } }
			public Point? Position
			{
				get { return x.HasValue && y.HasValue ? new Point(x.Value, y.Value) : (Point?)null; }
				set
				{
					if (value == null)
					{
						x = y = null;
					}
					else
					{
						x = value.Value.X;
						y = value.Value.Y;
					}
				}
			}
			public Size? Size
			{
				get { return width.HasValue && height.HasValue ? new Size(width.Value, height.Value) : (Size?)null; }
				set
				{
					if (value == null)
					{
						width = height = null;
					}
					else
					{
						width = value.Value.Width;
						height = value.Value.Height;
					}
				}
			}
			public Rectangle? Bounds
			{
				get
				{
					var pos = Position;
					var size = Size;
					// Bounds is null unless all four of X, Y, Width and Height are set.
					return pos == null || size == null
						? (Rectangle?)null
						: new Rectangle(pos.Value, size.Value);
				}
				set
				{
					if (value == null)
					{
						Position = null;
						Size = null;
					}
					else
					{
						Position = value.Value.Location;
						Size = value.Value.Size;
					}
				}
			}

			public override bool Equals(object obj)
			{
					if (base.Equals(obj))
						return true;

				var other = obj as DisplaySettings;
				if (other == null)
					return false;

				return Width == other.Width
					&& Height == other.Height
					&& Bpp == other.Bpp
					&& Frequency == other.Frequency
					&& Rotation == other.Rotation
					&& X == other.X
					&& Y == other.Y;
			}

			/// <summary>
			/// Null fields in other act as wildcards, so the check is one-directional. For example,
			/// current settings 1280x800 at 60Hz, 32bpp, D0, (0,0) match TouchScreen1280 because
			/// its frequency and position are null.
			/// </summary>
			public bool Matches(DisplaySettings other)
			{
					if (base.Equals(other))
						return true;

				if (other == null)
					return false;

				if (other.Width.HasValue && Width != other.Width)
					return false;
				if (other.Height.HasValue && Height != other.Height)
					return false;
				if (other.Bpp.HasValue && Bpp != other.Bpp)
					return false;
				if (other.Frequency.HasValue && Frequency != other.Frequency)
					return false;
				if (other.Rotation.HasValue && Rotation != other.Rotation)
					return false;
				if (other.X.HasValue && X != other.X)
					return false;
				if (other.Y.HasValue && Y != other.Y)
					return false;
				return true;
			}

			/// <summary>
			/// Null fields hash to 0. The hash uses the same fields as Equals, so
			/// GetDisplaySettings can deduplicate modes in a dictionary.
			/// </summary>
			public override int GetHashCode()
			{
				return Width.GetHashCode()
					^ Height.GetHashCode()
					^ Bpp.GetHashCode()
					^ Frequency.GetHashCode()
					^ Rotation.GetHashCode()
					^ X.GetHashCode()
					^ Y.GetHashCode()
					;
			}

			public override string ToString()
			{
				return string.Format("{0}x{1} @ {2}Hz, {3}bpp, {4} ({5}, {6})",
					Width,
					Height,
					Frequency,
					Bpp,
					Rotation?.GetDescription(),
					X,
					Y);
			}

			public static bool operator == (DisplaySettings a, DisplaySettings b)
			{
				return ReferenceEquals(a, null)
					? ReferenceEquals(b, null)
					: a.Equals(b);
			}

			public static bool operator != (DisplaySettings a, DisplaySettings b)
			{
				return !(a == b);
			}
		}

		public interface IDisplay
		{
			string Name { get; }
			bool Primary { get; }
		}

		public class DisplayMonitor : IDisplay
		{
			internal DisplayMonitor(IntPtr hMonitor)
			{
				var monitorInfo = new MONITORINFOEX
				{
					cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFOEX)),
				};
				// cbSize must be the size of MONITORINFOEX so that szDevice is filled in.
				// SetLastError on the import lets Win32Exception pick up the failure code.
				if (!GetMonitorInfo(hMonitor, ref monitorInfo))
					throw new System.ComponentModel.Win32Exception();

				Name = monitorInfo.szDevice;
				Bounds = Rectangle.FromLTRB(monitorInfo.rcMonitor.left, monitorInfo.rcMonitor.top, monitorInfo.rcMonitor.right, monitorInfo.rcMonitor.bottom);
				WorkingArea = Rectangle.FromLTRB(monitorInfo.rcWork.left, monitorInfo.rcWork.top, monitorInfo.rcWork.right, monitorInfo.rcWork.bottom);
				Primary = (monitorInfo.dwFlags & MONITORINFOF.PRIMARY) == MONITORINFOF.PRIMARY;
			}

			public string Name { get; private set; }
			public bool Primary { get; private set; }
			public Rectangle Bounds { get; private set; }
			public Rectangle WorkingArea { get; private set; }

			internal class EnumDisplayMonitorsCallback
			{
				private List<IntPtr> monitors = new List<IntPtr>();
				internal bool Callback(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData)
				{
					monitors.Add(hMonitor);
					// Returning true continues the enumeration, so every monitor handle is
					// collected.
					return true;
				}

				/// <summary>
				/// The handles are resolved lazily, so every enumeration of Monitors calls
				/// GetMonitorInfo again and creates new DisplayMonitor objects.
				/// </summary>
				public IEnumerable<DisplayMonitor> Monitors { get { return monitors.Select(p => new DisplayMonitor(p)); } }
			}

			public override bool Equals(object obj)
			{
				return EqualityHelper.EqualityHelper.Equals<DisplayMonitor>(this, obj, (a, b) => a.Name == b.Name);
			}

			public override int GetHashCode()
			{
				return EqualityHelper.EqualityHelper.GetHashCode<DisplayMonitor>(this, h => h.Name.GetHashCode());
			}

			public static bool operator ==(DisplayMonitor a, DisplayMonitor b)
			{
				var refs = EqualityHelper.EqualityHelper.CheckReferences(a, b);
				return refs == null ? a.Equals(b) : refs.Value;
			}

			public static bool operator !=(DisplayMonitor a, DisplayMonitor b)
			{
				return !(a == b);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct LUID : IComparable<LUID>
		{
			public uint LowPart;
			public int HighPart;

			public int CompareTo(LUID other)
			{
				// LUIDs order by HighPart first and then LowPart. This order sorts sources and
				// targets by adapter first.
				var res = HighPart.CompareTo(other.HighPart);
				return res == 0
					? LowPart.CompareTo(other.LowPart)
					: res;
			}

			public override bool Equals(object obj)
			{
				return EqualityHelper.EqualityHelper.Equals<LUID>(this, obj, (l1, l2) => l1.HighPart == l2.HighPart && l1.LowPart == l2.LowPart);
			}

			public override int GetHashCode()
			{
				return EqualityHelper.EqualityHelper.GetHashCode<LUID>(this, l => (int)(l.HighPart ^ l.LowPart));
			}

			public override string ToString()
			{
				return string.Format("{{{0},{1}}}", HighPart, LowPart);
			}
		}

		private enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : uint
		{
			HD15 = 0,
			SVIDEO = 1,
			COMPOSITE_VIDEO = 2,
			COMPONENT_VIDEO = 3,
			DVI = 4,
			HDMI = 5,
			LVDS = 6,
			D_JPN = 8,
			SDI = 9,
			DISPLAYPORT_EXTERNAL = 10,
			DISPLAYPORT_EMBEDDED = 11,
			UDI_EXTERNAL = 12,
			UDI_EMBEDDED = 13,
			SDTVDONGLE = 14,
			INTERNAL = 0x80000000,
			OTHER = 0xffffffff
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_PATH_SOURCE_INFO : IComparable<DISPLAYCONFIG_PATH_SOURCE_INFO>
		{
			public LUID adapterId;
			public uint id;
			public uint modeInfoIdx;
			public DISPLAYCONFIG_SOURCE statusFlags;

			public int CompareTo(DISPLAYCONFIG_PATH_SOURCE_INFO other)
			{
				var res = adapterId.CompareTo(other.adapterId);
				return res == 0
					? id.CompareTo(other.id)
					: res;
			}

			public override bool Equals(object obj)
			{
				// Only adapterId and id identify a source. Mode index and status flags are
				// ignored.
				return EqualityHelper.EqualityHelper.Equals<DISPLAYCONFIG_PATH_SOURCE_INFO>(this, obj, (s1, s2) => s1.adapterId.Equals(s2.adapterId) && s1.id == s2.id);
			}

			public override int GetHashCode()
			{
				return EqualityHelper.EqualityHelper.GetHashCode<DISPLAYCONFIG_PATH_SOURCE_INFO>(this, s => s.adapterId.GetHashCode() ^ (int)s.id);
			}

			public override string ToString()
			{
				return string.Format("Adapter: {0}, Id: {1}, ModeIndex: {2}, Status: {3}",
					adapterId, id, modeInfoIdx, statusFlags);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_RATIONAL
		{
			public uint Numerator;
			public uint Denominator;

			public override string ToString()
			{
				// A zero denominator prints 0.00. For example, 60000/1001 prints 59.94.
				return string.Format("{0:F2}", Denominator == 0 ? 0 : (double)Numerator / Denominator);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_PATH_TARGET_INFO : IComparable<DISPLAYCONFIG_PATH_TARGET_INFO>
		{
			public LUID adapterId;
			public uint id;
			public uint modeInfoIdx;
			public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
			public DISPLAYCONFIG_ROTATION rotation;
			public DISPLAYCONFIG_SCALING scaling;
			public DISPLAYCONFIG_RATIONAL refreshRate;
			public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
			[MarshalAs(UnmanagedType.Bool)]
			public bool targetAvailable;
			public DISPLAYCONFIG_TARGET statusFlags;

			public int CompareTo(DISPLAYCONFIG_PATH_TARGET_INFO other)
			{
				var res = adapterId.CompareTo(other.adapterId);
				return res == 0
					? id.CompareTo(other.id)
					: res;
			}

			public override bool Equals(object obj)
			{
				// Only adapterId and id identify a target. The rest of the path data is ignored.
				return EqualityHelper.EqualityHelper.Equals<DISPLAYCONFIG_PATH_TARGET_INFO>(this, obj, (t1, t2) => t1.adapterId.Equals(t2.adapterId) && t1.id == t2.id);
			}

			public override int GetHashCode()
			{
				return EqualityHelper.EqualityHelper.GetHashCode<DISPLAYCONFIG_PATH_TARGET_INFO>(this, t => t.adapterId.GetHashCode() ^ (int)t.id);
			}

			public override string ToString()
			{
				// Each call to ToString makes a native DisplayConfigGetDeviceInfo query for the
				// friendly name.
				return string.Format("Adapter: {0}, Id: {1}, ModeIndex: {2}, Status: {3}, OutputTechnology: {4}, Available: {5}, Rotation: {6}, Scaling: {7}, RefreshRate: {8}, ScanLineOrdering: {9}, FriendlyName: {10}",
					adapterId, id, modeInfoIdx, statusFlags, outputTechnology, targetAvailable, rotation, scaling, refreshRate, scanLineOrdering, GetMonitorFriendlyName(adapterId, id));
			}
		}

		[Flags]
		private enum DISPLAYCONFIG_PATH : int
		{
			ACTIVE = 0x00000001,
		}

		/// <summary>
		/// Pack = 4 keeps the managed layout aligned with the native struct, which uses 4-byte
		/// alignment for its 8-byte LUID members.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
		private struct DISPLAYCONFIG_PATH_INFO
		{
			public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
			public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
			public DISPLAYCONFIG_PATH flags;

			public override string ToString()
			{
				return string.Format("Source: {0}\r\nTarget: {1}\r\nFlags: {2}", sourceInfo, targetInfo, flags);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_2DREGION
		{
			public uint cx;
			public uint cy;

			public override string ToString()
			{
				return string.Format("({0}, {1})", cx, cy);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
		{
			public ulong pixelRate;
			public DISPLAYCONFIG_RATIONAL hSyncFreq;
			public DISPLAYCONFIG_RATIONAL vSyncFreq;
			public DISPLAYCONFIG_2DREGION activeSize;
			public DISPLAYCONFIG_2DREGION totalSize;
			public uint videoStandard;
			public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;

			public override string ToString()
			{
				return string.Format("PixelRate: {0}, HSyncFreq: {1}, VSyncFreq: {2}, ActiveSize: {3}, TotalSize: {4}, VideoStandard: {5}, ScanLineOrdering: {6}", pixelRate, hSyncFreq, vSyncFreq, activeSize, totalSize, videoStandard, scanLineOrdering);
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_TARGET_MODE
		{
			public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;

			public override string ToString()
			{
				return targetVideoSignalInfo.ToString();
			}
		}

		private enum DISPLAYCONFIG_PIXELFORMAT : uint
		{
			_8BPP = 1,
			_16BPP = 2,
			_24BPP = 3,
			_32BPP = 4,
			_NONGDI = 5,

			_FORCE_UINT32 = 0xffffffff
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct POINTL
		{
			public Int32 x;
			public Int32 y;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct DISPLAYCONFIG_SOURCE_MODE
		{
			public uint width;
			public uint height;
			public DISPLAYCONFIG_PIXELFORMAT pixelFormat;
			public POINTL position;

			public override string ToString()
			{
				return string.Format("{0}x{1} {2} ({3}, {4})", width, height, pixelFormat, position.x, position.y);
			}
		}

		private enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
		{
			SOURCE = 1,
			TARGET = 2,
			FORCE_UINT32 = 0xffffffff
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct DISPLAYCONFIG_MODE_INFO
		{
			[FieldOffset(0)]
			public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
			[FieldOffset(4)]
			public uint id;
			[FieldOffset(8)]
			public LUID adapterId;
			/// <summary>
			/// targetMode and sourceMode share offset 16 as the native union. The accessors below
			/// check infoType so that only the member that is valid for this entry is read.
			/// </summary>
			[FieldOffset(16)] // The modes are a union and not a class hierarchy in this weird case.
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private DISPLAYCONFIG_TARGET_MODE targetMode;
			[FieldOffset(16)] // The modes are a union and not a class hierarchy in this weird case.
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private DISPLAYCONFIG_SOURCE_MODE sourceMode;

			public DISPLAYCONFIG_TARGET_MODE TargetMode
			{
				get
				{
					if (infoType != DISPLAYCONFIG_MODE_INFO_TYPE.TARGET)
						throw new InvalidOperationException(string.Format("Cannot access TargetMode on mode type {0}.", infoType));
					return targetMode;
				}
			}
			public DISPLAYCONFIG_SOURCE_MODE SourceMode
			{
				get
				{
					if (infoType != DISPLAYCONFIG_MODE_INFO_TYPE.SOURCE)
						throw new InvalidOperationException(string.Format("Cannot access SourceMode on mode type {0}.", infoType));
					return sourceMode;
				}
			}

			public override string ToString()
			{
				string res = string.Format("Adapter: {0}, Id: {1}, Type: {2}", adapterId, id, infoType);
				switch (infoType)
				{
					case DISPLAYCONFIG_MODE_INFO_TYPE.SOURCE:
						res += string.Format(", Info: {0}", sourceMode);
						break;
					case DISPLAYCONFIG_MODE_INFO_TYPE.TARGET:
						res += string.Format(", Info: {0}", targetMode);
						break;
				}
				return res;
			}
		}

		[Flags]
		private enum QDC : int
		{
			ALL_PATHS = 0x00000001,
			ONLY_ACTIVE_PATHS = 0x00000002,
			DATABASE_CURRENT = 0x00000004,
		}

		/// <summary>
		/// Can be used to specify zero or more option flags that control how the desktop topology is modified.
		/// </summary>
		[Flags]
		private enum SDC : int
		{
			/// <summary>
			/// SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and SDC_TOPOLOGY_EXTERNAL are mutually exclusive—do not use more than one of these flags in any single function call.
			/// Using two or more of these mutually exclusive flags results in an ERROR_INVALID_PARAMETER error code.
			/// Using any of these flags without specifying SDC_APPLY results in an ERROR_INVALID_PARAMETER error code.
			/// </summary>
			SDC_TOPOLOGY_INTERNAL = (0x00000001),
			/// <summary>
			/// SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and SDC_TOPOLOGY_EXTERNAL are mutually exclusive—do not use more then one of these flags in any single function call.
			/// Using two or more of these mutually exclusive flags results in an ERROR_INVALID_PARAMETER error code.
			/// Using any of these flags without specifying SDC_APPLY results in an ERROR_INVALID_PARAMETER error code.
			/// </summary>
			SDC_TOPOLOGY_CLONE = (0x00000002),
			/// <summary>
			/// SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and SDC_TOPOLOGY_EXTERNAL are mutually exclusive—do not use more then one of these flags in any single function call.
			/// Using two or more of these mutually exclusive flags results in an ERROR_INVALID_PARAMETER error code.
			/// Using any of these flags without specifying SDC_APPLY results in an ERROR_INVALID_PARAMETER error code.
			/// </summary>
			SDC_TOPOLOGY_EXTEND = (0x00000004),
			/// <summary>
			/// SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and SDC_TOPOLOGY_EXTERNAL are mutually exclusive—do not use more then one of these flags in any single function call.
			/// Using two or more of these mutually exclusive flags results in an ERROR_INVALID_PARAMETER error code.
			/// Using any of these flags without specifying SDC_APPLY results in an ERROR_INVALID_PARAMETER error code.
			/// </summary>
			SDC_TOPOLOGY_EXTERNAL = (0x00000008),
			/// <summary>
			/// SDC_TOPOLOGY_SUPPLIED is mutually exclusive with SDC_TOPOLOGY_INTERNAL, SDC_TOPOLOGY_CLONE, SDC_TOPOLOGY_EXTEND, and SDC_TOPOLOGY_EXTERNAL.
			/// Using two or more of these mutually exclusive flags results in an ERROR_INVALID_PARAMETER error code.
			/// Using any of these flags without specifying SDC_APPLY results in an ERROR_INVALID_PARAMETER error code.
			/// Therefore, if SDC_TOPOLOGY_SUPPLIED is specified, no other flags can be used except SDC_APPLY, and possibly either SDC_ALLOW_PATH_ORDER_CHANGES (for topology switch changes only) or SDC_AVOID_DISPLAY_SCALE_CHANGES
			/// (for disabled path removal only, leaving out SDC_ALLOW_CHANGES) or both.
			/// </summary>			
			SDC_TOPOLOGY_SUPPLIED = (0x00000010),
			/// <summary>
			/// The four topology flags combined give 0xF.
			/// </summary>
			SDC_USE_DATABASE_CURRENT = (SDC_TOPOLOGY_INTERNAL | SDC_TOPOLOGY_CLONE | SDC_TOPOLOGY_EXTEND | SDC_TOPOLOGY_EXTERNAL),
			SDC_USE_SUPPLIED_DISPLAY_CONFIG = (0x00000020),
			SDC_VALIDATE = (0x00000040),
			SDC_APPLY = (0x00000080),
			SDC_NO_OPTIMIZATION = (0x00000100),
			SDC_SAVE_TO_DATABASE = (0x00000200),
			SDC_ALLOW_CHANGES = (0x00000400),
			/// <summary>
			/// When this flag is set as path is persisted between boots inside WDDM stack making it independent of user log-on.
			/// This can also be used to replace Temporary SetDisplayConfig call with non Temporary call inside WDDM Stack if the is current path is persisted mode
			/// but non temporary call has not been made between boots.
			/// When this flag is set it will result in behavior equivalent to using both SDC_SAVE_TO_DATABASE and SDC_APPLY so that this path is persisted across reboots.
			/// Attempts to specify this flag without also specifying SDC_SAVE_TO_DATABASE or SDC_APPLY will result in an ERROR_INVALID_PARAMETER error code.
			/// </summary>
			SDC_PATH_PERSIST_IF_REQUIRED = (0x00000800),
			/// <summary>
			/// This flag is to be used only when adapter goes into D3 or driver sends internal Notification for Forced mode enumeration.
			/// Attempts to specify this flag with no other flag will result in an ERROR_INVALID_PARAMETER error code.
			/// When this flag is set OS will force Mode enumeration on all possible sources and given a resources clone path enumeration is done based on modes enumerated.
			/// When this flag is not set OS will determine if mode enumeration is required based on resource pressure.
			/// This flag should be used when there is need to force modes(for special target specific modes).
			/// </summary>
			SDC_FORCE_MODE_ENUMERATION = (0x00001000),
			/// <summary>
			/// When this flag is set it allows OS to User Supplied PathInfoArray ordering for plugin/plugout/Clone only and for no other change.
			/// On plug out OS will remove preferred paths as with no other paths but it will retain the preferred paths based on sources supplied by caller (even if they are not preferred),
			/// thus caller will be able to control what source is scanned out when a certain target is plug-out but special resource pressure conditions apply on other adapter.
			/// </summary>
			SDC_ALLOW_PATH_ORDER_CHANGES = (0x00002000),
		}

		#endregion

		#region DisplayDevice Methods

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EnumDisplayDevices(
			[MarshalAs(UnmanagedType.LPTStr)] string lpDevice,
			uint iDevNum,
			ref DISPLAY_DEVICE lpDisplayDevice,
			uint dwFlags);

		[DllImport("user32.dll", CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EnumDisplaySettings(
			string lpszDeviceName,
			[MarshalAs(UnmanagedType.U4)]
			int iModeNum,
			ref DEVMODE lpDevMode);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EnumDisplaySettingsEx(
			string lpszDeviceName,
			int iModeNum,
			ref DEVMODE lpDevMode,
			uint dwFlags);

		[DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsEx")]
		static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, CDS dwFlags, IntPtr lParam);
		[DllImport("user32.dll")]
		private static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, CDS dwFlags, IntPtr lParam);
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);
		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);
		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromWindow(IntPtr hwnd, MONITOR dwFlags);

		[Flags]
		internal enum DisplayDeviceStateFlags : int
		{
			/// <summary>
			/// The device is part of the desktop.
			/// </summary>
			AttachedToDesktop = 0x1,
			MultiDriver = 0x2,
			/// <summary>
			/// The device is the primary device of the desktop.
			/// </summary>
			PrimaryDevice = 0x4,
			/// <summary>
			/// Represents a pseudo device used to mirror application drawing for remoting or other purposes.
			/// </summary>
			MirroringDriver = 0x8,
			/// <summary>
			/// The device is VGA compatible.
			/// </summary>
			VGACompatible = 0x16,
			/// <summary>
			/// The device is removable; it cannot be the primary display.
			/// </summary>
			Removable = 0x20,
			/// <summary>
			/// The device has more display modes than its output devices support.
			/// </summary>
			ModesPruned = 0x8000000,
			Remote = 0x4000000,
			/// <summary>
			/// The device is disconnected.
			/// </summary>
			Disconnect = 0x2000000,
		}

		[Flags]
		private enum CDS : int
		{
			UPDATEREGISTRY = 0x00000001,
			TEST = 0x00000002,
			FULLSCREEN = 0x00000004,
			GLOBAL = 0x00000008,
			SET_PRIMARY = 0x00000010,
			VIDEOPARAMETERS = 0x00000020,
			ENABLE_UNSAFE_MODES = 0x00000100,
			DISABLE_UNSAFE_MODES = 0x00000200,
			RESET = 0x40000000,
			NORESET = 0x10000000,
		}

		private enum DISP_CHANGE : int
		{
			SUCCESSFUL = 0,
			RESTART = 1,
			FAILED = -1,
			BADMODE = -2,
			NOTUPDATED = -3,
			BADFLAGS = -4,
			BADPARAM = -5,
			BADDUALVIEW = -6
		}

		[Flags]
		internal enum DM : int
		{
			POSITION = 0x0020,
			DISPLAYORIENTATION = 0x00000080,
			BITSPERPEL = 0x00040000,
			PELSWIDTH = 0x00080000,
			PELSHEIGHT = 0x00100000,
			DISPLAYFREQUENCY = 0x00400000,
		}

		private enum MONITOR : uint
		{
			DEFAULTTONULL = 0x00000000,
			DEFAULTTOPRIMARY = 0x00000001,
			DEFAULTTONEAREST = 0x00000002,
		}

		[Flags]
		private enum MONITORINFOF : uint
		{
			PRIMARY = 0x00000001,
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MONITORINFOEX
		{
			public uint cbSize;
			public RECT rcMonitor;
			public RECT rcWork;
			public MONITORINFOF dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
			public string szDevice;
		}

		private delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

		/// <summary>
		/// Name of an available touch screen display.
		/// </summary>
		public const string TigerTouchII = "Tiger Touch II";

		/// <summary>
		/// Name of an available touch screen display.
		/// </summary>
		public const string SapphireTouch2014 = "Sapphire Touch 2014";

		/// <summary>
		/// Use current settings as found in the registry
		/// </summary>
		private const int ENUM_CURRENT_SETTINGS = -1;

		/// <summary>
		/// Use current settings as found in the registry, even if in temp mode
		/// </summary>
		private const int ENUM_REGISTRY_SETTINGS = -2;

		private const int EDS_RAWMODE = 0x00000002;

		private const int EDS_ROTATEDMODE = 0x00000004;

		/// <summary>
		/// Number of chars in the device name
		/// </summary>
		private const int CCHDEVICENAME = 32;
		/// <summary>
		/// From ERROR_INSUFFICIENT_BUFFER in microsoft winerror.h
		/// This comment is not kidding: http://msdn.microsoft.com/en-us/library/windows/desktop/ms681382%28v=vs.85%29.aspx
		/// </summary>
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		/// <summary>
		/// As listed in MSDN
		/// </summary>
		private const uint DISPLAYCONFIG_PATH_MODE_IDX_INVALID = 0xffffffff;

		public static Rotation? ToRotation(bool? rotated)
		{
			if (rotated == null)
				return null;

			// true maps to D180 (landscape flipped), not to a portrait value. ToBoolean reports
			// every value other than D0 as rotated, so D90 read back through Rotated and written
			// again becomes D180.
			return rotated.Value ? Rotation.D180 : Rotation.D0;
		}

		public static bool? ToBoolean(this Rotation? rotation)
		{
			if (rotation == null)
				return null;

			return rotation != Rotation.D0;
		}

		/// <summary>
		/// Struct Callback for the DISPLAY_DEVICE index used by EnumDisplayDevices.
		/// Designed to be used with the IEnumerable<> methods.
		/// </summary>
		private static IEnumerable<DisplayDevice> GetDisplayDevices(DisplayDeviceStateFlags flags)
		{
			var displayDevice = new DISPLAY_DEVICE();
			// cb must hold the struct size before the first EnumDisplayDevices call.
			displayDevice.cb = Marshal.SizeOf(displayDevice);
			uint id = 0;

			// Enum devices
			while (EnumDisplayDevices(null, id, ref displayDevice, 0) != false)
			{
				// Filter devices with the filter passed on to this method
				var stateFlags = displayDevice.StateFlags;
				// Mirroring drivers are always dropped. Every bit in flags must be set on the
				// device, so a flags value of 0 lets every non-mirroring device through.
				if ((stateFlags & DisplayDeviceStateFlags.MirroringDriver) == 0 && (stateFlags & flags) == flags)
				{
					// id is the raw EnumDisplayDevices index and still counts devices skipped by
					// the filter, so Index can have gaps. It matches the index that
					// GetDisplayDevice(uint) expects.
					yield return new DisplayDevice(id, displayDevice);
				}

				++id;
				// cb is set again before the next call, so the size the API reads is always the
				// struct size, whatever the previous call left in the struct.
				displayDevice.cb = Marshal.SizeOf(displayDevice);
			}
		}

		/// <summary>
		/// Get all display devices on the system
		/// </summary>
		public static IEnumerable<DisplayDevice> GetDisplayDevices()
		{
			return GetDisplayDevices(0);
		}

		/// <summary>
		/// Get list of all available display devices.  Nonallocated options can be excluded by pass true
		/// to the onlyActive parameter
		/// </summary>
		/// <param name="onlyActive">Set if it must be allocated to the desktop in some way.  Otherwise, disabled monitors are displayed</param>
		/// <returns>A list of all the devices attached to the system.</returns>
		public static List<DisplayDevice> GetDisplayDevices(bool onlyActive)
		{
			return GetDisplayDevices(onlyActive ? DisplayDeviceStateFlags.AttachedToDesktop : 0).ToList();
		}

		/// <summary>
		/// Returns an ordered enumeration of screen devices.
		/// </summary>
		private static IOrderedEnumerable<DisplayDevice> GetOrderedDisplayDevices(DisplayDeviceStateFlags flags, IComparer<DisplayDevice> comparer)
		{
			return GetDisplayDevices(flags).OrderBy(d => d, comparer);
		}

		/// <summary>
		/// Returns an enumeration of screen devices, ordered by name.
		/// </summary>
		/// <param name="comparer">Comparer to use when ordering the returned array.</param>
		public static IOrderedEnumerable<DisplayDevice> GetOrderedDisplayDevices(IComparer<DisplayDevice> comparer)
		{
			return GetOrderedDisplayDevices(0, comparer);
		}

		/// <summary>
		/// Returns an array of screen devices, ordered by name, with Weltezo monitors always first.
		/// </summary>
		/// <param name="onlyActive">Set if it must be allocated to the desktop in some way.  Otherwise, disabled monitors are displayed</param>
		public static IOrderedEnumerable<DisplayDevice> GetOrderedDisplayDevices(bool onlyActive = false)
		{
			return GetOrderedDisplayDevices(onlyActive ? DisplayDeviceStateFlags.AttachedToDesktop : 0,
				new MonitorDevice.PrefixComparer());
		}

		/// <summary>
		/// Returns the device with the specified name from GetDisplayDevices
		/// </summary>
		public static DisplayDevice GetDisplayDevice(string name)
		{
			return GetDisplayDevices().FirstOrDefault(device => device.Name == name);
		}

		/// <summary>
		/// Returns the device with the specified index from GetDisplayDevices
		/// </summary>
		public static DisplayDevice GetDisplayDevice(uint index)
		{
			var displayDevice = new DISPLAY_DEVICE();
			displayDevice.cb = Marshal.SizeOf(displayDevice);
			if (EnumDisplayDevices(null, index, ref displayDevice, 0))
				return new DisplayDevice(index, displayDevice);
			return null;
		}

		/// <summary>
		/// Convenience method to get the primary display device
		/// </summary>
		public static DisplayDevice GetPrimaryDisplayDevice()
		{
			// Both AttachedToDesktop and PrimaryDevice must be set. Returns null when no device
			// has both.
			return GetDisplayDevices(DisplayDeviceStateFlags.AttachedToDesktop | DisplayDeviceStateFlags.PrimaryDevice).FirstOrDefault();
		}

		/// <summary>
		/// Gets the display device associated with the monitor.
		/// </summary>
		/// <param name="monitor">Monitor on the desktop</param>
		/// <returns>Display device with the name of the monitor, or null</returns>
		public static DisplayDevice GetDisplayDevice(this DisplayMonitor monitor)
		{
			return GetDisplayDevice(monitor.Name);
		}

		/// <summary>
		/// Returns true if the device is active
		/// </summary>
		/// <remarks>
		/// Only devices attached and active to the desktop can be used.  We cannot really say if the device
		/// is broken - a device can be attached to the desktop and still be turned off.
		/// </remarks>
		/// <param name="device">Device to check on.</param>
		public static bool IsDeviceActive(this DisplayDevice device)
		{
			if (device == null || !device.Active)
				return false;

			var settings = GetCurrentDisplaySettings(device, false);

			// A device counts as active only when it is attached to the desktop and its current
			// mode has a complete, non-empty rectangle.
			return settings != null
				&& settings.Bounds != null
				&& !settings.Bounds.Value.IsEmpty;
		}

		/// <summary>
		/// Gets a monitor device from display device information.
		/// </summary>
		public static MonitorDevice GetMonitorDevice(this IDisplay deviceInfo, uint index = 0)
		{
			var monitorInfo = new DISPLAY_DEVICE();
			monitorInfo.cb = Marshal.SizeOf(monitorInfo);
			// deviceInfo.Name is passed as the parent device, so index selects among the monitors
			// attached to that adapter, with 0 being the first. Returns null when there is no
			// monitor at that index.
			if (EnumDisplayDevices(deviceInfo.Name, index, ref monitorInfo, 0))
				return new MonitorDevice(monitorInfo);
			return null;
		}

		#endregion

		#region DisplaySettings Methods

		/// <summary>
		/// Get every device supported mode
		/// </summary>
		/// <param name="device">Device to enumerate</param>
		/// <returns>List of every device mode</returns>
		public static List<DisplaySettings> GetDisplaySettings(this DisplayDevice device)
		{
			// Modes that differ only in fields not carried by DisplaySettings collapse to one
			// entry. The order of the returned list is not guaranteed.
			var results = new Dictionary<DisplaySettings, bool>();

			var devMode = new DEVMODE();
			devMode.dmSize = (short)Marshal.SizeOf(devMode);
			for (int modeIndex = 0; EnumDisplaySettingsEx(device.Name, modeIndex, ref devMode, 0); modeIndex++)
			{
				results[new DisplaySettings(devMode)] = true;
				// dmSize is set again before each call, so the size the API reads stays the struct
				// size.
				devMode.dmSize = (short)Marshal.SizeOf(devMode);
			}

			return results.Keys.ToList();
		}

		/// <summary>
		/// Get the current device mode
		/// </summary>
		/// <param name="device">Device to enumerate</param>
		/// <param name="fromRegistry">If false, will include temporary changes, otherwise from registry</param>
		/// <returns>The current device configuration</returns>
		public static DisplaySettings GetCurrentDisplaySettings(this DisplayDevice device, bool fromRegistry)
		{
			var devMode = new DEVMODE();
			devMode.dmSize = (short)Marshal.SizeOf(devMode);
			if (EnumDisplaySettings(device.Name, fromRegistry ? ENUM_REGISTRY_SETTINGS : ENUM_CURRENT_SETTINGS, ref devMode))
				return new DisplaySettings(devMode);
			return null;
		}

		public static bool IsDisplaySettingAllowed(this DisplayDevice device, DisplaySettings settings)
		{
			var devMode = settings.GetDevMode();
			// CDS.TEST only asks whether the mode would be accepted. Nothing is applied.
			return ChangeDisplaySettingsEx(device.Name, ref devMode, IntPtr.Zero, CDS.UPDATEREGISTRY | CDS.TEST | CDS.GLOBAL, IntPtr.Zero) == DISP_CHANGE.SUCCESSFUL;
		}

		/// <summary>
		/// Set the display settings for the device
		/// </summary>
		/// <param name="device">Device to set settings for</param>
		/// <param name="settings">Settings to apply.  If null, the default resolution will be used</param>
		/// <param name="setPrimary">Set to true to make the selected device primary</param>
		public static bool SetDisplaySettings(this DisplayDevice device, DisplaySettings settings, bool setPrimary)
		{
			return SetDisplaySettings(device, settings, setPrimary, false);
		}

		/// <summary>
		/// Set the display settings for the device
		/// </summary>
		/// <param name="device">Device to set settings for</param>
		/// <param name="settings">Settings to apply. If null, the default resolution will be used</param>
		/// <param name="setPrimary">Set to true to make the selected device primary</param>
		/// <param name="delayApply">Set to true to delay applying the settings until ApplyPendingChanges is called.</param>
		public static bool SetDisplaySettings(this DisplayDevice device, DisplaySettings settings, bool setPrimary, bool delayApply)
		{
			// UPDATEREGISTRY together with GLOBAL stores the mode for all users. NORESET stages
			// the change until ApplyPendingChanges.
			var cdsFlags = CDS.UPDATEREGISTRY | CDS.GLOBAL;

			if (setPrimary)
				cdsFlags |= CDS.SET_PRIMARY;

			if (delayApply)
				cdsFlags |= CDS.NORESET;

			return SetDisplaySettings(device, settings, cdsFlags);
		}

		/// <summary>
		/// Set the display settings for the device
		/// </summary>
		/// <param name="device">Device to set settings for</param>
		/// <param name="settings">Settings to apply.  If null, the default resolution will be used</param>
		/// <param name="flags">Flags passed on to ChangeDisplaySettingsEx</param>
		private static bool SetDisplaySettings(DisplayDevice device, DisplaySettings settings, CDS flags)
		{
			if (settings == null)
				return ChangeDisplaySettingsEx(device.Name, IntPtr.Zero, IntPtr.Zero, flags, IntPtr.Zero) == DISP_CHANGE.SUCCESSFUL;
			var dm = settings.GetDevMode();
			return ChangeDisplaySettingsEx(device.Name, ref dm, IntPtr.Zero, flags, IntPtr.Zero) == DISP_CHANGE.SUCCESSFUL;
		}

		/// <summary>
		/// Applies pending changes to the screen settings.
		/// </summary>
		/// <returns>True if successful, otherwise false</returns>
		public static bool ApplyPendingChanges()
		{
			// A null device and a null DEVMODE together with RESET apply every change staged with
			// NORESET at once.
			return ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, CDS.RESET, IntPtr.Zero) == DISP_CHANGE.SUCCESSFUL;
		}

		/// <summary>
		/// Set this device as the primary
		/// </summary>
		/// <returns>True, if the device is now primary</returns>
		public static bool SetPrimaryScreen(this DisplayDevice device)
		{
			// The current mode is re-applied unchanged, with SET_PRIMARY added.
			return SetDisplaySettings(device, GetCurrentDisplaySettings(device, false), true);
		}

		/// <summary>
		/// Detaches the device from the desktop.
		/// </summary>
		public static bool DetachScreen(this DisplayDevice device)
		{
			return SetDisplaySettings(device, DisplaySettings.DetachScreen, false);
		}

		#endregion

		#region Helpers for getting predefined settings for devices and multiple screens

		/// <summary>
		/// Gets the array of predefined screen configurations for a given console type
		/// </summary>
		public static IEnumerable<DisplaySettings> GetDisplaySettingsForConsole(int consoleType, string consoleSubType)
		{
			switch (consoleType)
			{
				case 2:
					return DisplaySettings.TouchScreen1280Rotated.ToEnumerable();

				case 3:
					return (consoleSubType == TigerTouchII
						? DisplaySettings.TouchScreen1366Rotated
						: DisplaySettings.TouchScreen1280Rotated).ToEnumerable();

				case 5:
					return consoleSubType == SapphireTouch2014
						? Enumerable.Repeat(DisplaySettings.TouchScreen1366, 2)
						: Enumerable.Repeat(DisplaySettings.TouchScreen1366Rotated, 2);

				case 6:
					return DisplaySettings.TouchScreen800.ToEnumerable();

				case 9:
					return DisplaySettings.TouchScreen1280.ToEnumerable();

				case 11:
					return DisplaySettings.TouchScreen1366Rotated.ToEnumerable()
						.Append(DisplaySettings.TouchScreen800);

				case 14:
				case 15:
					// Console 14 gets three 1920x1080 screens and console 15 gets two. Both are
					// followed by one portrait 1280 screen and three 800x480 screens, in that
					// order.
					var hdScreens = Enumerable.Repeat(DisplaySettings.TouchScreen1920, consoleType == 14 ? 3 : 2);
					var tsScreens = Enumerable.Repeat(DisplaySettings.TouchScreen800, 3);
					return hdScreens.Append(DisplaySettings.TouchScreen1280Portrait).Concat(tsScreens);

				default:
					// Unknown console types yield no settings here.
					return Enumerable.Empty<DisplaySettings>();
			}
		}

		public static bool SetMultipleDisplaySettings(int consoleType, string consoleSubType)
		{
			return SetMultipleDisplaySettings(consoleType, consoleSubType, DisplaySettings.DefaultExternalScreen);
		}

		public static bool SetMultipleDisplaySettings(int consoleType, string consoleSubType, DisplaySettings externalDisplay)
		{
			switch (consoleType)
			{
				case 2:
				case 3:
				case 9:
				case 11:
					{
						// Only console 9 keeps the unordered device enumeration. The success
						// threshold is 2 applied screens for console 11 and 1 for consoles 2, 3
						// and 9.
						return SetMultipleDisplaySettings(GetDisplaySettingsForConsole(consoleType, consoleSubType).Append(externalDisplay), orderMonitors: consoleType != 9) >= (consoleType == 11 ? 2 : 1);
					}

				case 5:
					{
						// The copy is taken before the position is written, so it keeps the
						// original position (unset for DefaultExternalScreen) and is auto-placed
						// after the console screens.
						var altExternalDisplay = new DisplaySettings(externalDisplay);
						// This writes into the caller's externalDisplay instance. With 1024x768
						// this gives X=-1024, Y=0, left of the origin. If Width is null, X becomes
						// null and the screen is auto-placed instead.
						externalDisplay.X = -externalDisplay.Width;
						externalDisplay.Y = 0;
						return SetMultipleDisplaySettings(GetDisplaySettingsForConsole(consoleType, consoleSubType).Append(externalDisplay).Append(altExternalDisplay), orderMonitors: false) >= 2;
					}

				case 6:
					{
						List<DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY> outputTypes;
						if (ChangeMonitorOutputs(out outputTypes) > 0)
							return false;

						// If any chosen output is HD15, the external slot gets DetachScreen, which
						// detaches that device instead of configuring it.
						return SetMultipleDisplaySettings(
							GetDisplaySettingsForConsole(consoleType, consoleSubType).Append(
								outputTypes.Contains(DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.HD15)
									? DisplaySettings.DetachScreen
									: externalDisplay),
							orderMonitors: false) >= 1;
					}

				case 14:
				case 15:
					{
						// Predefine the left screen, also the right screen will have an offset since through
						// the devices the display is extended and not cloned
						var external1 = new DisplaySettings(externalDisplay);
						externalDisplay.X = -externalDisplay.Width;
						externalDisplay.Y = 0;

						// Console 14 supplies 3+1+3 console screens plus 2 externals (9 settings)
						// and needs at least 7 applied. Console 15 supplies 2+1+3 plus 2 (8
						// settings) and needs at least 6.
						return SetMultipleDisplaySettings(
							GetDisplaySettingsForConsole(consoleType, consoleSubType).Append(externalDisplay).Append(external1), orderMonitors: true) >= (consoleType == 14 ? 7 : 6);
					}

				default:
					// Unknown console types do not use GetDisplaySettingsForConsole. They apply
					// two copies of externalDisplay and need only one success.
					return SetMultipleDisplaySettings(Enumerable.Repeat(externalDisplay, 2), orderMonitors: false) >= 1;
			}
		}

		/// <summary>
		/// Sets the video mode for multiple displays.
		/// </summary>
		/// <param name="settingsList">List of display settings to apply on the respective monitors</param>
		/// <param name="orderMonitors">Orders the monitors by name (as in GetOrderedDisplayDevices())</param>
		/// <returns>Returns if the display settings could be applied or not</returns>
		public static int SetMultipleDisplaySettings(IEnumerable<DisplaySettings> settingsList, bool orderMonitors = false)
		{
			// Settings are handed out one per device, in device order. Devices beyond the end of
			// the list get null and are skipped. Settings beyond the number of devices are never
			// used.
			var enumerator = settingsList.GetEnumerator();
			return SetMultipleDisplaySettings(
				devices => enumerator.MoveNext()
					? new DisplaySettings(enumerator.Current)
					: null,
				orderMonitors
					? GetOrderedDisplayDevices(false)
					: GetDisplayDevices());
		}

		/// <summary>
		/// Sets the video mode for multiple displays.
		/// </summary>
		/// <param name="settingsList">List of display settings to apply on the respective monitors</param>
		/// <returns>Returns if the display settings could be applied or not</returns>
		public static int SetMultipleDisplaySettings(params DisplaySettings[] settingsList)
		{
			return SetMultipleDisplaySettings(settingsList.AsEnumerable(), orderMonitors: false);
		}

		/// <summary>
		/// Sets the video modes for multiple displays.
		/// </summary>
		/// <param name="settingsFunc">Function to get the display settings for each monitor, null when no more</param>
		/// <param name="devices">Enumeration of devices in sequential order</param>
		private static int SetMultipleDisplaySettings(Func<DisplayDevice, DisplaySettings> settingsFunc, IEnumerable<DisplayDevice> devices)
		{
			// Set desktop to extended mode so each device can get its own settings
			SetCloneMode(false);

			var current = 0;

			// previous starts as an empty rectangle at the origin, and Rectangle.Union still
			// includes that origin. The first auto-placed screen therefore lands at (0,0), even
			// after a screen with a negative X.
			var previous = new Rectangle(0, 0, 0, 0);
			var result = 0;

			foreach (var device in devices)
			{
				var settings = settingsFunc(device);
				if (settings == null)
					continue;

				++current;

				// Position counts as unset unless both X and Y are set, so a lone X is overwritten
				// as well. An unset position places the screen at the right edge of everything
				// placed so far, aligned to its top.
				if (settings.Position == null)
				{
					// Worked example for console 5 with two 1366x768 screens and a 1024x768
					// external. Screen 1 goes to (0,0) and previous becomes (0,0,1366,768). Screen
					// 2 goes to (1366,0) and previous spans 0..2732. The external at (-1024,0)
					// extends previous leftwards to -1024..2732. The alternate external is then
					// placed at X=2732.
					settings.X = previous.Right;
					settings.Y = previous.Top;
				}

				// If not successful, the display wont scan out for that device
				if (SetDisplaySettings(device, settings, current == 1, true))
				{
					// previous grows only for devices whose change succeeded, so a failed device
					// leaves no gap in the layout.
					if (settings.Bounds != null)
						previous = Rectangle.Union(previous, settings.Bounds.Value);
					++result;
				}
			}

			if (result > 0)
			{
				// If the staged changes cannot be applied, the count drops to 0, even though
				// individual devices were accepted.
				if (!ApplyPendingChanges())
					// The pending changes could not be applied
					result = 0;
			}

			return result;
		}

		/// <summary>
		/// Reorders the given displays in the order given by the enumeration.
		/// </summary>
		public static int ReorderDisplays(IEnumerable<DisplayDevice> devices)
		{
			return SetMultipleDisplaySettings(device =>
			{
				// Clearing the position keeps the current resolution and lets the placement loop
				// line the devices up left to right in the given order. The first device becomes
				// primary. Devices without current settings are skipped.
				var settings = GetCurrentDisplaySettings(device, false);
				if (settings != null)
					settings.Position = null;
				return settings;
			}, devices);
		}

		/// <summary>
		/// Reorders the displays using GetOrderedDisplayDevices.
		/// </summary>
		public static int ReorderDisplays()
		{
			return ReorderDisplays(GetOrderedDisplayDevices());
		}

		#endregion

		#region Display Monitor Methods

		public static IEnumerable<DisplayMonitor> GetDisplayMonitors()
		{
			var callback = new DisplayMonitor.EnumDisplayMonitorsCallback();
			EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback.Callback, IntPtr.Zero);
			return callback.Monitors;
		}

		public static IOrderedEnumerable<DisplayMonitor> GetOrderedDisplayMonitors(IComparer<DisplayMonitor> comparer)
		{
			return GetDisplayMonitors().OrderBy(m => m, comparer);
		}

		public static IOrderedEnumerable<DisplayMonitor> GetOrderedDisplayMonitors()
		{
			return GetOrderedDisplayMonitors(new MonitorDevice.PrefixComparer());
		}

		public static DisplayMonitor GetDisplayMonitor(string deviceName)
		{
			return GetDisplayMonitors().FirstOrDefault(m => m.Name == deviceName);
		}

		public static DisplayMonitor GetDisplayMonitor(this DisplayDevice device)
		{
			return GetDisplayMonitor(device.Name);
		}

		public static DisplayMonitor GetDisplayMonitorFromWindow(IntPtr windowHandle, bool returnNearest = true)
		{
			// With DEFAULTTONULL, a window that is on no monitor yields a zero handle, which is
			// returned as null.
			var monitor = MonitorFromWindow(windowHandle, returnNearest ? MONITOR.DEFAULTTONEAREST : MONITOR.DEFAULTTONULL);

			return monitor == IntPtr.Zero
				? null
				: new DisplayMonitor(monitor);
		}

		public static DisplayMonitor GetPrimaryDisplayMonitor()
		{
			// "A window that overlaps multiple display monitors has an affinity for the monitor that
			// has the largest area of intersection with the window. A window that does not intersect
			// any display monitor has an affinity for the monitor that is nearest to the window."
			return new DisplayMonitor(MonitorFromWindow(IntPtr.Zero, MONITOR.DEFAULTTOPRIMARY));
		}

		#endregion

		#region DISPLAYCONFIG functions

		public static bool IsCloneMode()
		{
			SDC flags;
			if (!QueryDisplayConfig(out flags))
				return false;
			// A failed query also reports false, the same as extended mode.
			return (flags & SDC.SDC_TOPOLOGY_CLONE) > 0;
		}

		public static bool SetCloneMode(bool clone)
		{
			// Exactly one topology flag is allowed, and it requires SDC_APPLY. No paths or modes
			// are passed, so Windows picks the topology.
			var flags = SDC.SDC_APPLY // Perform a change
				| (clone ? SDC.SDC_TOPOLOGY_CLONE : SDC.SDC_TOPOLOGY_EXTEND);

			return SetDisplayConfig(null, null, flags) == 0;
		}

		public static int ChangeMonitorOutputs()
		{
			List<DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY> outputTypes;
			return ChangeMonitorOutputs(out outputTypes);
		}

		private static int ChangeMonitorOutputs(out List<DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY> outputTypes)
		{
			outputTypes = null;

			// Get all Display Config info (all paths and all modes (=output types and settings))
			DISPLAYCONFIG_PATH_INFO[] displayPaths;
			DISPLAYCONFIG_MODE_INFO[] displayModes;
			SDC topologyId;
			int result;
			if ((result = QueryDisplayConfig(QDC.ALL_PATHS, out displayPaths, out displayModes, out topologyId)) != 0)
				return result;

			// Get all unique sources
			var uniqueSources = displayPaths.Select(p => p.sourceInfo).Distinct().ToList();

			// Out of all available paths pick those that are the "best" for each source (ordered by output technology, descending)
			// This is used for when multiple paths use the same source, so we know which mode(=resolution) to use
			var bestTargetPaths = displayPaths.Where(p => p.targetInfo.targetAvailable).OrderByDescending(p => p.targetInfo.outputTechnology).ToList();

			var modChangeMade = false;
			var newPaths = new List<DISPLAYCONFIG_PATH_INFO>();

			// Optimized for VGA, other display types probably wont work this way
			outputTypes = new List<DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY>(uniqueSources.Count);
			foreach (var source in uniqueSources)
			{
				DISPLAYCONFIG_PATH_INFO pathInfo;
				if (!bestTargetPaths.FirstOrDefault(p => p.sourceInfo.Equals(source), out pathInfo))
					continue;

				// Every remaining path to the chosen target is removed, so a target is handed to
				// at most one source. A later source whose only available targets were taken is
				// skipped by the continue above.
				bestTargetPaths.RemoveAll(p => p.targetInfo.Equals(pathInfo.targetInfo));
				// The comparison is exact, so a path with any flags other than ACTIVE alone is
				// rewritten too. Only a rewrite sets modChangeMade.
				if (pathInfo.flags != DISPLAYCONFIG_PATH.ACTIVE)
				{
					pathInfo.flags = DISPLAYCONFIG_PATH.ACTIVE;
					pathInfo.sourceInfo.statusFlags = DISPLAYCONFIG_SOURCE.IN_USE;
					pathInfo.targetInfo.statusFlags = DISPLAYCONFIG_TARGET.IN_USE;
					// Both mode indexes are set to DISPLAYCONFIG_PATH_MODE_IDX_INVALID, so
					// SetDisplayConfig does not look up these paths in displayModes and chooses
					// the modes itself.
					pathInfo.sourceInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
					pathInfo.targetInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
					modChangeMade = true;
				}

				// outputTypes is filled in the same order as newPaths, with one entry per source
				// that found a target.
				outputTypes.Add(pathInfo.targetInfo.outputTechnology);
				newPaths.Add(pathInfo);
			}

			// Returns -1 when every chosen path was already active, 0 on success, and a Win32
			// error code otherwise. The console-6 caller stops only on values above 0, so "nothing
			// to change" still goes on to apply the screen settings.
			if (!modChangeMade)
				return -1;

			// Re-apply the new targets
			displayPaths = newPaths.ToArray();
			// The first attempt passes the queried mode array with SDC_USE_SUPPLIED_DISPLAY_CONFIG
			// and also stores the result in the persistence database.
			result = SetDisplayConfig(
				displayPaths,
				displayModes,
				SDC.SDC_APPLY | SDC.SDC_USE_SUPPLIED_DISPLAY_CONFIG | SDC.SDC_SAVE_TO_DATABASE);

			// If it fails, clear the mode info and just re-apply the same display paths (normal configuration change may fail this way)
			if (result != 0)
			{
				// The fallback sends no mode array, so every path's mode index must be invalid.
				// Otherwise the indexes would point into an array that is not there.
				for (int i = 0; i < displayPaths.Length; i++)
				{
					displayPaths[i].sourceInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
					displayPaths[i].targetInfo.modeInfoIdx = DISPLAYCONFIG_PATH_MODE_IDX_INVALID;
				}
				// SDC_TOPOLOGY_SUPPLIED may be combined only with SDC_APPLY and
				// SDC_ALLOW_PATH_ORDER_CHANGES. Nothing from this attempt is saved to the
				// database.
				result = SetDisplayConfig(displayPaths, null, SDC.SDC_APPLY | SDC.SDC_TOPOLOGY_SUPPLIED | SDC.SDC_ALLOW_PATH_ORDER_CHANGES);
			}

			return result;
		}

		/// <summary>
		/// Diagnostic function to dump information on the current display configuration.
		/// </summary>
		public static string DumpWddmPathAndModeInfo(bool current = false)
		{
			DISPLAYCONFIG_PATH_INFO[] paths;
			DISPLAYCONFIG_MODE_INFO[] modes;
			SDC topologyId;
			var result = QueryDisplayConfig(current ? QDC.DATABASE_CURRENT : QDC.ALL_PATHS, out paths, out modes, out topologyId);
			if (result != 0)
				return string.Format("QueryDisplayConfig returned {0}", result);

			// In case we query all the paths, get the topology separately
			if (!current)
				QueryDisplayConfig(out topologyId);

			return string.Format("Topology: {0}\r\nPaths:\r\n{1}\r\n\r\nModes:\r\n{2}",
				topologyId, string.Join("\r\n\r\n", paths), string.Join("\r\n\r\n", modes));
		}

		/// <summary>
		/// Queries the display configuration and gets the current topology id.
		/// </summary>
		/// <param name="currentTopologyId">Current dispaly configuration topology id</param>
		/// <returns>True if successful, otherwise false</returns>
		private static bool QueryDisplayConfig(out SDC currentTopologyId)
		{
			DISPLAYCONFIG_PATH_INFO[] paths;
			DISPLAYCONFIG_MODE_INFO[] modes;
			return QueryDisplayConfig(QDC.DATABASE_CURRENT, out paths, out modes, out currentTopologyId) == 0;
		}

		/// <summary>
		/// Performs a QueryDisplayConfig p/invoke, handling output buffer allocation and errors.
		/// </summary>
		/// <remarks>
		/// This function does not return a "bool" like the MSDN documented example as that is misleading.
		/// It is easier to handle and more consistent to return an error code like the rest. An actual boolean genuinely wont make sense.
		/// http://msdn.microsoft.com/en-us/library/windows/desktop/ms647979%28v=vs.85%29.aspx
		/// </remarks>
		/// <param name="flags">Type of paths we want to get (or all).</param>
		/// <param name="paths">Display paths retrieved.</param>
		/// <param name="modes">Modes for the selected display paths retrieved.</param>
		/// <param name="currentTopologyId">Can be used when flags = QDC_DATABASE_CURRENT to get the current topology id.</param>
		/// <returns>Error code as described here: http://msdn.microsoft.com/en-us/library/windows/desktop/ms647979%28v=vs.85%29.aspx</returns>
		private static int QueryDisplayConfig(QDC flags, out DISPLAYCONFIG_PATH_INFO[] paths, out DISPLAYCONFIG_MODE_INFO[] modes, out SDC currentTopologyId)
		{
			currentTopologyId = 0;
			uint pathsCount, modeInfosCount;
			int status;

			// Loop around so we can get the code to work even if the driver changes number of display devices underneath us
			do
			{
				// Get buffer sizes
				if ((status = GetDisplayConfigBufferSizes(flags, out pathsCount, out modeInfosCount)) != 0)
				{
					// On failure the arrays are empty rather than null, so callers can still
					// enumerate them.
					paths = new DISPLAYCONFIG_PATH_INFO[0];
					modes = new DISPLAYCONFIG_MODE_INFO[0];
					return status;
				}

				// Set output parameter buffers
				paths = new DISPLAYCONFIG_PATH_INFO[pathsCount];
				modes = new DISPLAYCONFIG_MODE_INFO[modeInfosCount];

				// Get information from the driver
				if (flags == QDC.DATABASE_CURRENT)
					status = QueryDisplayConfig(flags, ref pathsCount, paths, ref modeInfosCount, modes, out currentTopologyId);
				else
					status = QueryDisplayConfig(flags, ref pathsCount, paths, ref modeInfosCount, modes, IntPtr.Zero);
			} while (status == ERROR_INSUFFICIENT_BUFFER);

			return status;
		}

		/// <summary>
		/// Perfomrs a SetDisplayConfig p/invoke, casting the paths and modes structures back to arrays to have the arrays as they are.
		/// </summary>
		/// <returns>Error code as described here: http://msdn.microsoft.com/en-us/library/windows/desktop/ms647964%28v=vs.85%29.aspx</returns>
		private static int SetDisplayConfig(IEnumerable<DISPLAYCONFIG_PATH_INFO> paths, IEnumerable<DISPLAYCONFIG_MODE_INFO> modes, SDC flags)
		{
			// Cast to arrays if the types are right, otherwise will cause an internal Win32 error and a null arg exception
			var p = paths as DISPLAYCONFIG_PATH_INFO[];
			var m = modes as DISPLAYCONFIG_MODE_INFO[];
			if (p == null && paths != null)
				p = paths.ToArray();
			if (m == null && modes != null)
				m = modes.ToArray();

			// A null sequence is passed as a null array with a count of 0, which is what the
			// topology-only calls in SetCloneMode send.
			return SetDisplayConfig((uint)(p == null ? 0 : p.Length), p, (uint)(m == null ? 0 : m.Length), m, flags);
		}

		/// <summary>
		/// Gets the friendly name of the monitor connected to the given target, or an empty string.
		/// </summary>
		private static string GetMonitorFriendlyName(LUID adapterId, uint targetId)
		{
			var deviceName = new DISPLAYCONFIG_TARGET_DEVICE_NAME();
			// The header size must cover the whole DISPLAYCONFIG_TARGET_DEVICE_NAME. Any nonzero
			// result yields an empty name.
			deviceName.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_DEVICE_NAME));
			deviceName.header.adapterId = adapterId;
			deviceName.header.id = targetId;
			deviceName.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.GET_TARGET_NAME;
			return DisplayConfigGetDeviceInfo(ref deviceName) == 0
				? deviceName.monitorFriendlyDeviceName
				: string.Empty;
		}

		#region native implementation details

		/// <summary>
		/// // Use DISPLAYCONFIG_TARGET_DEVICE_NAME to get device info (accepted flags for Get is QDC_ONLY_ACTIVE_PATHS, QDC_ALL_PATHS)
		/// <remarks>http://msdn.microsoft.com/en-us/library/Windows/desktop/dd322557(v=vs.85).aspx</remarks>
		/// </summary>
		private struct DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS
		{
			public uint value;
		}

		/// <summary>
		/// All the different methods supported by DisplayConfigGetDeviceInfo.
		/// </summary>
		private enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
		{
			GET_SOURCE_NAME = 1,
			GET_TARGET_NAME = 2,
			GET_TARGET_PREFERRED_MODE = 3,
			GET_ADAPTER_NAME = 4,
			SET_TARGET_PERSISTENCE = 5,
			GET_TARGET_BASE_TYPE = 6,
			FORCE_UINT32 = 0xFFFFFFFF
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
		{
			public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
			public uint size;
			public LUID adapterId;
			public uint id;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
		{
			public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
			public DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS flags;
			public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
			public ushort edidManufactureId;
			public ushort edidProductCodeId;
			public uint connectorInstance;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string monitorFriendlyDeviceName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string monitorDevicePath;
		}

		[DllImportAttribute("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

		[DllImport("user32.dll", CharSet = CharSet.Ansi)]
		private static extern int SetDisplayConfig(
			uint numPathArrayElements,
			[In] DISPLAYCONFIG_PATH_INFO[] pathArray,
			uint numModeInfoArrayElements,
			[In] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
			SDC flags);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetDisplayConfigBufferSizes(
			QDC flags,
			out uint numPathArrayElements,
			out uint numModeInfoArrayElements);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int QueryDisplayConfig(
			QDC flags,
			ref uint numPathArrayElements,
			[Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
			ref uint numModeInfoArrayElements,
			[Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
			out SDC currentTopologyId);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int QueryDisplayConfig(
			QDC flags,
			ref uint numPathArrayElements,
			[Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
			ref uint numModeInfoArrayElements,
			[Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
			IntPtr currentTopologyId);

		/// <summary>
		/// As listed in MSDN
		/// </summary>
		private enum DISPLAYCONFIG_ROTATION : uint
		{
			ROTATE0 = 1,
			ROTATE90 = 2,
			ROTATE180 = 3,
			ROTATE270 = 4,
			FORCE_UINT32 = 0xFFFFFFFF
		}

		/// <summary>
		/// As listed in MSDN
		/// </summary>
		private enum DISPLAYCONFIG_SCALING : uint
		{
			IDENTITY = 1,
			CENTERED = 2,
			STRETCHED = 3,
			ASPECTRATIOCENTEREDMAX = 4,
			CUSTOM = 5,
			PREFERRED = 128,
			FORCE_UINT32 = 0xffffffff
		}

		/// <summary>
		/// As listed in MSDN
		/// </summary>
		private enum DISPLAYCONFIG_SCANLINE_ORDERING : uint
		{
			UNSPECIFIED = 0,
			PROGRESSIVE = 1,
			INTERLACED = 2,
			/// <summary>
			/// INTERLACED and INTERLACED_UPPERFIELDFIRST share the value 2, so a dump may show
			/// either name.
			/// </summary>
			INTERLACED_UPPERFIELDFIRST = 2,
			INTERLACED_LOWERFIELDFIRST = 3,
			FORCE_UINT32 = 0xFFFFFFFF
		}

		/// <summary>
		/// As listed in MSDN
		/// </summary>
		[Flags]
		private enum DISPLAYCONFIG_SOURCE : int
		{
			IN_USE = 0x00000001,
		}

		/// <summary>
		/// As listed in MSDN
		/// </summary>
		[Flags]
		private enum DISPLAYCONFIG_TARGET : uint
		{
			/// <summary>
			/// Device might or is connected to the machine via a physical cable (hardware).
			/// </summary>
			IN_USE = 0x00000001,
			/// <summary>
			/// (Software workaround, driver will ignore).
			/// Use only when HPD real detection is failing (HPD bit/pin).
			/// Setting this bit will ask driver to ignore the HPD real hardware detection bit.
			/// Force bit is evaluated for both connected and disconnect case.
			/// When force bit is set, the driver will completely ignore the HPD hardware detection bit.
			/// If used, this bit has to be set and clear from the set display configuration call.
			/// </summary>
			FORCIBLE = 0x00000002,
			/// <summary>
			/// Can be used to force a source target path to be used in the actual mode selection algorithm regardless of whether it is connected or not.
			/// Driver and multi path resource controller will consider this path as active and will try to find/allocate resources and program correct mode for this path.
			/// This is used to do mode programming when a device is not connected but it is active.
			/// This bit has to be set and clear from the set display config call.
			/// </summary>
			FORCED_AVAILABILITY_BOOT = 0x00000004,
			/// <summary>
			/// Can be used to inform the driver to exclude this path from the actual mode selection algorithm if is possible to do so. Driver and multi-path resource controller will not use this path.
			/// Other path and modes can proceed as if this path is not present.
			/// If resources are not available because this path was excluded, SetDisplayConfig will fail.
			/// This is used to do mode programming when a device is not connected but it is active.
			/// This bit has to be set and cleared from the set display config call.
			/// </summary>
			FORCED_AVAILABILITY_PATH = 0x00000008,
			/// <summary>
			/// Can be used to report this path as active even when this device or target is not connected.
			/// Driver and multi-path resource controller will consider this path as active and will try to find/allocate resources and program correct mode for this path.
			/// This is used to do mode programming when a device is not connected but it is active.
			/// This bit is reserved for OS to be used to set, target since OS modifies the monitor descriptor records (even when forceful) since it is called back for monitor descriptor record changes.
			/// </summary>
			FORCED_AVAILABILITY_SYSTEM = 0x00000010,
		}

		#endregion
		#endregion
	}
}
