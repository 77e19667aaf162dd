/*
 * Models one fixture in the visualiser patch file and converts it to and from one CSV row laid out
 * like CsvHeader. ToCsvString and TryParse are inverses. DMX and pending-dimmer universes are
 * stored zero-based and written as letters ('A' for 0), and addresses are stored zero-based but
 * written one-based. Truss and riser rows leave the pan/tilt columns blank. Columns past the known
 * ones are kept as Extensions and written back unchanged, so a row survives a round trip even when
 * it carries data this class does not interpret.
 */
namespace Weltezo.Titan.Controllers.Visualiser
{
  using System;
  using System.Drawing;

  public class VisualiserFixture
  {

    /// <summary>
    /// Twenty-three columns, indexed 0 to 22. TryParse reads columns 0 to 21 by position, and
    /// column 22 onward holds the optional pending dimmer pair and then any extensions.
    /// </summary>
    public const string CsvHeader = "Handle,Fixture type,DMX line,start chan,end chan,Location x,y,z,Orientation,Angle to stage,pan1,tilt1,pan2,tilt2,pan3,tilt3,pan4,tilt4,sizX,sizY,sizZ,oriX,extensions";

    private int handle;
    private int id;
    private string personalityReference;
    private int orientationY;
    private int orientationX;

    public int Handle
    {
      get
      {
        return handle;
      }
      set
      {
        handle = value;
      }
    }

    public int Id
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }

    public string PersonalityReference
    {
      get
      {
        return personalityReference;
      }
      set
      {
        if (value != personalityReference)
        {
          personalityReference = value;
          // A different personality drops the stored extension columns. TryParse sets
          // PersonalityReference before it assigns Extensions, so the extensions parsed from the
          // row are the ones kept.
          Extensions = string.Empty;
        }
      }
    }

    /// <summary>
    /// In this and the other DMX, position and size fields below, -1 means not set. ToCsvString
    /// writes blank DMX columns when the universe, address or channel count is -1.
    /// </summary>
    private int dmxUniverse = -1;

    public int DmxUniverse
    {
      get
      {
        return dmxUniverse;
      }
      set
      {
        dmxUniverse = value;
      }
    }

    private int dmxAddress = -1;

    public int DmxAddress
    {
      get
      {
        return dmxAddress;
      }
      set
      {
        dmxAddress = value;
      }
    }

    private int dmxChannels = -1;

    public int DmxChannels
    {
      get
      {
        return dmxChannels;
      }
      set
      {
        dmxChannels = value;
      }
    }

    private int pendingDimmerAddress = -1;

    public int PendingDimmerAddress
    {
      get
      {
        return pendingDimmerAddress;
      }
      set
      {
        pendingDimmerAddress = value;
      }
    }

    private int pendingDimmerUniverse = -1;

    public int PendingDimmerUniverse
    {
      get
      {
        return pendingDimmerUniverse;
      }
      set
      {
        pendingDimmerUniverse = value;
      }
    }

    /// <summary>
    /// Lays fixtures out in rows of 100 handles. Y is fixed at 190, each hundred raises Z by 50,
    /// and units 60–99 go on a second row 25 higher. For example, handle 265 gives Z = 50 + 2×50 +
    /// 25 = 175 and X = 20 + (65 − 60)×16 = 100. Handles outside 1 to 899 keep the base 20, 190,
    /// 50.
    /// </summary>
    public void PositionByHandle()
    {
      X = 20;
      Y = 190;
      Z = 50;
      if (Handle > 0 && Handle < 900)
      {
        Z += (Handle / 100) * 50;
        if ((Handle % 100) >= 60)
        {
          Z += 25;
          X += ((Handle % 100) - 60) * 16;
        }
        else
        {
          X += (Handle % 100) * 16;
        }
      }
    }

    private int x = -1;

    public int X
    {
      get
      {
        return x;
      }
      set
      {
        x = value;
      }
    }

    private int y = -1;

