/*
 * Writes exception text to a log file under the application's Firmware folder, newest entry first,
 * capping the file at about 150005 bytes.
 */
namespace MixConfigurator
{
    using System;
    using System.IO;
    using FCU_Updater.Helpers;

    class ErrorLogger
    {

        #region Variables

        static string logFilePath = $@"{PathHelper.AppPath}/Firmware" ;
        #endregion Variables



        #region Methods



        /// <summary>
        /// Every exception inside is swallowed, so logging never throws to the caller; a failure
        /// just leaves no entry.
        /// </summary>
        public static void LogErrorFile(string exceptionName)
        {
            try
            {
                Directory.CreateDirectory(logFilePath);
                string filePath = $"{logFilePath}/logFile.txt";
                string tempFilePath = $"{logFilePath}/logFileTemp.txt";

                FileInfo logFileSize = new FileInfo(tempFilePath);

                // On first use the entry goes straight into the log file; afterwards a temp file
                // is built and swapped in.
                if (!File.Exists(filePath))
                {
                    using (var sw = new StreamWriter(filePath))
                    {
                        sw.WriteLine($@"Time: {DateTime.Now.ToString()}");
                        sw.Write($@"Exception: {exceptionName}{Environment.NewLine}");
                        sw.WriteLine();
                        sw.Close();
                    }
                } else
                {
                    using (var sw = new StreamWriter(tempFilePath))
                    {
                        sw.WriteLine($@"Time: {DateTime.Now.ToString()}");
                        sw.Write($@"Exception: {exceptionName}{Environment.NewLine}");
                        sw.WriteLine();
                        sw.Close();

                        // The old content is appended after the new entry, which keeps the newest
                        // entry at the top of the file.
                        string fileContent = File.ReadAllText(filePath);
                        File.AppendAllText(tempFilePath, fileContent);

                        // Cutting the temp file to 150005 bytes drops the tail, which holds the
                        // oldest entries.
                        if (logFileSize.Length > 150005)
                        {
                            using (var stream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Write))
                            {
                                stream.SetLength(150005);
                            }
                        }

                        // File.Replace moves the temp file over the log file, so no temp file is
                        // left behind.
                        File.Replace(tempFilePath, filePath, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion Methods
    }
}
