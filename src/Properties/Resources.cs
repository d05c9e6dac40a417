using System.Drawing;

namespace MixConfigurator.Properties
{
    /// <summary>
    /// Images of the program, embedded as PNG files (Properties/Images).
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MixConfigurator.Properties." + name + ".png"));
        }

        /// <summary>
        /// Background of the taskbar notifier.
        /// </summary>
        internal static Bitmap skin3
        {
            get { return Load("skin3"); }
        }

        /// <summary>
        /// Close button of the taskbar notifier.
        /// </summary>
        internal static Bitmap close
        {
            get { return Load("close"); }
        }
    }
}
