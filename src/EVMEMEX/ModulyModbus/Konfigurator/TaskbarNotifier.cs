using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// Popup above the taskbar (bottom right of the screen): a skin bitmap with a title, a text and a close button.
    /// Show() makes it appear, stay and hide again by itself; its handle exists once constructed, so workers can Invoke on it.
    /// </summary>
    public class TaskbarNotifier : Form
    {
        private enum State { Hidden, Appearing, Visible, Disappearing }

        private readonly Timer timer = new Timer();
        private State state = State.Hidden;
        private int stayMs;
        private int hideMs;
        private Bitmap background;
        private Bitmap closeBitmap;
        private Point closeLocation;
        private string title = "";
        private string content = "";

        public Rectangle TitleRectangle { get; set; }
        public Rectangle ContentRectangle { get; set; }

        /// <summary>
        /// Raised when the user clicks the text.
        /// </summary>
        public event EventHandler ContentClick;

        public TaskbarNotifier()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(330, 160);
            TitleRectangle = new Rectangle(10, 10, 310, 25);
            ContentRectangle = new Rectangle(10, 40, 310, 110);
            DoubleBuffered = true;
            timer.Tick += Timer_Tick;
            CreateHandle();
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// The skin: the window takes its size; pixels of the transparency key colour are not shown.
        /// </summary>
        public void SetBackgroundBitmap(Image image, Color transparencyColor)
        {
            background = new Bitmap(image);
            Size = background.Size;
            TransparencyKey = transparencyColor;
            Invalidate();
        }

        /// <summary>
        /// The close button: its image (the transparency key colour is left out) and its place on the skin.
        /// </summary>
        public void SetCloseBitmap(Image image, Color transparencyColor, Point position)
        {
            closeBitmap = new Bitmap(image);
            closeBitmap.MakeTransparent(transparencyColor);
            closeLocation = position;
            Invalidate();
        }

        /// <summary>
        /// Shows the popup: it appears within showMs, stays stayMs (longer while the mouse is over it) and hides within hideMs.
        /// </summary>
        public void Show(string title, string content, int showMs, int stayMs, int hideMs)
        {
            this.title = title;
            this.content = content;
            this.stayMs = Math.Max(1, stayMs);
            this.hideMs = Math.Max(1, hideMs);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);
            state = State.Appearing;
            timer.Stop();
            timer.Interval = Math.Max(1, showMs);
            timer.Start();
            Invalidate();
            Show();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            switch (state)
            {
                case State.Appearing:
                    state = State.Visible;
                    timer.Interval = stayMs;
                    timer.Start();
                    break;
                case State.Visible:
                    if (Bounds.Contains(Cursor.Position))
                    {
                        timer.Start();
                        break;
                    }
                    state = State.Disappearing;
                    timer.Interval = hideMs;
                    timer.Start();
                    break;
                case State.Disappearing:
                    state = State.Hidden;
                    Hide();
                    break;
            }
        }

        private Rectangle CloseRectangle
        {
            get { return closeBitmap == null ? Rectangle.Empty : new Rectangle(closeLocation, closeBitmap.Size); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (background != null)
                g.DrawImage(background, 0, 0, background.Width, background.Height);
            else
                g.Clear(SystemColors.Info);
            if (closeBitmap != null)
                g.DrawImage(closeBitmap, CloseRectangle);
            using (Font titleFont = new Font(Font, FontStyle.Bold))
                TextRenderer.DrawText(g, title, titleFont, TitleRectangle, Color.Black, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(g, content, Font, ContentRectangle, Color.Black, TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.WordBreak);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
                return;
            if (CloseRectangle.Contains(e.Location))
            {
                timer.Stop();
                state = State.Hidden;
                Hide();
            }
            else if (ContentRectangle.Contains(e.Location) && ContentClick != null)
            {
                ContentClick(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
                if (background != null) background.Dispose();
                if (closeBitmap != null) closeBitmap.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
