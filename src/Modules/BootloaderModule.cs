/*
 * Sends a firmware image to a USB device on a background worker and shows the outcome in the main
 * window. The USB constructor wires the worker's three events, and a subclass starts it with
 * RunWorkerAsync and a device name string, which updater_DoWork reads as e.Argument. DoWork reads
 * the current version, picks a firmware file, pads it and streams it in 32-byte packets. It
 * reports percentages to updater_ProgressChanged and leaves a BootloaderResult in e.Result for
 * updater_RunWorkerCompleted to display. Both the work and the completion handlers do nothing
 * while MainWindow.upgradeInProgress is set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MixConfigurator.Communication;
using System.ComponentModel;
using MixConfigurator.Properties;
using System.IO;
using System.IO.BACnet;

namespace MixConfigurator.Modules
{
    public class BootloaderModule : Module
    {

        /// <summary>
        /// Outcome that DoWork stores in e.Result and RunWorkerCompleted turns into a popup
        /// notifier or an error box.
        /// </summary>
        private enum BootloaderResult { Successful, FileNotExists, InvalidDevice, CommunicationError };
        private USB usbHandler;
        /// <summary>
        /// Protected so subclasses can start it; only the USB constructor creates it.
        /// </summary>
        protected CollectibleBackgroundWorker updater;
        public BootloaderModule(USB usb)
          : base(usb)
        {
            updater = new CollectibleBackgroundWorker();
            this.usbHandler = usb;
            this.updater.DoWork += new DoWorkEventHandler(this.updater_DoWork);
            this.updater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.updater_RunWorkerCompleted);
            // Must be true before any ReportProgress call, otherwise BackgroundWorker throws
            // InvalidOperationException.
            this.updater.WorkerReportsProgress = true;
            this.updater.ProgressChanged += new ProgressChangedEventHandler(this.updater_ProgressChanged);
        }

        /// <summary>
        /// This constructor leaves updater and usbHandler unset, so the upgrade path is only wired
        /// through the USB constructor.
        /// </summary>
        public BootloaderModule(BacNode type, BacnetClient comm)
          : base(type, comm)
        {
        }

        private void updater_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Writes the percentage onto the progress bar of each open form named MainWindow.
            foreach (Form openForm in Application.OpenForms)
            {
                if (openForm.Name == "MainWindow")
                {
                    ((MainWindow)openForm).toolStripProgressBar1.Value = e.ProgressPercentage;
                }
            }
        }

        private void updater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // While an upgrade is flagged, no result is shown and the progress bar is not reset.
            if (MainWindow.upgradeInProgress)
            {
                return;
            }
            // Invoke runs the update on the thread that owns taskbarNotifier1, and the loop stops
            // after the first MainWindow it finds. The bar is reset to 0 before the result is
            // shown.
            foreach (Form openForm in Application.OpenForms)
            {
                if (openForm.Name == "MainWindow")
                {
                    ((MainWindow)openForm).taskbarNotifier1.Invoke((Action)(() =>
                    {
                        ((MainWindow)openForm).toolStripProgressBar1.Value = 0;
                        // Successful gets the popup notifier; each of the three failures gets a
                        // modal error box.
                        switch ((BootloaderResult)e.Result)
                        {
                            case BootloaderResult.Successful:
                                ((MainWindow)openForm).taskbarNotifier1.SetBackgroundBitmap(new Bitmap(Resources.skin3), Color.FromArgb(byte.MaxValue, 0, byte.MaxValue));
                                ((MainWindow)openForm).taskbarNotifier1.SetCloseBitmap(new Bitmap(Resources.close), Color.FromArgb(byte.MaxValue, 0, byte.MaxValue), new Point(280, 57));
                                ((MainWindow)openForm).taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                                ((MainWindow)openForm).taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                                ((MainWindow)openForm).taskbarNotifier1.Show("Upgrade successfull", "Upgrade successfull", 300, 5000, 300);
                                break;
                            case BootloaderResult.InvalidDevice:
                                MessageBox.Show("Invalid device name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case BootloaderResult.FileNotExists:
                                MessageBox.Show("Firmware file does not exist", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                            case BootloaderResult.CommunicationError:
                                MessageBox.Show("Communication error has occured.\nReconnect your device and try again", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                break;
                        }
                    }));
                    return;
                }
            }
        }

        private void updater_DoWork(object sender, DoWorkEventArgs e)
        {
            // Returns with e.Result unset while an upgrade is flagged.
            if (MainWindow.upgradeInProgress)
            {
                return;
            }
            // Starts as Successful; each failure path below overwrites it, and the catch turns any
            // exception into CommunicationError.
            e.Result = BootloaderResult.Successful;
            // The device name passed to RunWorkerAsync; anything that is not a string ends as
            // InvalidDevice.
            string argument = e.Argument as string;
            if (argument == null)
            {
                e.Result = BootloaderResult.InvalidDevice;
            }
            else
            {
                try
                {
                    // Packet sized to the device's output report. The loop writes bytes 1 to 38,
                    // so a smaller report makes Array.Copy throw, and the upgrade ends as
                    // CommunicationError.
                    byte[] sendBuffer = new byte[usbHandler.usbHidPort.SpecifiedDevice.OutputReportLength];
                    byte[] numArray = usbHandler.ReadDevice(0, 2);
                    // The second byte carries both digits: 23 gives "2.3".
                    string currentFirmwareVersion = string.Format("{0}.{1}", numArray[1] / 10, numArray[1] % 10);
                    usbHandler.SendSpecialNoResponse(3);
                    byte[] buffer = null;
                    // Path of the newest firmware for this device and version; the version read
                    // above is used only here.
                    string str = firmwareUpdater.newestFirmwareFileFor(argument, new Version(currentFirmwareVersion), true);
                    if (File.Exists(str))
                    {
                        int length = File.ReadAllBytes(str).Length;
                        // Rounds up to whole 256-byte blocks, zero-filled at the end: 1000 bytes
                        // become 1000 / 256 * 256 + 256 = 768 + 256 = 1024, while 512 stays 512.
                        buffer = new byte[length % 256 == 0 ? length : length / 256 * 256 + 256];
                        Array.Copy(File.ReadAllBytes(str), buffer, File.ReadAllBytes(str).Length);
                        // Each packet has byte 1 = 4, byte 2 = payload length 32, bytes 3 to 6
                        // holding the offset from BitConverter, and bytes 7 to 38 holding the
                        // data. A 1024-byte buffer takes 32 packets at offsets 0 to 992.
                        for (int index = 0; index < buffer.Length; index += 32)
                        {
                            sendBuffer[1] = (byte)4;
                            sendBuffer[2] = 32;
                            BitConverter.GetBytes(index).CopyTo(sendBuffer, 3);
                            Array.Copy(buffer, index, sendBuffer, 7, 32);
                            usbHandler.SendUpdateNoResponse(sendBuffer);
                            // Computed from the packet's start offset, so it peaks below 100: 992
                            // * 100 / 1024 = 96.
                            updater.ReportProgress(index * 100 / buffer.Length);
                        }
                        // Sent only after the last packet, and only when the file was found.
                        usbHandler.SendSpecialNoResponse((byte)17);
                    }
                    else
                    {
                        e.Result = BootloaderResult.FileNotExists;
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text goes to the error log, while the user sees only the
                    // generic communication message.
                    ErrorLogger.LogErrorFile(ex.ToString());
                    e.Result = BootloaderResult.CommunicationError;
                }
            }
        }

        /// <summary>
        /// Static, so it cannot be overridden: Module2DBootloader.getId hides it, and which one
        /// runs depends on the type named in the call.
        /// </summary>
        public static byte getId()
        {
            return 0;
        }

        public override string getName()
        {
            return "";
        }

        /// <summary>
        /// Empty: this module reads and refreshes no controls.
        /// </summary>
        protected override void readControls()
        {
        }

        protected override void updateControlsPageByPage(int page)
        {
        }

        protected override void updateControls(int pageId)
        {
        }

    }
}
