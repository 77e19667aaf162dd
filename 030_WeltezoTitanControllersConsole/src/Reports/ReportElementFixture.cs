/*
 * Writes the fixture part of a report. For one fixture Id it gathers the fixture record, its model
 * mode, its behaviour, the cues, playbacks and palettes that use it, and its handle location from
 * the session, then serializes the resulting FixtureInfo to the shared XmlWriter. Each FixtureInfo
 * built here is also stored in the caller's fixtureMapping so other writers, such as the group
 * writer, can reuse it. WriteCSV turns the finished XML into Fixtures.csv through an embedded
 * XSLT.
 */
using System.Xml;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Xsl;
using System.Reflection;
using System.Collections.Generic;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.Reports
{
    public class ReportElementFixture : IReportElement
    {
        public event ExportIconHandler ExportIcon;

        /// <summary>
        /// Raises ExportIcon only when at least one handler is attached; otherwise the request is
        /// dropped.
        /// </summary>
        public void RiseExportIcon(IconExportEvent e)
        {
            if (ExportIcon != null)
            {
                ExportIcon(this, e);
            }
        }

        public void WriteXML(int Id, ReportsController.ReportsClients Session, XmlWriter xmlwriter, XmlSerializerNamespaces ns, ExportType typeOfExport, string iconDestination, ref Dictionary<int, FixtureInfo> fixtureMapping, List<AcwHandle> allHandles, bool timeCodeDisplayMode)
        {
            XmlSerializer fixtureSerializer = new XmlSerializer(typeof(FixtureInfo));

            FixtureInformation fixtureBeforeDistro = Session.Fixtures.GetFixture(Id);

            AcwFixtureModelModeInformation mode = Session.Fixtures.GetFixtureModelModeInfoForFixtureId(Id);

            // An icon is requested only for HTML or PDF exports, and only when the fixture has a
            // positive IconId.
            if (fixtureBeforeDistro.IconId > 0)
            {
                if (typeOfExport == ExportType.HTML || typeOfExport == ExportType.PDF)
                {
                    this.RiseExportIcon(new IconExportEvent(iconDestination, fixtureBeforeDistro.IconId));
                }
            }

            FixtureBehaviour behaviour = Session.Fixtures.GetFixturesBehaviour(new List<int>() { Id }).FirstOrDefault();

            List<int> usedInCues = Session.CueLibrary.GetCuesWhereFixtureUsed(Id);
            List<int> usedInPlayback = Session.CueLibrary.GetPlaybacksWhereFixtureUsed(Id);
            List<int> usedInPalettes = Session.CueLibrary.GetPalettesWhereFixtureUsed(Id);

            // The handle is matched on TitanId. When no handle matches, the location stays a
            // default AcwHandleLocation.
            AcwHandle tempHandle = allHandles.FirstOrDefault((handle) => { return handle.TitanId == Id; });
            AcwHandleLocation location = new AcwHandleLocation();
            if (tempHandle != null)
            {
                location = tempHandle.HandleLocation;
            }

            FixtureInfo fixture = new FixtureInfo(fixtureBeforeDistro, mode, behaviour, usedInCues, usedInPlayback, usedInPalettes, location);

            // Dictionary.Add throws ArgumentException if the Id is already present. Each fixture
            // Id can therefore be written here only once per mapping, and not after a group writer
            // has already cached it.
            fixtureMapping.Add(Id, fixture);

            fixtureSerializer.Serialize(xmlwriter, fixture, ns);
        }

        public void WriteCSV(string sourcefile, string destinationpath, string transformation)
        {
            string fileDestiniation = Path.Combine(destinationpath, GetElementName() + ".csv");

            XslCompiledTransform csvTransform = new XslCompiledTransform();
            // The transformation argument is a manifest resource name in the executing assembly;
            // GetManifestResourceStream returns null when no resource has that name.
            XmlReader reader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(transformation));
            csvTransform.Load(reader);

            // FileMode.Create overwrites any existing Fixtures.csv in the destination folder.
            FileStream writeStream = new FileStream(fileDestiniation, FileMode.Create);
            XmlRawTextWriter rawText = new XmlRawTextWriter(writeStream, System.Text.Encoding.UTF8);
            csvTransform.Transform(sourcefile, rawText);
            rawText.Close();
            writeStream.Close();
        }

        public string GetElementName()
        {
            return "Fixtures";
        }
    }
}
