/*
 * Keeps a local folder of firmware images and its XML index in step with a remote list, and
 * answers which local firmware fits a given device. The constructor picks the folder and the
 * remote list from the command line and wires a background worker. check starts that worker, whose
 * work method parses the remote index, downloads new, changed, missing or differing files,
 * rewrites the local firmwares.xml and then reloads it. The static lookups each re-read that local
 * index into the shared static localFirmwares dictionary before choosing an entry, and the version
 * lookups also set the static isOldMix18 flag. Entries in both dictionaries are keyed by module
 * name plus required version.
 */
using FCU_Updater.Helpers;
using MixConfigurator.Communication;
using MixConfigurator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using TaskbarNotifier = EVMEMEX.ModulyModbus.Konfigurator.TaskbarNotifier;

namespace MixConfigurator
{
    public class firmwareUpdater
    {
        /// <summary>
        /// Static, so the folder chosen by the most recent constructor call is the one every static
        /// lookup reads; before any instance exists it points at the Firmware subfolder.
        /// </summary>
        private static string firmwarePath = PathHelper.AppPath + "/Firmware";
        private readonly string remoteFirmwaresUrl;
        TaskbarNotifier taskbarNotifier1 = new TaskbarNotifier();
        /// <summary>
        /// Runs firmwareChecker_DoWork off the calling thread once check starts it.
        /// </summary>
        private CollectibleBackgroundWorker firmwareChecker = new CollectibleBackgroundWorker();
        /// <summary>
        /// Shared by the background check and all static lookups; filled only through
        /// parseFirmwares, which clears it first unless the source cannot be opened.
        /// </summary>
        private static Dictionary<DictKey, Firmware> localFirmwares = new Dictionary<DictKey, Firmware>();
        /// <summary>
        /// Rebuilt from the remote index on each run of the background check.
        /// </summary>
        private Dictionary<DictKey, Firmware> remoteFirmwares = new Dictionary<DictKey, Firmware>();
        /// <summary>
        /// Written by the version lookups: true when the device counts as an older processor
        /// generation under the ranges below.
        /// </summary>
        public static bool isOldMix18 = false;

        /// <summary>
        /// The caller's handler is attached to the worker's completion event, so it runs after each
        /// background check that check starts.
        /// </summary>
        public firmwareUpdater(RunWorkerCompletedEventHandler complete)
        {
            // Element 0 is the program itself, so args[1] is the first real argument;
            // "FirmwareTestMode", an unknown argument or no argument all use the Firmware folder,
            // while "QD" switches both the folder and the remote list to validation.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1){
                if(args[1]!=null && args[1].Equals("FirmwareTestMode")){
                    firmwarePath = PathHelper.AppPath + "/Firmware";
                    remoteFirmwaresUrl = "https://softtest.firmware-host.example/eldaLio-Configurator/firmware/firmwares.xml";
                }else if(args[1]!=null && args[1].Equals("QD")){
                    firmwarePath = PathHelper.AppPath + "/Validation";
                    remoteFirmwaresUrl = "https://validation.firmware-host.example/eldaLio-Configurator/validation/firmwares.xml";
                }
                else{
                    firmwarePath = PathHelper.AppPath + "/Firmware";
                    remoteFirmwaresUrl = "https://support.firmware-host.example/eldaLio-Configurator/firmware/firmwares.xml";
                }
            }
            else{
                firmwarePath = PathHelper.AppPath + "/Firmware";
                remoteFirmwaresUrl = "https://support.firmware-host.example/eldaLio-Configurator/firmware/firmwares.xml";
            }

            // Creating the folder here lets later downloads and index saves write into it without
            // checking first.
            if (!Directory.Exists(firmwarePath))
            {
                Directory.CreateDirectory(firmwarePath);
            }

            firmwareChecker.DoWork += firmwareChecker_DoWork;
            firmwareChecker.WorkerSupportsCancellation = true;
            firmwareChecker.RunWorkerCompleted += complete;
        }

