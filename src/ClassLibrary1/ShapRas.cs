/*
 * Declares three plain value types: one holding two Revit XYZ points, one holding two integers,
 * and one holding a double, an int and a bool.
 */
using System.Windows.Forms;

using Autodesk.Revit;
using Autodesk.Revit.Geometry;

namespace ClassLibrary1
{
    public struct Edge
    {
        public XYZ Start;
        public XYZ End;
    }
    public struct rebro
    {
        public int x;
        public int y;
    }
    public struct FromForm
    {
        public double len;
        public int Segments;
        public bool razbit;
    }
}
