namespace NGSolutionGlobals
{
    /// <summary>
    /// Holder of the enumerations shared by the program. Some meanings are known under several
    /// names; such aliases have the same value.
    /// </summary>
    public class GlobalEnumerations
    {
        /// <summary>
        /// Result of a compatibility check of a scanner against a configuration or a plug-in version.
        /// </summary>
        public enum ConfigurationCompatibilities
        {
            Compatible = 0,
            Incompatible = 1,
            INCOMPATIBLE = Incompatible,
            Invalid = Incompatible
        }

        /// <summary>
        /// Kind of configuration that goes with a firmware update.
        /// </summary>
        public enum ConfigurationTypes
        {
            /// <summary>A configuration file is uploaded.</summary>
            Custom = 0,
            /// <summary>The scanner is reset to its defaults instead of uploading a file.</summary>
            Default = 1,
            /// <summary>The catalogue marks the version's configuration corrupt: it is not loaded after the update.</summary>
            Corrupted = 2
        }

        /// <summary>
        /// What the tab is doing with the scanners it finds.
        /// </summary>
        public enum FindScannerMode
        {
            LocalScanners = 0,
            Normal = 1,
            Update = 2,
            CONFIGURE = 3,
            LoadFromScanner = 4,
            LoadDefaultsMisc = 5
        }

        /// <summary>
        /// Firmware download support of a plug-in version.
        /// </summary>
        public enum FirmwareDownloadCapabilities
        {
            None = 0,
            FirmwareDownloadOnlyMultiple = 1,
            FirmwareDownloadAndConfigurationMultiple = 2
        }

        /// <summary>
        /// Actions the host program performs on request of a routed event.
        /// </summary>
        public enum GlobalActions
        {
            /// <summary>Open the plug-in of the scanner given as data.</summary>
            StartApp = 0
        }

        /// <summary>
        /// Display type of the configuration / report pop-up dialog.
        /// </summary>
        public enum LoadDialogType
        {
            FIRMWARE_SELECT = 0,
            FIRMWARE_SELECT_MULTIPLE = 1,
            REPORT_PRINT_ACTIVITY = 2,
            REPORT_PRINT_INVENTORY_ONLINE = 3,
            REPORT_PRINT_INVENTORY_OFFLINE = 4,
            PrintInventoryCustomReport = 5,
            PrintUSBOPOSBarcode = 6
        }

        /// <summary>
        /// The choice the user made in a message dialog.
        /// </summary>
        public enum MessageActionType
        {
            Yes = 1,
            No = 2,
            CANCEL = 3,
            NOCHONLY = 4,
            PrintInventoryReport = 5,
            ShowContactSupportDialog = 6,
            Refresh = 7
        }

        /// <summary>
        /// The message a message dialog shows.
        /// </summary>
        public enum MessageDialogType
        {
            CompatiblePluginAvailable = 0,
            ConfigurationDialogOpen = 1,
            ConfigurationFileInvalid = 2,
            DATAUPLOAD = 3,
            DOWNLOADMODEWARNING = 4,
            EditingConfigurationLoadInvalid = 5,
            FIRMWARE_DOWNLOAD_BLUETOOTH_NOT_READY_ERROR = 6,
            FIRMWARE_DOWNLOAD_NO_PAIRED_SCANNER_ERROR = 7,
            FIRMWARE_DOWNLOAD_NOT_SUPPORTED_ERROR = 8,
            FIRMWARE_DOWNLOAD_SCANNERS_ATTACHED_WARNING = 9,
            FIRMWARE_SINGLE_SELECT_MULTIPLE_ERROR = 10,
            HOST_DETACHED_TERMINAL = 11,
            MIXED_TYPE_ERROR = 12,
            NO_PLUGINS = 13,
            NoPluginAvailable = NO_PLUGINS,
            ProgramCardPluginNotFound = 14,
            ScannerStatus = 15,
            TroubleShootingTipsDialog = 16,
            WhatIsThisDialog = 17
        }

        /// <summary>
        /// Indicator state of a scanner (LEDs and beeper).
        /// </summary>
        public enum RSMScannerStates
        {
            NORMAL = 0,
            Ready = 1,
            Standby = 2,
            ProgramComplete = 3,
            key_scc_invalid = 4,
            ErrorState = key_scc_invalid,
            Failed = 5,
            FLASH = 6,
            FLASH_STOP = 7,
            FLASH_BEEP = 8,
            ERROR_FLASH_BEEP = 9,
            ERROR_FLASH_STOP = 10
        }

        /// <summary>
        /// How a scanner is attached. Unknown marks an auxiliary port, not a scanner.
        /// </summary>
        public enum ScannerCommunicationMode
        {
            USB = 0,
            Bluetooth = 2,
            Unknown = 3
        }

        /// <summary>
        /// The context the scanner list is shown in.
        /// </summary>
        public enum ScannerContext
        {
            FindMultipleScannersEx = 0
        }

        /// <summary>
        /// State of a configuration loaded from a file.
        /// </summary>
        public enum ScannerObjectStates
        {
            Valid = 0,
            ConfigurationFileNotFound = 1,
            InvalidConfiguration = 2
        }

        /// <summary>
        /// Installation state of a scanner plug-in.
        /// </summary>
        public enum ScannerPluginStatuses
        {
            NotInstalled = 0,
            Installed = 1
        }

        /// <summary>
        /// Kind of reset to defaults.
        /// </summary>
        public enum SetDefaultsTypes
        {
            Initialize = 0
        }
    }
}
