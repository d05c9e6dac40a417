/*
 * Custom-painted checkbox that flips between checked and unchecked on each mouse press, changing
 * its text to match, and shows a highlight on hover. The fields clicked and state hold the current
 * look. Every mouse handler updates them and calls Invalidate, so OnPaint redraws with
 * CheckBoxRenderer.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MixConfigurator.Widgets.Components
{
    class TriStateInput : Control
    {
        public enum Position { Top, Middle, Bottom};
        /// <summary>
        /// Visual state passed to CheckBoxRenderer; clicked decides whether the checked or
        /// unchecked variant is used.
        /// </summary>
        CheckBoxState state = CheckBoxState.UncheckedNormal;
        Rectangle textRectangleValue;
        bool clicked;
        public TriStateInput()
        {
            Location = new Point(50, 50);
            Size = new Size(100, 20);
            Text = "Click here";
            Font = SystemFonts.IconTitleFont;
        }

        /// <summary>
        /// Recomputed on every read as the client area minus the glyph width on the left. With a
        /// 100-pixel-wide client and a 13-pixel glyph, X is 13 and Width is 87.
        /// </summary>
        public Rectangle TextRectangle
        {
            get
            {
                // The Graphics is disposed right after measuring, and the glyph is always measured
                // in its unchecked-normal state.
                using (Graphics g = CreateGraphics())
                {
                    textRectangleValue.X = ClientRectangle.X + CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal).Width;
                    textRectangleValue.Y = ClientRectangle.Y;
                    textRectangleValue.Width = ClientRectangle.Width - CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal).Width;
                    textRectangleValue.Height = ClientRectangle.Height;
                }
                return textRectangleValue;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // clicked is also passed as the focused flag, so a focus rectangle is drawn around the
            // text while the box is checked.
            CheckBoxRenderer.DrawCheckBox(e.Graphics,
                   ClientRectangle.Location,
                   TextRectangle,
                   Text,
                   Font,
                   TextFormatFlags.HorizontalCenter,
                   clicked,
                   state);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Each press flips the state and text, and the hot variants are set only by hover.
            if (clicked == false)
            {
                clicked = true;
                this.Text = "Clicked!";
                state = CheckBoxState.CheckedPressed;
                this.Invalidate();
            }
            else
            {
                clicked = false;
                this.Text = "Click here";
                state = CheckBoxState.UncheckedNormal;
                this.Invalidate();
            }
        }

        protected override void OnMouseHover(System.EventArgs e)
        {
            base.OnMouseHover(e);
            // Hover and leave keep the checked or unchecked side and change only the highlight.
            state = clicked == false ? CheckBoxState.UncheckedHot : CheckBoxState.CheckedHot;
            this.Invalidate();
        }
        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            state = clicked == false ? CheckBoxState.UncheckedNormal : CheckBoxState.CheckedNormal;
            this.Invalidate();
        }
    }
}
