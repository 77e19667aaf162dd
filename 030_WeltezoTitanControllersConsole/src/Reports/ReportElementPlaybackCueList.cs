/*
 * Serializes one cue list playback into the report XML and turns a finished report XML file into a
 * CSV through an embedded XSLT. WriteXML walks every cue of the list in order. For each cue it
 * stores the cue, its fixtures, pixel-map effects, non-dynamic and non-ramp shapes, and curve name
 * in dictionaries keyed by cue id. It then adds the playback's handle location and the timer info
 * of its timecode, and serializes a PlaybackCueListInfo into the caller's writer. Fixture details
 * go through the caller's fixtureMapping cache, which lasts across calls that share the
 * dictionary. WriteCSV needs only its paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.Reports
{
   public class ReportElementPlaybackCueList : IReportElement
   {
      /// <summary>
      /// Exports the icon to the destination folder
      /// </summary>
      public event ExportIconHandler ExportIcon;

      /// <summary>
      /// This method is invocated when the icon need to be exported
      /// </summary>
      /// <param name="e">Argument of the parameter</param>
      public void RiseExportIcon(IconExportEvent e)
      {
         // With no subscribers the event is null, so the raise is skipped instead of throwing.
         if (ExportIcon != null)
         {
            ExportIcon(this, e);
         }
      }

      /// <summary>
      /// This method write the xml for the playback.
      /// </summary>
      /// <param name="Id">Identifier</param>
      /// <param name="Session">Session</param>
      /// <param name="xmlwriter">Writer for the XML</param>
      /// <param name="ns">Namespace</param>
      /// <param name="typeOfExport">Type export xml or csv</param>
      /// <param name="iconDestination">fodler for the icons</param>
      /// <param name="fixtureMapping">Fixture mapping</param>
      public void WriteXML(int Id, ReportsController.ReportsClients Session, XmlWriter xmlwriter, XmlSerializerNamespaces ns, ExportType typeOfExport, string iconDestination, ref Dictionary<int, FixtureInfo> fixtureMapping, List<Acw.Titan.Handles.AcwHandle> allHandles, bool timeCodeDisplayMode)
      {
         var chaseSerializer = new XmlSerializer(typeof(PlaybackCueListInfo));
         var chase = Session.CueLibrary.GetPlayback(Id);
         if (chase.IconId > 0)
         {
            // An icon is requested only for a positive IconId on an HTML or PDF export.
            if (typeOfExport == ExportType.HTML || typeOfExport == ExportType.PDF)
            {
               RiseExportIcon(new IconExportEvent(iconDestination, chase.IconId));
            }
         }
         // The as cast gives null unless the playback is a PlaybackCueListInformation, so Id must
         // name a cue list for its cues to be read.
         var chaseT = chase as PlaybackCueListInformation;

         // These dictionaries share the cue ids of chaseT.Cues as keys; a repeated cue id would
         // make Add throw ArgumentException.
         var cues = new Dictionary<int, PlaybackCueInformation>();
         var fixturesInThisCue = new Dictionary<int, List<FixtureInfo>>();

         var effects = new Dictionary<int, List<Acw.Titan.PixelMapper.AcwPixelMapEffectInformation>>();
         var shapes = new Dictionary<int, List<Acw.Titan.Shapes.AcwShapeEffectInformation>>();
         var curves = new Dictionary<int, string>();

         foreach (var cueId in chaseT.Cues)
         {
            var cue = Session.CueLibrary.GetPlaybackCue(Id, cueId);
            // Each fetched cue is marked as cue list mode before it is stored.
            cue.Mode = AcwCueMode.ModeCueList;
            cues.Add(cueId, cue);

            var fixturesInThisCue_ = new List<FixtureInfo>();

            foreach (var fixId in (from loc in cue.FixturesInThisCue select loc.Id))
            {
               // A fixture already in the cache is reused; for cue fixtures 3 and 8 with 3 mapped,
               // only 8 is fetched.
               if (fixtureMapping.ContainsKey(fixId))
               {
                  fixturesInThisCue_.Add(fixtureMapping[fixId]);
               }
               else
               {
                  FixtureInfo fixInfo;
                  // All lookups finish before the Add, so a failure leaves the id uncached for a
                  // retry on a later cue.
                  try
                  {
                     var fix = Session.Fixtures.GetFixture(fixId);
                     var modeInfo = Session.Fixtures.GetFixtureModelModeInfoForFixtureId(fixId);
                     var behaviours = Session.Fixtures.GetFixturesBehaviour(new List<int> { fixId }).FirstOrDefault();
                     var cuesUsed = Session.CueLibrary.GetCuesWhereFixtureUsed(fixId);
                     var chases1 = Session.CueLibrary.GetPlaybacksWhereFixtureUsed(fixId);
                     var palettes = Session.CueLibrary.GetPalettesWhereFixtureUsed(fixId);
                     var handle = allHandles.FirstOrDefault(candidate => candidate.TitanId == fixId);
                     var handleLocation = new Acw.Titan.Handles.AcwHandleLocation();
                     if (handle != null)
                     {
                        handleLocation = handle.HandleLocation;
                     }

                     fixInfo = new FixtureInfo(fix, modeInfo, behaviours, cuesUsed, chases1, palettes, handleLocation);

                     fixtureMapping.Add(fixId, fixInfo);
                     fixturesInThisCue_.Add(fixInfo);
                  }
                  catch (FaultException<TitanFixtureNotFoundException>)
                  {
                     // Only a not-found fault is caught; the uncached placeholder keeps one entry
                     // per fixture id, and other faults leave WriteXML.
                     fixturesInThisCue_.Add(new FixtureInfo());
                  }
               }
            }
            // A cue without fixtures maps to null, not to an empty list; effects and shapes below
            // follow the same rule.
            if (fixturesInThisCue_.Count == 0)
            {
               fixturesInThisCue.Add(cueId, null);
            }
            else
            {
               fixturesInThisCue.Add(cueId, fixturesInThisCue_);
            }

            var effects_ = new List<Acw.Titan.PixelMapper.AcwPixelMapEffectInformation>();
            foreach (var effect in cue.CueEffects)
            {
               effects_.Add(Session.TitanPixelMapper.GetEffect(effect));
            }
            if (effects_.Count == 0)
            {
               effects.Add(cueId, null);
            }
            else
            {
               effects.Add(cueId, effects_);
            }

            var shapes_ = new List<Acw.Titan.Shapes.AcwShapeEffectInformation>();
            foreach (var shape in cue.CueShapes)
            {
               // Dynamic and ramp shapes are skipped; all other shapes are fetched by ShapeId.
               if (shape.ShapeType != AcwShapeType.Dynamic
                   && shape.ShapeType != AcwShapeType.Ramp)
               {
                  shapes_.Add(Session.TitanShapeLibrary.GetShapeInfo(shape.ShapeId));
               }
            }
            if (shapes_.Count == 0)
            {
               shapes.Add(cueId, null);
            }
            else
            {
               shapes.Add(cueId, shapes_);
            }

            // Every cue gets a curve name, so curves has the same keys as cues.
            curves.Add(cueId, Session.TitanCurveLibrary.GetCurve(cue.Curve).Name);
         }

         // Get handle location
         var handle1 = allHandles.FirstOrDefault(handle => handle.TitanId == Id);
         // The list's own handle is matched by TitanId; without one, a default location is used.
         var location = new Acw.Titan.Handles.AcwHandleLocation();
         if (handle1 != null)
         {
            location = handle1.HandleLocation;
         }

         // The timer info is looked up with the playback's TimecodeId and goes into
         // PlaybackCueListInfo beside timeCodeDisplayMode.
         var timestamp = Session.Timecode.GetTimerInfo(chase.TimecodeId);

         var info = new PlaybackCueListInfo(chase, chaseT, timestamp, cues, fixturesInThisCue, effects, shapes, curves, location, timeCodeDisplayMode);
         chaseSerializer.Serialize(xmlwriter, info, ns);
      }

      /// <summary>
      /// This method write the csv for the playback.
      /// </summary>
      /// <param name="sourcefile">XML file to transform</param>
      /// <param name="destinationpath">Folder for the csv file</param>
      /// <param name="transformation">Name of the embedded transformation</param>
      public void WriteCSV(string sourcefile, string destinationpath, string transformation)
      {
         // The name comes from GetElementName, giving CueLists.csv in destinationpath;
         // FileMode.Create overwrites an existing file.
         string output = Path.Combine(destinationpath, GetElementName() + ".csv");
         XslCompiledTransform xslt;
         // Passing true enables debugging support in XslCompiledTransform.
         xslt = new XslCompiledTransform(true);
         // The transformation must name a manifest resource of this assembly exactly, or the
         // stream is null and XmlReader.Create throws.
         XmlReader xslReader = XmlReader.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(transformation)); xslt.Load(xslReader);
         FileStream fileStream = new FileStream(output, FileMode.Create);
         XmlRawTextWriter writer = new XmlRawTextWriter(fileStream, Encoding.UTF8);
         xslt.Transform(sourcefile, writer);
         // The writer is closed before the stream it writes into.
         writer.Close();
         fileStream.Close();
      }

      /// <summary>
      /// Gets the xml element name
      /// </summary>
      public string GetElementName()
      {
         return "CueLists";
      }
   }
}
