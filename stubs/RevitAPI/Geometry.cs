// Stand-in for Revit's API (namespace Autodesk.Revit.Geometry): not Revit.
// Lines and arcs tessellate for real; an arc lies in a plane parallel to XY, at its center's Z.
using System;

namespace Autodesk.Revit.Geometry
{
    public struct XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double this[int index]
        {
            get { return index == 0 ? X : index == 1 ? Y : Z; }
        }
    }

    public class XYZArray : ItemArray<XYZ>
    {
    }

    public abstract class Curve
    {
        /// <summary>
        /// In this stub IsBound is always true, unlike in Revit, where an unbound curve such as an
        /// unbounded line gives false.
        /// </summary>
        public bool IsBound
        {
            get { return true; }
        }

        public abstract XYZArray Tessellate();

        public XYZ get_EndPoint(int index)
        {
            XYZArray points = Tessellate();
            return index == 0 ? points[0] : points[points.Size - 1];
        }
    }

    public class Line : Curve
    {
        private readonly XYZ start;
        private readonly XYZ end;

        public Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        public override XYZArray Tessellate()
        {
            XYZArray points = new XYZArray();
            points.Append(start);
            points.Append(end);
            return points;
        }
    }

    public class Arc : Curve
    {
        private const double MaxStep = Math.PI / 12;
        private readonly XYZ center;
        private readonly double startAngle;
        private readonly double endAngle;

        // Angles in radians from the X axis; the arc runs from startAngle to endAngle either way.
        public Arc(XYZ center, double radius, double startAngle, double endAngle)
        {
            this.center = center;
            Radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        public double Radius { get; }

        public override XYZArray Tessellate()
        {
            int segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(endAngle - startAngle) / MaxStep - 1e-9));
            XYZArray points = new XYZArray();
            for (int i = 0; i <= segments; i++)
            {
                double angle = startAngle + (endAngle - startAngle) * i / segments;
                points.Append(new XYZ(center.X + Radius * Math.Cos(angle), center.Y + Radius * Math.Sin(angle), center.Z));
            }
            return points;
        }
    }

    public class CurveArray : ItemArray<Curve>
    {
    }

    public class Profile
    {
        public CurveArray Curves { get; set; }
    }
}
