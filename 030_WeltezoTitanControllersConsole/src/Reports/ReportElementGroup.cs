/*
 * Writes one group into the report. It looks up the group by Id, requests its icon for HTML or PDF
 * exports, resolves each member fixture to a FixtureInfo, and serializes a GroupInfo holding those
 * fixtures and the group's handle location. A member fixture is taken from the shared
 * fixtureMapping when it has already been built. Otherwise it is built from the session the same
 * way the fixture writer builds it and added to the mapping, so later groups reuse it. WriteCSV
 * produces Groups.csv from the XML through an embedded XSLT.
 */
using System.Xml;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using System.IO;
using System.Xml.Xsl;
using System.Reflection;
using Weltezo.Titan.Controllers.Console.Reports;
using System.ServiceModel;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.PixelMapper;

namespace Weltezo.Titan.Controllers.Console.Reports
{
    public class ReportElementGroup : IReportElement
    {
        public event ExportIconHandler ExportIcon;

        /// <summary>
        /// Raises ExportIcon only when a handler is attached.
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
            XmlSerializer groupSerializer = new XmlSerializer(typeof(GroupInfo));

            GroupInformation groupBeforeDistro = Session.TitanGroups.Groups.FirstOrDefault((group) => { return group.Id == Id; });

            // An icon is requested only for HTML or PDF exports with a positive IconId, matching
            // the fixture writer.
            if (groupBeforeDistro.IconId > 0)
            {
                if (typeOfExport == ExportType.HTML || typeOfExport == ExportType.PDF)
                {
                    this.RiseExportIcon(new IconExportEvent(iconDestination, groupBeforeDistro.IconId));
                }
            }

            List<FixtureInfo> fixturesInGroup = new List<FixtureInfo>();

            // fixturesInGroup keeps the order of the group's FixtureIds, with one entry per Id,
            // including Ids the service cannot find.
            foreach (var fixId in groupBeforeDistro.FixtureIds)
            {
                if (fixtureMapping.ContainsKey(fixId))
                {
                    fixturesInGroup.Add(fixtureMapping[fixId]);
                }
                else
                {
                    // When the service reports TitanFixtureNotFoundException, an empty FixtureInfo
                    // keeps the fixture's place in the list. That placeholder is not stored in the
                    // mapping, so a later group with the same Id queries the service again. Any
                    // other exception propagates.
                    try
                    {
                        FixtureInformation fixtureBeforeDistro = Session.Fixtures.GetFixture(fixId);

                        AcwFixtureModelModeInformation mode = Session.Fixtures.GetFixtureModelModeInfoForFixtureId(fixId);

                        FixtureBehaviour behaviour = Session.Fixtures.GetFixturesBehaviour(new List<int>() { fixId }).FirstOrDefault();

                        List<int> usedInCues = Session.CueLibrary.GetCuesWhereFixtureUsed(fixId);
                        List<int> usedInPlayback = Session.CueLibrary.GetPlaybacksWhereFixtureUsed(fixId);
                        List<int> usedInPalettes = Session.CueLibrary.GetPalettesWhereFixtureUsed(fixId);

                        AcwHandle tempHandle = allHandles.FirstOrDefault((handle) => { return handle.TitanId == fixId; });
                        AcwHandleLocation location = new AcwHandleLocation();
                        if (tempHandle != null)
                        {
                            location = tempHandle.HandleLocation;
                        }

                        FixtureInfo fixture = new FixtureInfo(fixtureBeforeDistro, mode, behaviour, usedInCues, usedInPlayback, usedInPalettes, location);

                        // Caching here lets later groups skip the service calls for this fixture,
                        // but it also means a later Add for the same Id on this mapping would
                        // throw.
                        fixtureMapping.Add(fixId, fixture);

                        fixturesInGroup.Add(fixture);
                    }
                    catch (FaultException<TitanFixtureNotFoundException>)
                    {
                        fixturesInGroup.Add(new FixtureInfo());
                    }
                }
            }

            // The group's handle is looked up by TitanId equal to the group Id, the same lookup
            // used for fixtures. Without a match the default location is used.
            AcwHandle tempGroupHandle = allHandles.FirstOrDefault((handle) => { return handle.TitanId == Id; });
            AcwHandleLocation groupLocation = new AcwHandleLocation();
            if (tempGroupHandle != null)
            {
                groupLocation = tempGroupHandle.HandleLocation;
            }

            GroupInfo groupInfo = new GroupInfo(groupBeforeDistro, fixturesInGroup, groupLocation);
            groupSerializer.Serialize(xmlwriter, groupInfo, ns);
        }

        public void WriteCSV(string sourcefile, string destinationpath, string transformation)
        {
            string fileDestiniation = Path.Combine(destinationpath, GetElementName() + ".csv");

            XslCompiledTransform csvTransform = new XslCompiledTransform();
            // Loads the XSLT from the manifest resource named by transformation, then writes the
            // transform result to Groups.csv with UTF-8 encoding, overwriting any existing file.
            XmlReader reader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(transformation));
            csvTransform.Load(reader);

            FileStream writeStream = new FileStream(fileDestiniation, FileMode.Create);
            XmlRawTextWriter rawText = new XmlRawTextWriter(writeStream, System.Text.Encoding.UTF8);
            csvTransform.Transform(sourcefile, rawText);
            rawText.Close();
            writeStream.Close();
        }

        public string GetElementName()
        {
            return "Groups";
        }
    }
}
