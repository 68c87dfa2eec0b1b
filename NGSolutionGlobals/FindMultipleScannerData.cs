using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using NGScannerCommunication;

namespace NGSolutionGlobals
{
    /// <summary>
    /// The data of the scanner list tab: the rows of the online and offline scanners, the scales
    /// of the online ones and the trees built from them. Collection changes always run on the
    /// dispatcher's thread. The timeout events are raised on a worker thread, with no lock held.
    /// </summary>
    public class FindMultipleScannerData : INotifyPropertyChanged
    {
        public delegate void ScannerRebootTimeoutDelegate(string serialNumber, string model);
        public delegate void ScannerDelayTimeoutDelegate(string serialNumber, string model, int hash);
        public delegate void ScannerConfigureAsyncTimeoutDelegate(ScannerEx scanner);
        public delegate void ScannerFirmwareUpdateAsyncTimeoutDelegate(ScannerEx scanner);

        /// <summary>A rebooting scanner was lost and did not come back in time.</summary>
        public event ScannerRebootTimeoutDelegate ScannerRebootTimeout;

        /// <summary>The delay of a row's reset to defaults ended; hash is its DelayTimerHashCode.</summary>
        public event ScannerDelayTimeoutDelegate ScannerDelayTimeout;

        /// <summary>The timer of StartConfigureAsyncTimer fired: the upload is to be sent.</summary>
        public event ScannerConfigureAsyncTimeoutDelegate ScannerConfigureAsyncTimeout;

        /// <summary>The timer of StartFirmwareUpdateAsyncTimer fired: the update is to be sent.</summary>
        public event ScannerFirmwareUpdateAsyncTimeoutDelegate ScannerFirmwareUpdateAsyncTimeout;

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Dispatcher _Dispatcher;

        private string _FilteredCountMessage = "";
        private bool _ActionEnabled = true;
        private bool _HotSwap = false;

        /// <summary>
        /// The dispatcher is the one of the tree the lists are shown in; changes to the
        /// collections are made on its thread.
        /// </summary>
        public FindMultipleScannerData(Dispatcher dispatcher)
        {
            _Dispatcher = dispatcher;
        }

        #region Properties

        public ObservableCollection<ScannerEx> OnlineScannerList { get; } = new ObservableCollection<ScannerEx>();

        /// <summary>Rows of the disconnected scanners; TimeStamp is the disconnect time.</summary>
        public ObservableCollection<ScannerEx> OfflineScannerList { get; } = new ObservableCollection<ScannerEx>();

        /// <summary>Scales attached to the online scanners.</summary>
        public ObservableCollection<RSMScale> OnlineScaleList { get; } = new ObservableCollection<RSMScale>();

        public ObservableCollection<CascadedModel> OnlineCascadedScannerList { get; set; } = new ObservableCollection<CascadedModel>();

        public ObservableCollection<OfflineCascadedModel> OfflineCascadedScannerList { get; set; } = new ObservableCollection<OfflineCascadedModel>();

        /// <summary>Text such as "[5 filtered scanner(s) shown]", or "".</summary>
        public string FilteredCountMessage
        {
            get { return _FilteredCountMessage; }
            set { SetField(ref _FilteredCountMessage, value ?? ""); }
        }

        /// <summary>Whether the action buttons are enabled.</summary>
        public bool ActionEnabled
        {
            get { return _ActionEnabled; }
            set { SetField(ref _ActionEnabled, value); }
        }

        /// <summary>Hot-swap mode: scanners connected while it is on get IsHotSwapped.</summary>
        public bool HotSwap
        {
            get { return _HotSwap; }
            set { SetField(ref _HotSwap, value); }
        }

        public GlobalEnumerations.ScannerContext Context { get; set; } = GlobalEnumerations.ScannerContext.FindMultipleScannersEx;

        #endregion

        #region Scanners

