using System;
using System.Windows.Forms;

namespace MixConfigurator
{
    static class Program
    {
        /// <summary>
        /// The program's start: the main window is the first form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
