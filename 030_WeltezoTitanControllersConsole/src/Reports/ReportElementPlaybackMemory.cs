/*
 * Writes the report entry for one playback's memory cue and turns the written XML into CSV.
 * WriteXML gathers the playback, its cue, curve name, fixtures, pixel-map effects, shapes and
 * handle location from the session and serializes them as one PlaybackCueInfo. For HTML or PDF it
 * first raises ExportIcon when the playback has an icon. The fixtureMapping dictionary is shared
 * with the caller, so fixtures built here are reused by later calls. WriteCSV runs an embedded
 * stylesheet over the XML through XmlRawTextWriter, which writes text unescaped. ShapeInfo
 * flattens a shape's settings into display strings for serialization.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Titan.Controllers.Session;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.ServiceModel;
using System.IO;
using System.Windows.Interop;
using System.Xml;
using System.Reflection;
using System.Xml.Xsl;
using System.Text;
using Weltezo.Titan.Controllers.Console.Reports;

namespace Weltezo.Titan.Controllers.Console.Reports
{
    public class ReportElementPlaybackMemory : IReportElement
    {
        public event ExportIconHandler ExportIcon;
        /// <summary>
        /// Raises ExportIcon with this element as sender. With no subscribers nothing happens.
        /// </summary>
        public void RiseExportIcon(IconExportEvent e)
        {
            if (ExportIcon != null)
                ExportIcon(this, e);
        }
        public void WriteXML(int Id, ReportsController.ReportsClients Session, XmlWriter xmlwriter, XmlSerializerNamespaces ns, ExportType typeOfExport, string iconDestination, ref Dictionary<int, FixtureInfo> fixtureMapping, List<AcwHandle> allHandles, bool timeCodeDisplayMode)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PlaybackCueInfo));
            var p = Session.CueLibrary.GetPlayback(Id);
            // Icons are exported only when IconId is positive and the export is HTML or PDF. Other
            // export types skip them.
            if (p.IconId > 0)
            {
                if (typeOfExport == ExportType.HTML || typeOfExport == ExportType.PDF)
                {
                    this.RiseExportIcon(new IconExportEvent(iconDestination, p.IconId));
                }
            }

            var thisPlaybackCues = Session.CueLibrary.GetPlaybackMemory(Id);
            var pCurrentCueId = Session.CueLibrary.GetPlaybackMemory(Id).Id;
            var fixturesInThisCue = new List<FixtureInfo>();
            
            var thisCueEffects = new List<Weltezo.Acw.Titan.PixelMapper.AcwPixelMapEffectInformation>();
            var thisCueShapes = new List<Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation>();

            // The curve is looked up by the cue's Curve id, and only its name is kept.
            var curveName = Session.TitanCurveLibrary.GetCurve(thisPlaybackCues.Curve).Name;

            // A fixture already in fixtureMapping is reused. Otherwise its details, usage lists
            // and handle location are fetched, and the result is cached for later calls.
            foreach (var fixId in thisPlaybackCues.FixturesInThisCue.Select(loc => loc.Id))
            {
                if (fixtureMapping.ContainsKey(fixId))
                {
                    fixturesInThisCue.Add(fixtureMapping[fixId]);
                }
                else
                {
                    try
                    {
                        var fixture = Session.Fixtures.GetFixture(fixId);
                        var modeInfo = Session.Fixtures.GetFixtureModelModeInfoForFixtureId(fixId);
                        var behaviour = Session.Fixtures.GetFixturesBehaviour(new List<int>() { fixId }).FirstOrDefault();
                        var cuesUsedIn = Session.CueLibrary.GetCuesWhereFixtureUsed(fixId);
                        var plbksUsedIn = Session.CueLibrary.GetPlaybacksWhereFixtureUsed(fixId);
                        var palsUsedIn = Session.CueLibrary.GetPalettesWhereFixtureUsed(fixId);
                        var handleFound = allHandles.FirstOrDefault(handle => handle.TitanId == fixId);
                        // A fixture without a matching handle keeps a default location.
                        var loc = new AcwHandleLocation();
                        if (handleFound != null)
                        {
                            loc = handleFound.HandleLocation;
                        }
                        var thisFixture = new FixtureInfo(fixture, modeInfo, behaviour, cuesUsedIn, plbksUsedIn, palsUsedIn, loc);
                        fixtureMapping.Add(fixId, thisFixture);
                        fixturesInThisCue.Add(thisFixture);
                    }
                    catch (FaultException<Acw.Titan.TitanFixtureNotFoundException>) // this is when the interface goes to instant crashout and we want to keep going regardless
                    {
                        // The placeholder is added to this cue's list but not cached, so a later
                        // lookup of the same id tries the session again.
                        fixturesInThisCue.Add(new FixtureInfo());
                    }
                }                
            }
            foreach (var effectId in thisPlaybackCues.CueEffects)
                thisCueEffects.Add(Session.TitanPixelMapper.GetEffect(effectId));
            foreach (var shape in thisPlaybackCues.CueShapes)
            {
                // Pixel and Pan shapes are left out. Every other shape is fetched by ShapeId.
                if (shape.ShapeType != Acw.Titan.AcwShapeType.Pixel && shape.ShapeType != Acw.Titan.AcwShapeType.Pan)
                    thisCueShapes.Add(Session.TitanShapeLibrary.GetShapeInfo(shape.ShapeId));
            }

            // The playback's handle is matched on TitanId equal to the playback id, with a default
            // location when none is found.
            var playbackHandle = allHandles.FirstOrDefault(handle => handle.TitanId == Id);
            AcwHandleLocation loc2 = new AcwHandleLocation();
            if (playbackHandle != null)
            {
                loc2 = playbackHandle.HandleLocation;
            }
            
            serializer.Serialize(xmlwriter, new PlaybackCueInfo(p, thisPlaybackCues, fixturesInThisCue, thisCueEffects, thisCueShapes, curveName, loc2, timeCodeDisplayMode), ns);           
        }

        /// <summary>
        /// Writes destinationpath plus "MemoryCues.csv", creating or overwriting it. The
        /// transformation argument names an embedded resource in this assembly holding the
        /// stylesheet, and sourcefile is the XML to transform.
        /// </summary>
        public void WriteCSV(string sourcefile, string destinationpath, string transformation)
        {
            //transform xml to CSV
            string output = System.IO.Path.Combine(destinationpath, GetElementName() + ".csv");
            XslCompiledTransform myXslTrans = new XslCompiledTransform(true);
            XmlReader reader = XmlReader.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(transformation));
            myXslTrans.Load(reader);
            FileStream f = new FileStream(output, FileMode.Create);
            XmlRawTextWriter writer = new XmlRawTextWriter(f, System.Text.Encoding.UTF8);
            myXslTrans.Transform(sourcefile, writer);
            // The writer is closed before the stream so its buffered output is flushed into the
            // file first.
            writer.Close();
            f.Close();           
        }

        /// <summary>
        /// Also used as the CSV file name stem.
        /// </summary>
        public string GetElementName()
        {
            return "MemoryCues";
        }
    }

    /// <summary>
    /// Each attribute is a computed string with an empty setter, because XmlSerializer writes only
    /// properties that have both a getter and a setter.
    /// </summary>
    [Serializable, XmlRoot("ShapeInfo", IsNullable = false)]

    public class ShapeInfo
    {
        /// <summary>
        /// These defaults apply when the shape is not the effect subtype: empty strings and a
        /// spread of 1, while the doubles stay 0.
        /// </summary>
        string beats = string.Empty;
        int spread = 1;
        string direction = string.Empty;
        string layers = string.Empty;
        string fixtureIds = string.Empty;

        [XmlIgnore]
        public PixelMapper.Info.Shapes.ShapeInfoBase Info;

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get { return Info.Legend; } set { } }
        [XmlAttribute(AttributeName = "ShapeId")]
        public string ShapeId { get { return Info.Id.ToString(); } set { } }
        bool reversed;
        [XmlAttribute(AttributeName = "Reversed")]
        public string Reversed
        {
            get
            {
                if (!this.reversed)
                    return "No";
                else
                    return "Yes";
            }
            set { }

        }
        double fixtureOverlap;

        [XmlAttribute(AttributeName = "FixtureOverlap")]
        public string FixtureOverlap { get { return fixtureOverlap.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%"; } set { } }

        double speed;

        /// <summary>
        /// For example, a speed of 120 gives "120 BPM", and BeatsPerCycle 4 gives "4x".
        /// </summary>
        [XmlAttribute(AttributeName = "Speed")]
        public string Speed { get { return speed.ToString(System.Globalization.CultureInfo.InvariantCulture) + " BPM"; } set { } }

        [XmlAttribute(AttributeName = "BeatsPerCycle")]
        public string BeatsPerCycle { get { return beats + "x"; } set { } }
        double size;

        [XmlAttribute(AttributeName = "Size")]
        public string Size { get { return size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%"; } set { } }

        [XmlAttribute(AttributeName = "Spread")]
        public string Spread { get { return spread.ToString(System.Globalization.CultureInfo.InvariantCulture); } set { } }

        double phase;
        [XmlAttribute(AttributeName = "Phase")]
        public string Phase { get { return phase.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%"; } set { } }

        double phaseOffset;

        [XmlAttribute(AttributeName = "PhaseOffset")]
        public string PhaseOffset { get { return phaseOffset.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%"; } set { } }
        [XmlAttribute(AttributeName = "Direction")]
        public string Direction { get { return direction; } set { } }
        [XmlAttribute(AttributeName = "Layers")]
        public string Layers { get { return layers; } set { } }
        [XmlAttribute(AttributeName = "Fixtures")]
        public string Fixtures { get { return fixtureIds; } set { } }
        public ShapeInfo()
        {
            this.Info = null;
        }
        /// <summary>
        /// Fields are filled only when ShapeInformation is the shape-effect subtype. Layer ids and
        /// fixture ids are comma-joined, for example "3,7,9".
        /// </summary>
        public ShapeInfo(Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation shaInf)
        {
            this.Info = shaInf.ShapeInformation;
            var shaInfEffect = Info as Titan.PixelMapper.Info.Shapes.ShapeInfo;
            if (shaInfEffect != null)
            {
                this.reversed = shaInfEffect.IsReversed;
                this.fixtureOverlap = shaInfEffect.FixtureOverlap * 100;
                this.speed = shaInfEffect.Speed;
                this.beats = shaInfEffect.BeatsPerCycle.ToString();
                this.size = shaInfEffect.Size * 100;
                this.spread = shaInfEffect.Spread;
                this.phase = shaInfEffect.Phase * 100;
                this.phaseOffset = shaInfEffect.PhaseOffset * 100;
                this.direction = shaInfEffect.Direction.DisplayName;
                this.layers = string.Join(",", shaInfEffect.Layers.Select(lay => lay.Id));
                this.fixtureIds = string.Join(",", shaInfEffect.FixtureIds);

            }
        }
    }

    /// <summary>
    /// WriteString goes through WriteRaw, so transformed text is not XML-escaped. For example, "a
    /// &amp; b" stays as is instead of becoming "a &amp;amp; b", which keeps the CSV output
    /// literal.
    /// </summary>
    public class XmlRawTextWriter : System.Xml.XmlTextWriter
    {
        bool empty = true;
        public XmlRawTextWriter(System.IO.Stream w, System.Text.Encoding encoding)
            : base(w, encoding)
        {
        }
        public XmlRawTextWriter(string filename, System.Text.Encoding encoding)
            : base(filename, encoding)
        {
        }
        public override void WriteString(string text)
        {
            this.WriteRaw(text);
            empty = false;
        }
        /// <summary>
        /// Returns true until the first WriteString call.
        /// </summary>
        public bool Empty()
        {
            return empty;
        }
    }
}
