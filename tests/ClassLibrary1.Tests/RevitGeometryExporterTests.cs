/*
 * Each test builds a Document with Program's helpers or by hand, runs Execute through Export and
 * reads the written file back. Export's Windows Forms timer types the temp path into the save
 * dialog and sets the split checkbox in any other dialog. Blocks cuts the file into one list per
 * element. Expected lines come from Point and the constants below, which turn feet into metres by
 * 0.3048. xUnit makes a new instance for each test, so path and form1Shown start fresh every time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.Elements;
using Autodesk.Revit.Geometry;
using Autodesk.Revit.Structural;
using Autodesk.Revit.Structural.Enums;
using ClassLibrary1;
using Example;
using Xunit;

namespace ClassLibrary1.Tests
{
    // Runs the command as Revit does and answers its dialogs as a user would.
    public class RevitGeometryExporterTests
    {
        /// <summary>
        /// Expected material lines for Program.Material with young 1000 and 20000, trailing space
        /// included. The first value is young / 0.3048, so 1000 gives 3280.839895013. The two lines
        /// differ only in their first two values.
        /// </summary>
        const string Concrete = "3280.839895013 1312.335958005 0.656167979 10.763910417 2.000000000 0.000010000 2400.000000000 ";
        const string Steel = "65616.797900263 26246.719160105 0.656167979 10.763910417 2.000000000 0.000010000 2400.000000000 ";
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".r2s");
        int form1Shown;

        IExternalCommand.Result Export(Document doc, bool cancel = false, bool razbit = false)
        {
            List<Form> answered = new List<Form>();
            Timer timer = new Timer();
            timer.Interval = 100;
            // Ticks come from the message loop of whatever dialog Execute is showing. The answered
            // list keeps a form still open after its click from being handled twice, and the break
            // leaves any later form to the next tick.
            timer.Tick += delegate
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (answered.Contains(form))
                        continue;
                    answered.Add(form);
                    if (form.Text == "Save file")
                    {
                        // The save dialog's focused control is taken to be the file name box.
                        form.ActiveControl.Text = path;
                        ((Button)Find(form, cancel ? "Cancel" : "Save")).PerformClick();
                    }
                    else
                    {
                        form1Shown++;
                        ((CheckBox)Find(form, "Split the walls")).Checked = razbit;
                        ((Button)Find(form, "OK")).PerformClick();
                    }
                    break;
                }
            };
            timer.Start();
            ExternalCommandData data = new ExternalCommandData();
            data.Application = new Autodesk.Revit.Application();
            data.Application.ActiveDocument = doc;
            string message = "";
            IExternalCommand.Result result = new RevitGeometryExporter().Execute(data, ref message, new ElementSet());
            // Disposing the timer once Execute returns keeps it from answering forms in a later
            // test.
            timer.Dispose();
            return result;
        }

        /// <summary>
        /// Depth-first search for a button or check box, both ButtonBase, with the given text;
        /// gives null if there is none.
        /// </summary>
        static Control Find(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is ButtonBase && control.Text == text)
                    return control;
                Control found = Find(control, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every line starting with # opens a new block that begins with that line. The file must
        /// start with such a line, or the first Add indexes an empty list and throws.
        /// </summary>
        List<List<string>> Blocks()
        {
            List<List<string>> blocks = new List<List<string>>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("#"))
                    blocks.Add(new List<string>());
                blocks[blocks.Count - 1].Add(line);
            }
            return blocks;
        }

        /// <summary>
        /// Turns feet into the expected text in metres, nine decimals in invariant culture:
        /// Point(20, 0, 10) gives 6.096000000 0.000000000 3.048000000.
        /// </summary>
        static string Point(double x, double y, double z)
        {
            return string.Join(" ", new[] { x, y, z }.Select(v => (v * 0.3048).ToString("F9", CultureInfo.InvariantCulture)));
        }

        static FamilyInstance Column(string name, CurveArray section, Material material)
        {
            return Program.Frame(name, StructuralType.Column, new LocationPoint(), new Line(new XYZ(), new XYZ(0, 0, 10)), section, material);
        }

        static Element Named(Document doc, string name)
        {
            ElementIterator it = doc.Elements;
            while (it.MoveNext())
            {
                if (((Element)it.Current).Name == name)
                    return (Element)it.Current;
            }
            return null;
        }

        /// <summary>
        /// Joins consecutive (x, y) pairs at z = 0 into lines, so n pairs give n - 1 lines; an odd
        /// count of values throws at the last index.
        /// </summary>
        static void Lines(CurveArray curves, params double[] xy)
        {
            for (int i = 2; i < xy.Length; i += 2)
                curves.Append(new Line(new XYZ(xy[i - 2], xy[i - 1], 0), new XYZ(xy[i], xy[i + 1], 0)));
        }

        /// <summary>
        /// Appends a quarter circle of radius 0.25 around (x, y), from startAngle to startAngle +
        /// 90 degrees. Fillet(0.375, 2.5, 90) runs from (0.375, 2.75) to (0.125, 2.5), closing the
        /// gap between the lines on either side.
        /// </summary>
        static void Fillet(CurveArray curves, double x, double y, double startAngle)
        {
            curves.Append(new Arc(new XYZ(x, y, 0), 0.25, startAngle * Math.PI / 180, (startAngle + 90) * Math.PI / 180));
        }

        [Fact]
        public void CancelInSaveDialogWritesNothing()
        {
            Assert.Equal(IExternalCommand.Result.Cancelled, Export(Program.BuildModel(), cancel: true));
            Assert.False(File.Exists(path));
            // The save dialog comes first, so cancelling it means the options dialog never opens.
            Assert.Equal(0, form1Shown);
        }

        [Fact]
        public void NothingSelectedWritesTheWholeModel()
        {
            Assert.Equal(IExternalCommand.Result.Succeeded, Export(Program.BuildModel()));
            List<List<string>> blocks = Blocks();
            // Seven #3 blocks: the straight wall and the curved wall's six 15-degree panels. Then
            // come the slab, the beam and the column; materials give no block.
            Assert.Equal(new[] { "#3", "#3", "#3", "#3", "#3", "#3", "#3", "#2", "#0", "#0" }, blocks.Select(b => b[0]));
            // Outline points come first, then the window's, then the name, the width 0.8 × 0.3048
            // = 0.24384 and the material line.
            Assert.Equal(new[] { "#3", "4", Point(0, 0, 0), Point(20, 0, 0), Point(20, 0, 10), Point(0, 0, 10), "1", "4", Point(6, 0, 3), Point(10, 0, 3), Point(10, 0, 7), Point(6, 0, 7), "Straight wall", "0.243840000", Concrete }, blocks[0]);
            Assert.Equal(new[] { "#2", "4", Point(0, 0, 10), Point(20, 0, 10), Point(20, 15, 10), Point(0, 15, 10), "1", "4", Point(5, 5, 10), Point(8, 5, 10), Point(8, 8, 10), Point(5, 8, 10), "Slab", "0.152400000", Concrete }, blocks[7]);
            // The beam's 1 by 2 section gives 0.3048 and 0.6096; the column keeps its rotation 0.5
            // and has section kind 3.
            Assert.Equal(new[] { "#0", Point(0, 0, 10) + " " + Point(20, 0, 10), "0", "0.00000", "0.304800000 0.609600000", Steel, "Beam" }, blocks[8]);
            Assert.Equal(new[] { "#0", Point(20, 15, 0) + " " + Point(20, 15, 10), "3", "0.500000000", "0.304800000 0.030480000", Steel, "Column" }, blocks[9]);
        }

        [Fact]
        public void SelectedElementsAloneAreWritten()
        {
            Document doc = Program.BuildModel();
            doc.Selection.Elements.Append(Named(doc, "Slab"));
            doc.Selection.Elements.Append(Named(doc, "Beam"));
            Export(doc);
            List<List<string>> blocks = Blocks();
            Assert.Equal(new[] { "#2", "#0" }, blocks.Select(b => b[0]));
            Assert.Equal("Beam", blocks[1].Last());
        }

        /// <summary>
        /// Expected kinds are 2 for the I, 1 for the tee, and 0 for the L and for the unreadable
        /// profile. The I's sizes in feet are 0.25, 3, 2, 0.25, 2, 0.25, the tee's 0.25, 2, 2, 0.25
        /// and the L's 3 and 2.
        /// </summary>
        [Fact]
        public void SectionKindsAreReadFromTheProfile()
        {
            Document doc = new Document();
            Material steel = Program.Material(doc, "Steel", 20000);
            // clockwise from the longest edge, with fillet arcs in the concave corners
            CurveArray iSection = new CurveArray();
            Lines(iSection, -1, 3, 1, 3, 1, 2.75, 0.375, 2.75);
            Fillet(iSection, 0.375, 2.5, 90);
            Lines(iSection, 0.125, 2.5, 0.125, 0.5);
            Fillet(iSection, 0.375, 0.5, 180);
            Lines(iSection, 0.375, 0.25, 1, 0.25, 1, 0, -1, 0, -1, 0.25, -0.375, 0.25);
            Fillet(iSection, -0.375, 0.5, 270);
            Lines(iSection, -0.125, 0.5, -0.125, 2.5);
            Fillet(iSection, -0.375, 2.5, 0);
            Lines(iSection, -0.375, 2.75, -1, 2.75, -1, 3);
            doc.Add(Column("I", iSection, steel));
            CurveArray tee = new CurveArray();
            Lines(tee, -1, 2, 1, 2, 1, 1.75, 0.375, 1.75);
            Fillet(tee, 0.375, 1.5, 90);
            Lines(tee, 0.125, 1.5, 0.125, 0, -0.125, 0, -0.125, 1.5);
            Fillet(tee, -0.375, 1.5, 0);
            Lines(tee, -0.375, 1.75, -1, 1.75, -1, 2);
            doc.Add(Column("Tee", tee, steel));
            doc.Add(Column("L", Program.Polygon(new XYZ(0, 0, 0), new XYZ(0, 3, 0), new XYZ(0.5, 3, 0), new XYZ(0.5, 0.5, 0), new XYZ(2, 0.5, 0), new XYZ(2, 0, 0)), steel));
            FamilyInstance unreadable = Column("Unreadable", new CurveArray(), steel);
            ((AnalyticalModelFrame)unreadable.AnalyticalModel).Profile = null;
            doc.Add(unreadable);
            Export(doc);
            List<List<string>> blocks = Blocks();
            Assert.Equal(new[] { "#0", Point(0, 0, 0) + " " + Point(0, 0, 10), "0", "0.00000", "0 0", Steel, "Unreadable" }, blocks[3]);
            Assert.Equal(new[] { "2", "0.000000000", "0.076200000 0.914400000 0.609600000 0.076200000 0.609600000 0.076200000" }, blocks[0].Skip(2).Take(3));
            Assert.Equal(new[] { "1", "0.000000000", "0.076200000 0.609600000 0.609600000 0.076200000" }, blocks[1].Skip(2).Take(3));
            Assert.Equal(new[] { "0", "0.000000000", "0.914400000 0.609600000" }, blocks[2].Skip(2).Take(3));
        }

        /// <summary>
        /// Only the two walls are written: the NonStructural frame is dropped and materials give no
        /// block. A null material gives seven -1 values, and a material without the shear parameter
        /// gives -1 in that place alone.
        /// </summary>
        [Fact]
        public void NonStructuralInstanceIsSkippedAndMissingMaterialValuesGiveMinusOnes()
        {
            Document doc = new Document();
            doc.Add(Program.Wall("Bare wall", Program.Polygon(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 10), new XYZ(0, 0, 10)), null));
            doc.Add(Program.Frame("Furniture", StructuralType.NonStructural, new LocationPoint(), new Line(new XYZ(), new XYZ(0, 0, 1)), new CurveArray(), Program.Material(doc, "Wood", 100)));
            Material concrete = Program.Material(doc, "Concrete", 1000), noShear = new Material();
            for (int i = 0; i < concrete.Parameters.Size; i++)
            {
                if (i != 1)
                    noShear.Parameters.Append(concrete.Parameters[i]);
            }
            doc.Add(noShear);
            doc.Add(Program.Wall("Wall without shear", Program.Polygon(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 10), new XYZ(0, 0, 10)), noShear));
            Export(doc);
            List<List<string>> blocks = Blocks();
            Assert.Equal(2, blocks.Count);
            // Skip(7) passes the marker, the count 4, the four points and the 0.
            Assert.Equal(new[] { "Bare wall", "0.243840000", "-1 -1 -1 -1 -1 -1 -1" }, blocks[0].Skip(7));
            Assert.Equal(Concrete.Replace("1312.335958005", "-1"), blocks[1].Last());
        }

        /// <summary>
        /// Two curved walls open the options dialog only once. A's 90-degree arc gives six panels
        /// and B's 60-degree arc four, each 15 degrees wide and listed from the higher angle down.
        /// </summary>
        [Fact]
        public void CurvedWallsAskOnceAndAreWrittenAsFlatPanels()
        {
            Document doc = new Document();
            Material concrete = Program.Material(doc, "Concrete", 1000);
            doc.Add(Program.Wall("A", Program.CurvedOutline(new XYZ(), 10, 0, Math.PI / 2, 10), concrete));
            doc.Add(Program.Wall("B", Program.CurvedOutline(new XYZ(50, 0, 0), 5, 0, Math.PI / 3, 10), concrete));
            Export(doc);
            Assert.Equal(1, form1Shown);
            List<List<string>> blocks = Blocks();
            Assert.Equal(10, blocks.Count);
            for (int i = 0; i < blocks.Count; i++)
            {
                // Panel i runs from t0 down to t1 = t0 - 15 degrees. For i = 0, t0 is 90 and t1 is
                // 75, so the first two corners are (0, 10, 10) and (2.588, 9.659, 10): top edge
                // first, then bottom.
                double x = i < 6 ? 0 : 50, r = i < 6 ? 10 : 5, t0 = (i < 6 ? 90 - 15 * i : 60 - 15 * (i - 6)) * Math.PI / 180, t1 = t0 - Math.PI / 12;
                Assert.Equal(new[] { "#3", "4", Point(x + r * Math.Cos(t0), r * Math.Sin(t0), 10), Point(x + r * Math.Cos(t1), r * Math.Sin(t1), 10), Point(x + r * Math.Cos(t1), r * Math.Sin(t1), 0), Point(x + r * Math.Cos(t0), r * Math.Sin(t0), 0), "0", i < 6 ? "A" : "B", "0.243840000", Concrete }, blocks[i]);
            }
        }

        /// <summary>
        /// With "Split the walls" checked, Execute still shows the options dialog once but writes
        /// no file.
        /// </summary>
        [Fact]
        public void CurvedWallsAreNotWrittenWhenSplitIsChecked()
        {
            Document doc = new Document();
            doc.Add(Program.Wall("A", Program.CurvedOutline(new XYZ(), 10, 0, Math.PI / 2, 10), Program.Material(doc, "Concrete", 1000)));
            Export(doc, razbit: true);
            Assert.Equal(1, form1Shown);
            Assert.False(File.Exists(path));
        }
    }
}