        /// <summary>
        /// For names other than MIX18 and MIX38, entries with required version 0.0 take the highest
        /// fv seen, while entries with a nonzero required version are filtered by the device
        /// version ver. ver counts as new when it is exactly 1.0, 2.0 or 2.5 or at least 4.0, and
        /// as old when it is in (1.0, 1.9] or (2.5, 4.0). Example: ver 3.0 is old, so an entry with
        /// fv 3.2 qualifies and one with fv 4.1 does not; ver 2.2 is neither, so such entries are
        /// skipped. Returns "0.0" when nothing matches.
        /// </summary>
        public static string newestFirmwareVersionFor(string name, Version ver, bool inBootloaderState = false)
        {
            if (name.Equals("MIX18") || name.Equals("MIX38"))
            {
                return newestFirmwareVersionForMixRsDevice(name, ver, inBootloaderState);
            }

            loadLocalFirmwares();
            Version maxFv = new Version();
            foreach (KeyValuePair<DictKey, Firmware> entry in localFirmwares)
            {
                if (entry.Key.name == name && entry.Key.reqFv == new Version("0.0")) {
                    if (entry.Value.fv >= maxFv)
                    {
                        maxFv = entry.Value.fv;
                        isOldMix18 = false;
                    }
                }
                else if (entry.Key.name == name && entry.Key.reqFv != new Version("0.0")){ 
                    // In both generation branches maxFv is overwritten without comparing against
                    // it, so among qualifying entries the one last in dictionary order wins.
                    if (ver == new Version("1.0") || ver == new Version("2.0") || ver == new Version("2.5") || ver >= new Version("4.0"))
                    { //nowe oprocki
                        if (entry.Value.fv >= new Version("4.0")) {
                            isOldMix18 = false;
                            maxFv = entry.Value.fv;
                        }
                    }
                    // Version components compare as numbers, so 1.10 is above 1.9 and falls in
                    // neither range, while 1.5 is old.
                    if ((ver > new Version("1.0") && ver <= new Version("1.9")) || (ver > new Version("2.5") && ver < new Version("4.0")))
                    { //stare oprocki
                        if (entry.Value.fv < new Version("4.0")) {
                            if (name == "MIX18" || name == "MIX38")
                                { isOldMix18 = true;
                            }

                            maxFv = entry.Value.fv;
                        }
                    }
                }

            }
            return maxFv.ToString();
        }

        /// <summary>
        /// Only entries for this name with a nonzero required version are considered. A bootloader
        /// version in (1.0, 1.9], or a running firmware version below 4.0, marks the device as type
        /// B and sets isOldMix18; otherwise type C is assumed and the flag is left as it was. Type
        /// C takes the first entry with a required version of at least 2.0, and type B takes the
        /// first one below 2.0. Example: running firmware 3.5 is type B, so an entry with reqFv 1.0
        /// is chosen. Returns "0.0" when no entry fits.
        /// </summary>
        private static string newestFirmwareVersionForMixRsDevice(string name, Version actualVersion, bool inBootloaderState)
        {


            Version maxFv = new Version("0.0");
            loadLocalFirmwares();
            List<KeyValuePair<DictKey, Firmware>> firmwareList = localFirmwares.Where(n => (n.Key.name.Equals(name) && n.Key.reqFv != new Version("0.0"))).ToList();
            bool useTypeC = true;
            if (inBootloaderState)
            { //wyszukiwania za pomoca wersji bootloadera       

                if (actualVersion > new Version("1.0") && actualVersion <= new Version("1.9"))
                { //stare oprocki
                    useTypeC = false;
                    isOldMix18 = true;
                }
            }
            else
            { //wyszukuje za pomoca wersji firmware
                if (actualVersion < new Version("4.0"))    
                { //stare oprocki
                    useTypeC = false;
                    isOldMix18 = true;
                }
            }
            if (useTypeC)
            {
                KeyValuePair<DictKey, Firmware> foundFirmware = firmwareList.FirstOrDefault(n => n.Key.reqFv >= new Version("2.0")); //szukamy MIX w wersji C
                // FirstOrDefault yields the default pair when nothing matches, so comparing with
                // that default separates "not found" from a real entry.
                if (!foundFirmware.Equals(default(KeyValuePair<DictKey, Firmware>)))
                {
                    maxFv = foundFirmware.Value.fv;
                }
            }
            else
            {
                KeyValuePair<DictKey, Firmware> foundFirmware = firmwareList.FirstOrDefault(n => n.Key.reqFv < new Version("2.0")); //szukamy MIX w wersji B
                if (!foundFirmware.Equals(default(KeyValuePair<DictKey, Firmware>)))
                {
                    maxFv = foundFirmware.Value.fv;
                }
            }
            return maxFv.ToString();
        }

