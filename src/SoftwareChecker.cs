/*
 * Checks once, in the background, whether a newer program version or newer firmware images are
 * published remotely, and shows one taskbar popup summing up what it found. The constructor picks
 * the remote software and firmware list addresses and the local firmware folder from the first
 * command-line argument, then starts a background worker. The worker reads the remote software
 * version and parses the local and remote firmware lists with one shared parser into dictionaries
 * keyed by name. It counts remote entries that are missing locally or newer, and hands the popup
 * to the notifier's thread. Clicking the popup text opens the download site when a newer program
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using EVMEMEX.ModulyModbus.Konfigurator;
using MixConfigurator.Communication;
using System.IO;
using FCU_Updater.Helpers;

namespace MixConfigurator
{
    /// <summary>
    /// Creating an instance is enough to start the check, because the constructor launches the
    /// worker itself.
    /// </summary>
    public class softwareChecker
    {
        /// <summary>
        /// True only when the first argument is QD; firmware then comes from the Validation folder
        /// and the validation firmware list.
        /// </summary>
        private readonly bool validationMode;
        private readonly string remoteSoftwareUrl;
        private readonly string remoteFirmwaresUrl;
        /// <summary>
        /// Static, so it is shared by all instances; each constructor sets it before its worker
        /// reads it in loadLocalFirmwares.
        /// </summary>
        private static string firmwarePath = PathHelper.AppPath + "/Firmware";
        /// <summary>
        /// Starts at 0.0, so if the software list has no version element the check 0.0 &gt;
        /// runVersion is false and no software notice is shown.
        /// </summary>
        private Version newestVersion = new Version();
        private Version runVersion;
        private CollectibleBackgroundWorker sc = new CollectibleBackgroundWorker();
        private TaskbarNotifier taskbarNotifier1 = new TaskbarNotifier();
        /// <summary>
        /// Static and filled by loadLocalFirmwares; if the local list file is absent it stays as it
        /// was, initially empty, so every remote firmware then counts as new.
        /// </summary>
        private static Dictionary<DictKey, Firmware> localFirmwares = new Dictionary<DictKey, Firmware>();
        private Dictionary<DictKey, Firmware> remoteFirmwares = new Dictionary<DictKey, Firmware>();
        /// <summary>
        /// Number of remote firmwares that are absent locally or carry a higher version; the popup
        /// text and the click handler both read it.
        /// </summary>
        private int countFirmwares;

        public softwareChecker()
        {
            validationMode = false;
            // Index 0 is the program path, so index 1 is the first user argument.
            String[] commandLine = System.Environment.GetCommandLineArgs();
            if (commandLine.Length > 1)
            {
                // Test mode keeps the normal Firmware folder but reads both lists from the test
                // server.
                if(commandLine[1] != null && commandLine[1].Equals("FirmwareTestMode"))
                {
                    firmwarePath = PathHelper.AppPath + "/Firmware";
                    remoteSoftwareUrl = "https://softtest.vendor.example/eldaLio-Configurator/software/software.xml";
                    remoteFirmwaresUrl = "https://softtest.vendor.example/eldaLio-Configurator/firmware/firmwares.xml";
                }
                else if (commandLine[1] != null && commandLine[1].Equals("QD"))
                {
                    validationMode = true;
                    firmwarePath = PathHelper.AppPath + "/Validation";
                    remoteSoftwareUrl = "https://support.vendor.example/eldaLio-Configurator/software/software.xml";
                    remoteFirmwaresUrl = "https://validation.vendor.example/eldaLio-Configurator/validation/firmwares.xml";
                }
                else
                {
                    firmwarePath = PathHelper.AppPath + "/Firmware";
                    remoteSoftwareUrl = "https://support.vendor.example/eldaLio-Configurator/software/software.xml";
                    remoteFirmwaresUrl = "https://support.vendor.example/eldaLio-Configurator/firmware/firmwares.xml";
                }
            }
            else
            {
                firmwarePath = PathHelper.AppPath + "/Firmware";
                remoteSoftwareUrl = "https://support.vendor.example/eldaLio-Configurator/software/software.xml";
                remoteFirmwaresUrl = "https://support.vendor.example/eldaLio-Configurator/firmware/firmwares.xml";
            }
            /* Swprogram version */
            runVersion = Assembly.GetEntryAssembly().GetName().Version;

            // The handler must be attached before RunWorkerAsync, or the worker would start with
            // nothing to run.
            sc.DoWork += new DoWorkEventHandler(this.sc_DoWork);
            sc.RunWorkerAsync();
        }

        void sc_DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds the name of the latest element, so the text node that follows is credited to
            // it.
            String CurrentXmlTag = "";
            /* Check if there is new software version */
            XmlTextReader softwareReader = new XmlTextReader(UpdateServer.Map(remoteSoftwareUrl));
            softwareReader.DtdProcessing = DtdProcessing.Ignore;
            try
            {
                // Fails if the list cannot be fetched or is not XML; the worker then returns
                // quietly and skips the firmware check too.
                softwareReader.MoveToContent();
            }
            catch
            {
                /* Forget about update notifications */
                return;
            }

            // Any text under an element named version, at any depth, replaces newestVersion, so
            // the last one in the document wins.
            while (softwareReader.Read())
            {
                if (softwareReader.NodeType == XmlNodeType.Element)
                    CurrentXmlTag = softwareReader.Name;
                else if (softwareReader.NodeType == XmlNodeType.Text && softwareReader.HasValue)
                {
                    if (CurrentXmlTag == "version")
                        newestVersion = new Version(softwareReader.Value);
                }
            }
            // The local list is loaded before the remote one so the comparison below has both
            // sides.
            loadLocalFirmwares();
            remoteFirmwares.Clear();
            XmlTextReader firmwareReader = new XmlTextReader(UpdateServer.Map(remoteFirmwaresUrl));
            parseFirmwares(firmwareReader, remoteFirmwares);
            firmwareReader.Close();

            // Example: local A 1.0; remote A 1.1 and B 2.0 gives A newer plus B missing, so a
            // count of 2; a remote A 1.0 would not be counted.
            foreach (var firmware in remoteFirmwares)
            {
                if (localFirmwares.ContainsKey(firmware.Key))
                {
                    if (firmware.Value.fv > localFirmwares[firmware.Key].fv)
                    {
                        countFirmwares += 1;
                    }
                }
                else if (!localFirmwares.ContainsKey(firmware.Key))
                    countFirmwares += 1;
            }
            // The three branches cover newer software only, both, and firmware only; when neither
            // is new, no popup appears.
            if (newestVersion > runVersion && countFirmwares == 0)
            {
                Action action = new Action(() =>
                {
                    taskbarNotifier1.SetBackgroundBitmap(new Bitmap(MixConfigurator.Properties.Resources.skin3), Color.FromArgb(255, 0, 255));
                    taskbarNotifier1.SetCloseBitmap(new Bitmap(MixConfigurator.Properties.Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                    taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                    taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                    taskbarNotifier1.ContentClick += new EventHandler(taskbarNotifier1_ContentClick);
                    taskbarNotifier1.Show("New software version", "There is new software version. You can download it from https://www.vendor.example/ ", 300, 5000, 300);
                });
                // Invoke runs the popup setup on the thread that owns the notifier, since this
                // worker runs off the UI thread.
                taskbarNotifier1.Invoke(action);
            }
            /* send another notification that there are firmware updates available */
            else if (newestVersion > runVersion && countFirmwares > 0)
            {
                Action action = new Action(() =>
                {
                    taskbarNotifier1.SetBackgroundBitmap(new Bitmap(MixConfigurator.Properties.Resources.skin3), Color.FromArgb(255, 0, 255));
                    taskbarNotifier1.SetCloseBitmap(new Bitmap(MixConfigurator.Properties.Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                    // The title rectangle starts further left and is wider than in the other two
                    // branches, leaving room for the longer title.
                    taskbarNotifier1.TitleRectangle = new Rectangle(100, 57, 155, 28);
                    taskbarNotifier1.ContentRectangle = new Rectangle(72, 92, 215, 55);
                    taskbarNotifier1.ContentClick += new EventHandler(taskbarNotifier1_ContentClick);
                    taskbarNotifier1.Show("New software and firmware", "You can download new software from https://www.vendor.example/. There are also " + countFirmwares.ToString() + " new firmwares ready to download.", 300, 5000, 300);
                });
                taskbarNotifier1.Invoke(action);
            }
            else if (newestVersion <= runVersion && countFirmwares > 0)
            {
                Action action = new Action(() =>
                {
                    taskbarNotifier1.SetBackgroundBitmap(new Bitmap(MixConfigurator.Properties.Resources.skin3), Color.FromArgb(255, 0, 255));
                    taskbarNotifier1.SetCloseBitmap(new Bitmap(MixConfigurator.Properties.Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                    taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                    taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                    taskbarNotifier1.ContentClick += new EventHandler(taskbarNotifier1_ContentClick);
                    taskbarNotifier1.Show("New firmwares", "There are " + countFirmwares.ToString() + " new firmwares available to download by clicking Download Newest Firmwares button", 300, 10000, 300);
                });
                taskbarNotifier1.Invoke(action);
            }
        }

        /// <summary>
        /// Streams the list flat: each module element starts a new Firmware, and the previous one
        /// is stored when the next module or the end is reached. Text under version, name or url
        /// fills that field; other tags are ignored. Only the first entry for a given name is kept.
        /// </summary>
        private static void parseFirmwares(XmlTextReader reader, Dictionary<DictKey, Firmware> firmwares)
        {
            String CurrentXmlTag = "";
            reader.DtdProcessing = DtdProcessing.Ignore;
            try
            {
                reader.MoveToContent();
            }
            catch
            {
                return;
            }

            // Clearing only after MoveToContent succeeds leaves the dictionary untouched when the
            // list can't be read.
            firmwares.Clear();
            Firmware cf = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    CurrentXmlTag = reader.Name;
                    if (CurrentXmlTag == "module")
                    {
                        /* Save firmware if exists */
                        if (cf != null)
                        {
                            // Only the name goes into the key, so two modules with the same name
                            // but different versions collide and the later one is dropped.
                            DictKey dk = new DictKey();
                            dk.name = cf.name;
                            if (!firmwares.ContainsKey(dk))
                                firmwares.Add(dk, cf);
                        }
                        /* Next firmware, reset it */
                        cf = new Firmware();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text && reader.HasValue)
                {
                    switch (CurrentXmlTag)
                    {
                        case "version": cf.fv = new Version(reader.Value); break;
                        case "name": cf.name = reader.Value; break;
                        case "url": cf.url = reader.Value; break;
                    }
                }
            }
            /* Save last firmware if exists */
            if (cf != null)
            {
                DictKey dk = new DictKey();
                dk.name = cf.name;
                if (!firmwares.ContainsKey(dk))
                    firmwares.Add(dk, cf);
            }
        }

        /// <summary>
        /// Reads firmwares.xml from the folder chosen by the constructor.
        /// </summary>
        private static void loadLocalFirmwares()
        {
            if (File.Exists(firmwarePath + "/firmwares.xml"))
            {
                XmlTextReader reader = new XmlTextReader(firmwarePath + "/firmwares.xml");

                parseFirmwares(reader, localFirmwares);
                reader.Close();
            }
        }

        /// <summary>
        /// Both conditions require a newer program, so when only firmware updates exist, a click
        /// opens nothing.
        /// </summary>
        private void taskbarNotifier1_ContentClick(object sender, EventArgs e)
        {
            if (newestVersion > runVersion && countFirmwares == 0)
                System.Diagnostics.Process.Start("https://www.vendor.example/");
            if (newestVersion > runVersion && countFirmwares > 0)
                System.Diagnostics.Process.Start("https://www.vendor.example/");     
        }
        /// <summary>
        /// Lets callers learn whether the QD argument was given.
        /// </summary>
        public bool IsValidationMode()
        {
            return validationMode;
        }
    }
}
