using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using NGSolutionGlobals;
using NGScannerCommunication;

namespace NGApplicationManager
{
    /// <summary>
    /// The program-wide manager: holds the scanner communication (RSMControl), the main window,
    /// the settings, the plug-in catalogue, and the scanner checks the parts of the program call.
    /// </summary>
    public class ApplicationManager
    {
        private static readonly object _Lock = new object();
        private static ApplicationManager _Manager;

        // The plug-in catalogue, read once when the manager is created.
        private List<ScannerPlugIn> _PlugIns = new List<ScannerPlugIn>();

        /// <summary>
        /// Returns the single application manager, creating it on first use.
        /// </summary>
        public static ApplicationManager GetManager()
        {
            lock (_Lock)
            {
                if (_Manager == null)
                {
                    _Manager = new ApplicationManager();
                }
                return _Manager;
            }
        }

        private ApplicationManager()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Resources = new ApplicationResources(Path.Combine(baseDirectory, "NGSettings.xml"));
            LoadPlugIns(Resources.GetSettingNode("/appconfig/settings/file/plugins"));

            RSMControl = new RSMControl(Resources.GetSettingNode("/appconfig/settings/file/scanners"));
            // Subscribed here, before anyone else can, so that every discovered scanner has its
            // plug-ins set before the other handlers see it (handlers run in subscription order).
            RSMControl.GetLocalScannersProgressChanged += RSMControl_GetLocalScannersProgressChanged;
            RSMControl.ScannersFound += RSMControl_ScannersFound;
        }

        /// <summary>The main window, set by the host; the owner of every dialog.</summary>
        public object MainWindowObject { get; set; }

        /// <summary>The program's settings.</summary>
        public ApplicationResources Resources { get; set; }

        /// <summary>The scanners and their driver.</summary>
        public RSMControl RSMControl { get; set; }

        /// <summary>The scanner open in the data view (set by the host; null when none is open).</summary>
        public RSMScanner DataViewScanner { get; set; }

        /// <summary>The scanner open in the statistics view (set by the host; null when none is open).</summary>
        public RSMScanner StatsViewScanner { get; set; }

        // The discovered scanner list's data, handed over by the tab.
        private FindMultipleScannerData _DSLData;

        public void SetDSLData(FindMultipleScannerData findMultipleScannerData)
        {
            _DSLData = findMultipleScannerData;
        }

        public bool IsSelectedInDataView(ScannerEx scanner)
        {
            return IsSameScanner(scanner, DataViewScanner);
        }

        public bool IsSelectedInStatsView(ScannerEx scanner)
        {
            return IsSameScanner(scanner, StatsViewScanner);
        }

        private bool IsSameScanner(ScannerEx scanner, RSMScanner openScanner)
        {
            if (scanner == null || scanner.Scanner == null || openScanner == null)
            {
                return false;
            }
            return scanner.Scanner.SerialNumber == openScanner.SerialNumber && scanner.Scanner.Model == openScanner.Model;
        }

        /// <summary>
        /// Compares two firmware versions part by part (runs of digits compare as numbers, runs of
        /// letters as text); returns less than 0, 0 or more than 0.
        /// </summary>
        public int CompareFirmware(string scannerFirmware, string plugInFirmware)
        {
            List<string> first = SplitFirmware(scannerFirmware);
            List<string> second = SplitFirmware(plugInFirmware);
            for (int i = 0; i < first.Count && i < second.Count; i++)
            {
                long firstNumber, secondNumber;
                int result;
                if (long.TryParse(first[i], out firstNumber) && long.TryParse(second[i], out secondNumber))
                {
                    result = firstNumber.CompareTo(secondNumber);
                }
                else
                {
                    result = string.Compare(first[i], second[i], StringComparison.OrdinalIgnoreCase);
                }
                if (result != 0)
                {
                    return Math.Sign(result);
                }
            }
            return first.Count.CompareTo(second.Count);
        }

