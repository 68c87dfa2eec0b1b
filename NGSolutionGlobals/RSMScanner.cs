using System;
using System.Collections.Generic;
using NGSolutionGlobals;

namespace NGScannerCommunication
{
    /// <summary>
    /// A scanner as the communication layer reports it. Serial number and model identify it.
    /// </summary>
    public class RSMScanner
    {
        /// <summary>
        /// Creates a scanner with the given identity. The third argument is the scale attached to
        /// the scanner (an RSMScale) or null.
        /// </summary>
        public RSMScanner(string serialNumber, string model, object scale)
        {
            SerialNumber = serialNumber ?? "";
            Model = model ?? "";
            Scale = scale as RSMScale;
            if (Scale != null)
            {
                Scale.ParentScanner = this;
            }
        }

        public string SerialNumber { get; set; }

        public string Model { get; set; }

        public string Firmware { get; set; } = "";

        /// <summary>Firmware of the paired (cradle) side; "" when there is none.</summary>
        public string SecondaryFirmware { get; set; } = "";

        /// <summary>Id of the scanner; an attached scanner's ParentScannerID equals its host's Id.</summary>
        public int Id { get; set; }

        /// <summary>Id of the host this scanner is attached to; 0 or less for a root scanner.</summary>
        public int ParentScannerID { get; set; }

        public GlobalEnumerations.ScannerCommunicationMode ScannerType { get; set; }

        public eBluetoothState BluetoothState { get; set; }

        public bool IsRSM2 { get; set; }

        /// <summary>Name of the configuration loaded in the scanner.</summary>
        public string ConfigName { get; set; } = "";

        public DateTime DateOfManufactureEx { get; set; }

        /// <summary>The configuration options the scanner reports, keyed by option id.</summary>
        public Dictionary<string, ConfigOption> ConfigOptions { get; set; } = new Dictionary<string, ConfigOption>();

        /// <summary>Scale attached to the scanner, or null.</summary>
        public RSMScale Scale { get; set; }

        /// <summary>
        /// The installed plug-in for this scanner. Callers read IsAvailable without a null check,
        /// so it starts as an empty, unavailable plug-in.
        /// </summary>
        public ScannerPlugIn PlugIn { get; set; } = new ScannerPlugIn();

        /// <summary>The latest plug-in for this scanner; starts as an empty, unavailable plug-in.</summary>
        public ScannerPlugIn LatestPlugIn { get; set; } = new ScannerPlugIn();

        // Report columns.
        public string Activity { get; set; } = "";

        public string Status { get; set; } = "";

        public string TimeStamp { get; set; } = "";

        public DateTime DateTimeStamp { get; set; }

        /// <summary>
        /// Returns an independent copy (with its own copy of the scale), so that changes to the
        /// copy do not reach this scanner.
        /// </summary>
        public RSMScanner Clone()
        {
            RSMScanner copy = (RSMScanner)MemberwiseClone();
            copy.ConfigOptions = new Dictionary<string, ConfigOption>(ConfigOptions);
            if (Scale != null)
            {
                copy.Scale = Scale.Clone();
                copy.Scale.ParentScanner = copy;
            }
            return copy;
        }
    }

    /// <summary>
    /// A scale attached to a scanner.
    /// </summary>
    public class RSMScale
    {
        /// <summary>Name of the configuration of the scanner the scale is attached to.</summary>
        public string ConfigurationName { get; set; } = "";

        /// <summary>The scanner the scale is attached to, or null.</summary>
        public RSMScanner ParentScanner { get; set; }

        // What the online tree's columns show for a scale row (they read Item.Scanner.Model, ...).
        public RSMScale Scanner { get { return this; } }

        public string Model { get { return "Scale"; } }

        public string SerialNumber { get { return ParentScanner != null ? ParentScanner.SerialNumber : ""; } }

        public string Firmware { get { return ""; } }

        internal RSMScale Clone()
        {
            return (RSMScale)MemberwiseClone();
        }
    }
}
