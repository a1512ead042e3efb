/*
 * Builds a model in memory and runs RevitGeometryExporter.Execute on it, then prints the result.
 * BuildModel adds the two materials first. It then adds a straight wall with a window, a curved
 * wall, a slab with a hole, a beam and a column, each made by a helper below. Document.Add numbers
 * elements in the order they are added, so the materials already have ids when Frame stores one in
 * its material parameter. Walls and floors reach their material through a one-layer compound
 * structure instead.
 */
using System;
using Autodesk.Revit;
using Autodesk.Revit.Elements;
using Autodesk.Revit.Geometry;
using Autodesk.Revit.Parameters;
using Autodesk.Revit.Structural;
using Autodesk.Revit.Structural.Enums;
using ClassLibrary1;

namespace Example
{
    // Does Revit's part: builds a small document in the stand-in and runs the command on it.
    public static class Program
    {
        /// <summary>
        /// The command opens Windows Forms dialogs while it runs, as the tests' dialog handling
        /// shows, and these need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            ExternalCommandData data = new ExternalCommandData();
            data.Application = new Application();
            data.Application.ActiveDocument = BuildModel();
            string message = "";
            // The selection passed in is empty and the message written back is never printed; only
            // the Succeeded or Cancelled result reaches the console.
            Console.WriteLine(new RevitGeometryExporter().Execute(data, ref message, new ElementSet()));
        }

