/*
 * Draws a checkbox as a pill-shaped switch, with custom painting in place of the system glyph. The
 * track is two half-circle arcs joined into a rounded outline, filled with ActiveColor when
 * checked. When unchecked it is gray with a lighter inset track. A white knob sits at the right
 * end when checked and at the left end otherwise.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MixConfigurator.Widgets {
  class ToggleSwitch : CheckBox {
    private readonly SolidBrush OutlineBrush = new SolidBrush(Color.FromArgb(142, 143, 147));
    private readonly SolidBrush InactiveBrush = new SolidBrush(Color.FromArgb(210, 210, 210));

    public Color ActiveColor = Color.FromArgb(76, 218, 100);
    public int OutlineSize = 2;

    public ToggleSwitch() {
      // UserPaint hands all drawing to OnPaint below.
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

      Width = 36;
      Height = 20;
    }

    protected override void OnPaint(PaintEventArgs e) {
      OnPaintBackground(e);

      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

      using (var outlineGraphicsPath = new GraphicsPath())
      using (var itemGraphicsPath = new GraphicsPath()) {
        // One is subtracted so the arcs stay inside the client area; at the default 36x20 with
        // OutlineSize 2, itemSize is 19 and the knob is 15.
        int itemSize = Height - 1,
          cntrlWidth = Width - 1,
          itemShapeSize = itemSize - (OutlineSize * 2);

        // Outline
        outlineGraphicsPath.AddArc(0, 0, itemSize, itemSize, 90, 180);
        outlineGraphicsPath.AddArc(cntrlWidth - itemSize, 0, itemSize, itemSize, 270, 180);
        e.Graphics.FillPath(Checked ? new SolidBrush(ActiveColor) : OutlineBrush, outlineGraphicsPath);

        // The inner track is inset by OutlineSize on every side, which leaves a gray rim of that
        // width around it.
        if (!Checked) {
          itemGraphicsPath.AddArc(OutlineSize, OutlineSize, itemShapeSize, itemShapeSize, 90, 180);
          itemGraphicsPath.AddArc(cntrlWidth - itemSize + OutlineSize, OutlineSize, itemShapeSize, itemShapeSize, 270, 180);
          e.Graphics.FillPath(InactiveBrush, itemGraphicsPath);
        }

        // Item
        Rectangle itemRectangle = Checked ?
            new Rectangle(cntrlWidth - itemSize + OutlineSize, OutlineSize, itemShapeSize, itemShapeSize)
            : new Rectangle(OutlineSize, OutlineSize, itemShapeSize, itemShapeSize);

        e.Graphics.FillEllipse(Brushes.White, itemRectangle);
      }
    }
  }
}
