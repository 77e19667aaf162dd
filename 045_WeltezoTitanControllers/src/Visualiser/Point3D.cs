namespace Weltezo.Titan.Controllers.Visualiser
{
  using System.Collections.Generic;

  /// <summary>
  /// A whole-number point of the patch file. In a row the first column is the row's label, so a
  /// point is written as ",x,y,z" and the points of a row follow one another.
  /// </summary>
  public struct Point3D
  {
    public Point3D(int x, int y, int z)
    {
      X = x;
      Y = y;
      Z = z;
    }

    public int X { get; set; }
    public int Y { get; set; }
    public int Z { get; set; }

    public override string ToString()
    {
      return string.Format(",{0},{1},{2}", X, Y, Z);
    }

    /// <summary>
    /// Reads the points of a row, skipping its label column and any empty columns. Fails when a
    /// value is not a whole number or the values do not make whole points.
    /// </summary>
    public static bool TryGetPoints(string csv, out Point3D[] points)
    {
      points = new Point3D[0];
      if (csv == null)
      {
        return false;
      }

      var values = new List<int>();
      var columns = csv.Split(',');
      for (int i = 1; i < columns.Length; i++)
      {
        var column = columns[i].Trim();
        if (column.Length == 0)
        {
          continue;
        }

        int value;
        if (!int.TryParse(column, out value))
        {
          return false;
        }
        values.Add(value);
      }

      if (values.Count == 0 || values.Count % 3 != 0)
      {
        return false;
      }

      points = new Point3D[values.Count / 3];
      for (int i = 0; i < points.Length; i++)
      {
        points[i] = new Point3D(values[3 * i], values[3 * i + 1], values[3 * i + 2]);
      }
      return true;
    }
  }
}