        // Splits "CAA-02.10b" into "CAA", "02", "10", "b": runs of digits and runs of letters.
        private List<string> SplitFirmware(string firmware)
        {
            List<string> parts = new List<string>();
            string part = "";
            foreach (char c in firmware ?? "")
            {
                if (part.Length > 0 && (!char.IsLetterOrDigit(c) || char.IsDigit(c) != char.IsDigit(part[0])))
                {
                    parts.Add(part);
                    part = "";
                }
                if (char.IsLetterOrDigit(c))
                {
                    part += c;
                }
            }
            if (part.Length > 0)
            {
                parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// True when every scanner in the list belongs to one family (one plug-in, or one model
        /// when no plug-in supports it); the first scanner then stands for the list.
        /// </summary>
        public bool CompareRSMScanners(List<RSMScanner> scanners, out RSMScanner representative)
        {
            representative = null;
            if (scanners == null || scanners.Count == 0)
            {
                return false;
            }

            string family = GetFamily(scanners[0]);
            foreach (RSMScanner scanner in scanners)
            {
                if (!string.Equals(GetFamily(scanner), family, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            representative = scanners[0];
            return true;
        }

        private string GetFamily(RSMScanner scanner)
        {
            ScannerPlugIn plugIn = FindPlugIn(scanner.Model);
            return plugIn != null ? plugIn.Name : scanner.Model;
        }

        /// <summary>
        /// Loads a configuration file into a Scanner: State ConfigurationFileNotFound when the
        /// file is missing, InvalidConfiguration when it cannot be read, otherwise Valid.
        /// </summary>
        public Scanner GetScanner(string configurationFile)
        {
            Scanner configuration = new Scanner();
            if (string.IsNullOrEmpty(configurationFile) || !File.Exists(configurationFile))
            {
                configuration.State = GlobalEnumerations.ScannerObjectStates.ConfigurationFileNotFound;
                return configuration;
            }

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(configurationFile);
                if (document.DocumentElement.Name != "configuration")
                {
                    configuration.State = GlobalEnumerations.ScannerObjectStates.InvalidConfiguration;
                    return configuration;
                }

                foreach (XmlNode model in document.DocumentElement.SelectNodes("models/model"))
                {
                    configuration.SupportedModels.Add(model.InnerText.Trim());
                }
                foreach (XmlElement option in document.DocumentElement.SelectNodes("options/option"))
                {
                    ConfigOption configOption = new ConfigOption();
                    configOption.CurrentValue.Value = option.GetAttribute("value");
                    configuration.ConfigOptionsDictionary[option.GetAttribute("id")] = configOption;
                }
                configuration.State = GlobalEnumerations.ScannerObjectStates.Valid;
            }
            catch (XmlException)
            {
                configuration.State = GlobalEnumerations.ScannerObjectStates.InvalidConfiguration;
            }
            return configuration;
        }

        /// <summary>
        /// Returns the scanner's plug-in from the catalogue (the first that supports its model).
        /// Never null: for a scanner without one, a plug-in that is not available.
        /// </summary>
        public ScannerPlugIn GetSupportedPlugin(RSMScanner scanner)
        {
            return FindPlugIn(scanner.Model) ?? new ScannerPlugIn();
        }

        // The newest plug-in (highest firmware) that supports the scanner's model.
        private ScannerPlugIn GetLatestPlugin(RSMScanner scanner)
        {
            ScannerPlugIn latest = null;
            foreach (ScannerPlugIn plugIn in _PlugIns)
            {
                if (SupportsModel(plugIn.SupportedModels, scanner.Model)
                    && (latest == null || CompareFirmware(plugIn.Firmware, latest.Firmware) > 0))
                {
                    latest = plugIn;
                }
            }
            return latest ?? GetSupportedPlugin(scanner);
        }

        private ScannerPlugIn FindPlugIn(string model)
        {
            foreach (ScannerPlugIn plugIn in _PlugIns)
            {
                if (SupportsModel(plugIn.SupportedModels, model))
                {
                    return plugIn;
                }
            }
            return null;
        }

        private static bool SupportsModel(List<string> models, string model)
        {
            return models != null && model != null
                && models.Exists(m => string.Equals(m, model, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether the configuration fits the scanner: Valid configurations made for its model
        /// are Compatible, others INCOMPATIBLE.
        /// </summary>
        public GlobalEnumerations.ConfigurationCompatibilities RSMScannerCompatibility(RSMScanner scanner, Scanner configuration)
        {
            if (scanner != null && configuration != null
                && configuration.State == GlobalEnumerations.ScannerObjectStates.Valid
                && SupportsModel(configuration.SupportedModels, scanner.Model))
            {
                return GlobalEnumerations.ConfigurationCompatibilities.Compatible;
            }
            return GlobalEnumerations.ConfigurationCompatibilities.INCOMPATIBLE;
        }

        /// <summary>
        /// Whether the plug-in version's firmware fits the scanner's model.
        /// </summary>
        public GlobalEnumerations.ConfigurationCompatibilities RSMScannerCompatibility(RSMScanner scanner, ScannerPlugInVersion plugInVersion)
        {
            if (scanner != null && plugInVersion != null && SupportsModel(plugInVersion.SupportedModels, scanner.Model))
            {
                return GlobalEnumerations.ConfigurationCompatibilities.Compatible;
            }
            return GlobalEnumerations.ConfigurationCompatibilities.Incompatible;
        }

        /// <summary>
        /// True for a Bluetooth scanner that firmware cannot be sent to directly: one on
        /// Bluetooth (not Disabled) that is not a paired scanner, e.g. a cradle or a lost scanner.
        /// </summary>
        public bool IsBluetoothScanner(RSMScanner scanner)
        {
            return scanner != null
                && scanner.BluetoothState != eBluetoothState.Disabled
                && scanner.BluetoothState != RSMConstants.BT_SCANNER_PAIRED;
        }

        /// <summary>
        /// True when every scanner in the list is ready for a firmware download.
        /// </summary>
        public bool IsBluetoothScannersFirmwareDownloadReady(List<RSMScanner> scanners)
        {
            foreach (RSMScanner scanner in scanners)
            {
                if (!RSMControl.IsFirmwareDownloadReady(scanner))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the configuration name from the scanner into the given object; NoError on success.
        /// </summary>
        public RSMStatus RefreshConfigName(ref RSMScanner scanner)
        {
            return RSMControl.ReadConfigName(scanner);
        }

        /// <summary>
        /// After the given delay (milliseconds), on a worker thread, puts the scanner's indicator
        /// into the given state.
        /// </summary>
        public void SetRSMScannerStateAsync(RSMScanner scanner, GlobalEnumerations.RSMScannerStates state, int milliseconds)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(milliseconds);
                RSMControl.SetIndicatorState(scanner, state);
            });
        }

        private void RSMControl_GetLocalScannersProgressChanged(object sender, GetScannersProgressChangedEventArgs e)
        {
            SetPlugIns(e.Scanners);
        }

        private void RSMControl_ScannersFound(object sender, RSMScannerDiscoveryArgs e)
        {
            SetPlugIns(e.Scanners);
        }

        private void SetPlugIns(IEnumerable<RSMScanner> scanners)
        {
            if (scanners != null)
            {
                foreach (RSMScanner scanner in scanners)
                {
                    scanner.PlugIn = GetSupportedPlugin(scanner);
                    scanner.LatestPlugIn = GetLatestPlugin(scanner);
                }
            }
        }

        /// <summary>
        /// Reads the plug-in catalogue; file paths in it are relative to the program's folder.
        /// A plug-in's Firmware is its newest version.
        /// </summary>
        private void LoadPlugIns(string catalogueFile)
        {
            if (!File.Exists(catalogueFile))
            {
                return;
            }

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            XmlDocument document = new XmlDocument();
            document.Load(catalogueFile);
            foreach (XmlElement element in document.SelectNodes("/plugins/plugin"))
            {
                ScannerPlugIn plugIn = new ScannerPlugIn();
                plugIn.Name = element.GetAttribute("name");
                plugIn.Status = (GlobalEnumerations.ScannerPluginStatuses)Enum.Parse(typeof(GlobalEnumerations.ScannerPluginStatuses), element.GetAttribute("status"), true);
                plugIn.IsAvailable = element.GetAttribute("available") == "true";
                plugIn.SupportedModels = ReadModels(element);

                foreach (XmlElement versionElement in element.SelectNodes("versions/version"))
                {
                    ScannerPlugInVersion version = new ScannerPlugInVersion();
                    version.Firmware = versionElement.GetAttribute("firmware");
                    version.FirmwareFile = Path.GetFullPath(Path.Combine(baseDirectory, versionElement.GetAttribute("file")));
                    version.ConfigurationFile = versionElement.GetAttribute("configuration") == ""
                        ? ""
                        : Path.GetFullPath(Path.Combine(baseDirectory, versionElement.GetAttribute("configuration")));
                    version.FirmwareDownloadCapability = (GlobalEnumerations.FirmwareDownloadCapabilities)Enum.Parse(typeof(GlobalEnumerations.FirmwareDownloadCapabilities), versionElement.GetAttribute("capability"), true);
                    version.SupportedModels = ReadModels(versionElement);
                    if (versionElement.GetAttribute("configurationType") != "")
                    {
                        version.ConfigurationType = (GlobalEnumerations.ConfigurationTypes)Enum.Parse(typeof(GlobalEnumerations.ConfigurationTypes), versionElement.GetAttribute("configurationType"), true);
                    }
                    plugIn.ScannerPlugInVersionList[version.Firmware] = version;

                    if (plugIn.Firmware == "" || CompareFirmware(version.Firmware, plugIn.Firmware) > 0)
                    {
                        plugIn.Firmware = version.Firmware;
                    }
                }
                _PlugIns.Add(plugIn);
            }
        }

        private static List<string> ReadModels(XmlElement element)
        {
            List<string> models = new List<string>();
            foreach (XmlNode model in element.SelectNodes("models/model"))
            {
                models.Add(model.InnerText.Trim());
            }
            return models;
        }
    }
}
