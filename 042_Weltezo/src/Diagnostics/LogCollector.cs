/*
 * Gathers diagnostic data about the machine: panel details from a USB Expert `Hub`, and Windows
 * Management Instrumentation (WMI) queries for Plug and Play devices, SMART drive data, BIOS,
 * network adapters, physical memory, and the computer product and base board.
 * `UsbExpertProbe.Export` writes plain text; every other exporter produces XML. Each XML export
 * has a `Stream` overload that wraps the content in a complete document, and an `XmlWriter`
 * overload that writes one root element carrying `machineName` and UTC `time` attributes. Every
 * element is closed in a `finally` block, so nesting stays balanced if a query throws. `SmartData`
 * turns the raw SMART byte block into `SmartAttribute` structs, and `NTFS` asks `fsutil` whether
 * volume C: is marked dirty.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Globalization;
using System.IO;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Diagnostics
{
    #region UsbExpert
    internal static class UsbExpertProbe
    {
        /// <summary>
        /// Connects to the hub and writes the text report only if the connection succeeded;
        /// otherwise the stream gets nothing. Disposing the `StreamWriter` also flushes and closes
        /// the caller's stream.
        /// </summary>
        public static void Export(Stream stream)
        {
            Hub hub = new Hub();
            hub.Connect();
            if (hub.Connected)
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    WritePanelsInformation(hub.GetPanels(), writer);
                }
            }
        }

        /// <summary>
        /// Writes in two passes over the same list: first a one-line summary per panel, then a
        /// detailed block per panel. An empty list still produces the header with a count of 0.
        /// </summary>
        public static void WritePanelsInformation(List<PanelInformation> panels, StreamWriter writer)
        {
            writer.WriteLine(String.Format("Weltezo USB Expert {0} Panels Connected", panels.Count));
            writer.WriteLine("---------------------------------------------------------------");
            writer.WriteLine();
            foreach (PanelInformation panel in panels)
            {
                writer.WriteLine(" - " + panel.ToString());
            }
            writer.WriteLine();
            writer.WriteLine();
            foreach (PanelInformation panel in panels)
            {
                WritePanelInfo(panel, writer);
            }
        }

        /// <summary>
        /// Writes one labelled line per panel property. Each value goes through `ToString` or
        /// string concatenation, so a null string property prints as an empty value after its
        /// label.
        /// </summary>
        private static void WritePanelInfo(PanelInformation panel, StreamWriter writer)
        {
            writer.WriteLine(panel.ToString());
            writer.WriteLine("---------------------------------------------------------------");
            writer.WriteLine();
            writer.WriteLine("Name: " + panel.Name);
            writer.WriteLine("Panel Id: " + panel.PanelId.ToString());
            writer.WriteLine("Description: " + panel.Description);
            writer.WriteLine("Index: " + panel.Index.ToString());
            writer.WriteLine("Serial Number: " + panel.SerialNumber);
            writer.WriteLine("MAC Address: " + panel.MACAddress);
            writer.WriteLine("Status: " + panel.Status.ToString());
            writer.WriteLine("USB Id: " + panel.DeviceId.ToString());
            writer.WriteLine("Software Version: " + panel.SoftwareVersion);
            writer.WriteLine("Boot Version: " + panel.BootVersion);
            writer.WriteLine("Chip Revision: " + panel.ChipRevision.ToString());
            writer.WriteLine("CAN Bus Devices: " + panel.CANBusDevices.ToString());
            writer.WriteLine();
            writer.WriteLine();
        }

        /// <summary>
        /// `CloseOutput = false` leaves the caller's stream open after the writer is disposed.
        /// Disposing the writer flushes the document into the stream.
        /// </summary>
        public static void ExportXmlDocument(Stream stream)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true, CloseOutput = false }))
            {
                writer.WriteStartDocument();
                ExportXml(writer);
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The `usbExpert` element and its attributes are written before connecting, so even a
        /// failed connection yields an empty `usbExpert` element. `Disconnect` runs only when
        /// `Connect` succeeded, and runs even if writing the panels throws.
        /// </summary>
        public static void ExportXml(XmlWriter xml)
        {
            xml.WriteStartElement("usbExpert");
            xml.WriteAttributeString("machineName", Environment.MachineName);
            xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            try
            {
                Hub hub = new Hub();
                hub.Connect();
                if (hub.Connected)
                {
                    try
                    {
                        // The status element is omitted entirely when the string is null or empty.
                        if (!String.IsNullOrEmpty(hub.WindriverStatus))
                            xml.WriteElementString("windriverStatus", hub.WindriverStatus);

                        var panels = hub.GetPanels();
                        xml.WriteStartElement("panels");
                        try
                        {
                            // `count` must be written right after `WriteStartElement`, because
                            // `XmlWriter` rejects attributes once child content has started.
                            xml.WriteAttributeString("count", panels.Count.ToString());
                            foreach (var panel in panels)
                            {
                                xml.WriteStartElement("panel");
                                try
                                {
                                    // The `id` attribute goes first for the same reason.
                                    // `SerializeValue` may add its own `count` attribute and then
                                    // child elements.
                                    xml.WriteAttributeString("id", panel.ToString());
                                    xml.SerializeValue(panel);
                                }
                                finally
                                {
                                    xml.WriteEndElement();
                                }
                            }
                        }
                        finally
                        {
                            xml.WriteEndElement();
                        }
                    }
                    finally
                    {
                        hub.Disconnect();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Wraps `contents` in a start/end pair. The `finally` closes the element even when
        /// `contents` throws, which keeps the writer's nesting matched while the exception unwinds.
        /// </summary>
        private static void WriteElement(this XmlWriter xml, string localName, Action contents)
        {
            xml.WriteStartElement(localName);
            try
            {
                contents();
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Recursively serialises a value to XML
        /// </summary>
        public static void SerializeValue(this XmlWriter xml, object value)
        {
            // This test runs before the `IEnumerable` test because `string` implements both.
            // Without this order, a string would be written as one element per character. Numbers,
            // enums and `DateTime` also land here as their `ToString` text.
            if (value is IComparable)
            {
                // Just a simple value
                xml.WriteString(value.ToString());
                return;
            }

            // A null value fails both type tests and the final null check, so it writes nothing
            // and leaves the enclosing element empty.
            if (value is System.Collections.IEnumerable)
            {
                // Only collections that know their size get a `count` attribute. A plain
                // enumerable gets just its child elements.
                var coll = value as System.Collections.ICollection;
                if (coll != null)
                    xml.WriteAttributeString("count", coll.Count.ToString());

                foreach (var item in (value as System.Collections.IEnumerable))
                {
                    // Each item becomes an element named after its runtime type, or `null` for a
                    // null item. That element is then filled recursively. For example, a
                    // `List<int>` holding 3 and 5 becomes two `Int32` elements with texts 3 and 5.
                    xml.WriteElement(item == null ? "null" : item.GetType().Name, () => xml.SerializeValue(item));
                }
                return;
            }

            if (value != null)
            {
                // Only readable properties carrying a `CategoryAttribute` (inherited attributes
                // count) are written, each as an element named after the property. All other
                // properties are left out of the XML.
                foreach (var property in value.GetType().GetProperties().Where(p => p.IsDefined(typeof(System.ComponentModel.CategoryAttribute), true) && p.CanRead))
                {
                    xml.WriteElement(property.Name, () => xml.SerializeValue(property.GetValue(value, null)));
                }
            }
        }
    }
    #endregion

    #region Hardware Information
    internal static class HardwareProbe
    {
        /// <summary>
        /// The method group `ExportDevices` resolves to the `XmlWriter` overload, because that is
        /// the only one matching `Action&lt;XmlWriter&gt;`.
        /// </summary>
        public static void ExportDevices(Stream stream)
        {
            WriteXmlDocument(stream, ExportDevices);
        }

        /// <summary>
        /// Lets WMI properties that come back null print as a fixed marker instead of throwing on
        /// `ToString`.
        /// </summary>
        private static string ToStringOrDefault(object obj, string defaultValue)
        {
            return (obj == null) ? defaultValue : obj.ToString();
        }

        public static void ExportDevices(XmlWriter xml)
        {
            xml.WriteStartElement("devices");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // Queries every Plug and Play entity in the default WMI namespace.
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
                var items = new List<ManagementObject>();
                // Reads the whole result into a list first, so the query is enumerated once before
                // grouping.
                foreach (ManagementObject queryObj in mos.Get())
                {
                    items.Add(queryObj);
                }

                // Groups devices by their class GUID text. Devices without one all share the
                // `[Unknown]` group, so each `class` element holds every device of one class.
                foreach (var grp in items.GroupBy(item => ToStringOrDefault(item["ClassGuid"], "[Unknown]")))
                {
                    xml.WriteStartElement("class");
                    try
                    {
                        xml.WriteAttributeString("Guid", grp.Key);
                        // The class name is taken from the first device in the group that has one.
                        // If no device in the group has it, the attribute is skipped.
                        var PNPClass = grp.Where(i => i["PNPClass"] != null).Select(i => i["PNPClass"].ToString()).FirstOrDefault();
                        if (PNPClass != null)
                            xml.WriteAttributeString("PNPClass", PNPClass);

                        foreach (var item in grp)
                        {
                            xml.WriteStartElement("device");
                            try
                            {
                                // `name` is the only attribute and must come before the child
                                // elements below. Each remaining property is written only when WMI
                                // returned a value for it.
                                if (item["Name"] != null)
                                    xml.WriteAttributeString("name", item["Name"].ToString());
                                if (item["Caption"] != null)
                                    xml.WriteElementString("Caption", item["Caption"].ToString());
                                if (item["Manufacturer"] != null)
                                    xml.WriteElementString("Manufacturer", item["Manufacturer"].ToString());
                                if (item["Description"] != null)
                                    xml.WriteElementString("Description", item["Description"].ToString());
                                if (item["DeviceID"] != null)
                                    xml.WriteElementString("DeviceID", item["DeviceID"].ToString());
                                if (item["ClassGuid"] != null)
                                    xml.WriteElementString("ClassGuid", item["ClassGuid"].ToString());
                                // `HardwareID` is a string array; each entry gets its own
                                // `HardwareID` element.
                                if (item["HardwareID"] != null)
                                    foreach (string id in (string[])item["HardwareID"])
                                        xml.WriteElementString("HardwareID", id);
                                if (item["Service"] != null)
                                    xml.WriteElementString("Service", item["Service"].ToString());
                                if (item["ConfigManagerErrorCode"] != null)
                                    xml.WriteElementString("ConfigManagerErrorCode", item["ConfigManagerErrorCode"].ToString());
                                if (item["Status"] != null)
                                    xml.WriteElementString("Status", item["Status"].ToString());
                            }
                            finally
                            {
                                xml.WriteEndElement();
                            }
                        }
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        public static void ExportSMARTData(Stream stream)
        {
            WriteXmlDocument(stream, ExportSMARTData);
        }

        public static void ExportSMARTData(XmlWriter xml)
        {
            xml.WriteStartElement("drives");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // SMART data is queried from the `root\WMI` namespace rather than the default one.
                // Each result is one drive with its raw `VendorSpecific` byte block.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSStorageDriver_ATAPISmartData");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    xml.WriteStartElement("drive");
                    try
                    {
                        xml.WriteAttributeString("InstanceName", queryObj["InstanceName"].ToString());
                        // Parses the raw block into attributes. See the `SmartData` constructor
                        // for the layout it expects.
                        SmartData data = new SmartData((byte[])queryObj["VendorSpecific"]);
                        foreach (var attribute in data.Attributes)
                        {
                            int unknownTypeId;
                            SmartAttribute attrib = attribute;
                            // An enum value with no defined name formats as its number, so
                            // `TryParse` succeeding means the id is not a known member. Such
                            // attributes share the element name `Unknown`, because a bare number
                            // is not a valid XML element name.
                            if (int.TryParse(attrib.AttributeType.ToString(), out unknownTypeId))
                            {
                                xml.WriteStartElement("Unknown");
                            }
                            else
                            {
                                xml.WriteStartElement(attrib.AttributeType.ToString());
                            }
                            try
                            {
                                // The id is written in hexadecimal without a prefix, for example
                                // 10 becomes `A`. `raw` is the eight vendor bytes as
                                // dash-separated hex pairs, for example `00-1F-00-00-00-00-00-00`.
                                xml.WriteAttributeString("id", ((byte)attrib.AttributeType).ToString("X"));
                                xml.WriteAttributeString("value", attrib.Value.ToString());
                                xml.WriteAttributeString("raw", BitConverter.ToString(attrib.VendorData));
                            }
                            finally
                            {
                                xml.WriteEndElement();
                            }
                        }
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        public static void ExportBIOSInformation(Stream stream)
        {
            WriteXmlDocument(stream, ExportBIOSInformation);
        }

        /// <summary>
        /// The outer `bios` element wraps one inner `bios` element per `Win32_BIOS` instance.
        /// </summary>
        public static void ExportBIOSInformation(XmlWriter xml)
        {
            xml.WriteStartElement("bios");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
                foreach (ManagementObject item in mos.Get())
                {
                    xml.WriteStartElement("bios");
                    try
                    {
                        xml.WriteAttributeString("Name", ToStringOrDefault(item["Name"], "[null]"));
                        WriteProperties(xml, item);
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes every non-null WMI property as an element named after the property. An array
        /// property becomes one element with an `item` child per entry. A null entry inside an
        /// array prints as `[null]` rather than being dropped.
        /// </summary>
        private static void WriteProperties(XmlWriter xml, ManagementObject item)
        {
            foreach (var prop in item.Properties)
            {
                if (prop.Value == null)
                    continue;

                if (prop.Value is Array)
                {
                    xml.WriteStartElement(prop.Name);
                    try
                    {
                        foreach (var arrItem in (Array)prop.Value)
                        {
                            xml.WriteElementString("item", ToStringOrDefault(arrItem, "[null]"));
                        }
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
                else
                {
                    // Scalars are written as their `ToString` text under the property's own name.
                    xml.WriteElementString(prop.Name, ToStringOrDefault(prop.Value, "[null]"));
                }
            }
        }


        public static void ExportNetworkAdapters(Stream stream)
        {
            WriteXmlDocument(stream, ExportNetworkAdapters);
        }

        /// <summary>
        /// Every `Win32_NetworkAdapter` instance is listed, each tagged by its `DeviceID`, followed
        /// by all of its non-null properties.
        /// </summary>
        public static void ExportNetworkAdapters(XmlWriter xml)
        {
            xml.WriteStartElement("networkAdapters");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter");
                foreach (ManagementObject item in mos.Get())
                {
                    xml.WriteStartElement("adapter");
                    try
                    {
                        xml.WriteAttributeString("DeviceID", ToStringOrDefault(item["DeviceID"], "[null]"));
                        WriteProperties(xml, item);
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        public static void ExportPhysicalMemoryInfo(Stream stream)
        {
            WriteXmlDocument(stream, ExportPhysicalMemoryInfo);
        }

        public static void ExportPhysicalMemoryInfo(XmlWriter xml)
        {
            xml.WriteStartElement("physicalMemory");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // The first query fetches only `Capacity`, to compute the total before any
                // per-slot elements are written. This matters because `totalPhysicalMemory` is an
                // attribute of the root and must precede its children.
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory");
                // Sums the capacities in bytes, accepting either a `ulong` or text that parses as
                // one. A module whose value is missing, unparsable or throws adds nothing. For
                // example, two modules of 8589934592 give 17179869184.
                UInt64 totalMem = mos.Get().OfType<ManagementObject>().Aggregate(0UL, (sum, item) =>
                {
                    try
                    {
                        var value = item["Capacity"];
                        if (value is ulong)
                            return sum + (ulong)value;

                        ulong parsedValue;
                        if (value != null && UInt64.TryParse(value.ToString(), out parsedValue))
                            return sum + parsedValue;
                    }
                    catch { }
                    return sum;
                });
                xml.WriteAttributeString("totalPhysicalMemory", totalMem.ToString());

                // The second query fetches every property for the per-slot detail.
                ManagementObjectSearcher mos2 = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
                foreach (ManagementObject item in mos2.Get())
                {
                    xml.WriteStartElement("slot");
                    try
                    {
                        xml.WriteAttributeString("DeviceLocator", ToStringOrDefault(item["DeviceLocator"], "[null]"));
                        // A missing capacity shows as `0` here, which matches its zero
                        // contribution to the total above.
                        xml.WriteAttributeString("Capacity", ToStringOrDefault(item["Capacity"], "0"));
                        // Unlike `WriteProperties`, each non-null property is written with a plain
                        // `ToString`, including the two already written as attributes.
                        foreach (var prop in item.Properties)
                        {
                            if (prop.Value == null)
                                continue;

                            xml.WriteElementString(prop.Name, prop.Value.ToString());
                        }
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        public static void ExportComputerSystemInformation(Stream stream)
        {
            WriteXmlDocument(stream, ExportComputerSystemInformation);
        }

        /// <summary>
        /// Combines two WMI classes under one `computerSystem` root: `product` elements first, then
        /// `baseBoard` elements. Each element holds that instance's properties as written by
        /// `WriteProperties`.
        /// </summary>
        public static void ExportComputerSystemInformation(XmlWriter xml)
        {
            xml.WriteStartElement("computerSystem");
            try
            {
                xml.WriteAttributeString("machineName", Environment.MachineName);
                xml.WriteAttributeString("time", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject item in mos.Get())
                {
                    xml.WriteStartElement("product");
                    try
                    {
                        WriteProperties(xml, item);
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }

                ManagementObjectSearcher mos2 = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                foreach (ManagementObject item in mos2.Get())
                {
                    xml.WriteStartElement("baseBoard");
                    try
                    {
                        WriteProperties(xml, item);
                    }
                    finally
                    {
                        xml.WriteEndElement();
                    }
                }
            }
            finally
            {
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// The shared wrapper behind every `Stream` overload in this class. It opens an indented
        /// writer that leaves the stream open, writes the XML declaration, runs the content writer,
        /// then ends the document. Disposing the writer flushes the output.
        /// </summary>
        private static void WriteXmlDocument(Stream stream, Action<XmlWriter> contentsFunc)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true, CloseOutput = false }))
            {
                writer.WriteStartDocument();
                contentsFunc(writer);
                writer.WriteEndDocument();
            }
        }
    }

    /// <summary>
    /// Parses a raw SMART block: a two-byte version header followed by fixed-size attribute
    /// records. The records are exposed by attribute type.
    /// </summary>
    internal class SmartData
    {
        /// <summary>
        /// Keyed by attribute type, so if a type appears twice in the block, the later record
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<SmartAttributeType, SmartAttribute> attributes;
        private readonly UInt16 structureVersion;

        public SmartData(Byte[] arrVendorSpecific)
        {
            attributes = new Dictionary<SmartAttributeType, SmartAttribute>();
            // Attribute records start after the two version bytes.
            int index = 2;
            while (index < arrVendorSpecific.Length)
            {
                // Consumes up to 12 bytes per record, and `FromBytes` advances `index`. The last
                // chunk is clipped to the bytes that remain. For example, a 362-byte block gives
                // exactly 30 records, read at offsets 2, 14, 26 and so on.
                SmartAttribute attribute = FromBytes<SmartAttribute>(arrVendorSpecific, ref index, Math.Min(12, arrVendorSpecific.Length - index));
                // Initialized to zero when smart attribute null
                // ID Value of 255 is End-of-List Marker, Some drives support FreeFallProtection at 254
                if (attribute.AttributeType != SmartAttributeType.Nulll && attribute.AttributeType != SmartAttributeType.FreeFallProtection && attribute.AttributeType != SmartAttributeType.Unknown)
                    attributes[attribute.AttributeType] = attribute;
            }
            // Convert Version to UInt16
            structureVersion = (UInt16)((arrVendorSpecific[0]) * 256 + (arrVendorSpecific[1]));
        }

        public UInt16 StructureVersion { get { return structureVersion; } }
        /// <summary>
        /// Uses the dictionary indexer, so asking for a type that was filtered out or absent throws
        /// `KeyNotFoundException`.
        /// </summary>
        public SmartAttribute this[SmartAttributeType type] { get { return (attributes[type]); } }
        /// <summary>
        /// Enumerates the kept records. Dictionary order is not part of the contract, so consumers
        /// should not rely on record order.
        /// </summary>
        public IEnumerable<SmartAttribute> Attributes { get { return (attributes.Values); } }

        #region Helper function for Byte Array to Struct

        // Converts the Bytearray to Structure Data Type
        private static T FromBytes<T>(Byte[] bytearray, ref int offset, int count)
        {
            // Copies the bytes into unmanaged memory so `PtrToStructure` can read them using the
            // struct's declared layout. The `finally` frees the buffer whether or not marshalling
            // throws.
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(count);
                System.Runtime.InteropServices.Marshal.Copy(bytearray, offset, ptr, count);
                // Advances the caller's offset by the bytes consumed, which is what moves the
                // constructor's loop forward.
                offset += count;
                return ((T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T)));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
        }
        #endregion
    }

    // Struct to hold Smart Attribute
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    internal struct SmartAttribute
    {
        /// <summary>
        /// With `Pack = 1`, the fields map onto the record bytes in declaration order with no
        /// padding: the type, then the flags, the current value and eight vendor bytes.
        /// </summary>
        public SmartAttributeType AttributeType;

        public UInt16 Flags;
        public Byte Value;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] VendorData;
        // Helper Properties
        public Boolean Advisory { get { return ((Flags & 0x0001) == 0x0000); } }
        /// <summary>
        /// Bit 0 of `Flags` decides between `FailureImminent` and `Advisory`, so exactly one of
        /// them is true. Bit 1 is `OnlineDataCollection`. For example, `Flags` 0x0003 gives
        /// failure-imminent with online collection.
        /// </summary>
        public Boolean FailureImminent { get { return ((Flags & 0x0001) == 0x0001); } }
        public Boolean OnlineDataCollection { get { return ((Flags & 0x0002) == 0x0002); } }
    }
    #endregion

    internal static class NTFS
    {
        /// <summary>
        /// Runs `fsutil` without a shell window and captures its output. It returns true only if
        /// the output contains that exact sentence; any other output gives false.
        /// </summary>
        public static bool IsDirty()
        {
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo("fsutil.exe", "dirty query C:");
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            // Reads the output to the end before `WaitForExit`. Waiting first could block forever
            // if the child filled the redirected pipe and stalled on its next write.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            return output.Contains("Volume C: is dirty");
        }
    }
}
