using System.Windows.Forms;

namespace MixConfigurator
{
    /// <summary>
    /// The main window: connection, the list of found modules and the page of the chosen one.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Set while the main window itself upgrades firmware, so that a device that comes back in its bootloader is not flashed again.
        /// </summary>
        public static bool upgradeInProgress;

        internal StatusStrip statusStrip1;
        internal ToolStripProgressBar toolStripProgressBar1;
        internal ToolStripStatusLabel toolStripStatusLabel1;

        public MainWindow()
        {
            Name = "MainWindow";
            Text = "MixConfigurator";
            ClientSize = new System.Drawing.Size(1000, 700);

            toolStripProgressBar1 = new ToolStripProgressBar();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            statusStrip1 = new StatusStrip();
            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripProgressBar1, toolStripStatusLabel1 });
            Controls.Add(statusStrip1);
        }
    }
}
