/*
 * Finds and removes Windows Installer products through P/Invoke calls into msi.dll, and also lists
 * installs recorded under a registry key. GetVersion walks the product codes that GetProductCode
 * yields for an upgrade code. For each one it asks MSI for a component path or the install
 * location, and wraps each path that exists on disk in a Version. GetVersions builds the same
 * Version objects from registry subkeys instead. Both enumerations are lazy, so the native and
 * registry calls run only as the caller iterates.
 */
namespace Weltezo.General.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using Microsoft.Win32;

	public class InstallManager
	{

		/// <summary>
		/// Bit flags for the log mode argument of MsiEnableLog; ALL ORs together the categories
		/// named in its own expression.
		/// </summary>
		enum INSTALLLOGMODE
		{
			FATALEXIT = 1,
			ERROR = 2,
			WARNING = 4,
			USER = 8,
			INFO = 0x10,
			RESOLVESOURCE = 0x40,
			OUTOFDISKSPACE = 0x80,
			ACTIONSTART = 0x100,
			ACTIONDATA = 0x200,
			COMMONDATA = 0x800,
			PROPERTYDUMP = 0x400,
			VERBOSE = 0x1000,
			EXTRADEBUG = 0x2000,
			LOGONLYONERROR = 0x4000,
			PROGRESS = 0x400,
			INITIALIZE = 0x1000,
			TERMINATE = 0x2000,
			SHOWDIALOG = 0x4000,
			FILESINUSE = 0x20,
			ALL = FATALEXIT | ERROR | WARNING | USER | INFO | RESOLVESOURCE | OUTOFDISKSPACE |
					ACTIONSTART | ACTIONDATA | COMMONDATA | PROPERTYDUMP | VERBOSE | EXTRADEBUG,
		}

		enum INSTALLLOGATTRIBUTES
		{
			INSTALLLOGATTRIBUTES_APPEND = 0x0001,
			INSTALLLOGATTRIBUTES_FLUSHEACHLINE = 0x0002,
		}

		/// <summary>
		/// Message types whose values sit in the top byte of a 32-bit message code.
		/// </summary>
		enum INSTALLMESSAGE
		{
			FATALEXIT = 0x00000000, // premature termination, possibly fatal OOM
			ERROR = 0x01000000, // formatted error message
			WARNING = 0x02000000, // formatted warning message
			USER = 0x03000000, // user request message
			INFO = 0x04000000, // informative message for log
			FILESINUSE = 0x05000000, // list of files in use that need to be replaced
			RESOLVESOURCE = 0x06000000, // request to determine a valid source location
			OUTOFDISKSPACE = 0x07000000, // insufficient disk space message
			ACTIONSTART = 0x08000000, // start of action: action name & description
			ACTIONDATA = 0x09000000, // formatted data associated with individual action item
			PROGRESS = 0x0A000000, // progress gauge info: units so far, total
			COMMONDATA = 0x0B000000, // product info for dialog: language ID, dialog caption
			INITIALIZE = 0x0C000000, // sent prior to UI initialization, no string data
			TERMINATE = 0x0D000000, // sent after UI termination, no string data
			SHOWDIALOG = 0x0E000000, // sent prior to display or authored dialog or wizard
		}

		/// <summary>
		/// Installer states: MsiGetComponentPath returns one of them, and MsiConfigureProduct takes
		/// one as the state to reach.
		/// </summary>
		enum INSTALLSTATE
		{
			NOTUSED = -7, // component disabled
			BADCONFIG = -6, // configuration data corrupt
			INCOMPLETE = -5, // installation suspended or in progress
			SOURCEABSENT = -4, // run from source, source is unavailable
			MOREDATA = -3, // return buffer overflow
			INVALIDARG = -2, // invalid function argument
			UNKNOWN = -1, // unrecognized product or feature
			BROKEN = 0, // broken
			ADVERTISED = 1, // advertised feature
			REMOVED = 1,
			ABSENT = 2, // uninstalled (or action state absent but clients remain)
			LOCAL = 3, // installed on local drive
			SOURCE = 4, // run from source, CD or net
			DEFAULT = 5, // use default, local or source
		}

		/// <summary>
		/// Describes one installed product: its MSI codes, where it lives on disk, and the names
		/// read from MSI or the registry.
		/// </summary>
		public class Version
		{
			public Version()
			{
			}

			public Version(Version source) : this()
			{
                Clone(source);
			}

			/// <summary>
			/// Copies all six properties for the copy constructor; because Filename is virtual, the
			/// copy goes through any overriding setter.
			/// </summary>
			protected void Clone(Version source)
			{
				this.ProductCode = source.ProductCode;
				this.UpgradeCode = source.UpgradeCode;
				this.Path = source.Path;
				this.Filename = source.Filename;
				this.ProductName = source.ProductName;
				this.ServiceName = source.ServiceName;
			}

			public Guid ProductCode
			{
				get;
				set;
			}
			public Guid UpgradeCode
			{
				get;
				set;
			}
			public string Path
			{
				get;
				set;
			}
			public virtual string Filename
			{
				get;
				set;
			}
			/// <summary>
			/// Joins Path and Filename, falling back to Path alone when either part is null or
			/// empty; Path C:\App with Filename a.exe gives C:\App\a.exe, while a null Filename
			/// gives C:\App.
			/// </summary>
			public string FullPath
			{
				get { return string.IsNullOrEmpty(this.Path) || string.IsNullOrEmpty(this.Filename) ? this.Path : System.IO.Path.Combine(this.Path, this.Filename); }
				// Splits a full path back into its parts, so C:\App\a.exe sets Path to C:\App and
				// Filename to a.exe; a directory passed here would be split too, its last segment
				// becoming Filename, which is why directories are assigned to Path directly.
				set
				{
					this.Path = System.IO.Path.GetDirectoryName(value);
					this.Filename = System.IO.Path.GetFileName(value);
				}
			}
			public string ProductName
			{
				get;
				set;
			}
			public string ServiceName
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Property names passed to MsiGetProductInfo to choose which product value it returns.
		/// </summary>
		const string INSTALLPROPERTY_TRANSFORMS = "Transforms";
		const string INSTALLPROPERTY_LANGUAGE = "Language";
		const string INSTALLPROPERTY_PRODUCTNAME = "ProductName";
		const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
		const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
		const string INSTALLPROPERTY_HELPLINK = "HelpLink";
		const string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
		const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
		const string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
		const string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
		const string INSTALLPROPERTY_PUBLISHER = "Publisher";
		const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
		const string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
		const string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
		const string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
		const string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
		/// <summary>
		/// CharSet.Auto binds the Unicode entry points on current Windows, matching the
		/// StringBuilder buffers.
		/// </summary>
		[DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern Int32 MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, StringBuilder sbProductCode);
		[DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern INSTALLSTATE MsiGetComponentPath(string szProduct, string szComponent, [Out] StringBuilder lpPathBuf, ref int pcchBuf);
		[DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int MsiConfigureProduct(string productCode, int installLevel, INSTALLSTATE installState);
		[DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern uint MsiEnableLog(INSTALLLOGMODE dwLogMode, string szLogFile, INSTALLLOGATTRIBUTES dwLogAttributes);
		[DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern int MsiGetProductInfo(string product, string property, StringBuilder buffer, ref int bufferLength);

		/// <summary>
		/// Yields the code of each installed product related to the upgrade code, asking MSI for
		/// one index at a time until the call returns anything other than 0; GUIDs go to MSI in the
		/// braced B format.
		/// </summary>
		public static IEnumerable<Guid> GetProductCode(Guid upgradeCode)
		{
			// 39 characters hold a braced GUID string of 38 characters plus the terminating null;
			// the same buffer is overwritten at each index.
			StringBuilder sbProductCode = new StringBuilder(39);

			for (int iIndex = 0; MsiEnumRelatedProducts(upgradeCode.ToString("B"), 0, iIndex, sbProductCode) == 0; iIndex++)
			{
				yield return new Guid(sbProductCode.ToString());
			}
		}

		/// <summary>
		/// Returns the component's path only when MSI reports it installed locally; every other
		/// state, such as SOURCE or UNKNOWN, gives null.
		/// </summary>
		public static string GetInstallPath(Guid productCode, Guid component)
		{
			// Capacity in characters, passed by reference so MSI can report back a length.
			int bufferSize = 1024;
			StringBuilder path = new StringBuilder(bufferSize);

			if (MsiGetComponentPath(productCode.ToString("B"), component.ToString("B"), path, ref bufferSize) == INSTALLSTATE.LOCAL)
			{
				return path.ToString();
			}

			return null;
		}

		public static bool UninstallProduct(Guid productCode)
		{
			// True only when MsiConfigureProduct returns 0 after being asked to move the product
			// to ABSENT.
			return MsiConfigureProduct(productCode.ToString("B"), 0, INSTALLSTATE.ABSENT) == 0;
		}

		/// <summary>
		/// Reads one named product property into a 1024-character buffer and returns the buffer's
		/// text after the call.
		/// </summary>
		static string GetProductInfo(Guid productCode, string property)
		{
			int bufferSize = 1024;
			StringBuilder path = new StringBuilder(bufferSize);

			MsiGetProductInfo(productCode.ToString("B"), property, path, ref bufferSize);

			return path.ToString();
		}

		/// <summary>
		/// An empty component GUID switches the lookup from a component path to the product's
		/// InstallLocation property.
		/// </summary>
		public static IEnumerable<Version> GetVersion(Guid upgradeCode, Guid component)
		{
			foreach (Guid productCode in GetProductCode(upgradeCode))
			{
				string path;

				if (component == Guid.Empty)
				{
					path = GetProductInfo(productCode, INSTALLPROPERTY_INSTALLLOCATION);
				} 
				else
				{
					path = GetInstallPath(productCode, component);
				}

				// Blank paths are skipped, and so are paths that name neither an existing file nor
				// an existing directory.
				if (!string.IsNullOrWhiteSpace(path))
				{
					// A file path goes through FullPath so it is split into Path and Filename.
					if (File.Exists(path))
					{
						yield return new Version
						{
							ProductCode = productCode,
							UpgradeCode = upgradeCode,
							FullPath = path,
							ProductName = GetProductInfo(productCode, INSTALLPROPERTY_PRODUCTNAME),
						};
					}
					else if (Directory.Exists(path))
					{
						// A directory is stored in Path alone, leaving Filename null, so FullPath
						// returns the directory unchanged.
						yield return new Version
						{
							ProductCode = productCode,
							UpgradeCode = upgradeCode,
							Path = path,
							ProductName = GetProductInfo(productCode, INSTALLPROPERTY_PRODUCTNAME),
						};
					}
				}
			}
		}

		/// <summary>
		/// Lists installs recorded as subkeys of the given HKEY_LOCAL_MACHINE key, read through the
		/// chosen registry view; a missing key yields nothing.
		/// </summary>
		public static IEnumerable<Version> GetVersions(string key, RegistryView view = RegistryView.Default)
		{
			using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
			{
				if (rootKey != null)
				using (RegistryKey baseKey = rootKey.OpenSubKey(key))
				{
					if (baseKey != null)
					{
						foreach (string subKeyName in baseKey.GetSubKeyNames())
						{
							using (RegistryKey subKey = baseKey.OpenSubKey(subKeyName))
							{
								// Values that are absent or not strings come back null through the
								// as cast.
								string productCodeValue = subKey.GetValue("ProductCode", null) as string;
								string upgradeCodeValue = subKey.GetValue("UpgradeCode", null) as string;
								string pathValue = subKey.GetValue("Path", null) as string;
								string productName = subKey.GetValue("ProductName", null) as string;
								string serviceName = subKey.GetValue("ServiceName", null) as string;

								// Subkeys without a usable Path value are ignored; the codes and
								// names are optional.
								if (!string.IsNullOrWhiteSpace(pathValue))
								{
									Guid productCode;
									// A missing or unparsable code becomes Guid.Empty rather than
									// dropping the entry.
									if (string.IsNullOrWhiteSpace(productCodeValue) || !Guid.TryParse(productCodeValue, out productCode))
									{
										productCode = Guid.Empty;
									}

									Guid upgradeCode;
									if (string.IsNullOrWhiteSpace(upgradeCodeValue) || !Guid.TryParse(upgradeCodeValue, out upgradeCode))
									{
										upgradeCode = Guid.Empty;
									}

									// Same file-versus-directory split as GetVersion, with the
									// service name carried over from the registry.
									if (File.Exists(pathValue))
									{
										yield return new Version
										{
											ProductCode = productCode,
											UpgradeCode = upgradeCode,
											FullPath = pathValue,
											ProductName = productName,
											ServiceName = serviceName
										};
									}
									else if (Directory.Exists(pathValue))
									{
										yield return new Version
										{
											ProductCode = productCode,
											UpgradeCode = upgradeCode,
											Path = pathValue,
											ProductName = productName,
											ServiceName = serviceName
										};
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
