using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NGScannerCommunication
{
    public delegate void GetScannersProgressChangedEventHandler(object sender, GetScannersProgressChangedEventArgs e);
    public delegate void ConfigureScannersProgressChangedEventHandler(object sender, ConfigureScannersProgressChangedEventArgs e);
    public delegate void UpdateFirmwareProgressChangedEventHandler(object sender, UpdateFirmwareProgressChangedEventArgs e);
    public delegate void RSMAsyncCompletedEventHandler(object sender, RSMAsyncCompletedEventArgs e);
    public delegate void RSMScannerDiscoveryEventHandler(object sender, RSMScannerDiscoveryArgs e);

    /// <summary>
    /// Progress of a discovery: Scanners is the full current list of local scanners.
    /// </summary>
    public class GetScannersProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public GetScannersProgressChangedEventArgs(List<RSMScanner> scanners, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            Scanners = scanners;
        }

        public List<RSMScanner> Scanners { get; set; }
    }

    /// <summary>
    /// Progress of a configuration upload to one scanner.
    /// </summary>
    public class ConfigureScannersProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public ConfigureScannersProgressChangedEventArgs(RSMScanner scanner, RSMStatus status, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            Scanner = scanner;
            Status = status;
        }

        public RSMScanner Scanner { get; set; }

        public RSMStatus Status { get; set; }
    }

    /// <summary>
    /// Progress of a firmware update of one scanner.
    /// </summary>
    public class UpdateFirmwareProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public UpdateFirmwareProgressChangedEventArgs(RSMScanner scanner, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            Scanner = scanner;
        }

        public RSMScanner Scanner { get; set; }
    }

    /// <summary>
    /// Completion of an asynchronous operation. UserState is the very object the operation was
    /// started with.
    /// </summary>
    public class RSMAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        public RSMAsyncCompletedEventArgs(RSMStatus status, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Status = status;
        }

        public RSMStatus Status { get; set; }
    }

    /// <summary>
    /// Scanners that were connected (ScannersFound) or disconnected (ScannersLost).
    /// </summary>
    public class RSMScannerDiscoveryArgs : EventArgs
    {
        public RSMScannerDiscoveryArgs(RSMScanner[] scanners)
        {
            Scanners = scanners;
        }

        public RSMScanner[] Scanners { get; set; }
    }
}
