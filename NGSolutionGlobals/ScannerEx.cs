using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using NGScannerCommunication;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A row of the scanner lists: one scanner (Scanner) with the state of the action running on
    /// it. It is also a Scanner (the configuration model), whose ConfigOptionsDictionary holds the
    /// options of this scanner. Properties raise PropertyChanged so the tree shows every change.
    /// </summary>
    public class ScannerEx : Scanner, INotifyPropertyChanged
    {
        // Delay before a configure or firmware request is sent, so the new status shows first.
        private const int AsyncStartDelay = 500;
        // How long a reset to defaults may take before ScannerDelayTimeout is raised.
        private const int SetToDefaultDelay = 60000;
        // How long a rebooting scanner may stay lost before ScannerRebootTimeout is raised.
        private const int RebootWait = 120000;
        // How long the busy highlight of a row stays before it fades.
        private const int FadeDelay = 3000;

        private static int _LastDelayCode = 0;

        private readonly OneShotTimer _ConfigureTimer = new OneShotTimer();
        private readonly OneShotTimer _FirmwareTimer = new OneShotTimer();
        private readonly OneShotTimer _DelayTimer = new OneShotTimer();
        private readonly OneShotTimer _RebootTimer = new OneShotTimer();
        private readonly OneShotTimer _FadeTimer = new OneShotTimer();
        private readonly FindMultipleScannerData _Binder;

        private RSMScanner _Scanner;
        private string _ActionMessage = "Available";
        private int _ActionCompletePercentage = 0;
        private bool _IsRebooting = false;
        private string _RSMErrorMessage = null;
        private bool _SetToDefaultCompletionDelay = false;
        private Visibility _ShowActionCancel = Visibility.Collapsed;
        private Visibility _ShowActionError = Visibility.Collapsed;
        private Visibility _ShowActionProgress = Visibility.Collapsed;
        private Visibility _ShowBusyIndicator = Visibility.Collapsed;
        private DateTime _TimeStamp;
        private object _UserState = null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Creates the row of a scanner: "Available", no activity yet (CurrentActivity ""),
        /// time stamp now.
        /// </summary>
        public ScannerEx(RSMScanner scanner, FindMultipleScannerData binder)
        {
            _Scanner = scanner;
            _Binder = binder;
            ConfigurationName = scanner.ConfigName;
            ConfigOptionsDictionary = scanner.ConfigOptions;
            _TimeStamp = DateTime.Now;
        }

        #region Scanner data

        /// <summary>The scanner of this row; replaced when the scanner is reported again.</summary>
        public RSMScanner Scanner
        {
            get { return _Scanner; }
            internal set
            {
                _Scanner = value;
                OnPropertyChanged();
            }
        }

        public string Model
        {
            get { return _Scanner.Model; }
        }

        public string SerialNumber
        {
            get { return _Scanner.SerialNumber; }
        }

        public string Firmware
        {
            get { return _Scanner.Firmware; }
        }

        /// <summary>The scanner's family: the name of its plug-in, or its model when it has none.</summary>
        public string Family
        {
            get { return _Scanner.PlugIn.Name != "" ? _Scanner.PlugIn.Name : _Scanner.Model; }
        }

        /// <summary>Id of the host scanner; 0 or less for a root scanner.</summary>
        public int ParentScannerID
        {
            get { return _Scanner.ParentScannerID; }
        }

        /// <summary>Row copy of the configuration name, kept in step with Scanner.ConfigName.</summary>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Local time the row was discovered; for a row of the offline list, the time the scanner
        /// was disconnected.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { SetField(ref _TimeStamp, value); }
        }

        #endregion

        #region Row state

        /// <summary>Status text of the row; never null.</summary>
        public string ActionMessage
        {
            get { return _ActionMessage; }
            set
            {
                if (SetField(ref _ActionMessage, value ?? ""))
                {
                    // The progress bar belongs to a running operation.
                    if (!IsBusy)
                    {
                        ShowActionProgress = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>Progress of the running action, 0 to 100.</summary>
        public int ActionCompletePercentage
        {
            get { return _ActionCompletePercentage; }
            set { SetField(ref _ActionCompletePercentage, value); }
        }

        /// <summary>
        /// True while an operation runs on the row: a firmware update, an upload, a cancel, a
        /// reset to defaults or a reboot.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                string message = _ActionMessage.Trim();
                return _IsRebooting ||
                    message == "Updating firmware:" ||
                    message == "Uploading config:" ||
                    message == "Cancelling:" ||
                    message == "Resetting to default..." ||
                    message.StartsWith("Reboot");
            }
        }

        /// <summary>State of the row's activity ("" for a row just added).</summary>
        public string CurrentActivity { get; set; } = "";

        /// <summary>The activity requested next.</summary>
        public string NewActivity { get; set; } = "";

        /// <summary>Load FirmwareConfigurationUri once the scanner is back after its reboot.</summary>
        public bool ConfigureAfterUpdate { get; set; }

        /// <summary>Configuration file to load after a firmware update; "" for none.</summary>
        public string FirmwareConfigurationUri { get; set; } = "";

        /// <summary>Code of the running delay timer, passed back by ScannerDelayTimeout.</summary>
        public int DelayTimerHashCode { get; set; }

        /// <summary>Held "Temporarily Unavailable" by its host's reset to defaults.</summary>
        public bool IsChildSettoDefault { get; set; }

        /// <summary>Connected while hot-swap mode was on; hot-swap actions act on these rows.</summary>
        public bool IsHotSwapped { get; set; }

        /// <summary>
        /// The scanner reboots after a firmware update. While true the row shows "Rebooting...".
        /// </summary>
        public bool IsRebooting
        {
            get { return _IsRebooting; }
            set
            {
                if (!SetField(ref _IsRebooting, value))
                {
                    return;
                }
                if (value)
                {
                    ActionMessage = "Rebooting...";
                }
                else
                {
                    _RebootTimer.Stop();
                }
            }
        }

        public bool IsSelected { get; set; }

        public bool IsTemporarilyUnavailable { get; set; }

        /// <summary>Visible when the row passes the filter, Collapsed otherwise.</summary>
        public Visibility RowVisibility { get; set; } = Visibility.Visible;

        /// <summary>Error detail of the row; null for none.</summary>
        public string RSMErrorMessage
        {
            get { return _RSMErrorMessage; }
            set { SetField(ref _RSMErrorMessage, value); }
        }

        /// <summary>
        /// True starts the delay of a reset to defaults (with a new DelayTimerHashCode); when it
        /// ends, the binder raises ScannerDelayTimeout and this goes back to false. False stops it.
        /// </summary>
        public bool SetToDefaultCompletionDelay
        {
            get { return _SetToDefaultCompletionDelay; }
            set
            {
                if (!SetField(ref _SetToDefaultCompletionDelay, value))
                {
                    return;
                }
                if (value)
                {
                    int code = Interlocked.Increment(ref _LastDelayCode);
                    DelayTimerHashCode = code;
                    _DelayTimer.Start(SetToDefaultDelay, () => DelayTimerElapsed(code));
                }
                else
                {
                    _DelayTimer.Stop();
                }
            }
        }

        /// <summary>Token of the running operation, compared by reference with e.UserState.</summary>
        public object UserState
        {
            get { return _UserState; }
            set
            {
                // Always stored: callers compare the very object they set.
                _UserState = value;
                // A new operation on the row ends the wait of an earlier reset to defaults, so
                // that wait's timeout does not act on the new operation.
                SetToDefaultCompletionDelay = false;
            }
        }

        #endregion

        #region Visual state

        public Visibility ShowActionCancel
        {
            get { return _ShowActionCancel; }
            set { SetField(ref _ShowActionCancel, value); }
        }

        public Visibility ShowActionCompleteIndicator { get; set; } = Visibility.Collapsed;

        public Visibility ShowActionError
        {
            get { return _ShowActionError; }
            set { SetField(ref _ShowActionError, value); }
        }

        public Visibility ShowActionInfoPanel { get; set; } = Visibility.Collapsed;

        public Visibility ShowActionProgress
        {
            get { return _ShowActionProgress; }
            set { SetField(ref _ShowActionProgress, value); }
        }

        /// <summary>Visibility of the row's busy indicator (see ShowBusyHighlighter).</summary>
        public Visibility ShowBusyIndicator
        {
            get { return _ShowBusyIndicator; }
            private set { SetField(ref _ShowBusyIndicator, value); }
        }

        /// <summary>
        /// Flags a busy row on which a new action was asked: shows its busy indicator, which
        /// fades after a few seconds.
        /// </summary>
        public void ShowBusyHighlighter()
        {
            ShowBusyIndicator = Visibility.Visible;
            _FadeTimer.Start(FadeDelay, StopBusyIndicator);
        }

        public void StopBusyIndicator()
        {
            ShowBusyIndicator = Visibility.Collapsed;
        }

        /// <summary>Stops the fade; the indicator stays as it is.</summary>
        public void StopFader()
        {
            _FadeTimer.Stop();
        }

        #endregion

        #region Timers

        /// <summary>The scanner was lost but the row is kept until it comes back (or times out).</summary>
        internal bool IsLost { get; set; }

        /// <summary>Shortly after, the binder raises ScannerConfigureAsyncTimeout with this row.</summary>
        public void StartConfigureAsyncTimer()
        {
            _ConfigureTimer.Start(AsyncStartDelay, () => _Binder.RaiseConfigureAsyncTimeout(this));
        }

        /// <summary>Shortly after, the binder raises ScannerFirmwareUpdateAsyncTimeout with this row.</summary>
        public void StartFirmwareUpdateAsyncTimer()
        {
            _FirmwareTimer.Start(AsyncStartDelay, () => _Binder.RaiseFirmwareUpdateAsyncTimeout(this));
        }

        /// <summary>Starts the wait for a rebooting scanner that was lost, unless it runs already.</summary>
        internal void StartRebootTimer()
        {
            if (!_RebootTimer.IsRunning)
            {
                _RebootTimer.Start(RebootWait, RebootTimerElapsed);
            }
        }

        internal void StopTimers()
        {
            _ConfigureTimer.Stop();
            _FirmwareTimer.Stop();
            _DelayTimer.Stop();
            _RebootTimer.Stop();
            _FadeTimer.Stop();
        }

        private void DelayTimerElapsed(int code)
        {
            // The delay is over; the flag drops without restarting anything.
            if (SetField(ref _SetToDefaultCompletionDelay, false, "SetToDefaultCompletionDelay"))
            {
                _Binder.RaiseDelayTimeout(this, code);
            }
        }

        private void RebootTimerElapsed()
        {
            // The scanner did not come back in time.
            IsRebooting = false;
            ActionMessage = "Disconnected";
            _Binder.RaiseRebootTimeout(this);
        }

        /// <summary>
        /// A timer that fires once, on a worker thread, unless it is stopped or started again
        /// before.
        /// </summary>
        private sealed class OneShotTimer
        {
            private readonly object _Lock = new object();
            private Timer _Timer;

            public bool IsRunning
            {
                get
                {
                    lock (_Lock)
                    {
                        return _Timer != null;
                    }
                }
            }

            public void Start(int dueTime, Action elapsed)
            {
                lock (_Lock)
                {
                    StopTimer();
                    Timer timer = null;
                    timer = new Timer(state =>
                    {
                        lock (_Lock)
                        {
                            // Stopped or started again meanwhile.
                            if (_Timer != timer)
                            {
                                return;
                            }
                            StopTimer();
                        }
                        // Runs outside the lock.
                        elapsed();
                    });
                    _Timer = timer;
                    timer.Change(dueTime, Timeout.Infinite);
                }
            }

            public void Stop()
            {
                lock (_Lock)
                {
                    StopTimer();
                }
            }

            private void StopTimer()
            {
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
        }

        #endregion

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
