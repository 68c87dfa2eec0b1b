// STAND-IN for the scanners attached to the PC and for the driver that talks to them. The device
// and its driver cannot run here, so this class carries out every call on simulated scanners: the
// scanners "attached" are the ones listed in a plain XML file, and each job (discovery, firmware
// update, configuration upload, reboot, reset to defaults) really reads its files and changes the
// simulated scanner, raising the same events the driver raises, off the UI thread.
//
// Scanners file (its path is given to the constructor; the file is watched, so adding a <scanner>
// element and saving connects a scanner, removing one disconnects it):
//
//   <scanners>
//     <scanner model="SC-1000" serial="S0001" firmware="1.1.0" config="Retail default"
//              type="USB" bluetooth="Disabled" id="1" parent="0" manufactured="2014-03-01">
//       <scale/>
//       <option id="100400" value="0"/>
//     </scanner>
//   </scanners>
//
//   model, serial    required; together they identify the scanner.
//   firmware         firmware version it runs (default "").
//   secondaryFirmware firmware of the paired side of a Bluetooth cradle (default "").
//   config           name of the configuration loaded in it (default "").
//   type             GlobalEnumerations.ScannerCommunicationMode name: USB, Bluetooth or
//                    Unknown (an auxiliary port, not listed by the tab) (default USB).
//   bluetooth        eBluetoothState name: Disabled (not a Bluetooth scanner), Lost, Paired or
//                    Enabled (default Disabled).
//   id, parent       integers; a scanner attached to a host or cradle has parent = the host's id,
//                    a root scanner has parent 0 (defaults 0). Removing a host removes the
//                    scanners attached to it too.
//   manufactured     date of manufacture, yyyy-MM-dd (optional).
//   <scale/>         optional: a scale is attached to the scanner.
//   <option .../>    the configuration options the scanner reports (id/value pairs).
//
// A scanner that stays in the file keeps its simulated state (firmware, configuration name and
// options, indicator state) when the file is read again; its other attributes are taken from the
// file. A missing file means no scanner is attached.
//
// Indicators.log, beside the scanners file: each indicator state a scanner is told (flash, beep,
// stop, ...) is appended to it as one line "time model serial state", in place of its LEDs and beeper.
//
// Firmware file: plain text; the first line is the firmware version it installs, the rest is the
// image (progress is reported over its bytes). Configuration file:
//   <configuration name="Retail default">
//     <models><model>SC-1000</model></models>
//     <options><option id="100400" value="0"/></options>
//   </configuration>

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using NGSolutionGlobals;

namespace NGScannerCommunication
{
    /// <summary>
    /// Stand-in for the scanners and their driver (see the top of this file).
    /// </summary>
    public class RSMControl
    {
        // Wait after a change of the scanners file before it is read, so one save gives one read.
        private const int ReadDelay = 500;
        // Reads of a file held by an editor are tried this often, this far apart.
        private const int ReadAttempts = 10;
        private const int RetryDelay = 200;
        // Time to send one chunk of firmware or one configuration option.
        private const int StepDelay = 100;
        // Number of chunks a firmware image is sent in.
        private const int FirmwareChunks = 50;
        // How long a scanner stays lost while it reboots.
        private const int RebootDelay = 3000;

        private readonly string _ScannersFile;
        private readonly object _Lock = new object();
        private readonly List<SimulatedScanner> _Scanners = new List<SimulatedScanner>();
        private readonly List<Job> _Jobs = new List<Job>();
        // Cancels that came before their job started (the tab starts a job shortly after showing it).
        private readonly HashSet<object> _CancelledBeforeStart = new HashSet<object>();
        private readonly FileSystemWatcher _Watcher;
        private readonly Timer _ReadTimer;
        // 1 while a changed scanners file is being read and its events raised.
        private int _Reading = 0;

        public event GetScannersProgressChangedEventHandler GetLocalScannersProgressChanged;
        public event RSMAsyncCompletedEventHandler GetLocalScannersCompleted;
        public event ConfigureScannersProgressChangedEventHandler ConfigureScannersProgressChanged;
        public event RSMAsyncCompletedEventHandler ConfigureScannersCompleted;
        public event UpdateFirmwareProgressChangedEventHandler UpdateFirmwareProgressChanged;
        public event RSMAsyncCompletedEventHandler UpdateFirmwareCompleted;
        public event RSMScannerDiscoveryEventHandler ScannersFound;
        public event RSMScannerDiscoveryEventHandler ScannersLost;