    public int Y
    {
      get
      {
        return y;
      }
      set
      {
        y = value;
      }
    }

    private int z = -1;

    public int Z
    {
      get
      {
        return z;
      }
      set
      {
        z = value;
      }
    }

    public int OrientationY
    {
      get
      {
        return orientationY;
      }
      set
      {
        orientationY = value;
      }
    }

    public int OrientationX
    {
      get
      {
        return orientationX;
      }
      set
      {
        orientationX = value;
      }
    }

    private int sizeX = -1;

    public int SizeX
    {
      get
      {
        return sizeX;
      }
      set
      {
        sizeX = value;
      }
    }

    private int sizeY = -1;

    public int SizeY
    {
      get
      {
        return sizeY;
      }
      set
      {
        sizeY = value;
      }
    }

    private int sizeZ = -1;

    public int SizeZ
    {
      get
      {
        return sizeZ;
      }
      set
      {
        sizeZ = value;
      }
    }

    /// <summary>
    /// Exact, case-sensitive match on the personality text. A truss or riser has no pan/tilt
    /// columns in the row.
    /// </summary>
    public bool IsTruss { get { return PersonalityReference == "Truss"; } }

    public bool IsRiser { get { return PersonalityReference == "Riser"; } }

    private string AngleToStage = "S";
    /// <summary>
    /// Four pan/tilt pairs, stored in CSV columns 10 to 17 as pan1, tilt1 through pan4, tilt4.
    /// </summary>
    private Point[] PanTilt = new Point[4];
    private string Extensions = string.Empty;

    /// <summary>
    /// Produces "letter,address" only when both values are set. For example, universe 1 and stored
    /// address 9 give "B,10".
    /// </summary>
    private string GetPendingDimmerCSV()
    {
      if (PendingDimmerUniverse == -1 || PendingDimmerAddress == -1) 
      {
        return string.Empty;
      }
      return string.Format("{0},{1}", (char)(65 + PendingDimmerUniverse), PendingDimmerAddress + 1);
    }

    public string ToCsvString()
    {
      string csvString = "";
      // Column 0 ("Handle" in the header) holds Id. The Handle property is not written.
      csvString = Id + ",";
      csvString += PersonalityReference + ",";
      if (DmxUniverse == -1 || DmxAddress == -1 || DmxChannels == -1)
      {
        // The space and three commas produce the three DMX columns (" ", "", ""). TryParse treats
        // a blank universe column as "no DMX" and skips these columns.
        csvString += " ,,,";
      }
      else
      {
        // The end channel is the last channel used. For example, universe 0, stored address 0 and
        // 12 channels give "A,1,12".
        csvString += ((char)(65 + DmxUniverse)) + ",";
        csvString += (DmxAddress + 1) + ",";
        csvString += (DmxAddress + DmxChannels) + ",";
      }
      csvString += X + ",";
      csvString += Y + ",";
      csvString += Z + ",";
      csvString += OrientationY + ",";
      csvString += AngleToStage + ",";
      
      if (IsRiser || IsTruss)
      {
        // Eight empty fields fill the pan1 to tilt4 columns so that the sizes still land in
        // columns 18 to 20.
        csvString += ",,,,,,,,";
      }
      else
      {
        foreach (Point point in PanTilt)
        {
          csvString += string.Format("{0},{1},", point.X, point.Y);
        }
      }
      csvString += SizeX + ",";
      csvString += SizeY + ",";
      csvString += SizeZ + ",";
      csvString += OrientationX + ",";
      csvString += GetPendingDimmerCSV();
      if (!string.IsNullOrEmpty(Extensions))
      {
        // Adds a separating comma only if the row does not already end in one. Without a pending
        // dimmer the row ends with the oriX comma, so the extensions start at column 22.
        csvString += (csvString.EndsWith(",") ? string.Empty : ",") + Extensions;
      }

      return csvString;
    }

