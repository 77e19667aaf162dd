/*
 * Holds the theatre's name, dimensions and reference points, and converts each to and from the
 * single CSV row that VisualiserPatch writes and reads after the matching header. Parsing methods
 * return false on bad input.
 */
namespace Weltezo.Titan.Controllers.Visualiser
{
  using System;
  using System.Windows.Media.Media3D;

  public class VisualiserTheatre
  {
    public const string ReferencePointsCsvHeader = "Reference points,x1,y1,z1,x2,y2,z2,x3,y3,z3,x4,y4,z4";
    public const string DimensionsCsvHeader = "Theatre dimensions,Length,Height,Depth";

    private string name = "ObvolinVisPatch.csv";

    public string Name { get { return name; } set { name = value; } }

    /// <summary>
    /// Defaults to length 1200, height 200 and depth 400, mapped to X, Y and Z.
    /// </summary>
    private Point3D dimensions = new Point3D(1200, 200, 400);
    private Point3D[] referencePoints;

    public int Length { get { return dimensions.X; } set { dimensions.X = value; } }
    public int Height { get { return dimensions.Y; } set { dimensions.Y = value; } }
    public int Depth { get { return dimensions.Z; } set { dimensions.Z = value; } }

    public string TitleToCsvString()
    {
      return string.Format("Theatre,{0}", Name);
    }

    public bool TryParseTitle(string csv)
    {
      // Empty columns are dropped, and only the second remaining column becomes the name. A name
      // containing a comma is cut at that comma.
      var columns = csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      if (columns.Length < 2)
      {
        return false;
      }
      Name = columns[1];
      return true;
    }

    public string DimensionsToCsvString()
    {
      return dimensions.ToString();
    }

    public bool TryParseDimensions(string csv)
    {
      Point3D[] points = null;
      if (Point3D.TryGetPoints(csv, out points) && points.Length > 0)
      {
        // Only the first point is used. On failure the previous dimensions stay.
        dimensions = points[0];
        return true;
      }
      return false;
    }

    public bool TryParseReferencePoints(string csv)
    {
      // The out argument writes straight into the field, so the field is replaced even when the
      // result is false because fewer than four points were read.
      return Point3D.TryGetPoints(csv, out referencePoints) && referencePoints.Length > 3;
    }

    public string ReferencePointsToCsvString()
    {
      var result = string.Empty;
      if (referencePoints != null)
      {
        foreach (var point in referencePoints)
        {
          // The points are concatenated in order. The result is an empty row if no reference
          // points have been parsed.
          result += point.ToString();
        }
      }
      return result;
    }
  }

}