        /// <summary>
        /// Adds a row for a discovered scanner (CurrentActivity "", its scale in OnlineScaleList;
        /// IsHotSwapped in hot-swap mode). A scanner that already has a row is updated in place;
        /// a rebooted scanner found again ends its reboot.
        /// </summary>
        public void AddScanner(RSMScanner scanner)
        {
            OnDispatcher(() =>
            {
                ScannerEx row = FindRow(OnlineScannerList, scanner.SerialNumber, scanner.Model);
                if (row == null)
                {
                    row = new ScannerEx(scanner, this);
                    row.IsHotSwapped = HotSwap;
                    // Back online: it leaves the offline list.
                    ScannerEx offline;
                    while ((offline = FindRow(OfflineScannerList, scanner.SerialNumber, scanner.Model)) != null)
                    {
                        OfflineScannerList.Remove(offline);
                    }
                    OnlineScannerList.Add(row);
                    SetScale(row);
                }
                else
                {
                    UpdateRow(row, scanner);
                }
            });
        }

        /// <summary>
        /// Updates the row of the scanner in place (a rebooted scanner found again ends its
        /// reboot); nothing happens when it has none.
        /// </summary>
        public void RefreshScanner(RSMScanner scanner)
        {
            OnDispatcher(() =>
            {
                ScannerEx row = FindRow(OnlineScannerList, scanner.SerialNumber, scanner.Model);
                if (row != null)
                {
                    UpdateRow(row, scanner);
                }
            });
        }

        /// <summary>
        /// The scanner (found by serial number and model) is disconnected: its row leaves the
        /// online list and goes to the offline list, and its scale leaves OnlineScaleList. A row
        /// that waits for its scanner to come back (rebooting, resetting to defaults, or held by
        /// its host's reset) stays until it does or its wait ends. No match does nothing.
        /// </summary>
        public void RemoveScanner(RSMScanner scanner)
        {
            OnDispatcher(() =>
            {
                ScannerEx row = FindRow(OnlineScannerList, scanner.SerialNumber, scanner.Model);
                if (row != null)
                {
                    TakeOffline(row);
                }
                RemoveLostRows();
            });
        }

        /// <summary>Every online row goes to the offline list.</summary>
        public void RemoveAll()
        {
            OnDispatcher(() =>
            {
                foreach (ScannerEx row in new List<ScannerEx>(OnlineScannerList))
                {
                    TakeOffline(row);
                }
            });
        }

        public void ClearOfflineList()
        {
            OnDispatcher(() => OfflineScannerList.Clear());
        }