    public bool TryParse(string csvString)
    {
      if (string.IsNullOrEmpty(csvString))
      {
        return false;
      }
      var parts = csvString.Split(',');
      // Columns 0 to 21 must all be present. A blank line or null ends parsing with false, and
      // VisualiserPatch.Load relies on that to end the fixture section.
      if (parts.Length < 22)
      {
        return false;
      }
      // Values are written straight into the fields as they are read, so a row that fails partway
      // leaves the earlier fields already overwritten.
      if (!int.TryParse(parts[0], out id))
      {
        return false;
      }
      // A leading '+' on the personality is dropped before it is stored.
      PersonalityReference = parts[1].TrimStart('+');

      char dmxUniverseChar;
      if (parts[2].Trim() != string.Empty)
      {
        if (!char.TryParse(parts[2], out dmxUniverseChar)) 
        {
          return false;
        }
        // Reverses the ToCsvString encoding. For example, "A,1,12" gives universe 0, address 1 − 1
        // = 0 and channels 12 − 0 = 12. The channel count is computed from the already zero-based
        // address.
        DmxUniverse = dmxUniverseChar - 65;
        if (!int.TryParse(parts[3], out dmxAddress))
        {
          return false;
        }
        DmxAddress = DmxAddress - 1;
        if (!int.TryParse(parts[4], out dmxChannels))
        {
          return false;
        }
        DmxChannels = DmxChannels - DmxAddress;
      }

      if (!int.TryParse(parts[5], out x))
      {
        return false;
      }
      if (!int.TryParse(parts[6], out y))
      {
        return false;
      }
      if (!int.TryParse(parts[7], out z))
      {
        return false;
      }
      // Column 8 ("Orientation") goes to OrientationY and column 21 ("oriX") to OrientationX.
      if (!int.TryParse(parts[8], out orientationY))
      {
        return false;
      }
      if (!int.TryParse(parts[21], out orientationX))
      {
        return false;
      }
      if (!int.TryParse(parts[18], out sizeX))
      {
        return false;
      }
      if (!int.TryParse(parts[19], out sizeY))
      {
        return false;
      }
      if (!int.TryParse(parts[20], out sizeZ))
      {
        return false;
      }
      AngleToStage = parts[9];
      if (!IsTruss && !IsRiser)
      {
        // These locals hold each pan/tilt pair and do not touch the X and Y position fields.
        int x = 0, y = 0;
        for (int axis = 0; axis < PanTilt.Length; axis++)
        {
          // Axis n reads columns 10+2n and 11+2n. Any non-numeric value fails the whole row.
          if (int.TryParse(parts[(axis * 2) + 10], out x) && int.TryParse(parts[(axis * 2) + 11], out y))
          {
            PanTilt[axis] = new Point(x, y);
          }
          else
          {
            return false;
          }
        }
      }
      var extraParameters = 22;
      // The pending dimmer pair is read only for non-truss, non-riser rows whose columns 22 and 23
      // are both non-empty. When it is present, the extensions start at column 24 instead of 22.
      if (!IsTruss && !IsRiser && parts.Length > 23 && !string.IsNullOrEmpty(parts[22]) && !string.IsNullOrEmpty(parts[23]))
      {
        if (!char.TryParse(parts[22], out dmxUniverseChar))
        {
          return false;
        }
        PendingDimmerUniverse = dmxUniverseChar - 65;
        if (!int.TryParse(parts[23], out pendingDimmerAddress))
        {
          return false;
        }
        PendingDimmerAddress = PendingDimmerAddress - 1;
        extraParameters = 24;
      }
      else
      {
        PendingDimmerUniverse = -1;
        PendingDimmerAddress = -1;
      }
      if (parts.Length > extraParameters)
      {
        // Rejoins the remaining columns with commas, so the extension text is kept exactly as it
        // appeared in the row.
        Extensions = string.Join(",", parts, extraParameters, parts.Length - extraParameters);
      }
      else
      {
        Extensions = string.Empty;
      }
      return true;
    }

  }
}
