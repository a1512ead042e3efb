// Stand-in for Revit's API (namespaces Autodesk.Revit.Structural and .Enums): not Revit.
using System;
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
        private AnalyticalModelProfile profile;

        public Curve Curve { get; set; }

        // Revit throws where a frame's profile can't be read; here that is a frame without one.
        public AnalyticalModelProfile Profile
        {
            get
            {
                if (profile == null)
                    throw new InvalidOperationException("The profile can't be read.");
                return profile;
            }
            set { profile = value; }
        }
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
