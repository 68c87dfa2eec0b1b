using System.Collections.Generic;
using NGSolutionGlobals;

namespace NGScannerCommunication
{
    /// <summary>
    /// A scanner plug-in of the catalogue: the scanner models it supports and its firmware
    /// versions.
    /// </summary>
    public class ScannerPlugIn
    {
        public string Name { get; set; } = "";

        /// <summary>Models the plug-in supports (compared case-insensitively).</summary>
        public List<string> SupportedModels { get; set; } = new List<string>();

        /// <summary>Firmware version of the latest version of the plug-in.</summary>
        public string Firmware { get; set; } = "";

        /// <summary>True when the plug-in can be used.</summary>
        public bool IsAvailable { get; set; }

        public GlobalEnumerations.ScannerPluginStatuses Status { get; set; }

        /// <summary>Versions of the plug-in, keyed by firmware version.</summary>
        public Dictionary<string, ScannerPlugInVersion> ScannerPlugInVersionList { get; set; } = new Dictionary<string, ScannerPlugInVersion>();
    }

    /// <summary>
    /// One firmware version of a plug-in, with its files.
    /// </summary>
    public class ScannerPlugInVersion
    {
        /// <summary>The firmware version.</summary>
        public string Firmware { get; set; } = "";

        /// <summary>Full path of the firmware file.</summary>
        public string FirmwareFile { get; set; } = "";

        /// <summary>Full path of the configuration file that goes with it; may be "".</summary>
        public string ConfigurationFile { get; set; } = "";

        /// <summary>Default: after the update the scanner is reset to defaults instead of loading the file.</summary>
        public GlobalEnumerations.ConfigurationTypes ConfigurationType { get; set; } = GlobalEnumerations.ConfigurationTypes.Custom;

        public List<string> SupportedModels { get; set; } = new List<string>();

        public GlobalEnumerations.FirmwareDownloadCapabilities FirmwareDownloadCapability { get; set; }
    }
}