        /// <summary>
        /// Reads the attached scanners from the given file and starts watching it.
        /// </summary>
        public RSMControl(string scannersFile)
        {
            _ScannersFile = Path.GetFullPath(scannersFile);
            List<SimulatedScanner> read;
            if (ReadScannersFile(out read) == RSMStatus.STATUS_SUCCESS)
            {
                Merge(read, new List<RSMScanner>(), new List<RSMScanner>());
            }

            _ReadTimer = new Timer(ReadTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
            string folder = Path.GetDirectoryName(_ScannersFile);
            if (Directory.Exists(folder))
            {
                _Watcher = new FileSystemWatcher(folder, Path.GetFileName(_ScannersFile));
                _Watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
                _Watcher.Changed += Watcher_Changed;
                _Watcher.Created += Watcher_Changed;
                _Watcher.Deleted += Watcher_Changed;
                _Watcher.Renamed += Watcher_Changed;
                _Watcher.EnableRaisingEvents = true;
            }
        }

        #region Discovery

        /// <summary>
        /// On a worker thread: reads the scanners file, raises GetLocalScannersProgressChanged with
        /// every attached scanner, then GetLocalScannersCompleted. A missing file gives
        /// STATUS_FILENOTFOUND, an unreadable one STATUS_BAD_PARM.
        /// </summary>
        public void GetLocalScannersAsync(Guid userState)
        {
            object state = userState;
            ThreadPool.QueueUserWorkItem(delegate
            {
                List<SimulatedScanner> read;
                RSMStatus status = ReadScannersFile(out read);
                List<RSMScanner> found = new List<RSMScanner>();
                List<RSMScanner> lost = new List<RSMScanner>();
                if (read != null)
                {
                    // Scanners connected or disconnected since the last read are reported after
                    // the discovery, as the watcher would have reported them.
                    Merge(read, found, lost);
                }
                if (status == RSMStatus.STATUS_SUCCESS)
                {
                    GetScannersProgressChangedEventHandler progress = GetLocalScannersProgressChanged;
                    if (progress != null)
                    {
                        progress(this, new GetScannersProgressChangedEventArgs(AttachedScanners(), 100, state));
                    }
                }
                RaiseCompleted(GetLocalScannersCompleted, status, state);
                RaiseHotPlug(found, lost);
            });
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            _ReadTimer.Change(ReadDelay, Timeout.Infinite);
        }

        /// <summary>
        /// The scanners file changed: scanners no longer in it are lost, new ones are found. A file
        /// that cannot be read changes nothing; a deleted file disconnects every scanner.
        /// </summary>
        private void ReadTimer_Elapsed(object state)
        {
            // One read at a time, so that the events of two saves keep their order.
            if (Interlocked.CompareExchange(ref _Reading, 1, 0) != 0)
            {
                _ReadTimer.Change(ReadDelay, Timeout.Infinite);
                return;
            }
            try
            {
                List<SimulatedScanner> read;
                ReadScannersFile(out read);
                if (read == null)
                {
                    return;
                }
                List<RSMScanner> found = new List<RSMScanner>();
                List<RSMScanner> lost = new List<RSMScanner>();
                Merge(read, found, lost);
                RaiseHotPlug(found, lost);
            }
            finally
            {
                Interlocked.Exchange(ref _Reading, 0);
            }
        }

        /// <summary>Raises ScannersLost for the scanners lost, then ScannersFound for those found.</summary>
        private void RaiseHotPlug(List<RSMScanner> found, List<RSMScanner> lost)
        {
            if (lost.Count > 0)
            {
                RaiseDiscovery(ScannersLost, lost.ToArray());
            }
            if (found.Count > 0)
            {
                RaiseDiscovery(ScannersFound, found.ToArray());
            }
        }

        /// <summary>
        /// Makes the simulated scanners those read from the file. Scanners that stay keep their
        /// simulated state. Adds to found and lost the scanners that were connected or disconnected
        /// (a rebooting scanner is already lost and comes back when its reboot ends).
        /// </summary>
        private void Merge(List<SimulatedScanner> read, List<RSMScanner> found, List<RSMScanner> lost)
        {
            // A scanner attached to a host that is not in the file is not reachable either.
            List<SimulatedScanner> file = read;
            read = file.FindAll(s => s.ParentId <= 0 || file.Exists(h => h != s && h.Id == s.ParentId));
            lock (_Lock)
            {
                for (int i = _Scanners.Count - 1; i >= 0; i--)
                {
                    if (Find(read, _Scanners[i].SerialNumber, _Scanners[i].Model) == null)
                    {
                        if (!_Scanners[i].IsRebooting)
                        {
                            lost.Add(_Scanners[i].ToRSMScanner());
                        }
                        _Scanners.RemoveAt(i);
                    }
                }
                foreach (SimulatedScanner scanner in read)
                {
                    SimulatedScanner known = Find(_Scanners, scanner.SerialNumber, scanner.Model);
                    if (known == null)
                    {
                        _Scanners.Add(scanner);
                        found.Add(scanner.ToRSMScanner());
                    }
                    else
                    {
                        known.TakeFileAttributes(scanner);
                    }
                }
            }
        }

        /// <summary>Fresh objects for every attached scanner.</summary>
        private List<RSMScanner> AttachedScanners()
        {
            List<RSMScanner> list = new List<RSMScanner>();
            lock (_Lock)
            {
                foreach (SimulatedScanner scanner in _Scanners)
                {
                    if (!scanner.IsRebooting)
                    {
                        list.Add(scanner.ToRSMScanner());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the scanners file, trying again while it is held by another program or half
        /// written. STATUS_FILENOTFOUND, with an empty list, when it is missing; STATUS_BAD_PARM,
        /// with no list, when it cannot be read.
        /// </summary>
        private RSMStatus ReadScannersFile(out List<SimulatedScanner> scanners)
        {
            scanners = null;
            for (int attempt = 1; ; attempt++)
            {
                if (!File.Exists(_ScannersFile))
                {
                    // No file: no scanner is attached.
                    scanners = new List<SimulatedScanner>();
                    return RSMStatus.STATUS_FILENOTFOUND;
                }
                try
                {
                    scanners = ParseScanners(XDocument.Load(_ScannersFile));
                    return RSMStatus.STATUS_SUCCESS;
                }
                catch (Exception)
                {
                    if (attempt >= ReadAttempts)
                    {
                        return RSMStatus.STATUS_BAD_PARM;
                    }
                    Thread.Sleep(RetryDelay);
                }
            }
        }

        private static List<SimulatedScanner> ParseScanners(XDocument document)
        {
            if (document.Root.Name.LocalName != "scanners")
            {
                throw new FormatException("The root element must be <scanners>.");
            }
            List<SimulatedScanner> list = new List<SimulatedScanner>();
            foreach (XElement element in document.Root.Elements("scanner"))
            {
                SimulatedScanner scanner = new SimulatedScanner();
                scanner.Model = Attribute(element, "model", "");
                scanner.SerialNumber = Attribute(element, "serial", "");
                if (scanner.Model == "" || scanner.SerialNumber == "")
                {
                    throw new FormatException("A scanner needs a model and a serial number.");
                }
                scanner.Firmware = Attribute(element, "firmware", "");
                scanner.SecondaryFirmware = Attribute(element, "secondaryFirmware", "");
                scanner.ConfigName = Attribute(element, "config", "");
                scanner.ScannerType = (GlobalEnumerations.ScannerCommunicationMode)Enum.Parse(typeof(GlobalEnumerations.ScannerCommunicationMode), Attribute(element, "type", "USB"), true);
                scanner.BluetoothState = (eBluetoothState)Enum.Parse(typeof(eBluetoothState), Attribute(element, "bluetooth", "Disabled"), true);
                scanner.Id = int.Parse(Attribute(element, "id", "0"), CultureInfo.InvariantCulture);
                scanner.ParentId = int.Parse(Attribute(element, "parent", "0"), CultureInfo.InvariantCulture);
                string manufactured = Attribute(element, "manufactured", "");
                if (manufactured != "")
                {
                    scanner.DateOfManufacture = DateTime.ParseExact(manufactured, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                scanner.HasScale = element.Element("scale") != null;
                scanner.Options = ParseOptions(element);
                list.Add(scanner);
            }
            return list;
        }

        #endregion

        #region Firmware

        /// <summary>
        /// On a worker thread: sends the firmware file to the scanner, raising
        /// UpdateFirmwareProgressChanged, then UpdateFirmwareCompleted with userState. The new
        /// firmware runs after ActivateNewFirmware.
        /// </summary>
        public void UpdateScannerFirmwareAsync(object userState, RSMScanner scanner, string firmwareFile)
        {
            RunJob(userState, job => UpdateFirmware(job, scanner, firmwareFile),
                status => RaiseCompleted(UpdateFirmwareCompleted, status, userState));
        }

        private RSMStatus UpdateFirmware(Job job, RSMScanner scanner, string firmwareFile)
        {
            SimulatedScanner target;
            string firmware;
            lock (_Lock)
            {
                target = FindAttached(scanner);
                if (target == null)
                {
                    return RSMStatus.STATUS_OFFLINE;
                }
                firmware = target.Firmware;
            }
            if (string.IsNullOrEmpty(firmwareFile) || !File.Exists(firmwareFile))
            {
                return RSMStatus.STATUS_FILENOTFOUND;
            }

            string version;
            try
            {
                using (FileStream stream = new FileStream(firmwareFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The first line is the version.
                    List<byte> line = new List<byte>();
                    int b;
                    while ((b = stream.ReadByte()) != -1 && b != '\n')
                    {
                        line.Add((byte)b);
                    }
                    version = Encoding.UTF8.GetString(line.ToArray()).Trim();
                    if (version == "")
                    {
                        return RSMStatus.STATUS_FWCORRUPT;
                    }
                    if (string.Equals(version, firmware.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return RSMStatus.NoFirmwareSent;
                    }

                    // The rest is the image, sent in chunks.
                    long start = stream.Position;
                    long size = stream.Length - start;
                    byte[] chunk = new byte[Math.Max(1, (int)((size + FirmwareChunks - 1) / FirmwareChunks))];
                    RaiseFirmwareProgress(scanner, 0, job.UserState);
                    int read;
                    while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        if (job.CancelRequested)
                        {
                            return RSMStatus.Cancelled;
                        }
                        if (!IsAttached(target))
                        {
                            return RSMStatus.STATUS_FW_DISCONNECT;
                        }
                        Thread.Sleep(StepDelay);
                        RaiseFirmwareProgress(scanner, (int)((stream.Position - start) * 100 / size), job.UserState);
                    }
                    if (size == 0)
                    {
                        RaiseFirmwareProgress(scanner, 100, job.UserState);
                    }
                }
            }
            catch (IOException)
            {
                return RSMStatus.STATUS_FILENOTFOUND;
            }
            catch (UnauthorizedAccessException)
            {
                return RSMStatus.STATUS_FILENOTFOUND;
            }

            lock (_Lock)
            {
                target.PendingFirmware = version;
            }
            return RSMStatus.STATUS_SUCCESS;
        }

        /// <summary>
        /// Reboots the scanner into the firmware last sent to it: it is lost, and found again with
        /// that firmware after a short while.
        /// </summary>
        public void ActivateNewFirmware(RSMScanner scanner)
        {
            Reboot(scanner, true);
        }

        private void RaiseFirmwareProgress(RSMScanner scanner, int percentage, object userState)
        {
            UpdateFirmwareProgressChangedEventHandler handler = UpdateFirmwareProgressChanged;
            if (handler != null)
            {
                handler(this, new UpdateFirmwareProgressChangedEventArgs(scanner, percentage, userState));
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// On a worker thread: sends the configuration file to the scanner option by option,
        /// raising ConfigureScannersProgressChanged, then ConfigureScannersCompleted with
        /// userState. On success the scanner's configuration name and options are the file's.
        /// </summary>
        public void ConfigureScannersAsync(object userState, RSMScanner scanner, string configurationFile)
        {
            RunJob(userState, job => Configure(job, scanner, configurationFile),
                status => RaiseCompleted(ConfigureScannersCompleted, status, userState));
        }

        private RSMStatus Configure(Job job, RSMScanner scanner, string configurationFile)
        {
            SimulatedScanner target;
            lock (_Lock)
            {
                target = FindAttached(scanner);
            }
            if (target == null)
            {
                return RSMStatus.STATUS_OFFLINE;
            }
            if (string.IsNullOrEmpty(configurationFile) || !File.Exists(configurationFile))
            {
                return RSMStatus.STATUS_FILENOTFOUND;
            }

            string name;
            List<string> models = new List<string>();
            Dictionary<string, string> options;
            try
            {
                XElement root = XDocument.Load(configurationFile).Root;
                if (root.Name.LocalName != "configuration")
                {
                    return RSMStatus.STATUS_BAD_PARM;
                }
                name = Attribute(root, "name", "");
                XElement modelsElement = root.Element("models");
                if (modelsElement != null)
                {
                    foreach (XElement model in modelsElement.Elements("model"))
                    {
                        models.Add(model.Value.Trim());
                    }
                }
                options = ParseOptions(root.Element("options"));
            }
            catch (Exception)
            {
                return RSMStatus.STATUS_BAD_PARM;
            }
            if (models.Count > 0 && !models.Exists(m => string.Equals(m, target.Model, StringComparison.OrdinalIgnoreCase)))
            {
                return RSMStatus.STATUS_NOTSUPP;
            }

            // One step per option; 100 is reported only once the scanner holds the configuration.
            RaiseConfigureProgress(scanner, RSMStatus.NoError, 0, job.UserState);
            int step = 0;
            foreach (string id in options.Keys)
            {
                if (job.CancelRequested)
                {
                    return RSMStatus.Cancelled;
                }
                if (!IsAttached(target))
                {
                    return RSMStatus.STATUS_CONN_ERROR;
                }
                Thread.Sleep(StepDelay);
                step++;
                RaiseConfigureProgress(scanner, RSMStatus.NoError, step * 100 / (options.Count + 1), job.UserState);
            }
            lock (_Lock)
            {
                target.ConfigName = name;
                target.Options = options;
            }
            RaiseConfigureProgress(scanner, RSMStatus.NoError, 100, job.UserState);
            return RSMStatus.STATUS_SUCCESS;
        }

        /// <summary>
        /// Resets the scanner to defaults: it loses its configuration, is lost, and found again
        /// after a short while.
        /// </summary>
        public void SetScannerDefaults(RSMScanner scanner, GlobalEnumerations.SetDefaultsTypes type)
        {
            lock (_Lock)
            {
                SimulatedScanner target = FindAttached(scanner);
                if (target == null)
                {
                    return;
                }
                target.ConfigName = "";
                target.Options = new Dictionary<string, string>();
            }
            Reboot(scanner, false);
        }

        private void RaiseConfigureProgress(RSMScanner scanner, RSMStatus status, int percentage, object userState)
        {
            ConfigureScannersProgressChangedEventHandler handler = ConfigureScannersProgressChanged;
            if (handler != null)
            {
                handler(this, new ConfigureScannersProgressChangedEventArgs(scanner, status, percentage, userState));
            }
        }

        #endregion

        #region Jobs, reboot and scanner state

        /// <summary>
        /// Asks the running firmware update or configuration upload started with userState to
        /// stop; it then completes with RSMStatus.Cancelled.
        /// </summary>
        public void CancelAsync(object userState)
        {
            lock (_Lock)
            {
                bool running = false;
                foreach (Job job in _Jobs)
                {
                    if (Equals(job.UserState, userState))
                    {
                        job.CancelRequested = true;
                        running = true;
                    }
                }
                if (!running && userState != null)
                {
                    _CancelledBeforeStart.Add(userState);
                }
            }
        }

        /// <summary>
        /// Copies the configuration name of the attached scanner into scanner.ConfigName.
        /// STATUS_OFFLINE when that scanner is not attached.
        /// </summary>
        public RSMStatus ReadConfigName(RSMScanner scanner)
        {
            lock (_Lock)
            {
                SimulatedScanner target = FindAttached(scanner);
                if (target == null)
                {
                    return RSMStatus.STATUS_OFFLINE;
                }
                scanner.ConfigName = target.ConfigName;
                return RSMStatus.STATUS_SUCCESS;
            }
        }

        /// <summary>
        /// Puts the attached scanner's indicator into the given state and appends that to
        /// Indicators.log beside the scanners file.
        /// </summary>
        public void SetIndicatorState(RSMScanner scanner, GlobalEnumerations.RSMScannerStates state)
        {
            lock (_Lock)
            {
                SimulatedScanner target = FindAttached(scanner);
                if (target != null)
                {
                    target.IndicatorState = state;
                    try
                    {
                        File.AppendAllText(Path.Combine(Path.GetDirectoryName(_ScannersFile), "Indicators.log"),
                            string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}{4}",
                                DateTime.Now, target.Model, target.SerialNumber, state, Environment.NewLine));
                    }
                    catch (Exception)
                    {
                        // A log that cannot be written leaves the scanner as it is.
                    }
                }
            }
        }

        /// <summary>
        /// True when the scanner is attached and can take a firmware download: not a Bluetooth
        /// scanner, or one whose Bluetooth state is above lost.
        /// </summary>
        public bool IsFirmwareDownloadReady(RSMScanner scanner)
        {
            lock (_Lock)
            {
                SimulatedScanner target = FindAttached(scanner);
                return target != null
                    && (target.BluetoothState == eBluetoothState.Disabled || target.BluetoothState > RSMConstants.BT_SCANNER_LOST);
            }
        }

        /// <summary>
        /// The scanner, and the scanners attached to it, are lost; after the reboot delay those
        /// still in the file are found again (with the firmware last sent, if activate is set).
        /// </summary>
        private void Reboot(RSMScanner scanner, bool activate)
        {
            List<SimulatedScanner> rebooting = new List<SimulatedScanner>();
            List<RSMScanner> lost = new List<RSMScanner>();
            lock (_Lock)
            {
                SimulatedScanner target = FindAttached(scanner);
                if (target == null)
                {
                    return;
                }
                foreach (SimulatedScanner s in _Scanners)
                {
                    if (!s.IsRebooting && (s == target || (s.ParentId > 0 && s.ParentId == target.Id)))
                    {
                        s.IsRebooting = true;
                        rebooting.Add(s);
                        lost.Add(s.ToRSMScanner());
                    }
                }
                if (activate && target.PendingFirmware != null)
                {
                    target.Firmware = target.PendingFirmware;
                    target.PendingFirmware = null;
                }
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                RaiseDiscovery(ScannersLost, lost.ToArray());
                Thread.Sleep(RebootDelay);
                List<RSMScanner> found = new List<RSMScanner>();
                lock (_Lock)
                {
                    foreach (SimulatedScanner s in rebooting)
                    {
                        s.IsRebooting = false;
                        if (_Scanners.Contains(s))
                        {
                            found.Add(s.ToRSMScanner());
                        }
                    }
                }
                if (found.Count > 0)
                {
                    RaiseDiscovery(ScannersFound, found.ToArray());
                }
            });
        }

        /// <summary>On a worker thread: runs the job, then reports its status once it has ended.</summary>
        private void RunJob(object userState, Func<Job, RSMStatus> work, Action<RSMStatus> completed)
        {
            Job job = StartJob(userState);
            ThreadPool.QueueUserWorkItem(delegate
            {
                RSMStatus status = RSMStatus.STATUS_SUCCESS;
                try
                {
                    status = work(job);
                }
                finally
                {
                    EndJob(job);
                }
                completed(status);
            });
        }

        private Job StartJob(object userState)
        {
            Job job = new Job();
            job.UserState = userState;
            lock (_Lock)
            {
                job.CancelRequested = userState != null && _CancelledBeforeStart.Remove(userState);
                _Jobs.Add(job);
            }
            return job;
        }

        private void EndJob(Job job)
        {
            lock (_Lock)
            {
                _Jobs.Remove(job);
            }
        }

        /// <summary>The attached (not rebooting) simulated scanner with the scanner's serial and model. Call under _Lock.</summary>
        private SimulatedScanner FindAttached(RSMScanner scanner)
        {
            if (scanner == null)
            {
                return null;
            }
            SimulatedScanner found = Find(_Scanners, scanner.SerialNumber, scanner.Model);
            return (found != null && !found.IsRebooting) ? found : null;
        }

        private bool IsAttached(SimulatedScanner scanner)
        {
            lock (_Lock)
            {
                return _Scanners.Contains(scanner) && !scanner.IsRebooting;
            }
        }

        private static SimulatedScanner Find(List<SimulatedScanner> list, string serialNumber, string model)
        {
            foreach (SimulatedScanner scanner in list)
            {
                if (scanner.SerialNumber == (serialNumber ?? "").Trim() && scanner.Model == (model ?? "").Trim())
                {
                    return scanner;
                }
            }
            return null;
        }

        private void RaiseCompleted(RSMAsyncCompletedEventHandler handler, RSMStatus status, object userState)
        {
            if (handler != null)
            {
                // Callers read a failure either from Status or from Error.
                Exception error = (status == RSMStatus.STATUS_SUCCESS || status == RSMStatus.NoFirmwareSent)
                    ? null : new Exception("The scanner reported " + status + ".");
                handler(this, new RSMAsyncCompletedEventArgs(status, error, status == RSMStatus.Cancelled, userState));
            }
        }

        private void RaiseDiscovery(RSMScannerDiscoveryEventHandler handler, RSMScanner[] scanners)
        {
            if (handler != null)
            {
                handler(this, new RSMScannerDiscoveryArgs(scanners));
            }
        }

        private static string Attribute(XElement element, string name, string defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value.Trim();
        }

        /// <summary>The option id/value pairs under the element (none when it is null).</summary>
        private static Dictionary<string, string> ParseOptions(XElement element)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            if (element != null)
            {
                foreach (XElement option in element.Elements("option"))
                {
                    options[Attribute(option, "id", "")] = Attribute(option, "value", "");
                }
            }
            return options;
        }

        #endregion

        /// <summary>A running firmware update or configuration upload.</summary>
        private class Job
        {
            public object UserState;
            public volatile bool CancelRequested;
        }

        /// <summary>One simulated scanner: what the file says plus the state the jobs change.</summary>
        private class SimulatedScanner
        {
            public string Model = "";
            public string SerialNumber = "";
            public string Firmware = "";
            public string SecondaryFirmware = "";
            public string ConfigName = "";
            public GlobalEnumerations.ScannerCommunicationMode ScannerType;
            public eBluetoothState BluetoothState;
            public int Id;
            public int ParentId;
            public DateTime DateOfManufacture;
            public bool HasScale;
            public Dictionary<string, string> Options = new Dictionary<string, string>();

            // Simulated state.
            public string PendingFirmware;
            public GlobalEnumerations.RSMScannerStates IndicatorState;
            public bool IsRebooting;

            /// <summary>Takes from a fresh read of the file what the jobs do not change.</summary>
            public void TakeFileAttributes(SimulatedScanner read)
            {
                SecondaryFirmware = read.SecondaryFirmware;
                ScannerType = read.ScannerType;
                BluetoothState = read.BluetoothState;
                Id = read.Id;
                ParentId = read.ParentId;
                DateOfManufacture = read.DateOfManufacture;
                HasScale = read.HasScale;
            }

            /// <summary>A fresh object describing this scanner as it is now.</summary>
            public RSMScanner ToRSMScanner()
            {
                RSMScanner scanner = new RSMScanner(SerialNumber, Model, HasScale ? new RSMScale() : null);
                scanner.Firmware = Firmware;
                scanner.SecondaryFirmware = SecondaryFirmware;
                scanner.ConfigName = ConfigName;
                scanner.ScannerType = ScannerType;
                scanner.BluetoothState = BluetoothState;
                scanner.Id = Id;
                scanner.ParentScannerID = ParentId;
                scanner.DateOfManufactureEx = DateOfManufacture;
                foreach (KeyValuePair<string, string> option in Options)
                {
                    ConfigOption configOption = new ConfigOption();
                    configOption.CurrentValue.Value = option.Value;
                    scanner.ConfigOptions[option.Key] = configOption;
                }
                if (scanner.Scale != null)
                {
                    scanner.Scale.ConfigurationName = ConfigName;
                }
                return scanner;
            }
        }
    }
}
