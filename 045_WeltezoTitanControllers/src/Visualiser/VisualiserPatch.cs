/*
 * Holds a theatre description and a set of fixtures, and reads and writes them as one sectioned
 * CSV file. Fixtures are indexed by Id, where several may share one Id. Those with both a DMX
 * universe and an address are also indexed by a "universe.address:personality" key. TryFindFixture
 * tries the Id index first and the key second. Save writes each section behind its header line,
 * and Load scans for those same header lines to find each section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Weltezo.Titan.Controllers.Info;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Visualiser
{
  public class VisualiserPatch
  {

    private VisualiserTheatre theatre = new VisualiserTheatre();
    /// <summary>
    /// The true argument lets the multi-dictionary keep duplicate values under one key.
    /// </summary>
    private MultiDictionary<int, VisualiserFixture> fixtures = new MultiDictionary<int, VisualiserFixture>(true);
    private Dictionary<string, VisualiserFixture> fixtureLookup = new Dictionary<string, VisualiserFixture>();

    public VisualiserTheatre Theatre
    {
      get    { return theatre; }
    }

    private MultiDictionary<int, VisualiserFixture> Fixtures
    {
      get    { return fixtures; }
    }

    public bool TryFindFixture(FixtureStateInfo fixtureInfo, out VisualiserFixture fixture)
    {
      var id = fixtureInfo.FixtureId;

      // An Id match wins outright, returning the first fixture the collection yields for that Id.
      if (Fixtures.ContainsKey(id) && Fixtures[id].Count > 0)
      {
        fixture = Fixtures[id].First();
        return true;
      }

      // The key format must stay identical to the one built in Add, where the personality takes
      // the place of VisualiserReference.
      return fixtureLookup.TryGetValue(
        string.Format("{0}.{1}:{2}", fixtureInfo.DmxAddress.Universe, fixtureInfo.DmxAddress.Address, fixtureInfo.VisualiserReference),
        out fixture);
    }

    public void Add(VisualiserFixture fixture)
    {
      Fixtures.Add(fixture.Id, fixture);
      // Fixtures without a DMX address go only into the Id index. A later fixture with the same
      // key replaces the earlier lookup entry.
      if (fixture.DmxUniverse > -1 && fixture.DmxAddress > -1)
      {
        fixtureLookup[
          string.Format("{0}.{1}:{2}", fixture.DmxUniverse, fixture.DmxAddress, fixture.PersonalityReference)] = fixture;
      }
    }

    public void Save(string filename)
    {
      lock (this)
      {
        // The theatre name becomes the file path, so the title row records where the patch was
        // saved.
        Theatre.Name = filename;
        using (var file = new StreamWriter(filename))
        {
          file.WriteLine(Theatre.TitleToCsvString());
          file.WriteLine(); // blank line
          file.WriteLine("Reference points,x1,y1,z1,x2,y2,z2,x3,y3,z3,x4,y4,z4");
          file.WriteLine(Theatre.ReferencePointsToCsvString());
          file.WriteLine(); // blank line
          file.WriteLine("Theatre dimensions,Length,Height,Depth");
          file.WriteLine(Theatre.DimensionsToCsvString());
          file.WriteLine(); // blank line
          // This text must match VisualiserFixture.CsvHeader and the case label in Load, or saved
          // fixtures will not be found on reload.
          file.WriteLine("Handle,Fixture type,DMX line,start chan,end chan,Location x,y,z,Orientation,Angle to stage,pan1,tilt1,pan2,tilt2,pan3,tilt3,pan4,tilt4,sizX,sizY,sizZ,oriX,extensions");
          foreach (var fixture in Fixtures.Values)
          {
            file.WriteLine(fixture.ToCsvString());
          }
        }
      }
    }

    public void Load(string filename)
    {
      lock (this)
      {
        using (var file = File.OpenRead(filename))
        {
          // Monitor locks are re-entrant, so the nested lock taken in Load(Stream) does not block
          // this thread.
          Load(file);
        }
      }
    }

    public void Load(Stream file)
    {
      lock (this)
      {
        // Disposing the reader also closes the passed-in stream. Fixtures already held are not
        // cleared, so loaded ones are added on top of them.
        using (var readFile = new StreamReader(file))
        {
          for (var row = readFile.ReadLine();
               row != null;
               row = readFile.ReadLine())
          {
            if (row.StartsWith("Theatre,")) Theatre.TryParseTitle(row);
            // The dimensions are on the line after their header, so that line is consumed here.
            if (row.StartsWith("Theatre dimensions,")) Theatre.TryParseDimensions(readFile.ReadLine());
            switch (row.Trim())
            {
              case "Reference points,x1,y1,z1,x2,y2,z2,x3,y3,z3,x4,y4,z4":
                Theatre.TryParseReferencePoints(readFile.ReadLine());
                break;
              case
                "Handle,Fixture type,DMX line,start chan,end chan,Location x,y,z,Orientation,Angle to stage,pan1,tilt1,pan2,tilt2,pan3,tilt3,pan4,tilt4,sizX,sizY,sizZ,oriX,extensions":
                var fixture = new VisualiserFixture();
                // Reads rows until one fails to parse, such as a blank line or the end of the
                // stream. That row is consumed and ends the fixture section.
                while (fixture.TryParse(readFile.ReadLine()))
                {
                  Add(fixture);
                  fixture = new VisualiserFixture();
                }
                break;
            }
          }
        }
      }
    }

  }
}
