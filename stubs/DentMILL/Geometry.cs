// Replacement of Veltelio.Geometry (not served by any registry): the members that
// VeltelioMill calls.
using System.Globalization;
using System.Linq;

namespace Veltelio.Geometry
{
  /// <summary>
  /// A length in millimetres.
  /// </summary>
  public struct MM
  {
    public double Value { get; set; }
  }

  public class Point
  {
    public Point(double[] coordinates)
    {
      Coordinates = (double[])coordinates.Clone();
    }

    internal double[] Coordinates { get; }

    public override string ToString() { return string.Join(" ", Coordinates.Select(c => c.ToString(CultureInfo.InvariantCulture))); }
  }

  public class Vector
  {
    public Vector(MM[] components)
    {
      Components = components.Select(mm => mm.Value).ToArray();
    }

    internal double[] Components { get; }

    public override string ToString() { return string.Join(" ", Components.Select(c => c.ToString(CultureInfo.InvariantCulture))); }
  }

  /// <summary>
  /// An origin and three axes.
  /// </summary>
  public class Workplane
  {
    public Workplane(Point origin, Vector x, Vector y, Vector z)
    {
      Origin = origin;
      X = x;
      Y = y;
      Z = z;
    }

    internal Point Origin { get; }
    internal Vector X { get; }
    internal Vector Y { get; }
    internal Vector Z { get; }
  }
}
