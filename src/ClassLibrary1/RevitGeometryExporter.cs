/*
 * Exports the analytical geometry and material values of walls, floors and column, beam or brace
 * family instances from the active Revit document into a plain text file chosen by the user.
 * Execute picks the file and deletes any old copy. It then sends each selected element, or every
 * document element when nothing is selected, to a writer chosen by its exact type. Every writer
 * and helper opens the path in put, appends and closes it again, so the record layout is simply
 * the order of calls: a marker line (#0 frame, #2 floor, #3 wall), geometry in meters, the element
 * name and material tokens. Planar wall and floor outlines are rebuilt as polygon loops from
 * merged vertices. Non-planar walls go to writeBadWall, which cuts them into four-point panels and
 * shows the Form1 options dialog for the first such wall, keeping its result in FormParams.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using Autodesk.Revit;
using Autodesk.Revit.Elements;
using Autodesk.Revit.Geometry;
using Autodesk.Revit.Parameters;
using Autodesk.Revit.Structural;
using Autodesk.Revit.Structural.Enums;
using ClassLibrary1;
namespace ClassLibrary1
{
    /// <summary>
    /// Implements IExternalCommand so Revit calls Execute. Every other method is a helper that
    /// appends to the file at put, so the order of calls inside each writer fixes the order of
    /// lines in the file.
    /// </summary>
    public class RevitGeometryExporter:IExternalCommand
    {
        /// <summary>
        /// Every length and coordinate written is multiplied by this. For example, 10 model feet
        /// are written as 3.048.
        /// </summary>
        public const double FeetToMetr = 0.3048; // foot to metr transfer coeff
        /// <summary>
        /// Passed as koef to ParametrToStr for the Young, shear and Poisson parameters in Floor,
        /// writeWallInformation and FamilyInstance.
        /// </summary>
        public const double KYoung = 3.280839895013123;
        /// <summary>
        /// BuiltInParameter values built from raw integers. They are only used as keys for
        /// get_Parameter on an element, a floor or a material.
        /// </summary>
        private const BuiltInParameter BendDirAngleParam = (BuiltInParameter)(-1001817);
        private const BuiltInParameter FloorThicknessParam = (BuiltInParameter)(-1001900);
        private const BuiltInParameter YoungModulusParam = (BuiltInParameter)(-1140300);
        private const BuiltInParameter ShearModulusParam = (BuiltInParameter)(-1140301);
        private const BuiltInParameter PoissonParam = (BuiltInParameter)(-1140302);
        private const BuiltInParameter ThermalMassParam = (BuiltInParameter)(-1140303);
        private const BuiltInParameter ThermalExpansionParam = (BuiltInParameter)(-1140304);
        private const BuiltInParameter WeightPerVolumeParam = (BuiltInParameter)(-1140305);
        private const BuiltInParameter AreaMaterialParam = (BuiltInParameter)(-1140309);
        /// <summary>
        /// Display unit system of the active document, cast to int in Execute; it is only handed to
        /// the Form1 constructor in writeBadWall.
        /// </summary>
        public int UnitSys;
        /// <summary>
        /// Set by the first wall that reaches writeBadWall so the Form1 dialog is shown once per
        /// instance; later non-planar walls reuse FormParams.
        /// </summary>
        public bool wasbadwall;
        /// <summary>
        /// Stored by Execute so FamilyInstance can resolve material element ids in the active
        /// document.
        /// </summary>
        public ExternalCommandData cmdData;
        /// <summary>
        /// Shared by every number written, so the output does not depend on the user's culture
        /// settings.
        /// </summary>
        public NumberFormatInfo NumberFormat;
        public int ProcessedElements;
        /// <summary>
        /// Output path set by SaveDia. Every writer appends to it, so the file grows strictly in
        /// call order.
        /// </summary>
        string put;
        public Autodesk.Revit.Application app;
        /// <summary>
        /// Options read back from the Form1 dialog; writeBadWall reads razbit from it and needs the
        /// dialog to have run first.
        /// </summary>
        public FromForm FormParams;
        /// <summary>
        /// The "n" format with this info gives nine decimals, a dot separator and no grouping:
        /// 1234.5 becomes 1234.500000000 and -0.25 becomes -0.250000000.
        /// </summary>
        public RevitGeometryExporter()
        {
            NumberFormat = new NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberDecimalDigits = 9;
            NumberFormat.NumberGroupSeparator = "";
            NumberFormat.NegativeSign = "-";
        }


        /// <summary>
        /// Euclidean distance in 3D; for example, (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        public double DlinaOtr(XYZ p1, XYZ p2)
        {
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) + (p1.Z - p2.Z) * (p1.Z - p2.Z));
        }


        /// <summary>
        /// Approximates the length by summing the chords between consecutive tessellation points,
        /// so arcs come out slightly short. An unbound curve yields 0. Tessellation points (0,0,0),
        /// (1,0,0), (1,1,0) give 2.
        /// </summary>
        public double CurveLen(Curve cr)
        {
            if (!(cr.IsBound)) return 0;
            XYZArray ar;
            ar=cr.Tessellate();
            double ans=0;
            for (int i = 0; i < ar.Size-1; i++)
                ans += DlinaOtr(ar[i], ar[i + 1]);
            return ans;
        }

        public XYZ Seredina(XYZ p1, XYZ p2) ///середина отрезка
        {
            XYZ t=new XYZ();
            t.X = (p1.X + p2.X) / 2;
            t.Y = (p1.Y + p2.Y) / 2;
            t.Z = (p1.Z + p2.Z) / 2;
            return t;
        }

        /// <summary>
        /// Ignores Z and returns the XY cross product of p2−p1 and p3−p1, which is twice the signed
        /// area. It is positive when the points turn counterclockwise. For example, (0,0), (1,0),
        /// (0,1) gives 1.
        /// </summary>
        public double TriangArea(XYZ p1, XYZ p2, XYZ p3) //площадь треугольника
        {
            return p1.X * p2.Y + p1.Y * p3.X + p2.X * p3.Y - p2.Y * p3.X - p1.Y * p2.X - p1.X * p3.Y;
        }

        /// <summary>
        /// Turn angle at p2 along p1→p2→p3, in degrees between 90 and 270. A result of 180 means
        /// going straight on, above 180 a counterclockwise turn, below 180 a clockwise one. The
        /// sine comes from |cross| / (|p1p2|·|p2p3|), so turns of θ and 180−θ give the same value.
        /// Example: (0,0), (1,0), (1,1) gives cross 1 and lengths 1, so sine 1, 90°, result 270.
        /// </summary>
        public double PovorAngle(XYZ p1, XYZ p2, XYZ p3)
        {
            double ss = TriangArea(p1, p2, p3) / 2;
            double ans,a, b,ar,r;
            a = DlinaOtr(p1, p2);
            b = DlinaOtr(p2, p3);
            // A zero-length edge would divide by zero, so 0 is returned instead.
            if (a * b == 0) return 0;
            // Rounded to four places so that values a hair above 1 from floating error do not make
            // Asin return NaN.
            r = Math.Round(2 * Math.Abs(ss) / (a * b),4);
            ar = Math.Asin(r);
            if (ar < 0) ar += Math.PI;
            ans = 180 * ar / Math.PI;
            if (ss < 0) return 180 - ans;
            else return 180 + ans;
        }
        
        /// <summary>
        /// Appends one space-terminated token. It is a Double value times koef in NumberFormat, or
        /// -1 when the document or parameter is null. Callers rely on one token per call to keep
        /// the material columns aligned. Example: 2.5 with koef 2 writes "5.000000000 ".
        /// </summary>
        public void ParametrToStr(Document doc, Autodesk.Revit.Parameter par, double koef)
        {
            if (doc == null || par == null)
            {
                StreamWriter sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
                return;
            }
            StreamWriter sw1 = File.AppendText(put);
            StorageType st;
            double a;
            st = par.StorageType;
            string str = "";
            // Only Double storage produces a number; any other storage type writes just the
            // separating space.
            switch (st)
            {
                case StorageType.Double:
                    a = par.AsDouble();
                    a = a * koef;
                    str = a.ToString("n", NumberFormat);                    
                    break;
            }
            sw1.Write(str + " ");
            sw1.Close();
        }

        /// <summary>
        /// Per-axis tolerance of 1e-5 in model units; the writers use it to merge tessellation
        /// points into shared vertex indices.
        /// </summary>
        public bool EquPoint(XYZ p1, XYZ p2)
        {
            return ((Math.Abs(p1.X - p2.X) < 0.00001) && (Math.Abs(p1.Y - p2.Y) < 0.00001) && (Math.Abs(p1.Z - p2.Z) < 0.00001));
        }

        /// <summary>
        /// Compares X and Y only, with a looser 1e-4, so points stacked vertically match.
        /// writeBadWall uses it to project wall vertices onto plan positions.
        /// </summary>
        public bool EquPointPoXY(XYZ p1, XYZ p2)
        {
            return ((Math.Abs(p1.X - p2.X) < 0.0001) && (Math.Abs(p1.Y - p2.Y) < 0.0001));
        }
        /// <summary>
        /// Converts each coordinate to meters and joins them with spaces; for example, (1,2,0)
        /// gives "0.304800000 0.609600000 0.000000000".
        /// </summary>
        public string PointToStr(XYZ point, int to)
        {
            string str;
            str = (point.X * FeetToMetr).ToString("n", NumberFormat) + " " + (point.Y * FeetToMetr).ToString("n", NumberFormat) + " " + (point.Z * FeetToMetr).ToString("n", NumberFormat);
            return str;
        }

        /// <summary>
        /// One segment as six numbers on a line: start X Y Z, then end X Y Z.
        /// </summary>
        public string OtrToStr(XYZ bp,XYZ ep,int toch)
        {
            string str;
            str = PointToStr(bp, toch) + " " + PointToStr(ep, toch);
            return str;
        }

        /// <summary>
        /// A, B, C, D are the plane through p1, p2, p3 (A, B, C form its normal), and F is p4
        /// substituted into it. The 1e-5 tolerance applies to the unnormalised F, so it scales with
        /// the size of the first triangle. If p1, p2, p3 are collinear, all coefficients are 0 and
        /// every p4 passes.
        /// </summary>
        public bool Plosk(XYZ p1, XYZ p2, XYZ p3,XYZ p4)
        {
            double A, B, C, D,F;
            A = p1.Y * (p2.Z - p3.Z) + p2.Y * (p3.Z - p1.Z) + p3.Y * (p1.Z - p2.Z);
            B = p1.Z * (p2.X - p3.X) + p2.Z * (p3.X - p1.X) + p3.Z * (p1.X - p2.X);
            C = p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y);
            D = -p1.X * (p2.Y * p3.Z - p3.Y * p2.Z) - p2.X * (p3.Y * p1.Z - p1.Y * p3.Z) - p3.X * (p1.Y * p2.Z - p2.Y * p1.Z);
            F = A * p4.X + B * p4.Y + C * p4.Z + D;
            return (Math.Abs(F) < 0.00001);
        }
        /// <summary>
        /// Tests every point from the fourth onward against the plane of the first three; lists of
        /// three or fewer points count as planar.
        /// </summary>
        public bool Ploskost(ArrayList toch)
        {
            if (toch.Count <= 3) return true;
            XYZ p1, p2, p3;
            p1 = (XYZ)toch[0];
            p2 = (XYZ)toch[1];
            p3 = (XYZ)toch[2];
            for (int i = 3; i < toch.Count; i++)
            {
                if (!Plosk(p1, p2, p3, (XYZ)toch[i])) return false;
            }
            return true;
        }
        /// <summary>
        /// Tessellates the curve and writes each pair of consecutive points as one segment line, so
        /// a straight line gives one line and an arc gives several.
        /// </summary>
        public void writeAMCurve(Curve curve)
        {
            StreamWriter sw = File.AppendText(put);
            XYZArray points;
            points = curve.Tessellate();
            if (points.Size == 0) return;
            XYZ prev=points[0],curr;
            for (int i = 1; i < points.Size; i++)
            {
                curr = points[i];
                sw.WriteLine(OtrToStr(prev, curr, 2));
                prev = curr;
                sw.Flush();
            }
            sw.Close();
        }
        /// <summary>
        /// Polygon block: a line with the vertex count, then one "X Y Z" line in meters per vertex,
        /// in the order given.
        /// </summary>
        public void writePolygon(XYZArray points)
        {
            StreamWriter sw = File.AppendText(put);
            sw.WriteLine(points.Size.ToString());
            int i;

            for (i = 0; i < points.Size; i++)
            {
                sw.WriteLine(PointToStr(points[i], 2));
                sw.Flush();
            }
            sw.Close();
        }

        /// <summary>
        /// Largest (zn = 1) or smallest (zn = −1) value of coordinate l, read through the XYZ
        /// indexer. Multiplying both sides by zn flips the comparison. Needs at least one point.
        /// For X values 3, −1, 5, zn = 1 gives 5 and zn = −1 gives −1.
        /// </summary>
        public double maxPolKoor(XYZArray points, int l,int zn)
        {
            double max = points[0][l];
            for (int i = 1; i < points.Size; i++)
            {
                if ((points[i][l])*zn > max * zn)
                    max = points[i][l];
            }
            return max;
        }

        /// <summary>
        /// Same search over the start point of each curve; end points count only as the start of
        /// the next curve.
        /// </summary>
        public double maxPolKoor(CurveArray CA, int l,int zn)
        {
            XYZArray points = new XYZArray();
            foreach (Curve curve in CA)
            {
                XYZ p = curve.get_EndPoint(0);
                points.Append(p);
            }
            return maxPolKoor(points, l, zn);
        }
        /// <summary>
        /// Segments of all curves are appended back to back, with no separator between curves.
        /// </summary>
        public void writeAMCurves(CurveArray curves)
        {
            foreach(Curve curve in curves)
                writeAMCurve(curve);
        }

        public void write3D(AnalyticalModel3D AM)
        {
            writeAMCurves(AM.Curves);
        }

        /// <summary>
        /// Rebuilds the floor's analytical boundary as polygon loops from shared vertices, so
        /// curves may come in any order or direction. It writes the outer loop, then a line with
        /// the number of other loops, then those loops.
        /// </summary>
        public void writeFloor(AnalyticalModelFloor AM, Element el)
        {
            int i, j, k, ind;
            CurveArray curves;
            curves = AM.Curves;
            ArrayList toch = new ArrayList();
            XYZArray points;
            XYZ pp;
            // Merges tessellation points within EquPoint tolerance so that curve ends that meet
            // become one index in toch.
            for (i = 0; i < curves.Size; i++)
            {
                points = curves[i].Tessellate();
                for (j = 0; j < points.Size; j++)
                {
                    pp = points[j];
                    ind = 0;
                    for (k = 0; k < toch.Count; k++)
                        if (EquPoint((XYZ)toch[k], pp))
                        {
                            ind = 1;
                            break;
                        }
                    if (ind == 0) toch.Add(pp);
                }
            }
            ArrayList teor = new ArrayList();

            // Each tessellation segment becomes a pair of vertex indices in teor, so the loop walk
            // below can follow it from either end.
            for (i = 0; i < curves.Size; i++)
            {
                points = curves[i].Tessellate();
                for (j = 1; j < points.Size; j++)
                {
                    k = -1;
                    int l = -1;
                    for (int ii = 0; ii < toch.Count; ii++)
                    {

                        if (EquPoint((XYZ)toch[ii], points[j - 1])) k = ii;
                        if (EquPoint((XYZ)toch[ii], points[j])) l = ii;
                    }
                    rebro rr ;
                    rr.x = k;
                    rr.y = l;
                    teor.Add(rr);
                }
            }

            // A true entry in boo marks a vertex that is not yet in any loop.
            bool[] boo;
            boo = new bool[toch.Count];
            for (i = 0; i < toch.Count; i++) //-инициализация массива булов
            {
                boo[i] = true;
            }
            ArrayList yes = new ArrayList();
            // Loop walk: from an unvisited vertex, take any remaining edge touching the current
            // vertex, remove it and step to its other end; stop when that end is already visited.
            // Removing used edges keeps the walk from going back along the same edge. A square
            // with a square hole yields two loops of four vertices.
            for (i = 0; i < toch.Count; i++)
            {
                if (boo[i] == true)
                {
                    XYZArray polygon = new XYZArray();
                    boo[i] = false;
                    ind = i;
                    XYZ point = (XYZ)toch[ind];
                    polygon.Append(point);
                    bool B = true;
                    while (B)
                    {
                        for (j = 0; j < teor.Count; j++)
                        {
                            if (((rebro)teor[j]).x == ind)
                            {
                                ind = ((rebro)teor[j]).y;
                                teor.Remove(teor[j]);
                                j--;
                                if (boo[ind] == false)
                                {
                                    B = false; break;
                                }
                                boo[ind] = false;
                                point = (XYZ)toch[ind];
                                polygon.Append(point);
                                break;
                            }
                            if (((rebro)teor[j]).y == ind)
                            {
                                ind = ((rebro)teor[j]).x;
                                teor.Remove(teor[j]);
                                j--;
                                if (boo[ind] == false)
                                {
                                    B = false;
                                    break;
                                }
                                boo[ind] = false;
                                point = (XYZ)toch[ind];
                                polygon.Append(point);
                                break;
                            }
                        }

                    }
                    yes.Add(polygon);
                }
            }

            // A single loop means there are no openings, so the count line is 0.
            if (yes.Count == 1)
            {
                writePolygon((XYZArray)yes[0]);
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("0");
                sw.Close();
                return;
            }
            // A loop replaces the current outer choice only if its maximum X, Y and Z are all at
            // least as large. Example: a hole reaching (6,6,0) at index 0 and an outer boundary
            // reaching (10,10,0) at index 1 give ww = 1; in the reverse order the hole fails 6 ≥
            // 10, so index 0 stays.
            double maxx, maxy, maxz, qx, qy, qz;
            maxx = maxPolKoor((XYZArray)yes[0], 0, 1);
            maxy = maxPolKoor((XYZArray)yes[0], 1, 1);
            maxz = maxPolKoor((XYZArray)yes[0], 2, 1);
            int vv;
            int ww = 0;
            for (vv = 1; vv < yes.Count; vv++)
            {
                qx = maxPolKoor((XYZArray)yes[vv], 0, 1);
                qy = maxPolKoor((XYZArray)yes[vv], 1, 1);
                qz = maxPolKoor((XYZArray)yes[vv], 2, 1);
                if ((qx >= maxx)&&(qy >= maxy)&&(qz >= maxz))
                {
                    maxx = qx;
                    maxy = qy;
                    maxz = qz;
                    ww = vv;
                }
            }
            // Outer loop first, then the count of the remaining loops, then those loops in their
            // found order, skipping ww.
            writePolygon((XYZArray)yes[ww]);
            StreamWriter sw1 = File.AppendText(put);
            sw1.WriteLine((yes.Count - 1).ToString());
            sw1.Close();
            for (vv = 0; vv < ww; vv++)
            {
                writePolygon((XYZArray)yes[vv]);
            }

            for (vv = ww + 1; vv < yes.Count; vv++)
            {
                writePolygon((XYZArray)yes[vv]);
            }
        }

        /// <summary>
        /// Picks the index of a long edge of a closed outline built from the curves' start points.
        /// It finds the edges whose midpoints have the largest X, smallest Y and largest Y, then
        /// returns the longest of those and edge 0. Needs at least two curves. For the rectangle
        /// (0,0) (4,0) (4,1) (0,1), edge 0 has length 4 and no later candidate is longer, so it
        /// returns 0.
        /// </summary>
        public int LongKrain(CurveArray CA)
        {
            int i,imax, xmax, ymax, xmin, ymin;
            double Lmax, L;
            XYZ SerXmax = new XYZ();
            XYZ SerXmin = new XYZ();
            XYZ Ser = new XYZ();
            XYZArray kraya = new XYZArray();
            XYZ p1 = new XYZ();
            for (i = 0; i < CA.Size; i++)
            {
                p1 = CA[i].get_EndPoint(0);
                kraya.Append(p1);
            }
            imax = 0;
            ymin = imax;
            xmin = imax;
            xmax = imax;
            ymax = imax;
            Ser = Seredina(kraya[0], kraya[1]);
            SerXmin.X = Ser.X;
            SerXmin.Y = Ser.Y;
            SerXmax.X = Ser.X;
            SerXmax.Y = Ser.Y;
            p1 = kraya[0];
            // Appending the first point again lets the last edge also run from kraya[i] to
            // kraya[i+1].
            kraya.Append(p1);
            // Edge 0 already seeded the extremes, so the scan starts at edge 1. The min-X test
            // uses <=, so on ties it moves to the later edge.
            for (i = 1; i < kraya.Size - 1; i++)
            {
                Ser = Seredina(kraya[i], kraya[i + 1]);
                if (Ser.X <= SerXmin.X)
                {
                    SerXmin.X = Ser.X;
                    xmin = i;
                }
                if (Ser.Y < SerXmin.Y)
                {
                    SerXmin.Y = Ser.Y;
                    ymin = i;
                }
                if (Ser.X > SerXmax.X)
                {
                    SerXmax.X = Ser.X;
                    xmax = i;
                }
                if (Ser.Y > SerXmax.Y)
                {
                    SerXmax.Y = Ser.Y;
                    ymax = i;
                }
            }
            // Candidates are compared in the order edge 0, max X, min Y, max Y; a later one wins
            // only if it is strictly longer.
            int point = 0;
            Lmax = DlinaOtr(kraya[imax], kraya[imax + 1]);
            L = DlinaOtr(kraya[xmax], kraya[xmax + 1]);
            if (L > Lmax)
            {
                point = 1;
                Lmax = L;
            }
            L = DlinaOtr(kraya[ymin], kraya[ymin + 1]);
            if (L > Lmax)
            {
                point = 2;
                Lmax = L;
            }
            L = DlinaOtr(kraya[ymax], kraya[ymax + 1]);
            if (L > Lmax)
            {
                point = 3;
                Lmax = L;
            }
            switch (point)
            {
                case 0:
                    return imax;
                case 1:
                    return xmax;
                case 2:
                    return ymin;
                case 3:
                    return ymax;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Rotates the curve list so that the edge chosen by LongKrain comes first while keeping
        /// the cyclic order. With 5 curves and t = 2, the result is 2, 3, 4, 0, 1.
        /// </summary>
        public CurveArray NormalForm(CurveArray CA)
        {
            int i;
            int t = LongKrain(CA);
            CurveArray ans = new CurveArray();
            for (i = t; i < CA.Size; i++)
            {
                ans.Append(CA[i]);
            }
            for (i = 0; i < t; i++)
                ans.Append(CA[i]);
            return ans;
        }

        /// <summary>
        /// Writes one line with the element's rotation value. Point-located elements use the
        /// LocationPoint rotation; others use the value of BendDirAngleParam as stored, with no
        /// unit conversion. A null location or any exception writes 0.00000. When the parameter is
        /// not stored as Double, no line is written.
        /// </summary>
        public void writeAngle(Location loc, Element el)
        {
            Parameter par;
            if (loc == null)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("0.00000");
                sw.Close();
            }
            else
            {
                double ans;
                try
                {
                    // Exact type check, so only LocationPoint itself takes the rotation branch.
                    if (loc.GetType() == typeof(LocationPoint))
                    {
                        LocationPoint locationPoint = (LocationPoint)loc;
                        ans = locationPoint.Rotation;
                        StreamWriter sw = File.AppendText(put);
                        sw.WriteLine(ans.ToString("n", NumberFormat));
                        sw.Close();
                    }
                    else
                    {
                        try
                        {
                            // If par is null, reading StorageType throws a NullReferenceException,
                            // and the inner catch writes the default line.
                            par = el.get_Parameter(BendDirAngleParam);
                            if (par.StorageType == StorageType.Double)
                            {
                                ans = par.AsDouble();
                                StreamWriter sw = File.AppendText(put);
                                sw.WriteLine(ans.ToString("n", NumberFormat));
                                sw.Close();
                            }
                        }
                        catch
                        {
                            StreamWriter sw = File.AppendText(put);
                            sw.WriteLine("0.00000");
                            sw.Close();
                        }
                    }
                }
                catch
                {
                    StreamWriter sw = File.AppendText(put);
                    sw.WriteLine("0.00000");
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Writes a profile record: a type-code line, the angle line from writeAngle, then one line
        /// of dimensions in meters. Two curves give code 3 with diameters and four curves give code
        /// 0 with two edge lengths. Other outlines are classified by their corner turns: code 1 or
        /// 2 for the C1 or C2 pattern, otherwise code 0 with the bounding size.
        /// </summary>
        public void writeFrame(AnalyticalModelFrame AM, Location loc, Element el)
        {
            int i;
            double f,x,a,b,c,d,e;
            AnalyticalModelProfile profile = AM.Profile;

            CurveArray curves = profile.SweptProfile.Curves;

            if (curves.Size == 2)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("3");
                sw.Close();
                writeAngle(loc, el);
                Arc arc1 =curves[0] as Arc;
                Arc arc2 = curves[1] as Arc;
                double r1 = arc1.Radius, r2 = arc2.Radius;
                // Swaps so that r1 is the larger radius; both are then doubled to diameters and x
                // is their difference. Radii 0.5 and 0.4 give 1.0 and 0.8, x = 0.2, written as
                // "0.304800000 0.060960000".
                if (r1 < r2)
                {
                    x = r1;
                    r1 = r2;
                    r2 = x;
                }
                r1 *= 2;
                r2 *= 2;
                x = r1 - r2;
                sw = File.AppendText(put);
                sw.WriteLine((r1 * FeetToMetr).ToString("n", NumberFormat) + " " + (x * FeetToMetr).ToString("n", NumberFormat));
                sw.Close();
                return;
            }

            // Four curves: only the lengths of the first two edges are written, read straight from
            // their end points.
            if (curves.Size == 4)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("0");
                sw.Close();
                writeAngle(loc, el);

                a = DlinaOtr(curves[0].get_EndPoint(0), curves[0].get_EndPoint(1));
                b = DlinaOtr(curves[1].get_EndPoint(0), curves[1].get_EndPoint(1));
                sw = File.AppendText(put);
                sw.WriteLine((a * FeetToMetr).ToString("n", NumberFormat) + " " + (b * FeetToMetr).ToString("n", NumberFormat));

                sw.Close();
                return;
            }



            // Rotates the outline so the LongKrain edge comes first, which fixes where the corner
            // sequence starts before it is compared with C1 and C2.
            int imax = LongKrain(curves);

            CurveArray curvesPUT = new CurveArray();
            for (i = imax; i < curves.Size; i++)
            {
                curvesPUT.Append(curves[i]);
            }
            for (i = 0; i < imax; i++)
                curvesPUT.Append(curves[i]);

            // ygli[i] is the turn from edge i into edge i+1, and the last entry wraps back to edge
            // 0. The fixed size of 100 bounds the number of edges.
            double[] ygli = new double[100];
            for (i = 1; i < curvesPUT.Size; i++)
            {
                ygli[i - 1] = PovorAngle(curvesPUT[i - 1].get_EndPoint(0), curvesPUT[i - 1].get_EndPoint(1), curvesPUT[i].get_EndPoint(1));
            }
            ygli[i - 1] = PovorAngle(curvesPUT[curvesPUT.Size - 1].get_EndPoint(0), curvesPUT[curvesPUT.Size - 1].get_EndPoint(1), curvesPUT[0].get_EndPoint(1));
            double[] ygliFK = new double[100];
            int[] indexes = new int[100];

            // Builds ygliFK, the corner sequence, and indexes, the edge index of each corner. A
            // turn of 90 or 270 (within 0.01) counts as one corner, recorded as 90. Two
            // consecutive turns summing to 90 or 450, such as two 225° turns, count as one corner
            // recorded as 90 or 270. pp then skips the next turn so that it is not paired again.
            // Near-straight turns add no corner.
            int k = 0;
            int pp = 0;
            for (i = 0; i < curvesPUT.Size; i++)
            {
                e = ygli[i];
                if (i > 0) d = ygli[i - 1]; else d = 0;
                if (Math.Abs(e) <= 0.01) pp = 0;
                else if ((Math.Abs(e - 90) <= 0.01) || (Math.Abs(e - 270) <= 0.01))
                {
                    ygliFK[k] = 90;
                    indexes[k] = i;
                    k++;
                    pp = 0;
                }
                else if (pp == 0)
                {
                    if (i > 0)
                        if (Math.Abs(d + e - 90) <= 0.01)
                        {
                            ygliFK[k] = 90;
                            indexes[k] = i;
                            k++;
                            pp = 1;
                        }
                        else if (Math.Abs(d + e - 450) <= 0.01)
                        {
                            ygliFK[k] = 270;
                            indexes[k] = i;
                            k++;
                            pp = 1;
                        }
                }
                else { pp = 0; continue; }

            }

            // Expected corner sequences after the rotation; a pattern matches only when k equals
            // its length and every entry is equal.
            double[] C1 = new double[8];//C-ообразный №1
            C1[0] = 90;
            C1[1] = 90;
            C1[2] = 270;
            C1[3] = 90;
            C1[4] = 90;
            C1[5] = 270;
            C1[6] = 90;
            C1[7] = 90;


            double[] C2 = new double[12];//C-ообразный №2
            C2[0] = 90;
            C2[1] = 90;
            C2[2] = 270;
            C2[3] = 270;
            C2[4] = 90;
            C2[5] = 90;
            C2[6] = 90;
            C2[7] = 90;
            C2[8] = 270;
            C2[9] = 270;
            C2[10] = 90;
            C2[11] = 90;

            bool matched = false;
            // Only 8 or 12 corners can match; any other count leaves matched false, and the
            // bounding-size fallback runs.
            switch (k)
            {
                case 8:
                    matched = true;
                    for (i = 0; i < 8; i++)
                        matched = matched && (C1[i] == ygliFK[i]);
                    if (matched == true)
                    {
                        StreamWriter sw = File.AppendText(put);
                        sw.WriteLine(1.ToString());
                        sw.Close();
                        writeAngle(loc, el);
                        // indexes[n] + 1 is the edge that follows the n-th corner. a is the length
                        // of the edge after corner 3, and b the distance from its midpoint to the
                        // midpoint of edge 0. c is the midpoint distance between the edges after
                        // corners 0 and 6, and d the length of the edge after corner 0.
                        k = indexes[3] + 1;
                        a = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        XYZ ss1 = Seredina(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        XYZ ss2 = Seredina(curvesPUT[0].get_EndPoint(0), curvesPUT[0].get_EndPoint(1));
                        b = DlinaOtr(ss1, ss2);
                        k = indexes[0] + 1;
                        ss1 = Seredina(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        ss2 = Seredina(curvesPUT[indexes[6] + 1].get_EndPoint(0), curvesPUT[indexes[6] + 1].get_EndPoint(1));
                        c = DlinaOtr(ss1, ss2);
                        d = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        sw = File.AppendText(put);
                        a *= FeetToMetr;
                        b *= FeetToMetr;
                        c *= FeetToMetr;
                        d *= FeetToMetr;
                        sw.WriteLine(a.ToString("n", NumberFormat) + " " + b.ToString("n", NumberFormat) + " " + c.ToString("n", NumberFormat) + " " + d.ToString("n", NumberFormat));
                        sw.Flush();
                        sw.Close();
                    }
                    break;                                    
                case 12:
                    matched = true;
                    for (i = 0; i < 12; i++)
                        matched = matched && (C2[i] == ygliFK[i]);
                    if (matched == true)
                    {
                        StreamWriter sw = File.AppendText(put);
                        sw.WriteLine(2.ToString());
                        sw.Close();
                        writeAngle(loc, el);
                        // c is the midpoint distance between the edges after corners 2 and 8; d
                        // runs from the midpoint of edge 0 to that of the edge after corner 5. e
                        // and f are the lengths of the edges after corners 5 and 6, a the length
                        // of edge 0 and b that of the edge after corner 0. They are written as c d
                        // e f a b.
                        k = indexes[2] + 1;
                        XYZ ss1 = Seredina(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        XYZ ss2 = Seredina(curvesPUT[indexes[8] + 1].get_EndPoint(0), curvesPUT[indexes[8] + 1].get_EndPoint(1));
                        c = DlinaOtr(ss1, ss2);
                        k = 0;
                        ss1 = Seredina(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        ss2 = Seredina(curvesPUT[indexes[5] + 1].get_EndPoint(0), curvesPUT[indexes[5] + 1].get_EndPoint(1));
                        d = DlinaOtr(ss1,ss2);
                        k = indexes[5] + 1;
                        e = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        k = indexes[6] + 1;
                        f = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        k = 0;
                        a = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        k = indexes[0] + 1;
                        b = DlinaOtr(curvesPUT[k].get_EndPoint(0), curvesPUT[k].get_EndPoint(1));
                        sw = File.AppendText(put);
                        c *= FeetToMetr;
                        d *= FeetToMetr;
                        e *= FeetToMetr;
                        f *= FeetToMetr;
                        a *= FeetToMetr;
                        b *= FeetToMetr;
                        sw.WriteLine(c.ToString("n", NumberFormat) + " " + d.ToString("n", NumberFormat) + " " + e.ToString("n", NumberFormat) + " " + f.ToString("n", NumberFormat) + " " + a.ToString("n", NumberFormat) + " " + b.ToString("n", NumberFormat));
                        sw.Flush();
                        sw.Close();
                    }
                    break;                
                default:
                    break;
            }

            // Fallback: code 0 and the extents of the curves' start points, Y extent first. Start
            // X from −1 to 2 and Y from 0 to 0.5 give "0.152400000 0.914400000".
            if (!matched)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine(0.ToString());
                sw.Close();
                writeAngle(loc, el);
                a = maxPolKoor(curvesPUT, 0, 1);
                b = maxPolKoor(curvesPUT, 1, 1);
                c = maxPolKoor(curvesPUT, 0, -1);
                d = maxPolKoor(curvesPUT, 1, -1);
                a = a - c;
                b = b - d;
                sw = File.AppendText(put);
                b *= FeetToMetr;
                a *= FeetToMetr;
                sw.WriteLine(b.ToString("n", NumberFormat) + " " + a.ToString("n", NumberFormat));
                sw.Close();
            }
        }
        /// <summary>
        /// One line with the analytical location point in meters.
        /// </summary>
        public void writeLocation(Autodesk.Revit.Structural.AnalyticalModelLocation AM)
        {
            XYZ point = AM.Point;
            StreamWriter sw = File.AppendText(put);
            sw.WriteLine(PointToStr(point, 2));
            sw.Close();
        }

        /// <summary>
        /// Writes the element name through Encoding.Default, the system code page, whereas
        /// File.AppendText in the other writers uses UTF-8.
        /// </summary>
        public void writeName(Autodesk.Revit.Element el)
        {
            FileStream fileStream = File.Open(put, FileMode.Append);
            StreamWriter sw = new StreamWriter(fileStream, System.Text.Encoding.Default);
            sw.WriteLine(el.Name);
            sw.Close();
            fileStream.Close();
        }
        /// <summary>
        /// Marker line that opens every wall record, including each panel from writeBadWall.
        /// </summary>
        public void writeWallInd()
        {
            StreamWriter sw = File.AppendText(put);
            sw.WriteLine("#3");
            sw.Close();
        }
        /// <summary>
        /// Appends the wall width in meters (0.00000 if reading it throws). It then writes one line
        /// of seven material tokens from the first compound-structure layer: Young, shear, Poisson,
        /// area material, thermal mass, thermal expansion, weight per volume. A wall type with no
        /// layers, or a first layer with no material, gets seven -1 tokens instead.
        /// </summary>
        public void writeWallInformation(Element el)
        {
            Wall wall = el as Wall;
            double width;
            try
            {
                width = wall.Width * FeetToMetr;
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine(width.ToString("n", NumberFormat));
                sw.Close();
            }
            catch
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("0.00000");
                sw.Close();
            }
            CompoundStructureLayerArray csla = wall.WallType.CompoundStructure.Layers;
            int sz = csla.Size;
            if (sz == 0)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("-1 -1 -1 -1 -1 -1 -1");
                sw.Close();
                return;
            }
            CompoundStructureLayer uu = csla[0];
            if (uu.Material == null)
            {
                StreamWriter sw = File.AppendText(put);
                sw.WriteLine("-1 -1 -1 -1 -1 -1 -1");
                sw.Close();
                return;
            }
            Parameter par;
            try
            {
                par = uu.Material.get_Parameter(YoungModulusParam);
                ParametrToStr(el.Document, par, KYoung);
                par = uu.Material.get_Parameter(ShearModulusParam);
                ParametrToStr(el.Document, par, KYoung);
                par = uu.Material.get_Parameter(PoissonParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                StreamWriter sw = File.AppendText(put);
                sw.Write("-1 -1 -1 ");
                sw.Close();
            }
            try
            {
                par = uu.Material.get_Parameter(AreaMaterialParam);
                // The area-material value is scaled by its own literal factor; the thermal and
                // weight values below use factor 1, so they are written as stored.
                ParametrToStr(el.Document, par, 10.76391041670972);
            }
            catch
            {
                StreamWriter sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            try
            {
                par = uu.Material.get_Parameter(ThermalMassParam);
                ParametrToStr(el.Document, par, 1);
                par = uu.Material.get_Parameter(ThermalExpansionParam);
                ParametrToStr(el.Document, par, 1);
                par = uu.Material.get_Parameter(WeightPerVolumeParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                StreamWriter sw = File.AppendText(put);
                sw.Write("-1 -1 -1 ");
                sw.Close();
            }
            // Ends the token line started by the ParametrToStr calls above.
            StreamWriter sw1 = File.AppendText(put);
            sw1.WriteLine();
            sw1.Close();
        }

        /// <summary>
        /// Next index, wrapping around; nextnum(4, 5) gives 0.
        /// </summary>
        public int nextnum(int k, int s)
        {
            k++;
            k %= s;
            return k;
        }

        /// <summary>
        /// Previous index, wrapping around; prevnum(0, 5) gives 4.
        /// </summary>
        public int prevnum(int k, int s)
        {
            if (k == 0) 
                return s - 1;
            else{
                k--;
                return k;
            }
        }

        /// <summary>
        /// Exports a non-planar wall as flat four-point panels. Vertices are projected to plan
        /// positions, which are ordered around a reference point. Edges that skip plan positions
        /// are split so that every edge spans two neighbouring positions. Then each strip between
        /// neighbours is cut into quads from pairs of spanning edges. Each quad is written as a
        /// full wall record.
        /// </summary>
        public void writeBadWall(CurveArray curves, Element el)
        {
            Form1 shkala = new Form1(UnitSys);
            try
            {
            // Only the first call shows the dialog; Form1 is still constructed on every call.
            if (!wasbadwall)
            {
                wasbadwall = true;
                shkala.ShowDialog();
                FormParams = shkala.pra;
            }
            int k, j, l;
            XYZ p1 = new XYZ();
            ArrayList toch = new ArrayList();
            XYZArray points;
            XYZ pp;
            ArrayList toch2 = new ArrayList();
            // toch collects unique points of bound curves; toch2 collects their plan positions
            // with Z set to 0, merged in XY within 1e-4. A vertical edge therefore gives two toch
            // points but one toch2 point.
            for (k = 0; k < curves.Size; k++)
            {
                if (curves[k].IsBound)
                {
                    points = curves[k].Tessellate();
                    for (j = 0; j < points.Size; j++)
                    {
                        pp = points[j];
                        l = 0;
                        for (int ii = 0; ii < toch.Count; ii++)
                            if (EquPoint((XYZ)toch[ii], pp))
                            {
                                l = 1;
                                break;
                            }
                        if (l == 0) { toch.Add(pp);
                        pp.Z = 0;
                        l = 0;
                        for (int ii = 0; ii < toch2.Count; ii++)
                            if (EquPointPoXY((XYZ)toch2[ii], pp))
                            {
                                l = 1;
                                break;
                            }
                        if (l == 0) toch2.Add(pp);
                        }                        
                    }
                }
            }
            // Edges between toch indices; segments with an end that matches no vertex are dropped.
            ArrayList teor = new ArrayList();
            for (k = 0; k < curves.Size; k++)
            {
                if (curves[k].IsBound)
                {
                    points = curves[k].Tessellate();
                    for (j = 1; j < points.Size; j++)
                    {
                        int kk = -1;
                        int ll = -1;
                        for (int ii = 0; ii < toch.Count; ii++)
                        {

                            if (EquPoint((XYZ)toch[ii], points[j - 1])) kk = ii;
                            if (EquPoint((XYZ)toch[ii], points[j])) ll = ii;
                        }
                        rebro rr;
                        rr.x = kk;
                        rr.y = ll;
                        if ((kk >= 0) && (ll >= 0))
                            teor.Add(rr);
                    }
                }
            }
            // For each plan point, this collects the plan positions of its edge neighbours (at
            // most 100) and tests pairs of directions by dot product. A clearly negative dot
            // product means the neighbours lie on opposite sides. Only the last outer pass, the
            // last two neighbours, decides, and a point with fewer than two neighbours is never
            // recorded in qParams.
            int[] qParams = new int[200];
            int stop = 0;
            int sir, jj;
            for (k = 0; k < toch2.Count; k++)
            {
                double graniX = ((XYZ)toch2[k]).X;
                double graniY = ((XYZ)toch2[k]).Y;
                double[,] neb = new double[100, 2];
                int nebCount = 0;
                for (j = 0; j < teor.Count; j++)
                {
                    if ((Math.Abs(((XYZ)toch[((rebro)teor[j]).x]).X - graniX) < 0.00001) && (Math.Abs(((XYZ)toch[((rebro)teor[j]).x]).Y - graniY) < 0.00001))
                    {
                        neb[nebCount, 0] = ((XYZ)toch[((rebro)teor[j]).y]).X;
                        neb[nebCount, 1] = ((XYZ)toch[((rebro)teor[j]).y]).Y;
                        nebCount++;
                        continue;
                    }
                    if ((Math.Abs(((XYZ)toch[((rebro)teor[j]).y]).X - graniX) < 0.00001) && (Math.Abs(((XYZ)toch[((rebro)teor[j]).y]).Y - graniY) < 0.00001))
                    {
                        neb[nebCount, 0] = ((XYZ)toch[((rebro)teor[j]).x]).X;
                        neb[nebCount, 1] = ((XYZ)toch[((rebro)teor[j]).x]).Y;
                        nebCount++;
                        continue;
                    }
                }
                sir = 0;
                for (j = 0; j < nebCount - 1; j++)
                {
                    for (sir = j + 1; sir < nebCount; sir++)
                        if (((neb[j, 0] - graniX) * (neb[sir, 0] - graniX) + (neb[j, 1] - graniY) * (neb[sir, 1] - graniY) < 0) && (Math.Abs((neb[j, 0] - graniX) * (neb[sir, 0] - graniX) + (neb[j, 1] - graniY) * (neb[sir, 1] - graniY)) > 0.00001))
                        {
                            break;
                        }
                }
                if ((j == nebCount - 1) && (sir == nebCount))
                {
                    qParams[stop] = k;
                    stop++;
                }
            }
            // qq is the reference point for ordering. With exactly two recorded points it is their
            // midpoint. Otherwise pairs are tried until every point lies on one side of the plan
            // line through a pair; that pair's midpoint is used, with Z set to 1 as the found
            // flag.
            XYZ qq=new XYZ();
            if (stop == 2)
            {
                qq = Seredina((XYZ)toch2[qParams[0]], (XYZ)toch2[qParams[1]]);
            }
            else
            {
                qq.Z = 0;   //если z=0, то ничего не сработало
                for (j = 0; j < stop - 1 && (Math.Abs(qq.Z) < 0.00001); j++)
                {
                    for (sir = j + 1; sir < stop; sir++)
                    {
                        jj = 0;
                        while ((jj < toch.Count) && (Math.Abs(TriangArea((XYZ)toch2[qParams[j]], (XYZ)toch2[qParams[sir]], (XYZ)toch[jj])) < 0.00001)) jj++;
                        // Returns before anything has been written for this wall.
                        if (jj == toch.Count) { return; }//если эта точка одна-одинешенька, то не обрабатываем эту стенку.
                        double temp = TriangArea((XYZ)toch2[qParams[j]], (XYZ)toch2[qParams[sir]], (XYZ)toch[jj]);
                        while (jj < toch.Count)
                        {
                            double ss = TriangArea((XYZ)toch2[qParams[j]], (XYZ)toch2[qParams[sir]], (XYZ)toch[jj]);
                            if (!(Math.Abs(ss) < 0.00001) && (ss * temp < 0)) break;
                            jj++;
                        }
                        if (jj == toch.Count)
                        {
                            qq = Seredina((XYZ)toch2[qParams[j]], (XYZ)toch2[qParams[sir]]);
                            qq.Z = 1;
                            break;
                        }

                    }
                }
            }
            int y,x;

            // Pairwise swap: whenever qq, toch2[y] and toch2[x] turn counterclockwise by more than
            // 1e-4, the two swap, which orders plan points by their direction from qq. Collinear
            // triples stay in place.
            for (y = 0; y < toch2.Count - 1; y++)
            {                
                for (x = y + 1; x < toch2.Count; x++)
                {
                    if (TriangArea(qq, (XYZ)toch2[y], (XYZ)toch2[x]) > 0.0001)
                    {
                        XYZ temp= (XYZ)toch2[y];
                        toch2[y] = toch2[x];
                        toch2[x] = temp;
                    }
                }
            }

            // nnums[i] is the sorted plan position of point i. A point matching no plan point gets
            // toch2.Count, and split points added below get their position set directly.
            int[] nnums = new int[10000];

            for (y = 0; y < toch.Count; y++)
            {
                for (x = 0; x < toch2.Count; x++)
                {
                    if (EquPointPoXY((XYZ)toch[y], (XYZ)toch2[x])) break;
                }
                nnums[y] = x;
            }

            // Splits every edge that starts at position y and ends beyond y+1. A new point at
            // position y+1 gets Z interpolated by plan distance, the edge is cut there, and the
            // remainder is appended so it is met again at y+1. Example: Z from 0 to 3 with plan
            // distances 1, then 2, gives tg = 3·1/3 = 1, so the new point's Z is 1.
            for (y = 0; y < toch2.Count - 1; y++)
            {
                for (x = 0; x < teor.Count; x++)
                {
                    int xx = ((rebro)teor[x]).x;
                    int yy = ((rebro)teor[x]).y;
                    if (nnums[xx]==y)
                    {
                        if ((nnums[yy]>y)&&(nnums[yy]!= y + 1))
                        {
                            p1 = new XYZ();
                            p1.X = ((XYZ)toch2[y + 1]).X;
                            p1.Y = ((XYZ)toch2[y + 1]).Y;
                            double deltaX,deltaZ,tg;
                            deltaZ = ((XYZ)toch[yy]).Z - ((XYZ)toch[xx]).Z;
                            deltaX = DlinaOtr((XYZ)toch2[y], (XYZ)toch2[y + 1]);
                            double  deltaXn=DlinaOtr((XYZ)toch2[y+1], (XYZ)toch2[nnums[yy]]);
                            tg = deltaZ*deltaX/(deltaXn+deltaX);
                            p1.Z = ((XYZ)toch[xx]).Z + tg;
                            
                            toch.Add(p1);
                            nnums[toch.Count - 1] = y + 1;

                            rebro part1;
                            part1.x = xx;
                            part1.y = toch.Count - 1;
                            teor[x] = part1;
                            rebro part2;
                            part2.x = toch.Count - 1;
                            part2.y = yy;
                            teor.Add(part2);
                        }
                    }
                    else
                    {
                        int temp = xx;
                        xx = yy;
                        yy = temp;
                        if (nnums[xx] == y)
                            if ((nnums[yy]>y)&&(nnums[yy]!= y + 1))
                            {
                                p1 = new XYZ();
                                p1.X = ((XYZ)toch2[y + 1]).X;
                                p1.Y = ((XYZ)toch2[y + 1]).Y;
                                double deltaX, deltaZ, tg;
                                deltaZ = ((XYZ)toch[yy]).Z - ((XYZ)toch[xx]).Z;
                                deltaX = DlinaOtr((XYZ)toch2[y], (XYZ)toch2[y + 1]);
                                double deltaXn = DlinaOtr((XYZ)toch2[y + 1], (XYZ)toch2[nnums[yy]]);
                                tg = deltaZ * deltaX / (deltaXn + deltaX);
                                p1.Z = ((XYZ)toch[xx]).Z + tg;

                                toch.Add(p1);
                                nnums[toch.Count - 1] = y + 1;

                                rebro part1;
                                part1.x = ((rebro)teor[x]).y;
                                part1.y = toch.Count - 1;
                                teor[x] = part1;
                                rebro part2;
                                part2.x = toch.Count - 1;
                                part2.y = yy;
                                teor.Add(part2);
                           }
                    }

                }
            }
            // For each strip between positions y and y+1, gathers the edges crossing it, oriented
            // from the y side, with at most 50 per strip.
            rebro[,] stripEdges = new rebro[3000, 50];
            int[] what = new int[3000];
            for (y = 0; y < toch2.Count - 1; y++)
            {
                what[y] = 0;
                for (x = 0; x < teor.Count; x++)
                {
                    int xx = ((rebro)teor[x]).x;
                    int yy = ((rebro)teor[x]).y;
                    if ((nnums[xx] == y) && (nnums[yy] == y + 1))
                    {
                        stripEdges[y,what[y]] = ((rebro)teor[x]);
                        what[y]++;
                        continue;
                    }
                    if ((nnums[xx] == y + 1) && (nnums[yy] == y))
                    {
                        rebro r;
                        r.x = yy;
                        r.y = xx;
                        stripEdges[y,what[y]] = r;
                        what[y]++;
                        continue;
                    }
                }
                int s,e;
                // Sorted by midpoint Z with the highest first, so the pairs (0,1), (2,3) taken
                // below run from top to bottom.
                for (s = 0; s < what[y]-1;s++)
                    for( e = s+1; e < what[y]; e++)
                        if (Seredina((XYZ)toch[stripEdges[y,s].x ], (XYZ)toch[stripEdges[y,s].y ]).Z < Seredina((XYZ)toch[stripEdges[y,e].x], (XYZ)toch[stripEdges[y,e].y]).Z)
                        {
                            rebro temp = stripEdges[y, s];
                            stripEdges[y, s] = stripEdges[y, e];
                            stripEdges[y, e] = temp;
                        }
            }
            
            // Consecutive strip edges form quads: the start and end of edge x, then the end and
            // start of edge x+1, so the four points go round the panel. Each quad is written as a
            // vertex count of 4, the points, 0 openings, then the name and wall information.
            if (FormParams.razbit==false)
            {
                for (y = 0; y < toch2.Count - 1; y++)
                {
                    for (x = 0; x < what[y]; x += 2)
                    {
                        writeWallInd();
                        StreamWriter sw = File.AppendText(put);

                        sw.WriteLine("4");
                        sw.WriteLine(PointToStr((XYZ)toch[stripEdges[y, x].x], 5));
                        sw.WriteLine(PointToStr((XYZ)toch[stripEdges[y, x].y], 5));
                        sw.WriteLine(PointToStr((XYZ)toch[stripEdges[y, x + 1].y], 5));
                        sw.WriteLine(PointToStr((XYZ)toch[stripEdges[y, x + 1].x], 5));
                        sw.WriteLine(0.ToString());
                        sw.Close();
                        writeName(el);
                        writeWallInformation(el);
                    }
                }
                return;
            }
            }
            catch { }
        }

        

        /// <summary>
        /// Writes a planar analytical wall with the same vertex merge, edge list, loop walk and
        /// outer-loop choice as writeFloor. The polygons are preceded by the #3 marker and followed
        /// by the name and wall information. Non-coplanar vertices hand the wall to writeBadWall
        /// instead.
        /// </summary>
        public void writeWall(AnalyticalModelWall AM, Element el)
        {
            int i, j, k, ind;
            CurveArray curves;
            curves = AM.Curves;

            ArrayList toch = new ArrayList();
            XYZArray points;
            XYZ pp;
            for (i = 0; i < curves.Size; i++)
            {
                points = curves[i].Tessellate();
                for (j = 0; j < points.Size; j++)
                {
                    pp = points[j];
                    ind = 0;
                    for (k = 0; k < toch.Count; k++)
                        if (EquPoint((XYZ)toch[k], pp))
                        {
                            ind = 1;
                            break;
                        }
                    if (ind == 0) toch.Add(pp);
                }
            }
            // Planarity is checked before the marker is written, since writeBadWall writes its own
            // marker for each panel.
            if (!Ploskost(toch))
            
            {
                    writeBadWall(curves, el);
                    return;
            }
            writeWallInd();
            ArrayList teor = new ArrayList();
            rebro rr;

            for (i = 0; i < curves.Size; i++)
            {
                points = curves[i].Tessellate();
                for (j = 1; j < points.Size; j++)
                {
                    k = -1;
                    int l = -1;
                    for (int ii = 0; ii < toch.Count; ii++)
                    {

                        if (EquPoint((XYZ)toch[ii],points[j-1])) k = ii;
                        if (EquPoint((XYZ)toch[ii],points[j])) l = ii;
                    }
                    rr.x = k;
                    rr.y = l;
                    teor.Add(rr);
                }
            }

            bool[] boo = new bool[toch.Count];
            for (i = 0; i < toch.Count; i++) //-инициализация массива булов
            {
                boo[i] = true;
            }
            ArrayList yes = new ArrayList();
            for (i = 0; i < toch.Count; i++)
            {
                if (boo[i] == true)
                {
                    XYZArray polygon = new XYZArray();
                    boo[i] = false;
                    ind = i;
                    XYZ point = (XYZ)toch[ind];
                    polygon.Append(point);
                    bool B = true ;                    
                    while (B)
                    {
                        for (j=0;j<teor.Count;j++)
                        {
                            if (((rebro)teor[j]).x == ind)
                            {
                                ind =((rebro)teor[j]).y;
                                teor.Remove(teor[j]);
                                j--;
                                
                                if (boo[ind] == false) 
                                    {B=false;break;}
                                boo[ind] = false;
                                point = (XYZ)toch[ind];
                                polygon.Append(point);                                
                                break;
                            }
                            if (((rebro)teor[j]).y == ind)
                            {
                                ind = ((rebro)teor[j]).x;
                                teor.Remove(teor[j]);
                                j--;
                                if (boo[ind] == false)
                                    { B=false;break;}
                                boo[ind] = false;
                                point = (XYZ)toch[ind];
                                polygon.Append(point);
                                break;
                            }
                        }

                    }
                    yes.Add(polygon);
                }
            }
            if (yes.Count == 1)
            {
                writePolygon( (XYZArray)yes[0]);
                StreamWriter sw1 = File.AppendText(put);
                sw1.WriteLine("0");
                sw1.Close();
            }
            else
            {
                double maxx, maxy, maxz, qx, qy, qz;
                maxx = maxPolKoor((XYZArray)yes[0], 0, 1);
                maxy = maxPolKoor((XYZArray)yes[0], 1, 1);
                maxz = maxPolKoor((XYZArray)yes[0], 2, 1);
                int vv;
                int ww = 0;
                for (vv = 1; vv < yes.Count; vv++)
                {
                    qx = maxPolKoor((XYZArray)yes[vv], 0, 1);
                    qy = maxPolKoor((XYZArray)yes[vv], 1, 1);
                    qz = maxPolKoor((XYZArray)yes[vv], 2, 1);
                    if ((qx >= maxx) && (qy >= maxy) && (qz >= maxz))
                    {
                        maxx = qx;
                        maxy = qy;
                        maxz = qz;
                        ww = vv;
                    }
                }
                writePolygon((XYZArray)yes[ww]);
                StreamWriter sw1 = File.AppendText(put);
                sw1.WriteLine((yes.Count - 1).ToString());
                sw1.Close();
                for (vv = 0; vv < ww; vv++)
                {
                    writePolygon((XYZArray)yes[vv]);
                }

                for (vv = ww + 1; vv < yes.Count; vv++)
                {
                    writePolygon((XYZArray)yes[vv]);
                }
            }
            writeName(el);
            writeWallInformation(el);
        }
                

        /// <summary>
        /// Exports the wall only when its analytical model is exactly an AnalyticalModelWall; any
        /// other model writes nothing.
        /// </summary>
        public void Wall(Element el)
        {
            AnalyticalModel AM=null;
            Wall wall = (Autodesk.Revit.Elements.Wall)el;
            AM = wall.AnalyticalModel;
            if (AM.GetType() == typeof(AnalyticalModelWall))
                writeWall((AnalyticalModelWall)AM, el);

        }

        /// <summary>
        /// Floor record: #2 marker, boundary polygons, name, thickness in meters (0 when the
        /// parameter is null), then seven material tokens from the first layer and a newline. Each
        /// token has its own try, so a failure replaces only that value with -1.
        /// </summary>
        public void Floor(Element el)
        {
            StreamWriter sw = File.AppendText(put);
            sw.WriteLine("#2");
            sw.Close();
            AnalyticalModel AM=null;
            Floor floor = (Floor)el;
            AM = floor.AnalyticalModel;
            // Any other model type shows a message box and writes no polygons, but the name and
            // the rest of the record still follow.
            if (AM.GetType() == typeof(AnalyticalModelFloor))
                writeFloor((AnalyticalModelFloor)AM, el);
            else
                System.Windows.Forms.MessageBox.Show("Suxx in Floor");
            writeName(el);
            double height = 0;
            Parameter par;
            par = floor.get_Parameter(FloorThicknessParam);
            if (par != null)
            {
                height = par.AsDouble();
                height *= FeetToMetr;
            }
            sw = File.AppendText(put);
            sw.WriteLine(height.ToString("n", NumberFormat));
            sw.Close();
            CompoundStructureLayerArray csla = floor.FloorType.CompoundStructure.Layers;
            CompoundStructureLayer uu = csla[0];
            try
            {
                par = uu.Material.get_Parameter(YoungModulusParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = uu.Material.get_Parameter(ShearModulusParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = uu.Material.get_Parameter(PoissonParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            try
            {
                par = uu.Material.get_Parameter(AreaMaterialParam);
                ParametrToStr(el.Document, par, 10.76391041670972);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            try
            {
                par = uu.Material.get_Parameter(ThermalMassParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = uu.Material.get_Parameter(ThermalExpansionParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put); 
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = uu.Material.get_Parameter(WeightPerVolumeParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            sw = File.AppendText(put);
            sw.WriteLine();
            sw.Close();
        }

        public void CeilingAndFloor(Element el)
        {

        }
        public void ContFooting(Element el)
        {

        }
        /// <summary>
        /// Frame record for columns, beams and braces: #0 marker, axis segments, profile block, one
        /// line of seven material tokens, then the name last.
        /// </summary>
        public void FamilyInstance(Element el)
        {          
            Autodesk.Revit.Structural.Enums.StructuralType stype;
            stype = ((FamilyInstance)el).StructuralType;
            if ((stype != StructuralType.Column) && (stype != StructuralType.Beam) && (stype != StructuralType.Brace)) 
                return;
            AnalyticalModel AM= null;
            FamilyInstance fam_inst = (FamilyInstance)el;
            AM = fam_inst.AnalyticalModel;

            Parameter par;
            StreamWriter sw = File.AppendText(put);
            sw.WriteLine("#0");
            sw.Flush();
            sw.Close();
            Location loc = null;
            loc = el.Location;
                    
            // The axis comes from the LocationCurve when there is one, otherwise from the
            // analytical frame curve, written as segment lines by writeAMCurve.
            if (loc.GetType() == typeof(Autodesk.Revit.LocationCurve))
            {
                Autodesk.Revit.LocationCurve locc = (Autodesk.Revit.LocationCurve)loc;
                writeAMCurve(locc.Curve);
            }
                else
                if (AM.GetType() == typeof(AnalyticalModelFrame))
                {
                    AnalyticalModelFrame AMF = (AnalyticalModelFrame)AM;
                    writeAMCurve(AMF.Curve);
                }
                else
                    System.Windows.Forms.MessageBox.Show("Suxx");            

            Autodesk.Revit.Elements.Material mat = null;
            // The material is resolved from the first parameter named "Column Material" or "Beam
            // Material" as an element id in the active document. If none is found, mat stays null,
            // each property read below throws, and its catch writes -1.
            foreach (Parameter paramet in fam_inst.Parameters)
            {
                String params_name = paramet.Definition.Name;
                if ((params_name == "Column Material") || (params_name == "Beam Material"))
                {
                    ElementId materialId = paramet.AsElementId();
                    mat = cmdData.Application.ActiveDocument.get_Element(ref materialId) as Autodesk.Revit.Elements.Material;
                    break;
                }
            }
            // writeFrame is used for frame models; otherwise, or when writeFrame throws, the
            // default code 0, angle 0.00000 and size "0 0" lines are written.
            try
            {
                if (AM.GetType() == typeof(AnalyticalModelFrame))
                {
                    writeFrame((AnalyticalModelFrame)AM, loc, el);
                }
                else
                {
                    sw = File.AppendText(put);
                    sw.WriteLine("0");
                    sw.WriteLine("0.00000");
                    sw.WriteLine("0 0");
                    sw.Close();
                }
            }
            catch
            {
                sw = File.AppendText(put);
                sw.WriteLine("0");
                sw.WriteLine("0.00000");
                sw.WriteLine("0 0");
                sw.Close();
            }

            
            try
            {
                par = mat.get_Parameter(YoungModulusParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = mat.get_Parameter(ShearModulusParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = mat.get_Parameter(PoissonParam);
                ParametrToStr(el.Document, par, KYoung);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            try
            {
                par = mat.get_Parameter(AreaMaterialParam);
                ParametrToStr(el.Document, par, 10.76391041670972);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            try
            {
                par = mat.get_Parameter(ThermalMassParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = mat.get_Parameter(ThermalExpansionParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }

            try
            {
                par = mat.get_Parameter(WeightPerVolumeParam);
                ParametrToStr(el.Document, par, 1);
            }
            catch
            {
                sw = File.AppendText(put);
                sw.Write("-1 ");
                sw.Close();
            }
            sw = File.AppendText(put);
            sw.WriteLine();
            sw.Close();

            writeName(el);
        }

        /// <summary>
        /// put is set only when the user picks a file name; cancelling leaves it unchanged.
        /// </summary>
        void SaveDia()
        {
            SaveFileDialog sfd1 = new SaveFileDialog();
            sfd1.Filter = "SCAD|*.r2s";
            sfd1.Title = "Save file";
            sfd1.InitialDirectory = @"d:\test";
            sfd1.ShowDialog();

            if (sfd1.FileName != "")
            {
                put = sfd1.FileName;
            }
        }

        /// <summary>
        /// Entry point: asks for the output file, deletes any existing one so that all appends
        /// start fresh, and records the unit system for the Form1 dialog.
        /// </summary>
        public Autodesk.Revit.IExternalCommand.Result Execute(ExternalCommandData ComDat, ref string message, ElementSet ElSet)
        {
            cmdData = ComDat;
            SaveDia();
            if (string.IsNullOrEmpty(put))
                return IExternalCommand.Result.Cancelled;
            File.Delete(put);
            // The iterator is taken here but is only used when the selection is empty.
            ElementIterator it = ComDat.Application.ActiveDocument.Elements;
            UnitSys = (int)(ComDat.Application.ActiveDocument.DisplayUnitSystem);
            ElementSet elementSet = ComDat.Application.ActiveDocument.Selection.Elements;
            // Selected elements are processed without a per-element try, so an exception ends the
            // command; the whole-document pass below wraps each element and ignores its failure.
            if (elementSet.Size > 0)
            {
                foreach (Element element in elementSet)
                {
                    // Dispatch uses exact type comparison, so derived element types are not
                    // matched.
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.Wall))
                    {
                        Wall(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.Floor))
                    {
                        Floor(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.CeilingAndFloor))
                    {
                        CeilingAndFloor(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.ContFooting))
                    {
                        ContFooting(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.FamilyInstance))
                    {
                        FamilyInstance(element);
                    }
                }
                return IExternalCommand.Result.Succeeded;
            }
            // Reset so that MoveNext starts at the first element of the document.
            it.Reset();
            ProcessedElements = 0;
            while (it.MoveNext())
            {
                try
                {
                    Element element = (Element)it.Current;
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.Wall))
                    {
                        Wall(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.Floor))
                    {
                        Floor(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.CeilingAndFloor))
                    {
                        CeilingAndFloor(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.ContFooting))
                    {
                        ContFooting(element);
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.Elements.FamilyInstance))
                    {
                        FamilyInstance(element);
                    }
                }
                catch
                {
                }
            }
            return IExternalCommand.Result.Succeeded;
        }
    }
}