        private static ScannerEx FindRow(ObservableCollection<ScannerEx> rows, string serialNumber, string model)
        {
            foreach (ScannerEx row in rows)
            {
                if (row.SerialNumber.Trim() == (serialNumber ?? "").Trim() && row.Model.Trim() == (model ?? "").Trim())
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>The scanner of a known row was reported: the row takes its data.</summary>
        private void UpdateRow(ScannerEx row, RSMScanner scanner)
        {
            if (!ReferenceEquals(row.Scanner, scanner))
            {
                row.Scanner = scanner;
            }
            row.ConfigurationName = scanner.ConfigName;
            row.ConfigOptionsDictionary = scanner.ConfigOptions;
            SetScale(row);
            bool foundAgain = row.IsLost;
            row.IsLost = false;
            if (foundAgain && row.IsRebooting)
            {
                RebootedScannerFound(row);
            }
        }

        /// <summary>OnlineScaleList holds the scale of the row's scanner, if it has one.</summary>
        private void SetScale(ScannerEx row)
        {
            RSMScale scale = row.Scanner.Scale;
            RemoveScales(row, scale);
            if (scale != null && !OnlineScaleList.Contains(scale))
            {
                if (scale.ConfigurationName == "")
                {
                    scale.ConfigurationName = row.ConfigurationName;
                }
                OnlineScaleList.Add(scale);
            }
        }

        /// <summary>
        /// A scanner rebooted after a firmware update is back: the reboot ends. Without a
        /// configuration to load after the firmware the update is complete.
        /// </summary>
        private static void RebootedScannerFound(ScannerEx row)
        {
            row.IsRebooting = false;
            if (row.FirmwareConfigurationUri.Trim() == "")
            {
                row.ActionMessage = "Update complete";
                row.ShowActionCompleteIndicator = Visibility.Visible;
                row.ShowActionProgress = Visibility.Hidden;
                row.ConfigureAfterUpdate = false;
            }
        }

        /// <summary>
        /// The scanner of the row is gone: a row that waits for its scanner to come back (reboot,
        /// reset to defaults) stays, marked lost; any other row goes to the offline list.
        /// </summary>
        private void TakeOffline(ScannerEx row)
        {
            if (IsWaitingForReturn(row))
            {
                row.IsLost = true;
                if (row.IsRebooting)
                {
                    row.StartRebootTimer();
                }
            }
            else
            {
                MoveOffline(row);
            }
        }

        private static bool IsWaitingForReturn(ScannerEx row)
        {
            return row.IsRebooting || (row.SetToDefaultCompletionDelay && row.ActionMessage.Contains("Resetting")) || row.IsChildSettoDefault;
        }

        /// <summary>Removes from OnlineScaleList the scales of the row's scanner, except keep.</summary>
        private void RemoveScales(ScannerEx row, RSMScale keep)
        {
            for (int i = OnlineScaleList.Count - 1; i >= 0; i--)
            {
                if (OnlineScaleList[i] != keep && CascadedModel.IsScaleOf(OnlineScaleList[i], row))
                {
                    OnlineScaleList.RemoveAt(i);
                }
            }
        }

        private void MoveOffline(ScannerEx row)
        {
            row.StopTimers();
            row.IsLost = false;
            OnlineScannerList.Remove(row);
            RemoveScales(row, null);
            row.TimeStamp = DateTime.Now;
            // The online filter does not apply to the offline list.
            row.RowVisibility = Visibility.Visible;
            ScannerEx older = FindRow(OfflineScannerList, row.SerialNumber, row.Model);
            if (older != null)
            {
                OfflineScannerList.Remove(older);
            }
            OfflineScannerList.Add(row);
        }

        /// <summary>Lost rows that no longer wait for their scanner go to the offline list.</summary>
        private void RemoveLostRows()
        {
            foreach (ScannerEx row in new List<ScannerEx>(OnlineScannerList))
            {
                if (row.IsLost && !IsWaitingForReturn(row))
                {
                    MoveOffline(row);
                }
            }
        }

        #endregion

        #region Timeouts (raised by the rows' timers, on a worker thread)

        internal void RaiseConfigureAsyncTimeout(ScannerEx row)
        {
            ScannerConfigureAsyncTimeoutDelegate handler = ScannerConfigureAsyncTimeout;
            if (handler != null)
            {
                handler(row);
            }
        }

        internal void RaiseFirmwareUpdateAsyncTimeout(ScannerEx row)
        {
            ScannerFirmwareUpdateAsyncTimeoutDelegate handler = ScannerFirmwareUpdateAsyncTimeout;
            if (handler != null)
            {
                handler(row);
            }
        }

        internal void RaiseDelayTimeout(ScannerEx row, int code)
        {
            ScannerDelayTimeoutDelegate handler = ScannerDelayTimeout;
            if (handler != null)
            {
                handler(row.SerialNumber, row.Model, code);
            }
            OnDispatcher(RemoveLostRows);
        }

        internal void RaiseRebootTimeout(ScannerEx row)
        {
            ScannerRebootTimeoutDelegate handler = ScannerRebootTimeout;
            if (handler != null)
            {
                handler(row.SerialNumber, row.Model);
            }
            OnDispatcher(RemoveLostRows);
        }

        #endregion

        private void OnDispatcher(Action action)
        {
            if (_Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _Dispatcher.Invoke(action);
            }
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
