/*
 * Provides the media engine's fixed factory settings and registers itself as the global Titan
 * settings on construction. The device id is kept per user in the registry, while the ACN GUID,
 * temp directory and WCF endpoint parts live only in the instance. LocalDeviceInformation
 * assembles these into a fresh device record on each read.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw;

namespace Weltezo.TitanMedia.Managers
{
	public class MediaFactorySettings : Titan.IFactorySettings
	{
		#region Constants

		public const int WELTEZO_ESTA_MANUFACTURER_ID = 0x4D56;

		#endregion

		#region Constructor

		public MediaFactorySettings()
		{
			// Constructing another instance replaces the globally registered settings.
			Titan.FactorySettings.Settings = this;
		}

		#endregion

		#region IFactorySettings

		private bool isTestOTron = false;
		private string deviceId = string.Empty;
		public string DeviceId
		{
			get
			{
                // Resolves in three steps: the cached value, then the current user's registry
                // entry, then a newly generated RDM UID from the manufacturer id. A generated id
                // is written back so later runs reuse it. Setting the id to null or empty makes
                // the next read repeat these steps.
                if (string.IsNullOrEmpty(deviceId))
                {
					deviceId = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Weltezo\\Titan", "DeviceId", null) as string;
					if (string.IsNullOrEmpty(deviceId))
					{
						deviceId = LXProtocols.Acn.Rdm.UId.NewUId(WELTEZO_ESTA_MANUFACTURER_ID, 13).ToString();
						Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Weltezo\\Titan", "DeviceId", deviceId);
                    }
                }
				return deviceId; 
			}
			set { deviceId = value; }
		}

		public string DeviceLegend
		{
			get { return ComputerName; }
			// Writes are ignored, and the legend always follows the machine name.
			set { }
		}

		public string ShowDataPath { get { throw new NotImplementedException(); } }
		public string FactoryFixtureLibraryPath
		{
			get
			{
				return System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
					"Weltezo\\Titan\\FixtureLibrary");

			}
		}
		public AcwDeskType DeskType { get { return AcwDeskType.TitanMediaEngine; } }
		public string HardwareIdentifier { get { return ConsoleTypeString; } }
		public string ConsoleTypeString { get { return "AI Media Server"; } }
		public bool IsProcessingNode { get { return true; } }
		public bool IsTestOTron
		{
			get { return isTestOTron; }

			set
			{
				isTestOTron = value;

			}
		}


		public Version BuildVersion
		{
			get
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		private string wcfUrlPrefix = "Synergy";
		public string WcfUrlPrefix
		{
			get { return wcfUrlPrefix; }
			set { wcfUrlPrefix = value; }
		}

		private string wcfPortString = ":50052";
		public string WcfPortString
		{
			get { return wcfPortString; }
			set { wcfPortString = value; }
		}

		/// <summary>
		/// A new GUID is made for each instance and is not stored, unlike DeviceId.
		/// </summary>
		private Guid acnGuid = Guid.NewGuid();
		public Guid AcnGuid
		{
			get { return acnGuid; }
			set { acnGuid = value; }
		}

		public AcwClientId TitanEngineClientId { get { throw new NotImplementedException(); } }

		public AcwTitanNetDeviceInformation LocalDeviceInformation
		{
			get
			{
				// WcfPortString is placed straight after localhost, so it must keep its leading
				// colon. WcfUrlPrefix follows "Titan", so the default prefix gives the path
				// segment TitanSynergy.
				var info = new AcwTitanNetDeviceInformation()
				{
					ComputerName = ComputerName,
					ConsoleType = (int)DeskType,
					HardwareIdentifier = "Media Engine;Titan Processing Node",
					EndPointAddress = $"net.tcp://localhost{WcfPortString}/Titan{WcfUrlPrefix}/",
					Id = DeviceId,
					Legend = DeviceLegend,
					IdColour = new AcwColour(255, 255, 0, 0),
					SoftwareVersion = BuildVersion.ToString(),
					ServerMode = AcwDeviceMode.None,
					OwnerName = DeviceLegend,
					OwnerError = false,
					Adaptors = Weltezo.Titan.NetworkInfo.Info.GetAllAdapters()
				};
				return info;
			}
		}

		public string UserFixtureLibraryPath
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Computed once per instance from the current user's temp path; the setter can redirect
		/// it.
		/// </summary>
		private string titanTempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Titan\\Media");
		public string TitanTempDirectory
		{
			get
			{
				return titanTempDirectory;
			}

			set
			{
				titanTempDirectory = value;
			}
		}

		public string TitanAppDataDirectory
		{
			get
			{
				return System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					"Weltezo\\AI");
			}
		}

		public int SerialNumber { get { throw new NotImplementedException(); } }

		public Acw.Titan.Show.AcwStartUpShowType StartUpShowType { get { throw new NotImplementedException(); } }
		public string StartUpShow { get { throw new NotImplementedException(); } }
		public string ComputerName { get { return Environment.MachineName; } }
		public AcwColour DeviceIdColour { set { } }

		/// <summary>
		/// Writes are ignored and do not alter WcfPortString.
		/// </summary>
		public int WcfPortNumber { set { } }

		public bool InitialSoftwareVersionUseage
		{
			get
			{
				return false;
			}
		}

		#endregion


	}
}
