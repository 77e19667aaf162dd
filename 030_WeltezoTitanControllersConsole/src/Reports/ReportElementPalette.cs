/*
 * Serializes one palette playback into the report XML and turns a finished report XML file into a
 * CSV through an embedded XSLT. WriteXML fetches the playback, raises ExportIcon for HTML and PDF
 * exports, and gathers the data of the first cue: its fixtures, pixel-map effects, non-dynamic and
 * non-ramp shapes, and curve name. It adds the playback's handle location, builds a PaletteInfo
 * and serializes it into the caller's writer. Fixture details are cached in the caller's
 * fixtureMapping, so a fixture already resolved through the same dictionary needs no further
 * service calls. WriteCSV uses no state from WriteXML.
 */
using Weltezo.Acw.Titan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace Weltezo.Titan.Controllers.Console.Reports
{
   public class ReportElementPalette : IReportElement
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
         var paletteSerializer = new XmlSerializer(typeof(PaletteInfo));
         var palette = Session.CueLibrary.GetPlayback(Id);
         // An icon is requested only when IconId is positive and the export is HTML or PDF; every
         // other combination skips the event.
         if (palette.IconId > 0)
         {
            if (typeOfExport == ExportType.HTML || typeOfExport == ExportType.PDF)
            {
               RiseExportIcon(new IconExportEvent(iconDestination, palette.IconId));
            }
         }

         // Only the first cue of the palette is reported, so the palette must hold at least one
         // cue or this index throws.
         var cue = Session.CueLibrary.GetPlaybackCue(Id, palette.Cues[0]);
         var paletteInfo = Session.TitanPalettes.GetPalette(Id);
         // The mode is set on the fetched cue before it goes into PaletteInfo, so the serialized
         // cue carries the palette mode.
         cue.Mode = AcwCueMode.ModePalette;

         var fixturesInThisCue = new List<FixtureInfo>();

         var effects = new List<Acw.Titan.PixelMapper.AcwPixelMapEffectInformation>();
         var shapes = new List<Acw.Titan.Shapes.AcwShapeEffectInformation>();

         var curve = Session.TitanCurveLibrary.GetCurve(cue.Curve).Name;

         // Each fixture id is checked against the cache first; if the cue holds fixtures 5 and 7
         // and 5 is already mapped, only 7 triggers the lookups below.
         foreach (int fixId in (from loc in cue.FixturesInThisCue select loc.Id))
         {
            if (fixtureMapping.ContainsKey(fixId))
            {
               fixturesInThisCue.Add(fixtureMapping[fixId]);
            }
            else
            {
               FixtureInfo fixInfo;
               // All lookups run before the Add, so if one throws, the id stays uncached and a
               // later call tries it again.
               try
               {
                  var fix = Session.Fixtures.GetFixture(fixId);
                  var modeInfo = Session.Fixtures.GetFixtureModelModeInfoForFixtureId(fixId);
                  var behaviours = Session.Fixtures.GetFixturesBehaviour(new List<int> { fixId }).FirstOrDefault();
                  var cuesUsed = Session.CueLibrary.GetCuesWhereFixtureUsed(fixId);
                  var chases = Session.CueLibrary.GetPlaybacksWhereFixtureUsed(fixId);
                  var palettes = Session.CueLibrary.GetPalettesWhereFixtureUsed(fixId);
                  var handle = allHandles.FirstOrDefault(candidate => candidate.TitanId == fixId);
                  var handleLocation = new Acw.Titan.Handles.AcwHandleLocation();
                  if (handle != null)
                  {
                     handleLocation = handle.HandleLocation;
                  }

                  fixInfo = new FixtureInfo(fix, modeInfo, behaviours, cuesUsed, chases, palettes, handleLocation);

                  fixtureMapping.Add(fixId, fixInfo);
                  fixturesInThisCue.Add(fixInfo);
               }
               catch (FaultException<TitanFixtureNotFoundException>)
               {
                  // Only a not-found fault is caught; the uncached placeholder keeps one list
                  // entry per fixture id, and other faults leave WriteXML.
                  fixturesInThisCue.Add(new FixtureInfo());
               }
            }
         }

         foreach (var effect in cue.CueEffects)
         {
            effects.Add(Session.TitanPixelMapper.GetEffect(effect));
         }

         foreach (var shape in cue.CueShapes)
         {
            // Dynamic and ramp shapes are left out; every other shape is looked up by its ShapeId.
            if (shape.ShapeType != AcwShapeType.Dynamic
                && shape.ShapeType != AcwShapeType.Ramp)
            {
               shapes.Add(Session.TitanShapeLibrary.GetShapeInfo(shape.ShapeId));
            }
         }

         // Get handle location
         var handle1 = allHandles.FirstOrDefault(handle => handle.TitanId == Id);
         // The palette's own handle is matched by TitanId against Id; without one, a default
         // location is serialized.
         var location = new Acw.Titan.Handles.AcwHandleLocation();
         if (handle1 != null)
         {
            location = handle1.HandleLocation;
         }

         var info = new PaletteInfo(palette, cue, paletteInfo, fixturesInThisCue, effects, shapes, curve, location, timeCodeDisplayMode);
         // Serialize does not close the writer, which stays with the caller.
         paletteSerializer.Serialize(xmlwriter, info, ns);
      }

      /// <summary>
      /// This method write the csv for the playback.
      /// </summary>
      /// <param name="sourcefile">XML file to transform</param>
      /// <param name="destinationpath">Folder for the csv file</param>
      /// <param name="transformation">Name of the embedded transformation</param>
      public void WriteCSV(string sourcefile, string destinationpath, string transformation)
      {
         // The name comes from GetElementName, giving Palettes.csv in destinationpath;
         // FileMode.Create replaces an existing file.
         string output = Path.Combine(destinationpath, GetElementName() + ".csv");
         XslCompiledTransform xslt;
         xslt = new XslCompiledTransform();
         // The transformation must name a manifest resource of this assembly exactly, or the
         // stream is null and XmlReader.Create throws.
         XmlReader xslReader = XmlReader.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(transformation)); xslt.Load(xslReader);
         FileStream fileStream = new FileStream(output, FileMode.Create);
         XmlRawTextWriter writer = new XmlRawTextWriter(fileStream, Encoding.UTF8);
         xslt.Transform(sourcefile, writer);
         writer.Close();
         fileStream.Close();
      }

      /// <summary>
      /// Gets the xml element name
      /// </summary>
      /// <returns>Name of the element</returns>
      public string GetElementName()
      {
         return "Palettes";
      }
   }
}
