/*
 * Builds a fixed-layout dialog that asks for a length (labelled in metres when UnitSys is 1,
 * otherwise feet), a segment count from 1 to 1000 and a split flag. On OK it copies these into the
 * caller's pra object and sets DialogResult.OK, which closes a dialog shown with ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace ClassLibrary1
{
    public class Form1 : Form
    {
        /// <summary>
        /// The caller must assign this before OK is clicked, because the click handler writes into
        /// it directly.
        /// </summary>
        public FromForm pra;
        NumericUpDown len = new NumericUpDown();
        NumericUpDown Segments = new NumericUpDown();
        CheckBox razbit = new CheckBox();

        public Form1(int UnitSys)
        {
            Text = "Curved walls";
            ClientSize = new System.Drawing.Size(260, 130);
            Label lenLabel = new Label();
            lenLabel.Text = "Length, " + (UnitSys == 1 ? "m" : "ft");
            lenLabel.SetBounds(10, 12, 100, 20);
            len.SetBounds(120, 10, 120, 20);
            len.DecimalPlaces = 3;
            // Minimum keeps its default of 0, so a length of zero can be returned.
            len.Maximum = 10000;
            len.Value = 1;
            Label segmentsLabel = new Label();
            segmentsLabel.Text = "Segments";
            segmentsLabel.SetBounds(10, 42, 100, 20);
            Segments.SetBounds(120, 40, 120, 20);
            Segments.Minimum = 1;
            Segments.Maximum = 1000;
            Segments.Value = 10;
            razbit.Text = "Split the walls";
            razbit.SetBounds(10, 70, 230, 20);
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(165, 98, 75, 24);
            ok.Click += delegate(object sender, EventArgs e)
            {
                // NumericUpDown.Value is a decimal, so it is cast here.
                pra.len = (double)len.Value;
                pra.Segments = (int)Segments.Value;
                pra.razbit = razbit.Checked;
                DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { lenLabel, len, segmentsLabel, Segments, razbit, ok });
        }
    }
}