        public static Document BuildModel()
        {
            Document doc = new Document();
            Material concrete = Material(doc, "Concrete", 1000);
            Material steel = Material(doc, "Steel", 20000);
            // Both loops lie in the XZ plane at y = 0: a 20 by 10 outline and a 4 by 4 window
            // inside it. Append puts the window's four lines after the outline's four in the same
            // array.
            CurveArray outline = Polygon(new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 0, 10), new XYZ(0, 0, 10));
            CurveArray window = Polygon(new XYZ(6, 0, 3), new XYZ(10, 0, 3), new XYZ(10, 0, 7), new XYZ(6, 0, 7));
            Append(outline, window);
            doc.Add(Wall("Straight wall", outline, concrete));
            // A quarter arc of radius 10 around (30, 0, 0), 10 high; the tests expect it written
            // as six flat panels of 15 degrees each.
            doc.Add(Wall("Curved wall", CurvedOutline(new XYZ(30, 0, 0), 10, 0, Math.PI / 2, 10), concrete));
            CurveArray slab = Polygon(new XYZ(0, 0, 10), new XYZ(20, 0, 10), new XYZ(20, 15, 10), new XYZ(0, 15, 10));
            Append(slab, Polygon(new XYZ(5, 5, 10), new XYZ(8, 5, 10), new XYZ(8, 8, 10), new XYZ(5, 8, 10)));
            doc.Add(Floor("Slab", slab, 0.5, concrete));
            LocationCurve axis = new LocationCurve();
            axis.Curve = new Line(new XYZ(0, 0, 10), new XYZ(20, 0, 10));
            CurveArray rectangle = Polygon(new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(1, -2, 0), new XYZ(0, -2, 0));
            doc.Add(Frame("Beam", StructuralType.Beam, axis, axis.Curve, rectangle, steel));
            LocationPoint point = new LocationPoint();
            point.Rotation = 0.5;
            CurveArray pipe = new CurveArray();
            pipe.Append(new Arc(new XYZ(), 0.5, 0, 2 * Math.PI));
            pipe.Append(new Arc(new XYZ(), 0.45, 0, 2 * Math.PI));
            doc.Add(Frame("Column", StructuralType.Column, point, new Line(new XYZ(20, 15, 0), new XYZ(20, 15, 10)), pipe, steel));
            return doc;
        }

        /// <summary>
        /// Creates a material with the seven parameters, all but two of them fixed. With young 1000
        /// the shear value is 1000 / 2.5 = 400. The material is added to doc here so it has an id
        /// before any frame refers to it.
        /// </summary>
        public static Material Material(Document doc, string name, double young)
        {
            Material material = new Material();
            material.Name = name;
            // Young, shear, Poisson, thermal mass, thermal expansion, weight per volume, area: the ids that the exporter reads
            int[] ids = { -1140300, -1140301, -1140302, -1140303, -1140304, -1140305, -1140309 };
            double[] values = { young, young / 2.5, 0.2, 2, 0.00001, 2400, 1 };
            for (int i = 0; i < ids.Length; i++)
                material.Parameters.Append(new Parameter((BuiltInParameter)ids[i], values[i]));
            doc.Add(material);
            return material;
        }

        /// <summary>
        /// Closes the loop by joining each point to the next and the last back to the first, so
        /// four points give four lines; one point gives a single zero-length line and none an empty
        /// array.
        /// </summary>
        public static CurveArray Polygon(params XYZ[] points)
        {
            CurveArray curves = new CurveArray();
            for (int i = 0; i < points.Length; i++)
                curves.Append(new Line(points[i], points[(i + 1) % points.Length]));
            return curves;
        }

        public static void Append(CurveArray curves, CurveArray more)
        {
            foreach (Curve curve in more)
                curves.Append(curve);
        }

        /// <summary>
        /// Makes a closed loop of four curves: the bottom arc from startAngle to endAngle and the
        /// top arc, height higher, with its angles swapped. Two lines join them, one from the
        /// bottom arc's end point 1 to the top arc's end point 0, the other from the top arc's end
        /// point 1 back to the bottom arc's end point 0. Swapping the top arc's angles keeps the
        /// loop running one way round.
        /// </summary>
        public static CurveArray CurvedOutline(XYZ center, double radius, double startAngle, double endAngle, double height)
        {
            Arc bottom = new Arc(center, radius, startAngle, endAngle);
            Arc top = new Arc(new XYZ(center.X, center.Y, center.Z + height), radius, endAngle, startAngle);
            CurveArray curves = new CurveArray();
            curves.Append(bottom);
            curves.Append(new Line(bottom.get_EndPoint(1), top.get_EndPoint(0)));
            curves.Append(top);
            curves.Append(new Line(top.get_EndPoint(1), bottom.get_EndPoint(0)));
            return curves;
        }

        public static CompoundStructure Structure(Material material)
        {
            CompoundStructure structure = new CompoundStructure();
            CompoundStructureLayer layer = new CompoundStructureLayer();
            layer.Material = material;
            structure.Layers.Append(layer);
            return structure;
        }

        public static Wall Wall(string name, CurveArray outline, Material material)
        {
            Wall wall = new Wall();
            wall.Name = name;
            // Every wall built here is 0.8 wide; the tests expect 0.243840000, which is 0.8 ×
            // 0.3048.
            wall.Width = 0.8;
            WallType type = new WallType();
            type.CompoundStructure = Structure(material);
            wall.WallType = type;
            AnalyticalModelWall model = new AnalyticalModelWall();
            model.Curves = outline;
            wall.AnalyticalModel = model;
            return wall;
        }

        public static Floor Floor(string name, CurveArray outline, double thickness, Material material)
        {
            Floor floor = new Floor();
            floor.Name = name;
            FloorType type = new FloorType();
            type.CompoundStructure = Structure(material);
            floor.FloorType = type;
            // Thickness is kept only as a parameter; 0.5 comes out as 0.152400000 in the tests.
            floor.Parameters.Append(new Parameter((BuiltInParameter)(-1001900), thickness));
            AnalyticalModelFloor model = new AnalyticalModelFloor();
            model.Curves = outline;
            floor.AnalyticalModel = model;
            return floor;
        }

        public static FamilyInstance Frame(string name, StructuralType type, Location location, Curve curve, CurveArray section, Material material)
        {
            FamilyInstance frame = new FamilyInstance();
            frame.Name = name;
            frame.StructuralType = type;
            frame.Location = location;
            // The material is linked by id through a parameter named after the type, and any type
            // other than Column, including Brace and NonStructural, gets "Beam Material". The
            // material must already be in a document, or its Id is still the default with value 0.
            frame.Parameters.Append(new Parameter(type == StructuralType.Column ? "Column Material" : "Beam Material", material.Id));
            AnalyticalModelFrame model = new AnalyticalModelFrame();
            model.Curve = curve;
            model.Profile = new AnalyticalModelProfile();
            model.Profile.SweptProfile = new Profile();
            model.Profile.SweptProfile.Curves = section;
            frame.AnalyticalModel = model;
            return frame;
        }
    }
}
