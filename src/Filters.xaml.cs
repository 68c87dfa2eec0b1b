using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Filter panel of the online list, and of the offline list after SwitchToOfflineMode.
    /// Text fields match case-insensitively (a trailing * matches the start); the tab reads the
    /// fields and the properties below when the panel raises ApplyFilter.
    /// </summary>
    public partial class Filters : UserControl
    {
        public delegate void ApplyFilterDelegate();
        public event ApplyFilterDelegate ApplyFilter;

        public delegate void ClearFilterDelegate();
        public event ClearFilterDelegate ClearFilter;

        public delegate void CloseFilterDelegate();
        public event CloseFilterDelegate CloseFilter;

        public Filters()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "ALL", "SUCCESS" or "ERROR".
        /// </summary>
        public string Status
        {
            get { return ((ComboBoxItem)cmbStatus.SelectedItem).Tag.ToString(); }
        }

        /// <summary>
        /// Largest age in minutes of a row's time stamp; 0 means no time filter.
        /// </summary>
        public double TimeSpanMinutes
        {
            get { return double.Parse(((ComboBoxItem)cmbTimeSpan.SelectedItem).Tag.ToString(), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// True when each date field is empty or holds a date, and From is not after To.
        /// </summary>
        public bool IsDateRangeValid
        {
            get
            {
                DateTime date;
                if (txtFrom.Text.Trim() != "" && !DateTime.TryParse(txtFrom.Text, out date))
                {
                    return false;
                }
                if (txtTo.Text.Trim() != "" && !DateTime.TryParse(txtTo.Text, out date))
                {
                    return false;
                }
                return DateFrom <= DateTo;
            }
        }

        /// <summary>
        /// Inclusive lower bound; DateTime.MinValue when the field is empty or not a date.
        /// </summary>
        public DateTime DateFrom
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(txtFrom.Text, out date) ? date : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Inclusive upper bound; DateTime.MaxValue when the field is empty or not a date.
        /// </summary>
        public DateTime DateTo
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(txtTo.Text, out date) ? date : DateTime.MaxValue;
            }
        }

        /// <summary>
        /// True when any criterion is set.
        /// </summary>
        public bool IsFiltersOn
        {
            get
            {
                return txtFamily.Text.Trim() != "" || txtModel.Text.Trim() != "" ||
                       txtSerialNumber.Text.Trim() != "" || txtFirmware.Text.Trim() != "" ||
                       txtConfigName.Text.Trim() != "" || txtFrom.Text.Trim() != "" ||
                       txtTo.Text.Trim() != "" || Status != "ALL" || TimeSpanMinutes != 0;
            }
        }

        /// <summary>
        /// Makes this the offline list's panel: offline rows have no action status, so the
        /// status choice is hidden (it stays at "ALL"), and the time span counts from the
        /// disconnect time.
        /// </summary>
        public void SwitchToOfflineMode()
        {
            tbkStatus.Visibility = Visibility.Collapsed;
            cmbStatus.Visibility = Visibility.Collapsed;
            cmbStatus.SelectedIndex = 0;
            tbkTimeSpan.Text = "Disconnected Within";
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (ApplyFilter != null)
            {
                ApplyFilter();
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtFamily.Text = "";
            txtModel.Text = "";
            txtSerialNumber.Text = "";
            txtFirmware.Text = "";
            txtConfigName.Text = "";
            txtFrom.Text = "";
            txtTo.Text = "";
            cmbStatus.SelectedIndex = 0;
            cmbTimeSpan.SelectedIndex = 0;
            if (ClearFilter != null)
            {
                ClearFilter();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (CloseFilter != null)
            {
                CloseFilter();
            }
        }
    }
}
