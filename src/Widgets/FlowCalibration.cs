/*
 * Draws a calculated flow and a damper position as two text lines above a bar filled in proportion
 * to the position. Update_Parameters stores the values, clamps the position to 0-100 and
 * invalidates the control. OnPaint draws only from the stored fields.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MixConfigurator.Widgets
{
    /// <summary>
    /// CP-VAV calibration view: the flow the device calculates and the damper position,
    /// drawn as two text lines and a bar (0-100 %).
    /// </summary>
    public class FlowCalibration : Control
    {
        private float flow;
        private int position;

        public FlowCalibration()
        {
            // Double buffering with full user painting avoids flicker, and ResizeRedraw repaints
            // the bar after a resize.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Size = new Size(260, 70);
            Update_Parameters(0, 0);
        }

        public void Update_Parameters(float flow, int position)
        {
            this.flow = flow;
            this.position = Math.Max(0, Math.Min(100, position));
            // OnPaint does not use Text; it draws from the fields.
            Text = string.Format(CultureInfo.InvariantCulture, "Flow: {0:0.#}   Damper: {1} %", this.flow, this.position);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int lineHeight = Font.Height + 4;
            using (Brush textBrush = new SolidBrush(ForeColor))
            {
                g.DrawString(string.Format(CultureInfo.InvariantCulture, "Calculated flow: {0:0.#}", flow), Font, textBrush, 2, 2);
                g.DrawString(string.Format("Damper position: {0} %", position), Font, textBrush, 2, 2 + lineHeight);
            }
            // The bar fills the space under the two text lines but is at least 4 pixels high. The
            // width minus 5 keeps its border inside the control.
            Rectangle bar = new Rectangle(2, 2 + 2 * lineHeight, Math.Max(0, Width - 5), Math.Max(4, Height - 2 * lineHeight - 5));
            g.FillRectangle(Brushes.White, bar);
            // Uses integer arithmetic. For example, a bar 255 pixels wide at 37 % fills 255*37/100
            // = 94 pixels.
            g.FillRectangle(Brushes.SteelBlue, bar.X, bar.Y, bar.Width * position / 100, bar.Height);
            g.DrawRectangle(Pens.Gray, bar);
        }
    }
}
