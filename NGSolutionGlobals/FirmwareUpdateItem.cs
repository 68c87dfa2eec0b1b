using NGScannerCommunication;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A firmware choice: the firmware file, the configuration to load after it and the plug-in
    /// version they come from.
    /// </summary>
    public class FirmwareUpdateItem
    {
        public string FirmwareFileUri { get; set; } = "";

        public string ConfigurationFileUri { get; set; } = "";

        public GlobalEnumerations.ConfigurationTypes ConfigurationType { get; set; }

        public ScannerPlugInVersion PlugInVersionObject { get; set; }
    }
}