        /// <summary>
        /// Zwraca ścieżkę pliku najnowszego firmware dla danego produktu 
        /// </summary>
        /// <param name="name">nazwa produktu np. 'FCU'</param>
        /// <returns></returns>
        public static string newestFirmwareFileFor(string name)
        { // reqFv - wer hardware np 0.0 0.1 // wersja wymagana od which hardware ver
            // Picks the entry with the strictly highest fv across all required versions for this
            // name. Since the search starts at 0.0 and uses >, an fv of 0.0 is never chosen, ties
            // keep the first entry seen, and an empty string comes back when nothing matches.
            loadLocalFirmwares();
            Version maxFv = new Version();
            string path = string.Empty;
            foreach (KeyValuePair<DictKey, Firmware> entry in localFirmwares)
            {
                if (entry.Key.name == name)
                {
                    if (entry.Value.fv > maxFv)
                    {
                        maxFv = entry.Value.fv;
                        path = entry.Value.url;
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Zwraca ścieżkę pliku najnowszego firmware dla danego produktu 
        /// </summary>
        /// <param name="name">nazwa produktu np. 'MIX18'</param>
        /// <param name="inBootloaderState">true-produkt jest w bootloaderze, false-produkt jest w firmware</param>
        /// <returns></returns>
        public static string newestFirmwareFileFor(string name, Version ver, bool inBootloaderState = false)
        {
            if (name.Equals("MIX18") || name.Equals("MIX38")) 
            {
                return newestFirmwareFileForMixRsDevice(name, ver, inBootloaderState);
            }

            // Uses the same device-version ranges as newestFirmwareVersionFor, but each branch
            // breaks at the first qualifying entry in dictionary order and returns that entry's
            // url; an empty string means no match, and isOldMix18 is not touched here.
            loadLocalFirmwares();
            Version maxFv = new Version();
            string path = string.Empty;

            foreach (KeyValuePair<DictKey, Firmware> entry in localFirmwares)
            {
                if (entry.Key.name == name && entry.Key.reqFv == new Version("0.0"))
                { //firmware bez wymagan naind comp
                    if (entry.Value.fv >= maxFv)
                    {
                        maxFv = entry.Value.fv;
                        path = entry.Value.url;
                        break;
                    }
                }
                else if (entry.Key.name == name && entry.Key.reqFv != new Version("0.0"))
                {  //firmware z wymaganiami na ind comp

                    if (ver == new Version("1.0") || ver == new Version("2.0") || ver == new Version("2.5") || ver >= new Version("4.0"))
                    { //nowe oprocki
                        if (entry.Value.fv >= new Version("4.0"))
                        {
                            maxFv = entry.Value.fv;
                            path = entry.Value.url;
                            break;
                        }
                    }
                    if ((ver > new Version("1.0") && ver <= new Version("1.9"))
                       || (ver > new Version("2.5") && ver < new Version("4.0")))
                    { //stare oprocki					
                        if (entry.Value.fv < new Version("4.0"))
                        {
                            maxFv = entry.Value.fv;
                            path = entry.Value.url;
                            break;
                        }
                    }
                }

            }
            return path;
        }

        /// <summary>
        /// Uses the same type B/C split as newestFirmwareVersionForMixRsDevice but returns the
        /// chosen entry's url, or an empty string when none fits, and does not touch isOldMix18.
        /// </summary>
        private static string newestFirmwareFileForMixRsDevice(string deviceName, Version actualVersion, bool inBootloaderState)
        {

            string path = string.Empty;
            loadLocalFirmwares();
            List<KeyValuePair<DictKey, Firmware>> firmwareList = localFirmwares.Where(n => (n.Key.name.Equals(deviceName) && n.Key.reqFv != new Version("0.0"))).ToList();
            bool useTypeC = true;
            if (inBootloaderState)
            { //wyszukiwania za pomoca wersji bootloadera       

                if (actualVersion > new Version("1.0") && actualVersion <= new Version("1.9"))
                { 
                    useTypeC = false;
                }
            }
            else
            { 
                    if (actualVersion < new Version("4.0")){ 
                        useTypeC = false;
                }
            }
            if (useTypeC)
            {
                KeyValuePair<DictKey, Firmware> foundFirmware = firmwareList.FirstOrDefault(n => n.Key.reqFv >= new Version("2.0")); //szukamy MIX w wersji C
                if (!foundFirmware.Equals(default(KeyValuePair<DictKey, Firmware>)))
                {
                    path = foundFirmware.Value.url;
                }
            }
            else
            {
                KeyValuePair<DictKey, Firmware> foundFirmware = firmwareList.FirstOrDefault(n => n.Key.reqFv < new Version("2.0")); //szukamy MIX w wersji B
                if (!foundFirmware.Equals(default(KeyValuePair<DictKey, Firmware>)))
                {
                    path = foundFirmware.Value.url;
                }
            }
            return path;
        }


        /// <summary>
        /// wątek sprawdzający firmware
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void firmwareChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Collects "name, " for each module that gets downloaded; its length later decides
            // which notification text appears.
            string firmwares = string.Empty;

            //load remote firmwares
            remoteFirmwares.Clear();
            // If the remote index cannot be opened, parseFirmwares returns early and
            // remoteFirmwares stays empty after the Clear above, so no files are fetched and no
            // popup appears, though a missing local index is still created empty.
            XmlTextReader reader = new XmlTextReader(UpdateServer.Map(remoteFirmwaresUrl));
            parseFirmwares(reader, remoteFirmwares);
            reader.Close();
            
            // With an existing local index, each remote entry is compared to the local entry of
            // the same key; without one, the else branch downloads everything and writes a fresh
            // index.
            if (File.Exists(firmwarePath + "/firmwares.xml"))
            {
                //load old firmwares xml file
                XmlTextReader localReader = new XmlTextReader(firmwarePath + "/firmwares.xml");
                parseFirmwares(localReader, localFirmwares);
                localReader.Close();

                //check if there is a new firmware version
                foreach (KeyValuePair<DictKey, Firmware> fwr in remoteFirmwares)
                {
                    if (localFirmwares.ContainsKey(fwr.Key))
                    {
                        // A download is triggered by a higher remote fv or by a different file
                        // name. Comparing only file names works because the local index stores a
                        // local path built from the remote file's name.
                        if (fwr.Value.fv > localFirmwares[fwr.Key].fv || Path.GetFileName(fwr.Value.url) != Path.GetFileName(localFirmwares[fwr.Key].url)) //jest nowszy
                        {
                            firmwares += fwr.Key.name + ", ";
                            Console.WriteLine("sciagam " + fwr.Key);

                            //download new firmware
                            WebClient webClient = new WebClient();
                            // The file keeps the remote file name inside the firmware folder,
                            // overwriting any older file of that name.
                            webClient.DownloadFile(fwr.Value.url, firmwarePath + "/" + Path.GetFileName(fwr.Value.url));

                            //update firmwares.xml
                            XDocument firmwareDoc = XDocument.Load(firmwarePath + "/firmwares.xml");
                            // Only module elements whose name and parsed reqversion equal the key
                            // are rewritten, with url and changesurl pointing into the local
                            // folder. The index is saved after each module, so later iterations
                            // load the already updated file.
                            foreach (XElement module in firmwareDoc.Descendants("module").Where(module =>
                                module.Element("name").Value == fwr.Key.name &&
                                new Version(module.Element("reqversion").Value) == fwr.Key.reqFv))

                            {
                                module.SetElementValue("version", fwr.Value.fv);
                                module.SetElementValue("url", firmwarePath + "/" + Path.GetFileName(fwr.Value.url));
                                module.SetElementValue("changesurl", firmwarePath + "/" + Path.GetFileName(fwr.Value.changesurl));
                                module.SetElementValue("reqversion", fwr.Value.reqFv);
                            }
                            firmwareDoc.Save(firmwarePath + "/firmwares.xml");
                        }
                        else
                        {
                            Console.WriteLine(firmwarePath);
                            Console.WriteLine(fwr.Key.name + " aktualny");

                            // For an entry that is current by version and file name, a missing
                            // file is fetched again, and an existing one is checked byte for byte
                            // against the remote copy.
                            if (!File.Exists(firmwarePath + "/" + Path.GetFileName(fwr.Value.url)))
                            {
                                Console.WriteLine("Brakuje pliku, ściągam");
                                //download firmware tp bak
                                WebClient webClient = new WebClient();
                                webClient.DownloadFile(fwr.Value.url, firmwarePath + "/" + Path.GetFileName(fwr.Value.url));
                                firmwares += fwr.Key.name + ", ";
                            }
                            else
                            {
                                //porównanie zawartości pliku
                                WebClient webClient = new WebClient();
                                // This holds the whole remote file, not a checksum; on a mismatch
                                // the file is downloaded a second time with DownloadFile.
                                byte[] remoteFileChecksum = webClient.DownloadData(fwr.Value.url);
                                byte[] localFileChecksum = File.ReadAllBytes(firmwarePath + "/" + Path.GetFileName(fwr.Value.url));

                                if (!ArraysEqual(remoteFileChecksum, localFileChecksum))
                                {
                                    Console.WriteLine("Błędny plik, ściągam");
                                    webClient.DownloadFile(fwr.Value.url, firmwarePath + "/" + Path.GetFileName(fwr.Value.url));
                                    firmwares += fwr.Key.name + ", ";

                                }
                            }
                        }
                    }
                    else
                    {
                        //new Firmware
                        Console.WriteLine("dodaje " + fwr.Key);

                        //download new firmware
                        WebClient webClient = new WebClient();
                        // A key absent locally, such as a new module or a new required version of
                        // a known one, is downloaded and appended as a new module element.
                        webClient.DownloadFile(fwr.Value.url, firmwarePath + "/" + Path.GetFileName(fwr.Value.url));
                        firmwares += fwr.Key.name + ", ";

                        //update firmwares.xml
                        XDocument firmwareDoc = XDocument.Load(firmwarePath + "/firmwares.xml");
                        firmwareDoc.Element("firmwares").Add(new XElement("module",
                           new XElement("name", fwr.Value.name),
                           new XElement("version", fwr.Value.fv),
                           new XElement("reqversion", fwr.Value.reqFv),
                           new XElement("url", firmwarePath + "/" + Path.GetFileName(fwr.Value.url)),
                           new XElement("changesurl", firmwarePath + "/" + Path.GetFileName(fwr.Value.changesurl))));

                        firmwareDoc.Save(firmwarePath + "/firmwares.xml");
                    }
                }
            }
            else
            {
                // Builds a fresh index with one module per remote entry, each file downloaded
                // first; the index is then parsed back so localFirmwares matches what was just
                // written.
                XDocument firmwareDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
                XElement rootElm = new XElement("firmwares");
                firmwareDoc.Add(rootElm);

                //download latest firmware list from the internet
                foreach (KeyValuePair<DictKey, Firmware> fwr in remoteFirmwares)
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadFile(fwr.Value.url, firmwarePath + "/" + Path.GetFileName(fwr.Value.url));

                    firmwareDoc.Element("firmwares").Add(new XElement("module",
                       new XElement("name", fwr.Value.name),
                       new XElement("version", fwr.Value.fv),
                       new XElement("reqversion", fwr.Value.reqFv),
                       new XElement("url", firmwarePath + "/" + Path.GetFileName(fwr.Value.url)),
                       new XElement("changesurl", firmwarePath + "/" + Path.GetFileName(fwr.Value.changesurl))));

                    firmwares += fwr.Key.name + ", ";
                }
                firmwareDoc.Save(firmwarePath + "/firmwares.xml");

                //load old firmwares xml file
                XmlTextReader localReader = new XmlTextReader(firmwarePath + "/firmwares.xml");
                parseFirmwares(localReader, localFirmwares);
                localReader.Close();
            }

            // The popup appears only when the remote list had entries; it lists the downloaded
            // names, or says everything is current.
            if (remoteFirmwares.Count > 0)
            {
                if (firmwares.Length > 0) {
                    // The popup setup goes through the notifier's Invoke rather than running
                    // directly on this worker thread.
                    taskbarNotifier1.Invoke(new Action(() => {
                        taskbarNotifier1.SetBackgroundBitmap(new Bitmap(Resources.skin3), Color.FromArgb(255, 0, 255)); //ustawienie dodatkowych elementow okienka
                        taskbarNotifier1.SetCloseBitmap(new Bitmap(Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                        taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                        taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                        // Substring drops the trailing ", "; for example "FCU, MIX18, " becomes
                        // "FCU, MIX18".
                        taskbarNotifier1.Show("New firmware", "Downloaded new firmware for:\n" + firmwares.Substring(0, firmwares.Length - 2), 300, 5000, 300);
                    }));
                }
                else{
                    taskbarNotifier1.Invoke(new Action(() => {
                        taskbarNotifier1.SetBackgroundBitmap(new Bitmap(Resources.skin3), Color.FromArgb(255, 0, 255)); //ustawienie dodatkowych elementow okienka
                        taskbarNotifier1.SetCloseBitmap(new Bitmap(Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                        taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                        taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                        taskbarNotifier1.Show("New firmware", "You have the newest firmware for all modules", 300, 5000, 300);
                    }));
                
                }

            }
            // Re-reads the saved index so that later static lookups see the updated entries.
            loadLocalFirmwares();
        }

        /// <summary>
        /// rozpoczęcie sprawdzania firmware - tło
        /// </summary>
        public void check()
        {
            // Starts firmwareChecker_DoWork on the worker; the completion handler given to the
            // constructor runs when it ends.
            firmwareChecker.RunWorkerAsync();
        }

        /// <summary>
        /// The same reference, including both null, counts as equal and a single null does not;
        /// otherwise the lengths and then each element are compared with the default comparer,
        /// stopping at the first difference.
        /// </summary>
        private static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (ReferenceEquals(a1, a2))
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }


        /// <summary>
        /// parsowanie firmwares.xml
        /// </summary>
        /// <param name="reader">XmlTextReader z url lub plikiem firmwares.xml</param>
        /// <param name="firmwares">słownik 'key' - nazwa modułu 'value' - dane modułu</param>
        private static void parseFirmwares(XmlTextReader reader, Dictionary<DictKey, Firmware> firmwares)
        {
            // Prohibiting DTDs makes a document with a DOCTYPE fail instead of being processed.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            try
            { //sprawdzenie czy URL jest dostepny
                // MoveToContent is the first read, so an unreachable URL or a missing file fails
                // here and the method returns, leaving the target dictionary as it was.
                reader.MoveToContent();
            }
            catch
            {
                return;
            }
           
            // Clearing happens only after the open succeeded. An error later in the read loop,
            // such as malformed XML or version text that Version cannot parse, throws out of this
            // method with the dictionary partly filled.
            firmwares.Clear();

            //The XmlReader Object returns a series of Node Objects
            Firmware fwr = null;
            // Text nodes are assigned by the most recent element name, and a module is stored only
            // when the next module starts, so all of its fields must appear before that point.
            string lastElement = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    lastElement = reader.Name;
                    if (lastElement == "module")
                    {
                        if (fwr != null)
                        {
                            DictKey key = new DictKey();
                            key.name = fwr.name;
                            key.reqFv = fwr.reqFv;

                            // A later module whose key the dictionary already contains is ignored,
                            // so the first one wins.
                            if (!firmwares.ContainsKey(key))
                            {
                                firmwares.Add(key, fwr);
                            }
                        }
                        fwr = new Firmware();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text && reader.HasValue)
                {
                    switch (lastElement)
                    {
                        case "version":
                            fwr.fv = new Version(reader.Value);															
                            break;
                         
                        case "name":
                            fwr.name = reader.Value;														
                            break;
                        case "url":
                            // Urls go through UpdateServer.Map, both for remote entries and for
                            // the local paths the index stores.
                            fwr.url = UpdateServer.Map(reader.Value);																
                            break;
						case "reqversion":
							fwr.reqFv = new Version(reader.Value);																
							break;
						
                        case "changesurl":
                            fwr.changesurl = reader.Value;
                            break;									
                    }
                }
            }
            //add latest parsed module details (last one in XML file
            if (fwr == null)
            {
                return;
            }
            // The last module has no following module start to trigger storing it, so it is added
            // here; an index with no module leaves fwr null and the dictionary empty.
            DictKey dKey = new DictKey();
            dKey.name = fwr.name;
            dKey.reqFv = fwr.reqFv;

            if (!firmwares.ContainsKey(dKey))
            {
                firmwares.Add(dKey, fwr);
            }
        }

        /// <summary>
        /// sprawdza dostępne pliki firmware i firmwares.xml i laduje je do słownika
        /// </summary>
        private static void loadLocalFirmwares()
        {
            // Without a local index the dictionary keeps whatever it last held; every static
            // lookup calls this method, so each query re-reads the file.
            if (File.Exists(firmwarePath + "/firmwares.xml"))
            {
                //load firmware xml file
                XmlTextReader localReader = new XmlTextReader(firmwarePath + "/firmwares.xml");
                parseFirmwares(localReader, localFirmwares);
                localReader.Close();
            }
        }
    }
}
