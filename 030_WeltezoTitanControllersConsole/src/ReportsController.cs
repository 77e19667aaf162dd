/*
 * Builds show reports from a connected console session. The menu action picks which sections to
 * include, collects the ids of those items ordered by user number, and maps each id to the shared
 * report element for its section. The second GenerateReport overload streams every section into
 * one temporary XML file through GenerateReportSection. It then turns that file into the chosen
 * output (PDF, CSV, XML or HTML) with embedded XSLT stylesheets, writes it into a time-stamped
 * folder and opens that folder. ReportsClients holds the per-service clients, which exist only
 * while the session is connected. Progress flows out through the ReportPhase and ReportProgress
 * menu properties, and the currentPhaseCount field carries the phase number from the section
 * writers into the PDF conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Console.Reports;
using Weltezo.General.ExceptionHandling;
using WkHtmlToXSharp;
using System.IO;
using System.Xml.Xsl;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using Weltezo.General.Utilities;
using Microsoft.Win32;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// The ReportsController class provides commands that generate show reports
    /// </summary>
    [MenuProvider("Reports")]
    public class ReportsController : Controller, ITitanController, IDisposable
    {
        #region Some Members

        /// <summary>
        /// Handler for a report request with a format and the sections to include
        /// </summary>
        /// <param name="format">The export format</param>
        /// <param name="fixtures">Include fixtures</param>
        /// <param name="memories">Include memories</param>
        /// <param name="chases">Include chases</param>
        /// <param name="cuelists">Include cue lists</param>
        /// <param name="palettes">Include palettes</param>
        /// <param name="groups">Include groups</param>
        public delegate void ReportStringBoolsHandler(string format, bool fixtures, bool memories, bool chases, bool cuelists, bool palettes, bool groups);

        /// <summary>
        /// One report element instance per section kind, built in the public constructor and shared
        /// by every id of that kind in every request; GenerateReportSection and the CSV export rely
        /// on this, since any id of a section reaches the same object.
        /// </summary>
        private readonly Dictionary<RequestInfo, IReportElement> reports = new Dictionary<RequestInfo, IReportElement>();

        /// <summary>
        /// Published through the menu system; it starts at the description of BasicPhases.Starting
        /// and is replaced at each stage, either by another BasicPhases description or by a text of
        /// the form "n of m: ...".
        /// </summary>
        [MenuProperty("ReportPhase")]
        private readonly MenuProperty<string> reportPhase = new MenuProperty<string>(StringEnum.GetDescription(BasicPhases.Starting));

        /// <summary>
        /// Percentage of the current phase, from 0 to 100, published alongside the phase text.
        /// </summary>
        [MenuProperty("ReportProgress")]
        private readonly MenuProperty<float> reportProgress = new MenuProperty<float>(0.0f);

        /// <summary>
        /// The current phase of report generation; setting it resets the progress
        /// </summary>
        public string ReportPhase
        {
            get { return reportPhase.Value; }
            // Setting the phase resets progress to 0, so callers set ReportPhase first and
            // ReportProgress after it; the other order would wipe the progress just written.
            set { reportPhase.Value = value; ReportProgress = 0.0f; }
        }

        /// <summary>
        /// The progress of the current phase, in percent
        /// </summary>
        public float ReportProgress
        {
            get { return reportProgress.Value; }
            set { reportProgress.Value = value; }
        }

        #endregion

        #region Send to Client

        /// <summary>
        /// Created by the field initializer so it already exists when the constructor body assigns
        /// Session, which forwards to it.
        /// </summary>
        private ReportsClients Clients = new ReportsClients();


        #endregion

        #region Construction

        /// <summary>
        /// Creates the controller and registers the report elements
        /// </summary>
        /// <param name="session">The Titan session</param>
        /// <param name="settings">The settings controller</param>
        public ReportsController(ITitanSession session, SettingsController settings)
        {
            // Goes through the Session property into Clients, which subscribes to the session's
            // Connected and Disconnected events; until Connected is raised, every client accessor
            // returns null.
            Session = session;
            Settings = settings;

            // Registers with the menu provider and clears the selected device before the report
            // elements are added.
            RegisterInterfaces();
            RefreshProperties();

            // Each section kind gets exactly one element; keys must be unique, so a second Add for
            // the same RequestInfo would throw.
            reports.Add(RequestInfo.Fixtures, new ReportElementFixture());
            reports.Add(RequestInfo.PlaybackMemories, new ReportElementPlaybackMemory());
            reports.Add(RequestInfo.PlaybackChases, new ReportElementPlaybackChase());
            reports.Add(RequestInfo.PlaybackCueLists, new ReportElementPlaybackCueList());
            reports.Add(RequestInfo.Palettes, new ReportElementPalette());
            reports.Add(RequestInfo.Groups, new ReportElementGroup());
        }

        #endregion

        #region Construction Helpers

        /// <summary>
        /// Leaves Session, Settings and the reports map unset or empty, so the menu GenerateReport
        /// would fail on the key lookup for any requested section until they are filled in.
        /// </summary>
        protected ReportsController()
        {
        }

        /// <summary>
        /// Change the way the controller is identified through the API
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers under the same name that the MenuProvider attribute on the class uses.
            base.Provider.RegisterProvider(this, "Reports");
        }

        protected override void RefreshProperties()
        {
            // Clears the target device chosen through SelectDevice.
            SelectedDevice = "";
        }

        #endregion

        #region ITitanController Interface

        /// <summary>
        /// The device the report is written to
        /// </summary>
        public string SelectedDevice { get; set; }

        /// <summary>
        /// Selects the device the report is written to
        /// </summary>
        /// <param name="devicePath">The device path</param>
        [MenuAction("SelectDevice", typeof(StringHandler))]
        public void SelectDevice(string devicePath)
        {
            // Strips the prefix so only the path that follows remains; for example
            // "LocalDevice/E:\" becomes "E:\", while any other path, such as "D:\", is kept
            // unchanged. The check matches the prefix with its case as written.
            const string localDevicePrefix = "LocalDevice/";
            if (devicePath.StartsWith(localDevicePrefix))
            {
                SelectedDevice = devicePath.Remove(0, localDevicePrefix.Length);
            }
            else
            {
                SelectedDevice = devicePath;
            }
        } 

        #endregion

        #region Reporting

        /// <summary>
        /// Generates a report of the requested sections in the given format
        /// </summary>
        /// <param name="format">The export format</param>
        /// <param name="fixtures">Include fixtures</param>
        /// <param name="memories">Include memories</param>
        /// <param name="chases">Include chases</param>
        /// <param name="cuelists">Include cue lists</param>
        /// <param name="palettes">Include palettes</param>
        /// <param name="groups">Include groups</param>
        [MenuAction("GenerateReport", typeof(ReportStringBoolsHandler))]
        public void GenerateReport(string format, bool fixtures, bool memories, bool chases, bool cuelists, bool palettes, bool groups)
        {
            // Enum.Parse here is case-sensitive and throws on unknown or null names, so "PDF"
            // selects PDF while "pdf" or "Word" is logged at Information level and falls back to
            // XML.
            ExportType typeOfExport;
            try
            {
                typeOfExport = (ExportType)Enum.Parse(typeof(ExportType), format);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
                typeOfExport = ExportType.XML;
            }

            // Ids from every requested section go into this one dictionary keyed by id, so Add
            // throws ArgumentException if the same id turns up in two requested sections.
            Dictionary<int, IReportElement> mapElements = new Dictionary<int, IReportElement>();
            // Read once so memories, chases and cue lists all filter the same list; CueLibrary is
            // null until the session has connected.
            List<PlaybackInformation> playbacks = Clients.CueLibrary.Playbacks;

            ReportPhase = StringEnum.GetDescription(BasicPhases.Preparing);

            // Counts requested sections, not items, so a requested section with no items still
            // counts; the second overload builds its phase total from this number.
            int typeCount = 0;

            if (fixtures)
            {
                typeCount++;
                // Only fixtures with SuperId 0 are listed, ordered by UserNumber; ToList takes a
                // snapshot of the ids before they are added.
                foreach (int id in Clients.Fixtures.Fixtures.Where(fix => fix.SuperId == 0).OrderBy(fix => fix.UserNumber).Select(fix => fix.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.Fixtures]);
                }
            }
            if (memories)
            {
                typeCount++;
                // Memories, chases and cue lists come from the same playback list and are told
                // apart only by Type, each kind ordered by UserNumber.
                foreach (int id in playbacks.Where(memory => memory.Type == AcwPlaybackType.Memory).OrderBy(memory => memory.UserNumber).Select(memory => memory.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.PlaybackMemories]);
                }
            }
            if (chases)
            {
                typeCount++;
                foreach (int id in playbacks.Where(chase => chase.Type == AcwPlaybackType.Chase).OrderBy(chase => chase.UserNumber).Select(chase => chase.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.PlaybackChases]);
                }
            }
            if (cuelists)
            {
                typeCount++;
                foreach (int id in playbacks.Where(play => play.Type == AcwPlaybackType.CueList).OrderBy(cuelist => cuelist.UserNumber).Select(cuelist => cuelist.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.PlaybackCueLists]);
                }
            }
            if (palettes)
            {
                typeCount++;
                // Palettes and groups are not filtered, only ordered by UserNumber.
                foreach (int id in Clients.TitanPalettes.Palettes.OrderBy(palette => palette.UserNumber).Select(palette => palette.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.Palettes]);
                }
            }
            if (groups)
            {
                typeCount++;
                foreach (int id in Clients.TitanGroups.Groups.OrderBy(group => group.UserNumber).Select(group => group.Id).ToList())
                {
                    mapElements.Add(id, reports[RequestInfo.Groups]);
                }
            }

            // Marks preparation complete before either generating or, when nothing was found,
            // stopping.
            ReportProgress = 100.0f;

            // When nothing was requested or every requested section is empty, no folder is
            // created, and the phase stays at Preparing with progress at 100.
            if (mapElements.Count > 0)
            {
                ReportPhase = StringEnum.GetDescription(BasicPhases.Generating);
                GenerateReport(typeOfExport, mapElements, typeCount);
            }
        }


        /// <summary>
        /// Generates a report of the given elements in the given format
        /// </summary>
        /// <param name="typeOfExport">The export format</param>
        /// <param name="mapElements">The element ids mapped to their report elements</param>
        /// <param name="typeCount">The number of section types requested</param>
        public void GenerateReport(ExportType typeOfExport, Dictionary<int, IReportElement> mapElements, int typeCount)
        {
            // This public overload expects mapElements to hold elements of the six kinds the
            // sections look for; ids mapped to any other element type are never written.
            string destpath = SelectedDevice;
            // The ShowData value under the current user's registry key decides where reports go
            // when it sits on the same drive as the selected device.
            string showDataPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Weltezo\Titan", "ShowData", null) as string;
            // Is the show data path valid & on the same drive?
            if (!String.IsNullOrWhiteSpace(showDataPath) && Path.GetPathRoot(destpath) == Path.GetPathRoot(showDataPath))
            {
                // On the same drive, reports go into a Reports folder beside the show data folder;
                // for example, ShowData "C:\Shows\Data" with device "C:\" gives
                // "C:\Shows\Reports".
                destpath = Path.GetFullPath(Path.Combine(showDataPath, "..", "Reports"));
            }
            else
            {
                // Otherwise, reports go into a Reports folder at the root of the selected device,
                // so device "E:\" with ShowData on drive C gives "E:\Reports".
                destpath = Path.Combine(Path.GetPathRoot(destpath), "Reports");
            }
            string showname = Clients.Show.CurrentShow.Name;
            // An empty or null show name is replaced, so both the folder and the Report attribute
            // always carry a name.
            if (String.IsNullOrEmpty(showname))
            {
                showname = "New Show";
            }
            // Splitting on the invalid file-name characters and joining with "_" turns each of
            // them into an underscore, so "Act 1/2" becomes "Act 1_2". The suffix is the local
            // time as ddMMyy-HHmmss, which keeps repeated reports in separate folders unless two
            // start in the same second.
            string showpath = String.Join("_", showname.Split(Path.GetInvalidFileNameChars())) + " - " + DateTime.Now.ToString("ddMMyy-HHmmss");
            destpath = Path.Combine(destpath, showpath);

            // The final folder is created up front; CreateDirectory also creates the Reports
            // parent and does nothing if the folder already exists.
            Directory.CreateDirectory(destpath);
            // A random folder under the system temp path holds the intermediate XML and, for PDF,
            // the HTML, logo and icons; it is deleted recursively once the output is written.
            string temppath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temppath);

            string tempFile = Path.Combine(temppath, Path.GetRandomFileName());

            string imageDirectoryPathPrefix = "Images/";
            string imagedest = Path.Combine(destpath, "Images");

            if (typeOfExport == ExportType.HTML)
            {
                Directory.CreateDirectory(imagedest);
            }
            else if (typeOfExport == ExportType.PDF)
            {
                imagedest = temppath;
                imageDirectoryPathPrefix = new Uri(temppath).AbsoluteUri + "/";
            }

            // The XML is written as UTF-16 (Encoding.Unicode) into the temp file, and every
            // exporter later reads it back by path.
            FileStream fs = new FileStream(tempFile, FileMode.Create);
            XmlWriter writer = new XmlTextWriter(fs, Encoding.Unicode);

            // Add some data about the report
            writer.WriteStartElement("Report");
            // The Logo attribute names a file, which the HTML and PDF paths copy from the embedded
            // resource into their image folder.
            writer.WriteAttributeString("Logo", "Weltezo_logo.png");
            writer.WriteAttributeString("ShowName", showname);
            writer.WriteAttributeString("Date", DateTime.Now.ToString("dd/MM/yy-HH:mm"));
            writer.WriteAttributeString("SoftwareVersion", Session.TitanHub.DeviceInfo.SoftwareVersion.ToString());
            writer.WriteAttributeString("Legend", Session.TitanHub.DeviceInfo.Legend);
            writer.WriteAttributeString("ConsoleType", Session.TitanHub.DeviceInfo.GetConsoleTypeString());

            // Each section writer returns, through its out id, the first id written in that
            // section, or 0 when the section had nothing; the CSV branch uses these values to
            // choose which sections to export.
            int fixtureDummyId = 0;
            int memDummyId = 0;
            int chaseDummyId = 0;
            int cueDummyId = 0;
            int paletteDummyId = 0;
            int groupDummyId = 0;

            // PDF reserves 7 phases on top of one per requested section plus one for the output,
            // and the PhaseChanged handler in ConvertXmlToPdf subtracts the same 7 again. For
            // example, with three sections requested, PDF shows a total of 10 and the other
            // formats 4.
            int phaseCount = ((typeOfExport == ExportType.PDF) ? (typeCount + 7) : (typeCount + 1));
            // Shared field that each non-empty section counts up, so later phase texts continue
            // the numbering.
            currentPhaseCount = 1;

            // Sections are always written in a fixed order (fixtures, playbacks, palettes,
            // groups), whatever order they were requested in.
            GenerateReportSection<ReportElementFixture>(mapElements, writer, typeOfExport, imagedest, "Fixture", phaseCount, out fixtureDummyId);

            // Playbacks only if there are playbacks to report on
            if (mapElements.Where(elem => elem.Value is ReportElementPlaybackMemory || elem.Value is ReportElementPlaybackChase || elem.Value is ReportElementPlaybackCueList).Select(elem => elem.Key).ToList().Count > 0)
            {
                // The Playbacks wrapper is written only when at least one memory, chase or cue
                // list id exists, so no empty wrapper appears; inside it, memories, chases and cue
                // lists follow in that order.
                writer.WriteStartElement("Playbacks");
                GenerateReportSection<ReportElementPlaybackMemory>(mapElements, writer, typeOfExport, imagedest, "Memory", phaseCount, out memDummyId);
                GenerateReportSection<ReportElementPlaybackChase>(mapElements, writer, typeOfExport, imagedest, "Chase", phaseCount, out chaseDummyId);
                GenerateReportSection<ReportElementPlaybackCueList>(mapElements, writer, typeOfExport, imagedest, "Cue", phaseCount, out cueDummyId);
                writer.WriteEndElement();
            }

            GenerateReportSection<ReportElementPalette>(mapElements, writer, typeOfExport, imagedest, "Palette", phaseCount, out paletteDummyId);
            GenerateReportSection<ReportElementGroup>(mapElements, writer, typeOfExport, imagedest, "Group", phaseCount, out groupDummyId);

            // Closes the root element; the writer has to be closed before any exporter reopens the
            // temp file.
            writer.WriteEndElement(); // END Report

            // Closing the writer flushes the XML into the stream, which is closed next.
            writer.Close();
            fs.Close();

            // Every branch reads the finished temp XML; only PDF does its work in the temp folder,
            // and the others write straight into destpath.
            switch (typeOfExport)
            {
                case ExportType.PDF:

                    ConvertXmlToPdf(tempFile, destpath, temppath, imageDirectoryPathPrefix);

                    break;
                case ExportType.CSV:

                    ReportPhase = String.Format("{0} of {1}: Creating CSV File", currentPhaseCount, phaseCount);
                    // Each section's CSV is written by its element through the first id of that
                    // section. Because every id of a section maps to the same shared element, that
                    // id is only a handle to it. Each section uses its own embedded stylesheet.
                    if (fixtureDummyId > 0)
                    {
                        mapElements[fixtureDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVFixture.xslt");
                    }
                    if (memDummyId > 0)
                    {
                        mapElements[memDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVPlaybackCue.xslt");
                    }
                    if (chaseDummyId > 0)
                    {
                        mapElements[chaseDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVPlaybackChase.xslt");
                    }
                    if (cueDummyId > 0)
                    {
                        mapElements[cueDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVPlaybackCueList.xslt");
                    }
                    if (paletteDummyId > 0)
                    {
                        mapElements[paletteDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVPalette.xslt");
                    }
                    if (groupDummyId > 0)
                    {
                        mapElements[groupDummyId].WriteCSV(tempFile, destpath, "Weltezo.Titan.Controllers.Console.ReportTemplates.CSVGroup.xslt");
                    }

                    // Cues, shapes and effects files are produced when any playback or palette
                    // section was written; fixtures or groups alone do not produce them.
                    if (memDummyId > 0 || chaseDummyId > 0 || cueDummyId > 0 || paletteDummyId > 0)
                    {
                        // Full Outputs
                        CreateCSVCues(tempFile, destpath);
                        CreateCSVShapes(tempFile, destpath);
                        CreateCSVEffects(tempFile, destpath);
                    }

                    // The show information file is written for every CSV export.
                    CreateCSVShowInfo(tempFile, destpath);

                    ReportProgress = 100;

                    break;
                case ExportType.XML:

                    ReportPhase = String.Format("{0} of {1}: Creating XML File", currentPhaseCount, phaseCount);

                    CreateXMLReport(tempFile, destpath);

                    ReportProgress = 100;

                    break;
                case ExportType.HTML:

                    ReportPhase = String.Format("{0} of {1}: Creating HTML File", currentPhaseCount, phaseCount);

                    // The logo is copied next to the report so the output can reference it
                    Stream imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.Weltezo_logo.png");
                    // The target is the report's Images folder, created earlier for HTML, under
                    // the name used by the Logo attribute.
                    using (FileStream imgFileStream = new FileStream(Path.Combine(imagedest, "Weltezo_logo.png"), FileMode.Create))
                    {
                        // The buffer is one byte longer than the resource, and the write length
                        // subtracts that byte again, so only the resource's length is written.
                        byte[] imgData = new byte[imageStream.Length + 1];
                        imageStream.Read(imgData, 0, Convert.ToInt32(imageStream.Length));
                        imgFileStream.Write(imgData, 0, Convert.ToInt32(imgData.Length - 1));
                        imgFileStream.Flush();
                    }

                    // Icons were saved under the Images folder during the section pass, so the
                    // relative prefix resolves against the report folder.
                    CreateHTMLReport(tempFile, destpath, imageDirectoryPathPrefix);

                    ReportProgress = 100;

                    break;
            }

            // Removes the temp XML and the PDF working files after the output exists in destpath.
            Directory.Delete(temppath, true);

            // Opens the report folder through the shell.
            Process.Start(destpath);

            // Final phase text, set after the folder has been opened.
            ReportPhase = StringEnum.GetDescription(BasicPhases.Finished);

        }

        /// <summary>
        /// Phase number shared by GenerateReport, GenerateReportSection and ConvertXmlToPdf; it is
        /// reset to 1 for each report and increased once per non-empty section.
        /// </summary>
        private int currentPhaseCount;

        /// <summary>
        /// Writes the XML section for all elements of type T
        /// </summary>
        /// <typeparam name="T">The report element type of the section</typeparam>
        /// <param name="mapElements">The element ids mapped to their report elements</param>
        /// <param name="xmlWriter">The writer of the report XML</param>
        /// <param name="typeOfExport">The export format</param>
        /// <param name="imagesPath">The directory icons are exported to</param>
        /// <param name="reportSection">The section name shown in the phase</param>
        /// <param name="phaseCount">The total number of phases</param>
        /// <param name="dummyId">The first element id of the section, or 0 if the section is empty</param>
        private void GenerateReportSection<T>(Dictionary<int, IReportElement> mapElements, XmlWriter xmlWriter, ExportType typeOfExport, string imagesPath, string reportSection, int phaseCount, out int dummyId)
        {
            // Counts the elements processed so far, used only for the progress percentage.
            int currentProgress = 0;
            List<int> elements = new List<int>();
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            bool timeCodeDisplayMode = Settings.TimeCodeDisplayMode;
            // Passed by ref to every element of this section, so elements can add to or reuse
            // fixture information; a new dictionary is made for each section, so nothing carries
            // over between sections.
            Dictionary<int, FixtureInfo> fixturesForReport = new Dictionary<int, FixtureInfo>();
            // Handles are fetched once per section for the session's section name and handed to
            // every element.
            var handlesForSections = Clients.Handles.GetShowSectionHandles(Session.SectionName);
            // Assigned before anything else because it is an out parameter; 0 means the section
            // wrote nothing.
            dummyId = 0; // Dummy ID

            // Get the required elements
            elements.AddRange(mapElements.Where(elem => elem.Value is T).Select(elem => elem.Key).ToList());

            if (elements.Count > 0)
            {
                // The phase shows the shared counter, for example "2 of 5: Creating Memory
                // Report". The first id becomes the out value, and its element's GetElementName
                // names the section element.
                ReportPhase = String.Format("{0} of {1}: Creating {2} Report", currentPhaseCount, phaseCount, reportSection);
                // Dummy ID
                dummyId = elements[0];

                // Start the section element
                xmlWriter.WriteStartElement(mapElements[dummyId].GetElementName());

                // Ids come from mapElements filtered to type T, in the order that enumeration
                // yields them.
                foreach (int id in elements)
                {
                    try
                    {
                        // The icon handler is attached only around this element's WriteXML, so any
                        // ExportIcon raised during the write is handled by OnExportIcon, and the
                        // shared element carries no handler once the write has succeeded.
                        mapElements[id].ExportIcon += OnExportIcon;
                        mapElements[id].WriteXML(id, Clients, xmlWriter, ns, typeOfExport, imagesPath, ref fixturesForReport, handlesForSections, timeCodeDisplayMode);
                        mapElements[id].ExportIcon -= OnExportIcon;
                        // Progress uses the count from before this element, rounded to two
                        // decimals; with 4 elements it reads 0, 25, 50 and 75 after each write,
                        // and 100 after the loop.
                        ReportProgress = (float)Math.Round(((double)currentProgress / (double)elements.Count * 100), 2);
                    }
                    catch (Exception ex)
                    {
                        // A failing element is logged as a warning and skipped; the remaining
                        // elements of the section are still written.
                        ExceptionManager.LogException(ex, TraceEventType.Warning);
                        continue;
                    }

                    currentProgress++;
                }

                xmlWriter.WriteEndElement();

                // Only non-empty sections advance the phase number.
                currentPhaseCount++;
            }

            // Always ends at 100, even when the section was empty.
            ReportProgress = 100.0f;
            currentProgress = 0;
            elements.Clear();
        }

        /// <summary>
        /// Converts the generated XML to a PDF report
        /// </summary>
        /// <param name="xmlFilePath">The generated XML file</param>
        /// <param name="pdfFilePath">The directory the PDF is written to</param>
        /// <param name="tempDirectoryPath">The temporary working directory</param>
        /// <param name="imageDirectoryPath">The prefix of image paths in the HTML</param>
        protected void ConvertXmlToPdf(string xmlFilePath, string pdfFilePath, string tempDirectoryPath, string imageDirectoryPath)
        {
            // The logo is copied next to the report so the output can reference it
            Stream imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.Weltezo_logo.png");
            // The logo goes into the temp folder, where the PDF path's HTML and icons also live.
            using (FileStream imgFileStream = new FileStream(Path.Combine(tempDirectoryPath, "Weltezo_logo.png"), FileMode.Create))
            {
                byte[] imgData = new byte[imageStream.Length + 1];
                imageStream.Read(imgData, 0, Convert.ToInt32(imageStream.Length));
                imgFileStream.Write(imgData, 0, Convert.ToInt32(imgData.Length - 1));
                imgFileStream.Flush();
            }

            // The HTML is written into the temp folder as HTMLReport.html, which is the page the
            // converter loads below.
            CreateHTMLReport(xmlFilePath, tempDirectoryPath, imageDirectoryPath);

            // Determine if we should bundle everything upfront. Otherwise, delayed until first conversion.
            string env = Environment.GetEnvironmentVariable("WKHTMLTOXSHARP_NOBUNDLES");
            // Bundles are registered unless the WKHTMLTOXSHARP_NOBUNDLES variable equals "true" in
            // any letter case. A 64-bit process registers both the 64-bit and 32-bit bundles; a
            // 32-bit process registers only the 32-bit one.
            if (env == null || env.ToLower() != "true")
            {
                // Register pdf 64- and 32-bit bundles (together with javascript support)
                if (Environment.Is64BitProcess)
                {
                    WkHtmlToXLibrariesManager.Register(new Win64NativeBundle());
                }

                WkHtmlToXLibrariesManager.Register(new Win32NativeBundle());
            }

            // Build output filenames
            try
            {
                // The converter is disposed at the end of the using block, after the PDF file has
                // been written.
                using (var pdfConverter = new MultiplexingConverter())
                {
                    string htmlPath = Path.Combine(tempDirectoryPath, "HTMLReport.html");
                    // The PDF goes straight into the report folder, not the temp folder, so it
                    // survives the temp folder's deletion.
                    string outputFile = Path.Combine(pdfFilePath, "PDFReport.pdf");
                    byte[] pdfBuffer = null;

                    // The phase total starts from the shared counter, which after the sections is
                    // one more than the number of non-empty sections; Begin then adds the
                    // converter's count less one. For example, two non-empty sections give 3, and
                    // a Begin value of 7 makes the total 9.
                    int phaseCount = currentPhaseCount;
                    int currentPhase = 1;

                    // Global settings
                    pdfConverter.GlobalSettings.Margin.Top = "10mm";
                    // All four margins are 10 mm and pages are landscape.
                    pdfConverter.GlobalSettings.Margin.Bottom = "10mm";
                    pdfConverter.GlobalSettings.Margin.Left = "10mm";
                    pdfConverter.GlobalSettings.Margin.Right = "10mm";
                    pdfConverter.GlobalSettings.Orientation = PdfOrientation.Landscape;

                    // Per object settings
                    pdfConverter.ObjectSettings.Web.PrintMediaType = true;
                    // Plugins and JavaScript are off and the print media type is used, so the page
                    // renders with its print styles.
                    pdfConverter.ObjectSettings.Web.EnablePlugins = false;
                    pdfConverter.ObjectSettings.Web.EnableJavascript = false;
                    pdfConverter.ObjectSettings.Page = htmlPath;
                    // Attach event listeners, allows following the progress of the conversion
                    pdfConverter.Begin += delegate(object s, EventArgs<int> e)
                    {
                        // phaseCount grows by the value Begin reports, less one.
                        phaseCount += e.Value - 1;
                    };
                    pdfConverter.ProgressChanged += delegate(object s, EventArgs<int, string> e)
                    {
                        // The converter's progress value is forwarded unchanged.
                        this.ReportProgress = e.Value;
                    };
                    pdfConverter.Error += delegate(object s, EventArgs<string> e)
                    {
                        // Converter errors are raised as an ApplicationException from inside this
                        // event handler.
                        throw new ApplicationException(String.Format("PDF conversion failed with error: {0}", e.Value));
                    };
                    pdfConverter.PhaseChanged += (s, phaseData) =>
                    {
                        // Maps the converter's phase number onto the report's numbering by
                        // counting back the 7 phases reserved in GenerateReport; for example, with
                        // phaseCount 9 and converter phase 2, currentPhase is 4.
                        currentPhase = phaseCount - 7 + phaseData.Value;
                        string phaseDesc = phaseData.Value2;
                        // The converter's "Printing" phase text is shown as "Saving".
                        if (phaseDesc.Contains("Printing"))
                        {
                            phaseDesc = phaseDesc.Replace("Printing", "Saving");
                        }
                        ReportPhase = String.Format("{0} of {1}: {2}", currentPhase, phaseCount, phaseDesc);
                    };
                    pdfConverter.Finished += (s, e) =>
                    {
                        // If the converter finishes before the last phase number, one more
                        // "Finishing Up" phase is shown at 100 percent.
                        if (currentPhase < phaseCount)
                        {
                            ReportPhase = String.Format("{0} of {1}: Finishing Up", ++currentPhase, phaseCount);
                            ReportProgress = 100;
                        }
                    };

                    // Do the work
                    pdfBuffer = pdfConverter.Convert();
                    // Convert returns the whole PDF in memory, and it is written in one go,
                    // replacing any existing file of that name.
                    File.WriteAllBytes(outputFile.Replace(Path.DirectorySeparatorChar, '/'), pdfBuffer);

                    // Did the file generate without exceptions?
                    if (!File.Exists(outputFile))
                    {
                        throw new ApplicationException("PDF conversion failed with error code: {0}\r\nError:\r\n{1}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the conversion leaves this method as an ApplicationException
                // that carries only the inner message.
                throw new ApplicationException(String.Format("There was an issue whilst trying to execute the PDF converter. Details: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Transforms the generated XML to an HTML report
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the report is written to</param>
        /// <param name="imagePathPrefix">The prefix of image paths in the HTML</param>
        protected void CreateHTMLReport(string tempfile, string destinationpath, string imagePathPrefix)
        {
            // Always named HTMLReport.html, so for PDF it lands in the temp folder, where
            // ConvertXmlToPdf expects it.
            string htmlFile = Path.Combine(destinationpath, "HTMLReport.html");

            var xlstArgumentList = new XsltArgumentList();
            // Passes the prefix to the stylesheet's ImagePathPrefix parameter, with no namespace
            // URI.
            xlstArgumentList.AddParam("ImagePathPrefix", "", imagePathPrefix);

            // Transform generated XML to HTML
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            // The stylesheet is read from an embedded resource in this assembly, as are all the
            // templates used below.
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.HTML.xslt"));
            xslTransform.Load(stylesheet);

            FileStream fs = new FileStream(htmlFile, FileMode.Create);

            // The output is UTF-8, although the input XML was written as UTF-16.
            XmlWriter writer = new XmlTextWriter(fs, Encoding.UTF8);

            // Transform reads the temp XML by its path.
            xslTransform.Transform(tempfile, xlstArgumentList, writer);

            writer.Close();
            fs.Close();
        }

        /// <summary>
        /// Transforms the generated XML to an XML report
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the report is written to</param>
        protected void CreateXMLReport(string tempfile, string destinationpath)
        {
            string xmlFile = Path.Combine(destinationpath, "XMLReport.xml");

            // Transform generated XML to the report XML
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.XML.xslt"));
            xslTransform.Load(stylesheet);

            // Uses the stylesheet's own OutputSettings, so its xsl:output declaration decides the
            // encoding and indentation of XMLReport.xml.
            XmlWriter writer = XmlWriter.Create(xmlFile, xslTransform.OutputSettings);

            xslTransform.Transform(tempfile, writer);

            writer.Close();
        }

        /// <summary>
        /// Transforms the generated XML to a CSV file of cues, deleted if empty
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the file is written to</param>
        protected void CreateCSVCues(string tempfile, string destinationpath)
        {
            // Overwrites any Cues.csv already in the folder.
            string csvFile = Path.Combine(destinationpath, "Cues.csv");

            // Transform generated XML to CSV
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.CSVCue.xslt"));
            xslTransform.Load(stylesheet);

            Stream fs = new FileStream(csvFile, FileMode.Create);

            // This writer provides the Empty check below, which tells whether the transform wrote
            // any output.
            XmlRawTextWriter writer = new XmlRawTextWriter(fs, Encoding.UTF8);

            xslTransform.Transform(tempfile, writer);

            bool emptyFile = false;

            // The result is read before Close, but the delete waits until the stream is closed,
            // because the file cannot be removed while it is still open.
            if (writer.Empty())
            {
                emptyFile = true;
            }

            writer.Close();
            fs.Close();

            if (emptyFile)
            {
                File.Delete(csvFile);
            }
        }

        /// <summary>
        /// Transforms the generated XML to a CSV file of shapes, deleted if empty
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the file is written to</param>
        protected void CreateCSVShapes(string tempfile, string destinationpath)
        {
            // Same steps as CreateCSVCues with the shape stylesheet, writing Shapes.csv and
            // removing it when nothing was written.
            string csvFile = Path.Combine(destinationpath, "Shapes.csv");

            // Transform generated XML to CSV
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.CSVShape.xslt"));
            xslTransform.Load(stylesheet);

            Stream fs = new FileStream(csvFile, FileMode.Create);

            XmlRawTextWriter writer = new XmlRawTextWriter(fs, Encoding.UTF8);

            xslTransform.Transform(tempfile, writer);

            bool emptyFile = false;

            if (writer.Empty())
            {
                emptyFile = true;
            }

            writer.Close();
            fs.Close();

            if (emptyFile)
            {
                File.Delete(csvFile);
            }
        }

        /// <summary>
        /// Transforms the generated XML to a CSV file of effects, deleted if empty
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the file is written to</param>
        protected void CreateCSVEffects(string tempfile, string destinationpath)
        {
            // Same steps with the effect stylesheet, writing Effects.csv and removing it when
            // empty.
            string csvFile = Path.Combine(destinationpath, "Effects.csv");

            // Transform generated XML to CSV
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.CSVEffect.xslt"));
            xslTransform.Load(stylesheet);

            Stream fs = new FileStream(csvFile, FileMode.Create);

            XmlRawTextWriter writer = new XmlRawTextWriter(fs, Encoding.UTF8);

            xslTransform.Transform(tempfile, writer);

            bool emptyFile = false;

            if (writer.Empty())
            {
                emptyFile = true;
            }

            writer.Close();
            fs.Close();

            if (emptyFile)
            {
                File.Delete(csvFile);
            }
        }

        /// <summary>
        /// Transforms the generated XML to a text file of show information, deleted if empty
        /// </summary>
        /// <param name="tempfile">The generated XML file</param>
        /// <param name="destinationpath">The directory the file is written to</param>
        protected void CreateCSVShowInfo(string tempfile, string destinationpath)
        {
            // Named ShowInfo.txt, though it is built exactly like the CSV files; it is removed
            // when the stylesheet writes nothing.
            string csvFile = Path.Combine(destinationpath, "ShowInfo.txt");

            // Transform generated XML to text
            XslCompiledTransform xslTransform = new XslCompiledTransform();
            XmlReader stylesheet = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Weltezo.Titan.Controllers.Console.ReportTemplates.CSVShow.xslt"));
            xslTransform.Load(stylesheet);

            Stream fs = new FileStream(csvFile, FileMode.Create);

            XmlRawTextWriter writer = new XmlRawTextWriter(fs, Encoding.UTF8);

            xslTransform.Transform(tempfile, writer);

            bool emptyFile = false;

            if (writer.Empty())
            {
                emptyFile = true;
            }

            writer.Close();
            fs.Close();

            if (emptyFile)
            {
                File.Delete(csvFile);
            }
        }

        #region Export Icons

        /// <summary>
        /// Renders the requested icon and saves it as a PNG file
        /// </summary>
        /// <param name="sender">The report element</param>
        /// <param name="e">The icon and its destination</param>
        private void OnExportIcon(object sender, IconExportEvent e)
        {
            // Ids of 0 or below produce no file.
            if (e.IconId > 0)
            {
                // Renders at 60 by 45 with uniform stretch; Data holds the encoded image that the
                // Bitmap is decoded from.
                var iconRenderResult = Clients.TitanIcons.GetRenderedIcon(e.IconId, 60, 45, AcwGraphicStretchMode.Uniform);
                Bitmap bitmap = new Bitmap(new MemoryStream(iconRenderResult.Data));
                // The file name is the icon id plus ".png" inside e.Destination, so icon 12
                // becomes "12.png", and a repeated icon overwrites its earlier file.
                using (FileStream fileStream = new FileStream(Path.Combine(e.Destination, e.IconId.ToString() + ".png"), FileMode.Create))
                {
                    // Looks up the PNG encoder by its format GUID; when none is found, the file
                    // opened above is left empty.
                    ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageEncoders().Where(codec => codec.FormatID.Equals(ImageFormat.Png.Guid)).FirstOrDefault();
                    if (imageCodecInfo != null)
                    {
                        EncoderParameters myEncoderParameters = new EncoderParameters();
                        // Asks the PNG encoder for 8-bit colour depth.
                        myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (byte)8);

                        bitmap.Save(fileStream, imageCodecInfo, myEncoderParameters);
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Titan Session and Settings

        /// <summary>
        /// The Titan session used by the clients
        /// </summary>
        public virtual ITitanSession Session
        {
            // Delegates to Clients, so the controller and its clients always share one session.
            get { return Clients.Session; }
            set
            {
                // Assigning moves Clients' connection handlers over to the new session.
                Clients.Session = value;
            }
        }

        /// <summary>
        /// The settings controller
        /// </summary>
        public SettingsController Settings { get; set; }

        #endregion

        #region XmlPropertyAccess

        public override string XmlNodeName
        {
            get { return ""; }
        }

        #endregion

        #region ReportsClients

        /// <summary>
        /// The states clients responsible for all outbound requests
        /// </summary>
        public class ReportsClients
        {
            #region Members

            /// <summary>
            /// The Titan session
            /// </summary>
            private ITitanSession session;

            #region Titan clients

            /// <summary>
            /// Each adaptor stays null until OnSessionConnected fills it and returns to null on
            /// disconnect; the accessors below expose their Client.
            /// </summary>
            private TitanClientAdaptor<ITimecode, INullInterface> timecodeClient;

            /// <summary>
            /// Supplies the playback list that the menu GenerateReport filters into memories,
            /// chases and cue lists.
            /// </summary>
            private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;

            private TitanClientAdaptor<IFixtures, INullInterface> titanFixturesClient;

            private TitanClientAdaptor<IPaletteLibrary, INullInterface> titanPalettesClient;

            private TitanClientAdaptor<IGroups, INullInterface> titanGroupsClient;

            private TitanClientAdaptor<ICurveLibrary, INullInterface> titanCurveLibraryClient;

            private TitanClientAdaptor<IPixelMapper, INullInterface> titanPixelMapperClient;

            private TitanClientAdaptor<IShapeLibrary, INullInterface> titanShapeLibraryClient;

            /// <summary>
            /// Provides the current show, whose name is used for the report folder and the root
            /// attribute.
            /// </summary>
            private TitanClientAdaptor<IShow, INullInterface> titanShowClient;

            /// <summary>
            /// Provides the section handles fetched once per report section.
            /// </summary>
            private TitanClientAdaptor<IHandles, INullInterface> titanHandlesClient;

            /// <summary>
            /// Renders the icons saved by OnExportIcon.
            /// </summary>
            private TitanClientAdaptor<IIcons, INullInterface> titanIconsClient;

            #endregion

            #endregion

            #region Connection

            /// <summary>
            /// Gets or sets the Session for authenication
            /// </summary>
            public ITitanSession Session
            {
                get { return session; }
                set
                {
                    // Unsubscribes from the previous session first, so a replaced session no
                    // longer changes these clients.
                    if (session != null)
                    {
                        session.Connected -= OnSessionConnected;
                        session.Disconnected -= OnSessionDisconnected;
                    }

                    session = value;

                    if (session != null)
                    {
                        session.Connected += OnSessionConnected;
                        session.Disconnected += OnSessionDisconnected;
                    }
                }
            }

            #endregion

            #region Accessors

            /// <summary>
            /// Timecode client for sending messages
            /// </summary>
            public virtual ITimecode Timecode
            {
                get
                {
                    // Each accessor returns null while its adaptor is unset, that is, before the
                    // session connects or after it disconnects.
                    if (timecodeClient != null)
                    {
                        return timecodeClient.Client;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Cuelibrary client for sending messages
            /// </summary>
            public virtual ICueLibrary CueLibrary
            {
                get
                {
                    if (cueLibraryClient != null)
                    {
                        return cueLibraryClient.Client;
                    }

                    return null;
                }
            }

            public virtual IFixtures Fixtures
            {
                get
                {
                    if (titanFixturesClient != null)
                    {
                        return titanFixturesClient.Client;
                    }

                    return null;
                }
            }

            public virtual IPaletteLibrary TitanPalettes
            {
                get
                {
                    if (titanPalettesClient != null)
                    {
                        return titanPalettesClient.Client;
                    }

                    return null;
                }
            }

            public virtual IGroups TitanGroups
            {
                get
                {
                    if (titanGroupsClient != null)
                    {
                        return titanGroupsClient.Client;
                    }

                    return null;
                }
            }

            public virtual ICurveLibrary TitanCurveLibrary
            {
                get
                {
                    if (titanCurveLibraryClient != null)
                    {
                        return titanCurveLibraryClient.Client;
                    }

                    return null;
                }
            }

            public virtual IPixelMapper TitanPixelMapper
            {
                get
                {
                    if (titanPixelMapperClient != null)
                    {
                        return titanPixelMapperClient.Client;
                    }

                    return null;
                }
            }

            public virtual IShapeLibrary TitanShapeLibrary
            {
                get
                {
                    if (titanShapeLibraryClient != null)
                    {
                        return titanShapeLibraryClient.Client;
                    }

                    return null;
                }
            }

            public virtual IShow Show
            {
                get
                {
                    if (titanShowClient != null)
                    {
                        return titanShowClient.Client;
                    }

                    return null;
                }
            }

            public virtual IHandles Handles
            {
                get
                {
                    if (titanHandlesClient != null)
                    {
                        return titanHandlesClient.Client;
                    }

                    return null;
                }
            }

            public virtual IIcons TitanIcons
            {
                get
                {
                    if (titanIconsClient != null)
                    {
                        return titanIconsClient.Client;
                    }

                    return null;
                }
            }

            protected virtual void OnSessionConnected(object sender, EventArgs e)
            {
                // Fetches all eleven adaptors from the session when it connects.
                timecodeClient = Session.GetClient<ITimecode>();
                cueLibraryClient = Session.GetClient<ICueLibrary>();
                titanFixturesClient = Session.GetClient<IFixtures>();
                titanPalettesClient = Session.GetClient<IPaletteLibrary>();
                titanGroupsClient = Session.GetClient<IGroups>();
                titanCurveLibraryClient = Session.GetClient<ICurveLibrary>();
                titanPixelMapperClient = Session.GetClient<IPixelMapper>();
                titanShapeLibraryClient = Session.GetClient<IShapeLibrary>();
                titanShowClient = Session.GetClient<IShow>();
                titanHandlesClient = Session.GetClient<IHandles>();
                titanIconsClient = Session.GetClient<IIcons>();
            }

            protected virtual void OnSessionDisconnected(object sender, EventArgs e)
            {
                // Drops every adaptor, so all accessors return null after a disconnect.
                timecodeClient = null;
                cueLibraryClient = null;
                titanFixturesClient = null;
                titanPalettesClient = null;
                titanGroupsClient = null;
                titanCurveLibraryClient = null;
                titanPixelMapperClient = null;
                titanShapeLibraryClient = null;
                titanShowClient = null;
                titanHandlesClient = null;
                titanIconsClient = null;
            }

            #endregion
        }

        #endregion
    }
}
