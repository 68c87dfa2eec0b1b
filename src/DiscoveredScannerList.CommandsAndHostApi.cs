/*
 * Implements the menu-bar and list commands of the discovered-scanner view. These build an
 * inventory report from filtered online and offline rows, refresh discovery on a BackgroundWorker
 * behind a modal wait dialog, send flash and beep state requests to scanners, and cancel firmware
 * or configuration work. Most commands walk the ScannerEx rows in
 * FindScannerDataBINDER.OnlineScannerList and use the trimmed ActionMessage text to decide whether
 * a row is in the middle of an operation. They then rebuild OnlineCascadedScannerList and reassign
 * it to the tree view's ItemsSource so the display matches the rows. Refresh work holds
 * dataObj_Refresh and keeps the ScannersFound/ScannersLost handlers detached while it runs.
 */
using System;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NGSolutionGlobals;
using NGApplicationManager;
using System.ComponentModel;
using System.Timers;
using NGScannerCommunication;
using NGDialogs;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;
using NGHelp;
using NGCustomControls;
using System.Windows.Markup;
using System.Xaml;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for DiscoveredScannerList.xaml
    /// </summary>
    public partial class DiscoveredScannerList : System.Windows.Controls.UserControl
    {
        #region Events

        private delegate void OnUpdateUIAfterSettoDefault();
        /// <summary>
        /// Signature used by AbortAll to marshal refreshScannerList onto the dispatcher thread.
        /// </summary>
        private delegate void OnRefreshRequest();

        private delegate void OnNoScannersFound();

        private delegate void OnApplyfilters();

        private delegate void OnCreateBinderDelegate();

        /// <summary>
        /// Builds the report from both binder lists: each row's scanner is cloned, and the clone,
        /// not the row's own Scanner, receives the formatted timestamp and a Connected or
        /// Disconnected status. Only rows accepted by IsFiltered against ucFilter are added, and
        /// both lists are tested against that same filter control.
        /// </summary>
        private void ucMenuBar_PrintInventoryReport()
        {
            // Cleared first so that printing twice does not carry rows from the previous report
            // into the next one.
            _InventoryData.ReportScanItem.Clear();

            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                RSMScanner scanner = FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone();
                // The format gives a two-digit day, abbreviated month name and four-digit year
                // separated by slashes, then 24-hour hours and minutes. The month name follows the
                // current culture.
                scanner.TimeStamp = FindScannerDataBINDER.OnlineScannerList[i].TimeStamp.ToString("dd/MMM/yyyy HH:mm");
                scanner.Status = "Connected";
                if (IsFiltered(FindScannerDataBINDER.OnlineScannerList[i], ucFilter, false))
                {
                    _InventoryData.ReportScanItem.Add(scanner);
                }
            }

            for (int i = 0; i < FindScannerDataBINDER.OfflineScannerList.Count; i++)
            {
                RSMScanner scanner = FindScannerDataBINDER.OfflineScannerList[i].Scanner.Clone();
                scanner.TimeStamp = FindScannerDataBINDER.OfflineScannerList[i].TimeStamp.ToString("dd/MMM/yyyy HH:mm");
                scanner.Status = "Disconnected";
                if (IsFiltered(FindScannerDataBINDER.OfflineScannerList[i], ucFilter, false))
                {
                    _InventoryData.ReportScanItem.Add(scanner);
                }
            }

            // Counts only rows that passed the filter: with 3 online and 2 offline rows of which 4
            // pass, ScannerTotal is 4, not 5.
            _InventoryData.ScannerTotal = _InventoryData.ReportScanItem.Count;
            _InventoryData.Filter = GetFilterString();
            ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
            // The session end time is stamped just before the report dialog opens, so it reflects
            // the moment of printing.
            _ActivityData.SessionEndDate = DateTime.Now;
            popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            // The dialog receives the shared _InventoryData object just filled above. ShowDialog
            // then blocks this handler until the user closes it.
            popUpDialog.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.PrintInventoryCustomReport, _InventoryData);
            popUpDialog.ShowDialog();
            popUpDialog = null;
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread under dataObj_Refresh. Discovery handlers are
        /// detached first so ScannerFound/ScannerLost cannot change the lists while rows are reset
        /// and GetLocalScanner runs, and they are reattached at the end. Removing with a new
        /// delegate instance works because delegates compare equal by target and method.
        /// </summary>
        private void WaitDialogWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (dataObj_Refresh)
            {
                ApplicationManager.GetManager().RSMControl.ScannersFound -= new RSMScannerDiscoveryEventHandler(ScannerFound);
                ApplicationManager.GetManager().RSMControl.ScannersLost -= new RSMScannerDiscoveryEventHandler(ScannerLost);

                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    // A row is a candidate when it is not already "Available", or in every case
                    // when _RefreshAll is set.
                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Available" || _RefreshAll)
                    {
                        // Rows in the middle of the listed operations keep their state so their
                        // progress text is not overwritten. For example, a row showing "Uploading
                        // config:" is left alone, while a row showing an error message is reset to
                        // "Available" with its busy indicator, fader, cancel and error markers
                        // cleared.
                        if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Updating firmware:" &&
                           FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:" &&
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Cancelling:" &&
                           FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Temporarily Unavailable" &&
                           FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Resetting to default..." &&
                            !FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim().StartsWith("Reboot"))
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].StopBusyIndicator();
                            FindScannerDataBINDER.OnlineScannerList[i].StopFader();

                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Available";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Collapsed;
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Collapsed;
                            // The scanner is also asked to return to the NORMAL state, passing 500
                            // as the last argument.
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(
                                FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.NORMAL, 500);
                        }
                    }
                }
                GetLocalScanner();
                // After local discovery the view's mode is put back to Normal.
                SetScannerAction(GlobalEnumerations.FindScannerMode.Normal);
                ApplicationManager.GetManager().RSMControl.ScannersFound += new RSMScannerDiscoveryEventHandler(ScannerFound);
                ApplicationManager.GetManager().RSMControl.ScannersLost += new RSMScannerDiscoveryEventHandler(ScannerLost);
                // Cleared so that the next refresh only resets non-Available rows unless the flag
                // is set again.
                _RefreshAll = false;
            }
        }

        /// <summary>
        /// Detaches both handlers from this worker under the same lock. ucMenuBar_Refresh creates a
        /// new worker each time and attaches them again.
        /// </summary>
        private void WaitDialogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (dataObj_Refresh)
            {
                WaitDialogWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WaitDialogWorker_RunWorkerCompleted);
                WaitDialogWorker.DoWork -= new DoWorkEventHandler(WaitDialogWorker_DoWork);
            }
        }

        /// <summary>
        /// Lighter variant of the refresh work: handlers are detached around GetLocalScanner, but
        /// no rows are reset and the mode is not changed. It is paired with
        /// WaitDialogWorker_RunWorkerCompletedInternal.
        /// </summary>
        private void WaitDialogWorker_DoWorkInternal(object sender, DoWorkEventArgs e)
        {
            lock (dataObj_Refresh)
            {
                ApplicationManager.GetManager().RSMControl.ScannersFound -= new RSMScannerDiscoveryEventHandler(ScannerFound);
                ApplicationManager.GetManager().RSMControl.ScannersLost -= new RSMScannerDiscoveryEventHandler(ScannerLost);

                GetLocalScanner();
                ApplicationManager.GetManager().RSMControl.ScannersFound += new RSMScannerDiscoveryEventHandler(ScannerFound);
                ApplicationManager.GetManager().RSMControl.ScannersLost += new RSMScannerDiscoveryEventHandler(ScannerLost);
                _RefreshAll = false;
            }
        }

        /// <summary>
        /// Detaches the Internal pair of handlers, mirroring WaitDialogWorker_RunWorkerCompleted.
        /// </summary>
        private void WaitDialogWorker_RunWorkerCompletedInternal(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (dataObj_Refresh)
            {
                WaitDialogWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WaitDialogWorker_RunWorkerCompletedInternal);
                WaitDialogWorker.DoWork -= new DoWorkEventHandler(WaitDialogWorker_DoWorkInternal);
            }
        }

        /// <summary>
        /// Order matters here: the handlers are attached before RunWorkerAsync, and the worker
        /// starts before ShowDialog because ShowDialog blocks this thread until the wait dialog
        /// closes.
        /// </summary>
        private void ucMenuBar_Refresh()
        {
            ucBusyIndicator.StartAnimation();
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            WaitDialogWorker = new BackgroundWorker();
            WaitDialogWorker.DoWork += new DoWorkEventHandler(WaitDialogWorker_DoWork);
            WaitDialogWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WaitDialogWorker_RunWorkerCompleted);

            //flag the dialog is going to be shown
            IsWaitDialogActive = true;

            //configure the wait dialog
            waitDialog = new WaitAnimationDialog();
            waitDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;

            // The worker is started before the dialog is shown; if the order were swapped it would
            // not start until the dialog had already closed.
            WaitDialogWorker.RunWorkerAsync();
            //show the wait dialog
            waitDialog.ShowDialog();
        }

        /// <summary>
        /// Sends FLASH only to rows visible under the current filter and not updating firmware,
        /// uploading config, rebooting or temporarily unavailable. Rows showing "Cancelling:" or
        /// "Resetting to default..." are not in this exclusion set and do receive the request.
        /// </summary>
        private void ucMenuBar_FlashAll()
        {
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                ScannerEx scanner = FindScannerDataBINDER.OnlineScannerList[i];

                if (scanner.RowVisibility == Visibility.Visible && scanner.ActionMessage.Trim() != "Updating firmware:" &&
                    scanner.ActionMessage.Trim() != "Temporarily Unavailable" && scanner.ActionMessage.Trim() != "Uploading config:" &&
                    !scanner.ActionMessage.Trim().StartsWith("Reboot"))
                {
                    ApplicationManager.GetManager().SetRSMScannerStateAsync(scanner.Scanner, GlobalEnumerations.RSMScannerStates.FLASH, 200);
                }
            }

            // Rebuilds the cascaded scanner/scale model and reassigns it so the tree shows the
            // current row state.
            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;

        }

        /// <summary>
        /// Same row selection as ucMenuBar_FlashAll, but it sends FLASH_STOP.
        /// </summary>
        private void ucMenuBar_StopFlash()
        {
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                ScannerEx scanner = FindScannerDataBINDER.OnlineScannerList[i];

                if (scanner.RowVisibility == Visibility.Visible && scanner.ActionMessage.Trim() != "Updating firmware:" &&
                    scanner.ActionMessage.Trim() != "Temporarily Unavailable" && scanner.ActionMessage.Trim() != "Uploading config:" &&
                    !scanner.ActionMessage.Trim().StartsWith("Reboot"))
                {
                    ApplicationManager.GetManager().SetRSMScannerStateAsync(scanner.Scanner, GlobalEnumerations.RSMScannerStates.FLASH_STOP, 200);
                }
            }

            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }

        /// <summary>
        /// UpdateSelection runs first so IsSelected reflects the tree's current selection before
        /// the loop reads it. Only selected rows that are not busy get a request.
        /// </summary>
        private void ucOnlineList_FlashBeep()
        {
            UpdateSelection();
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                ScannerEx scanner = FindScannerDataBINDER.OnlineScannerList[i];
                if (scanner.IsSelected && !scanner.IsBusy)
                {
                    // The match ignores case through ToUpper: a message such as "Firmware error"
                    // contains "ERROR" and gets ERROR_FLASH_BEEP, while any other message gets
                    // FLASH_BEEP.
                    if(scanner.ActionMessage.ToUpper().Contains("ERROR"))
                    {
                        //Flashing Error Scanners.
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(
                        scanner.Scanner, GlobalEnumerations.RSMScannerStates.ERROR_FLASH_BEEP, 200);
                    }
                    else
                    {
                        //Flashing Normal Scanners.
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(
                        scanner.Scanner, GlobalEnumerations.RSMScannerStates.FLASH_BEEP, 200);
                    }
                    // A 200 ms pause follows each request and blocks the calling thread, so 5
                    // selected scanners add about one second before the tree is rebuilt.
                    System.Threading.Thread.Sleep(200);
                }
            }

            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }

        /// <summary>
        /// Unlike ucOnlineList_FlashBeep it does not call UpdateSelection, so it acts on IsSelected
        /// as last set. Each stop request is also followed by a 200 ms pause.
        /// </summary>
        private void ucOnlineList_StopFlashBeep()
        {
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                ScannerEx scanner = FindScannerDataBINDER.OnlineScannerList[i];
                if (scanner.IsSelected && !scanner.IsBusy)
                {
                    // The same case-insensitive "ERROR" test picks ERROR_FLASH_STOP over
                    // FLASH_STOP, matching the start request sent by ucOnlineList_FlashBeep.
                    if (scanner.ActionMessage.ToUpper().Contains("ERROR"))
                    {
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(
                        scanner.Scanner, GlobalEnumerations.RSMScannerStates.ERROR_FLASH_STOP, 200);
                    }
                    else
                    {
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(
                        scanner.Scanner, GlobalEnumerations.RSMScannerStates.FLASH_STOP, 200);
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }

            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }
        #endregion Events

        #region Attributes and variables

        /// <summary>
        /// Created in the signaled state, so the first wait on it passes without blocking. Being
        /// static, it is shared by every instance of the control.
        /// </summary>
        private static AutoResetEvent autoEvent = new AutoResetEvent(true);

        private class asyncFirmwareUpdateData
        {
            public List<RSMScanner> scannerList { get; set; }
            public RSMScanner rsmScanner { get; set; }
            public ScannerPlugIn plugin { get; set; }
        }

        #endregion Attributes and variables

        #region Public Methods 
        /// <summary>
        /// Sets the TabGUID Attribute of the user control.
        /// </summary>
        public System.Guid TabGUID
        {
            get
            {
                return _tabGUID;
            }
            set
            {
                _tabGUID = value;
            }
        }

        /// <summary>
        /// Sets the FileName Attribute of the user control.
        /// </summary>
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        /// <summary>
        /// Sets the IsFileSelected Attribute of the user control.
        /// </summary>
        public bool IsFileSelected
        {
            get { return _IsFileSelected; }
            set { _IsFileSelected = value; }
        }

        /// <summary>
        /// Returns true if any of the listed scanners from "OnlineScannerList" is busy.
        /// </summary>
        public bool IsBusy()
        {
            // Returns true at the first row that is updating firmware, uploading config, rebooting
            // or resetting. The "Resetting" test uses Contains on the untrimmed text, so it
            // matches anywhere in the message.
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                if ((FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Updating firmware:") ||
                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Uploading config:" ||
                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim().StartsWith("Reboot") ||
                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting")
                    )
                {
                    return true;
                }
            }

            // Only reached when no row is busy, including an empty list. In that case the cascaded
            // model is rebuilt and reassigned as a side effect; a true result returns before this.
            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;

            return false;
        }

        /// <summary>
        /// Cancels all actions on scanners in the middle of firmware update or configuration upload.
        /// </summary>
        public bool AbortAll(bool IsExitApplication)
        {
            // Sets _ExitDSLTab and restarts _AbortCount at zero. The result stays true only when
            // no row was updating firmware or uploading config. With two rows uploading and one
            // Available, the result is false and, on the non-exit path, _AbortCount ends at 2.
            _ExitDSLTab = true;
            _AbortCount = 0;
            bool result = true;
            // On exit only CancelAsync is issued for the affected rows; no row text changes and no
            // tree rebuild happens.
            if (IsExitApplication)
            {
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Updating firmware:" ||
                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Uploading config:")
                    {
                        ApplicationManager.GetManager().RSMControl.CancelAsync(FindScannerDataBINDER.OnlineScannerList[i].UserState);
                        result = false;
                    }

                    // Every row's SetToDefaultCompletionDelay is cleared, whether or not it was
                    // cancelled.
                    if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                    }
                }
            }
            else
            {
                bool refresh = false;
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Updating firmware:" ||
                    FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() == "Uploading config:")
                    {
                        // The non-exit path marks the row "Cancelling:" and hides its cancel
                        // control before cancelling, so other commands that skip "Cancelling:"
                        // leave it alone.
                        result = false;
                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionCancel = Visibility.Collapsed;
                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Cancelling:";
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(
                            FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.NORMAL, 500);
                        ApplicationManager.GetManager().RSMControl.CancelAsync(FindScannerDataBINDER.OnlineScannerList[i].UserState);
                        _AbortCount++;
                        // Records the row's change from Busy to Error so
                        // UpdateCascadedScannerStatuses can report whether the list needs a
                        // refresh.
                        FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Busy";
                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                        // refresh holds only the result for the last row that was cancelled.
                        // Earlier results are overwritten.
                        refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i],
                                    FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                    }

                    if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                    }
                }

                if (refresh)
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));

                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
            return result;
        }

        /// <summary>
        /// Sets the ScannerList Attribute of the user control.
        /// </summary>
        public void SetScannerList(List<RSMScanner> Scanners)
        {
            // The caller's list is stored by reference, not copied.
            _ScannerList = Scanners;
        }
        /// <summary>
        /// Sets the ScannerContext Attribute of the user control.
        /// </summary>
        public void SetScannerContext(GlobalEnumerations.ScannerContext context)
        {
            _Context = context;
        }

        /// <summary>
        /// Sets the ScannerAction Attribute of the user control.
        /// </summary>
        public void SetScannerAction(GlobalEnumerations.FindScannerMode Mode)
        {
            _ScannerAction = Mode;
        }

        #endregion Public Methods

        /// <summary>
        /// Both filter panels are positioned lazily; the first click on either filter button sets
        /// the margins of both.
        /// </summary>
        private void btnFilters_Click(object sender, RoutedEventArgs e)
        {
            if (!_FilterPanelPositioned)
            {
                PositionFilterPanels();
            }
            ucFilter.Visibility = Visibility.Visible;
        }

        private void btnFiltersOffline_Click(object sender, RoutedEventArgs e)
        {
            if (!_FilterPanelPositioned)
            {
                PositionFilterPanels();
            }
            ucFilterOffline.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Left margins of 197 and 345 place the online and offline panels, and the flag stops
        /// later clicks from repeating this.
        /// </summary>
        private void PositionFilterPanels()
        {
            //For 2nd View.
            ucFilter.Margin = new Thickness(197, -1, 0, 0);
            ucFilterOffline.Margin = new Thickness(345, -1, 0, 0);
            _FilterPanelPositioned = true;
        }

        /// <summary>
        /// The count includes rows hidden by the filter, so Flash stays enabled while any online
        /// row exists, even if none is visible.
        /// </summary>
        private void OnlineScannerList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Enabled Flash if atleast 1 scanner is listed.
            if(FindScannerDataBINDER.OnlineScannerList.Count > 0)
            {
                ucMenuBar.mniFlash.IsEnabled = true;
            }
            else
            {
                ucMenuBar.mniFlash.IsEnabled = false;
            }
        }

        private void OfflineScannerList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Enable Clear button if atleast 1 scanner is listed.
            //Re-arrange filters as well.
            if (FindScannerDataBINDER.OfflineScannerList.Count > 0)
            {
                btnClearOfflineList.IsEnabled = true;
                // The offline filter is reapplied on every change to a non-empty list while the
                // filter button shows "ON", so new rows are filtered as they arrive.
                if (btnFiltersOffline.Content.ToString() == "ON")
                {
                    ucFilterOffline_ApplyFilter();
                }
            }
            else
            {
                btnClearOfflineList.IsEnabled = false;
            }
        }


        /// <summary>
        /// Grid row 4 holds the offline list. GridLength.Auto has a Value of 1, not 0, so after
        /// expanding, the next click takes the else branch and collapses the row again.
        /// </summary>
        private void btnShowOfflineList_Click(object sender, RoutedEventArgs e)
        {
            if (gdContentFindScannerMulti.RowDefinitions[4].Height.Value == 0)
            {
                gdContentFindScannerMulti.RowDefinitions[4].Height = GridLength.Auto;
                btnShowOfflineList.Content = "Hide offline scanner list";
                btnFiltersOffline.IsEnabled = true;
            }
            else
            {
                gdContentFindScannerMulti.RowDefinitions[4].Height = new GridLength(0);
                btnShowOfflineList.Content = "Show offline scanner list";
                btnFiltersOffline.IsEnabled = false;
            }
        }

        /// <summary>
        /// After clearing, the offline tree model is rebuilt from the now-empty list and reassigned
        /// so the tree empties too.
        /// </summary>
        private void btnClearOfflineList_Click(object sender, RoutedEventArgs e)
        {
            FindScannerDataBINDER.ClearOfflineList();
            FindScannerDataBINDER.OfflineCascadedScannerList = OfflineCascadedModel.CreateCascadedModel(FindScannerDataBINDER.OfflineScannerList);
            ucOfflineList.treeView1.ItemsSource = FindScannerDataBINDER.OfflineCascadedScannerList;
        }

        /// <summary>
        /// Only rows visible under the current filter are selected; hidden rows keep whatever
        /// IsSelected value they had.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            lock (dataObj)
            {
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].RowVisibility == Visibility.Visible)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = true;
                    }
                }
                ucOnlineList.SelectAllTreeViewItems();
                // With hot swap enabled, the menus stay disabled, as in ucOnlineList_TVSelectionChanged.
                if (cbEnableHotSwap.IsChecked == false)
                    ToggleButtons();
            }
        }

        /// <summary>
        /// Only visible rows are deselected. The configuration and firmware menus are disabled
        /// regardless of hot swap mode.
        /// </summary>
        private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            lock (dataObj)
            {
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].RowVisibility == Visibility.Visible)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                    }
                }
                ucOnlineList.DeselectAllTreeViewItems();

                //Deselected all items - Disable buttons.
                ucMenuBar.ToggleConfigurationMenu(false);
                ucMenuBar.ToggleFirmwareMenu(false);
            }
        }

        /// <summary>
        /// Hot swap disables both menus and puts the online list into hot swap mode.
        /// </summary>
        private void cbEnableHotSwap_Checked(object sender, RoutedEventArgs e)
        {
            ucMenuBar.ToggleFirmwareMenu(false);
            ucMenuBar.ToggleConfigurationMenu(false);
            ucOnlineList.SetHotSwapMode(true);
        }

        /// <summary>
        /// Leaving hot swap re-enables the menus only when the tree still has a selection.
        /// </summary>
        private void cbEnableHotSwap_Unchecked(object sender, RoutedEventArgs e)
        {
            if(ucOnlineList.SelectedItems.Count > 0)
            {
                ucMenuBar.ToggleFirmwareMenu(true);
                ucMenuBar.ToggleConfigurationMenu(true);
            }
            ucOnlineList.SetHotSwapMode(false);
        }

        private void btnWhatIsThis_Click(object sender, RoutedEventArgs e)
        {
            MessageDialog messageDialog = new MessageDialog();
            messageDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.WhatIsThisDialog, null);
            messageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            messageDialog.ShowDialog();
            
            messageDialog = null;
        }

        /// <summary>
        /// After the tips dialog closes, its ActionType chooses the follow-up: print the barcode
        /// report, show the help/about dialog, or run a refresh. Any other value does nothing.
        /// </summary>
        private void btnTroubleshoot_Click(object sender, RoutedEventArgs e)
        {
            MessageDialog messageDialog = new MessageDialog();
            messageDialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.TroubleShootingTipsDialog, null);
            messageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            messageDialog.ShowDialog();

            if (messageDialog.ActionType == GlobalEnumerations.MessageActionType.PrintInventoryReport)
            {
                PrintUSBOPOSBarcode();
            }
            else if (messageDialog.ActionType == GlobalEnumerations.MessageActionType.ShowContactSupportDialog)
            {
                NGHelpProvider.ShowMainHelpAbout();
            }
            else if (messageDialog.ActionType == GlobalEnumerations.MessageActionType.Refresh)
            {
                ucMenuBar_Refresh();
            }

            messageDialog = null;
        }

        /// <summary>
        /// Opens the report dialog with no data object, and ShowDialog blocks until it closes.
        /// </summary>
        private void PrintUSBOPOSBarcode()
        {
            ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
            popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            popUpDialog.SetReportDialogDisplayType(GlobalEnumerations.LoadDialogType.PrintUSBOPOSBarcode, null);
            popUpDialog.ShowDialog();
            popUpDialog = null;
        }

    }
}
