/*
 * Builds a catalogue of firmware update files found in a folder and answers which update suits a
 * panel and how a panel's version compares with it. Find fills two lookups: first from hex files,
 * whose type, pid and version come from EEPROM records, then from bin files, whose pid and version
 * come from the header. Queries try the pid lookup before the type lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Weltezo.UsbExpert.Firmware
	{
	public class PanelSoftwareCatalogue
		{
		public enum Age
			{
			Newer = 1,
			Same = 0,
			Older = -1,
			Unsupported = 254,
			Unknown = 255
			}

		public class SoftwareInformation
			{
			public string Filename = String.Empty;
			public string Version = String.Empty;
			public int PanelPid;
			public int PanelType;
			}

		/// <summary>
		/// An entry with pid 0 is keyed by panel type, any other entry by pid. A later file with
		/// the same key replaces the earlier one.
		/// </summary>
		Dictionary<int, SoftwareInformation> byTypeSoftware = new Dictionary<int, SoftwareInformation>();
		Dictionary<int, SoftwareInformation> byPidSoftware = new Dictionary<int, SoftwareInformation>();

		/// <summary>
		/// The order matters: bin files are checked against entries already loaded from hex files.
		/// </summary>
		public void Find(string filesPath)
			{
			FindUnencryptedSoftware(filesPath);
			FindEncryptedSoftware(filesPath);
			}

		protected void FindUnencryptedSoftware(string filesPath)
			{
			var filesDir = new DirectoryInfo(filesPath);
			if (filesDir.Exists)
				{
				foreach (var hexFile in filesDir.GetFiles("*.hex"))
					{
					int panelType, panelPid;
					string version;
					if (ProcessFile(hexFile, out panelType, out version, out panelPid))
						{
						SoftwareInformation info = new SoftwareInformation();
						info.Filename = hexFile.FullName;
						info.Version = version;
						info.PanelPid = panelPid;
						info.PanelType = panelType;

						if (panelPid == 0)
							{
							byTypeSoftware[panelType] = info;
							}
						else
							{
							byPidSoftware[panelPid] = info;
							}
						}
					}
				}
			}

		protected void FindEncryptedSoftware(string filesPath)
			{
			var filesDir = new DirectoryInfo(filesPath);
			if (filesDir.Exists)
				{
				foreach (var binFile in filesDir.GetFiles("*.bin"))
					{
					int panelType, panelPid;
					string version;
					if (ProcessEncryptedFile(binFile, out panelType, out version, out panelPid))
						{
						SoftwareInformation info = new SoftwareInformation();
						info.Filename = binFile.FullName;
						info.Version = version;
						info.PanelPid = panelPid;
						info.PanelType = panelType;
						// A bin file replaces the current entry unless its dated version is older
						// than that entry's. It always lands in the pid lookup, because
						// ProcessEncryptedFile accepts only a pid above zero.
						if (CheckVersion(panelPid, panelType, info.Version, true) != Age.Older)
							{
							if (panelPid == 0)
								{
								byTypeSoftware[panelType] = info;
								}
							else
								{
								byPidSoftware[panelPid] = info;
								}
							}
						}
					}
				}
			}

		/// <summary>
		/// Type and pid come from records that start exactly at their addresses. The pid is
		/// big-endian, so bytes 0x01, 0x20 give 0x120. Version text is joined from every record
		/// starting in the 32 bytes from SoftwareVersion. The file counts only if the type is
		/// nonzero and the version is non-empty.
		/// </summary>
		private bool ProcessFile(FileInfo file, out int panelType, out string version, out int panelPid)
			{
			HexSoftwareReader reader = new HexSoftwareReader();

			reader.Open(file.FullName);


			panelType = 0;
			panelPid = 0;
			version = "";

			int address;
			int recordType;
			byte[] data;
			while (reader.ReadLine(out address, out recordType, out data))
				{
				if (address == (int)PanelMemoryAddresses.BoardType)
					{
					panelType = data[0];
					}
				if (address == (int)PanelMemoryAddresses.BoardPid)
					{
					panelPid = (data[0] << 8) + data[1];
					}
				if ((address >= (int)PanelMemoryAddresses.SoftwareVersion) && (address < (int)PanelMemoryAddresses.SoftwareVersion + 32))
					{
					version += HexSoftwareReader.ProcessVersionString(data);
					}
				}

			if ((panelType > 0) && (version != ""))
				{
				return true;
				}

			return false;
			}

		private bool ProcessEncryptedFile(FileInfo file, out int panelType, out string version, out int panelPid)
			{
			EncryptedSoftwareReader reader = new EncryptedSoftwareReader();

			reader.Open(file.FullName);

			panelType = 0;
			// Only the header is used; the panel type stays 0.
			panelPid = reader.TargetPid;
			version = reader.SoftwareVersion;

			if ((panelPid > 0) && (version != ""))
				{
				return true;
				}

			return false;
			}

		/// <summary>
		/// Returns null when neither the pid nor the type has an entry.
		/// </summary>
		public SoftwareInformation GetSoftwareUpdate(int panelPid, int panelType)
			{
			SoftwareInformation softwareUpdate = null;

			if (!byPidSoftware.TryGetValue(panelPid, out softwareUpdate))
				{
				byTypeSoftware.TryGetValue(panelType, out softwareUpdate);
				}
			return softwareUpdate;
			}

		/// <summary>
		/// The leading text of both versions is parsed as dates and only the calendar day is
		/// compared. Any parse failure, or no matching update, gives Unknown.
		/// </summary>
		public Age CheckVersion(int panelPid, int panelType, string version, bool updateSupported)
			{
			if (panelPid == (int)Weltezo.UsbExpert.UsbExpertPids.UsbMidi)
				{
				return Age.Unsupported;
				}
			if (!updateSupported)
				{
				return Age.Unsupported;
				}
			if (String.IsNullOrEmpty(version))
				{
				return Age.Unknown;
				}

			SoftwareInformation softwareUpdate = GetSoftwareUpdate(panelPid, panelType);
			if (softwareUpdate != null)
				{
				// A panel version longer than 20 characters keeps its first 11, while an update
				// version keeps its first 20.
				var panelSoftware = (version.Length > 20) ? version.Substring(0, 11) : version;
				DateTime panelBuildDate;
				var updateSoftware = (softwareUpdate.Version.Length > 20) ? softwareUpdate.Version.Substring(0, 20) : softwareUpdate.Version;
				DateTime updateBuildDate;

				if (DateTime.TryParse(panelSoftware, out panelBuildDate) &&
					DateTime.TryParse(updateSoftware, out updateBuildDate))
					{
					if (panelBuildDate.Date == updateBuildDate.Date)
						{
						return Age.Same;
						}
					else
						{
						if (panelBuildDate.Date < updateBuildDate.Date)
							{
							return Age.Older;
							}
						else
							{
							return Age.Newer;
							}
						}
					}
				}
			return Age.Unknown;
			}
		}
	}
