/*
 * Turns each menu click into a parameterless event that the owning tab subscribes to. The menu
 * keeps no state of its own beyond the enabled flags of two entries. Every handler checks for
 * subscribers first, so a click with nothing attached does nothing instead of throwing.
 */
using System.Windows;
using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// The tab's menu bar. Each entry raises an event that the tab handles.
    /// </summary>
    public partial class DiscoveredScannerListMenu : UserControl
    {
        /// <summary>
        /// Each entry has its own delegate type, all taking no arguments and returning nothing, so
        /// a subscriber learns only which entry was clicked.
        /// </summary>
        public delegate void LoadConfigurationDelegate();
        public event LoadConfigurationDelegate LoadConfiguration;

        public delegate void UpdateFirmwareDelegate();
        public event UpdateFirmwareDelegate UpdateFirmware;

        public delegate void PrintActivityReportDelegate();
        public event PrintActivityReportDelegate PrintActivityReport;

        public delegate void PrintInventoryReportDelegate();
        public event PrintInventoryReportDelegate PrintInventoryReport;

        public delegate void PrintInventoryReportOnlineDelegate();
        public event PrintInventoryReportOnlineDelegate PrintInventoryReportOnline;

        public delegate void PrintInventoryReportOfflineDelegate();
        public event PrintInventoryReportOfflineDelegate PrintInventoryReportOffline;

        public delegate void RefreshDelegate();
        public event RefreshDelegate Refresh;

        public delegate void FlashAllDelegate();
        public event FlashAllDelegate FlashAll;

        public delegate void StopFlashDelegate();
        public event StopFlashDelegate StopFlash;

        public DiscoveredScannerListMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enables or disables the configuration entry.
        /// </summary>
        public void ToggleConfigurationMenu(bool isEnabled)
        {
            mniLoadConfiguration.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Enables or disables the firmware entry.
        /// </summary>
        public void ToggleFirmwareMenu(bool isEnabled)
        {
            mniUpdateFirmware.IsEnabled = isEnabled;
        }

        private void mniLoadConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Raising an event that has no subscribers throws a NullReferenceException, hence the
            // null test; every handler below repeats it.
            if (LoadConfiguration != null)
            {
                LoadConfiguration();
            }
        }

        private void mniUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (UpdateFirmware != null)
            {
                UpdateFirmware();
            }
        }

        private void mniActivityReport_Click(object sender, RoutedEventArgs e)
        {
            if (PrintActivityReport != null)
            {
                PrintActivityReport();
            }
        }

        /// <summary>
        /// The All entry raises PrintInventoryReport, the one event without Online or Offline in
        /// its name.
        /// </summary>
        private void mniInventoryReportAll_Click(object sender, RoutedEventArgs e)
        {
            if (PrintInventoryReport != null)
            {
                PrintInventoryReport();
            }
        }

        private void mniInventoryReportOnline_Click(object sender, RoutedEventArgs e)
        {
            if (PrintInventoryReportOnline != null)
            {
                PrintInventoryReportOnline();
            }
        }

        private void mniInventoryReportOffline_Click(object sender, RoutedEventArgs e)
        {
            if (PrintInventoryReportOffline != null)
            {
                PrintInventoryReportOffline();
            }
        }

        private void mniRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (Refresh != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// FlashAll and StopFlash are separate events. Nothing here tracks whether flashing is on,
        /// so each click raises its event regardless.
        /// </summary>
        private void mniFlashAll_Click(object sender, RoutedEventArgs e)
        {
            if (FlashAll != null)
            {
                FlashAll();
            }
        }

        private void mniStopFlash_Click(object sender, RoutedEventArgs e)
        {
            if (StopFlash != null)
            {
                StopFlash();
            }
        }
    }
}
