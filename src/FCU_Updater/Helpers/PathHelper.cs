using System;

namespace FCU_Updater.Helpers
{
    /// <summary>
    /// Paths of the application.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Folder of the running program, without a trailing separator.
        /// </summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); }
        }
    }
}
