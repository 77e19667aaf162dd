/*
 * Contract for a report element that writes itself as XML or CSV, reports its name, and raises
 * ExportIcon events through RiseExportIcon.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Console.Reports
{
    public interface IReportElement
    {
        /// <summary>
        /// fixtureMapping is passed by ref, so an implementation may replace the dictionary the
        /// caller holds, not just fill it.
        /// </summary>
        void WriteXML(int Id, ReportsController.ReportsClients Session, XmlWriter xmlwriter, XmlSerializerNamespaces ns, ExportType typeOfExport, string destination, ref Dictionary<int, FixtureInfo> fixtureMapping, List<AcwHandle> allHandles, bool timeCodeDisplayMode);

        void WriteCSV(string sourcefile, string destinationpath, string transformation);

        string GetElementName();

        event ExportIconHandler ExportIcon;

        void RiseExportIcon(IconExportEvent e);
    }
}
