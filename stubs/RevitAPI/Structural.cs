// Stand-in for Revit's API (namespaces Autodesk.Revit.Structural and .Enums): not Revit.
using Autodesk.Revit.Geometry;

namespace Autodesk.Revit.Structural
{
    public class AnalyticalModel
    {
    }

    public class AnalyticalModel3D : AnalyticalModel
    {
        public CurveArray Curves { get; set; }
    }

    public class AnalyticalModelWall : AnalyticalModel3D
    {
    }

    public class AnalyticalModelFloor : AnalyticalModel3D
    {
    }

    public class AnalyticalModelFrame : AnalyticalModel
    {
        public Curve Curve { get; set; }
        public AnalyticalModelProfile Profile { get; set; }
    }

    public class AnalyticalModelProfile
    {
        public Profile SweptProfile { get; set; }
    }

    public class AnalyticalModelLocation : AnalyticalModel
    {
        public XYZ Point { get; set; }
    }
}

namespace Autodesk.Revit.Structural.Enums
{
    public enum StructuralType
    {
        NonStructural,
        Column,
        Beam,
        Brace
    }
}
