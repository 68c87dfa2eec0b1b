/*
 * Keeps the online scanner list held by FindScannerDataBINDER in step with what the RSM control
 * reports, and starts configuration uploads to the selected scanners. StartListner hooks the
 * control's discovery, progress and completion events to handlers here. These handlers take the
 * dataObj lock and do their UI work through Dispatcher.Invoke. ValidateRefresh drops rows missing
 * from a fresh result and rebuilds the cascaded tree. An upload runs in two steps:
 * ucFindScannerMultiButtonBar_LoadConfiguration checks each target row, marks errors or starts a
 * per-row timer, and FindScannerDataBINDER_ScannerConfigureAsyncTimeout later sends the upload.
 * Error texts come from a table built from named TextBlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using NGApplicationManager;
using NGSolutionGlobals;
using NGScannerCommunication;
using NGDialogs;
using NGHelp;


namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for DiscoveredScannerList.xaml
    /// </summary>
    public partial class DiscoveredScannerList : UserControl
    {
        /// <summary>
        /// Each online row is compared with the received scanners by trimmed serial number and
        /// model. A row with no match is queued for removal unless it is busy, temporarily
        /// unavailable, set to default or resetting. Removal happens only after the scan. A null or
        /// empty result, or an empty online list, leaves everything unchanged. Example: online A,
        /// B, C and received A, C, with B idle, gives count 1 and B is removed.
        /// </summary>
        private void ValidateRefresh(List<RSMScanner> scanners)
        {
            //check if online scanner list is valid or stale! Remove scanners other than what is listed below
            if ((scanners != null) && (scanners.Count > 0) && (FindScannerDataBINDER.OnlineScannerList.Count > 0))
            {
                // At most every online row can be removed, so the online count is a safe size for
                // the array. Only the first count slots are filled.
                RSMScanner [] removeList = new RSMScanner[FindScannerDataBINDER.OnlineScannerList.Count];
                int count=0;
                //for each scanner received now check if there is match in the existing list.
              
                for (Int32 i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    Boolean found = false;
                    
                    for (Int32 j=0; j<scanners.Count; j++)
                    {
                        // Both sides are trimmed so padding does not cause a false mismatch.
                        // Serial and model must both agree for a row to count as still present.
                        if (((scanners[j].SerialNumber.Trim() == FindScannerDataBINDER.OnlineScannerList[i].SerialNumber.Trim()) &&
                        (scanners[j].Model.Trim() == FindScannerDataBINDER.OnlineScannerList[i].Model.Trim())))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        // A row in any of these states stays listed even though the fresh result
                        // lacks it. Both flags and ActionMessage text are tested, so either one is
                        // enough to keep the row.
                        if (!(FindScannerDataBINDER.OnlineScannerList[i].IsBusy || 
                            FindScannerDataBINDER.OnlineScannerList[i].IsTemporarilyUnavailable || 
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Temporarily Unavailable") || 
                            //made this to ignore hard resetting
                            FindScannerDataBINDER.OnlineScannerList[i].IsChildSettoDefault || 
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting"))) //added IsChildSetToDefault so scanner dont remove when col is set to deflt
                        {
                            // The RSMScanner held by the row is stored, not the row itself,
                            // because RemoveScanner takes an RSMScanner.
                            removeList[count] = FindScannerDataBINDER.OnlineScannerList[i].Scanner;
                            count++;
                        }
                    }
                }
                //Now remove the scanners off the list.
                for (int i = 0; i < count; i++)
                {
                    // Removing only after the scan keeps the index i valid while the list is
                    // walked. Removing inside that loop would shift later rows under it.
                    FindScannerDataBINDER.RemoveScanner(removeList[i]);
                }
                // The tree model is built from both the scanner and scale lists. It has to be
                // rebuilt after removals, or the tree would still show the removed rows.
                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList,FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
        }

        //checks if the model and serialnumber of the scanner exists in the online scannerEx List
        private Boolean IsScannerOnline(string model, string serial)
        {
            // Linear search by trimmed serial and model through each row's Scanner. Both arguments
            // must be non-null, since Trim is called on them. It returns false for an empty online
            // list.
            Boolean found = false;
            for (Int32 i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {               
                if (FindScannerDataBINDER.OnlineScannerList[i].Scanner.SerialNumber.Trim().Equals(serial.Trim()) && 
                    FindScannerDataBINDER.OnlineScannerList[i].Scanner.Model.Trim().Equals(model.Trim()) )
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        
        /// <summary>
        /// ItemsSource keeps a reference to the collection it was given. After the binder replaces
        /// OnlineCascadedScannerList, this must be called again for the tree to show the new one.
        /// </summary>
        public void SetOnlineListView()
        {
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }
        
        /// <summary>
        /// Same rebinding as the online view, for the offline tree and OfflineCascadedScannerList.
        /// </summary>
        public void SetOfflineListView()
        {
            ucOfflineList.treeView1.ItemsSource = FindScannerDataBINDER.OfflineCascadedScannerList;
        }

        
        /// <summary>
        /// Handles a reboot that timed out. The first row whose serial and model match exactly
        /// (untrimmed, unlike ValidateRefresh) is moved to the Error activity, and "Resetting" text
        /// becomes "Disconnected". The scanner is then removed and filters reapplied, whether or
        /// not a row matched.
        /// </summary>
        void FindScannerDataBINDER_ScannerRebootTimeout(string SerialNumber, string Model)
        {
            // Serialises with the other handlers that lock dataObj while they read or change the
            // same lists.
            lock (dataObj)
            {
                Boolean updated = false;
                for (Int32 i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (SerialNumber == FindScannerDataBINDER.OnlineScannerList[i].SerialNumber && Model == FindScannerDataBINDER.OnlineScannerList[i].Model)
                    {
                        if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting"))
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Disconnected";
                        }
                        FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "";
                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                        break;
                    }
                }
                if (updated)
                {
                    // Invoke is synchronous, so this thread waits, still holding the lock, until
                    // the UI thread has refreshed the list.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));                    
                }
                // A new RSMScanner is built from the serial and model and passed for removal, even
                // if no row matched above.
                FindScannerDataBINDER.RemoveScanner(new RSMScanner(SerialNumber, Model, null));
               
                // Filters are reapplied after the removal, so row visibility reflects the
                // shortened list.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new OnApplyfilters(ucFilter_ApplyFilter));
            }
        }

       
        /// <summary>
        /// Subscribes eight handlers to the RSM control. Each call adds them again, so calling it
        /// twice without StopListner makes every event run its handler twice.
        /// </summary>
        public void StartListner()
        {
            ApplicationManager.GetManager().RSMControl.GetLocalScannersProgressChanged += new GetScannersProgressChangedEventHandler(RSMControl_GetLocalScannersProgressChanged);
            ApplicationManager.GetManager().RSMControl.GetLocalScannersCompleted += new RSMAsyncCompletedEventHandler(RSMControl_GetLocalScannersCompleted);
            ApplicationManager.GetManager().RSMControl.ConfigureScannersProgressChanged += new ConfigureScannersProgressChangedEventHandler(rsmCtrl_ConfigureScannersProgressChanged);
            ApplicationManager.GetManager().RSMControl.ConfigureScannersCompleted += new RSMAsyncCompletedEventHandler(rsmCtrl_ConfigureScannersCompleted);
            ApplicationManager.GetManager().RSMControl.UpdateFirmwareProgressChanged += new UpdateFirmwareProgressChangedEventHandler(rsmCtrl_UpdateFirmwareProgressChanged);
            ApplicationManager.GetManager().RSMControl.UpdateFirmwareCompleted += new RSMAsyncCompletedEventHandler(rsmCtrl_UpdateFirmwareCompleted);
            ApplicationManager.GetManager().RSMControl.ScannersFound += new RSMScannerDiscoveryEventHandler(ScannerFound);
            ApplicationManager.GetManager().RSMControl.ScannersLost += new RSMScannerDiscoveryEventHandler(ScannerLost);
           
        }
        /// <summary>
        /// The new delegates compare equal to the ones added, because they have the same target and
        /// method, so each -= removes one earlier subscription.
        /// </summary>
        public void StopListner()
        {
            ApplicationManager.GetManager().RSMControl.GetLocalScannersProgressChanged -= new GetScannersProgressChangedEventHandler(RSMControl_GetLocalScannersProgressChanged);
            ApplicationManager.GetManager().RSMControl.GetLocalScannersCompleted -= new RSMAsyncCompletedEventHandler(RSMControl_GetLocalScannersCompleted);
            ApplicationManager.GetManager().RSMControl.ConfigureScannersProgressChanged -= new ConfigureScannersProgressChangedEventHandler(rsmCtrl_ConfigureScannersProgressChanged);
            ApplicationManager.GetManager().RSMControl.ConfigureScannersCompleted -= new RSMAsyncCompletedEventHandler(rsmCtrl_ConfigureScannersCompleted);
            ApplicationManager.GetManager().RSMControl.UpdateFirmwareProgressChanged -= new UpdateFirmwareProgressChangedEventHandler(rsmCtrl_UpdateFirmwareProgressChanged);
            ApplicationManager.GetManager().RSMControl.UpdateFirmwareCompleted -= new RSMAsyncCompletedEventHandler(rsmCtrl_UpdateFirmwareCompleted);
            ApplicationManager.GetManager().RSMControl.ScannersFound -= new RSMScannerDiscoveryEventHandler(ScannerFound);
            ApplicationManager.GetManager().RSMControl.ScannersLost -= new RSMScannerDiscoveryEventHandler(ScannerLost);
        }
        //this is needed to stop and start when load is pressed
        public void StopHotSwapListner()
        {            
            // Only the discovery events are removed. The progress and completion handlers for
            // loading and firmware update stay attached.
            ApplicationManager.GetManager().RSMControl.ScannersFound -= new RSMScannerDiscoveryEventHandler(ScannerFound);
            ApplicationManager.GetManager().RSMControl.ScannersLost -= new RSMScannerDiscoveryEventHandler(ScannerLost);
        }

        /// <summary>
        /// Only a failed discovery is acted on, by calling NoScannersFound on the UI thread. On
        /// success nothing happens here, because results arrive through the progress handler.
        /// </summary>
        void RSMControl_GetLocalScannersCompleted(object sender, RSMAsyncCompletedEventArgs e)
        {
            lock (dataObj)
            {
                if (e.Status != RSMStatus.STATUS_SUCCESS)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnNoScannersFound(this.NoScannersFound));
                }
            }
        }
        
        void RSMControl_GetLocalScannersProgressChanged(object sender, GetScannersProgressChangedEventArgs e)
        {
            lock (dataObj)
            {
                // Each progress batch replaces _ScannerList under the lock before CreateBinder
                // reads it. At SystemIdle priority, the blocking Invoke waits until the dispatcher
                // has no higher-priority work.
                _ScannerList = e.Scanners;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnCreateBinderDelegate(this.CreateBinder));
            }        
        }
        //Loads the preset error strings to RSM returned error to messages
        private void LoadErrorDetailsTable()
        {
            // Keys are the x:Name of each TextBlock in the hidden error panel and values are its
            // text. GetErrorMessage looks them up with names such as "tbkConnectionError".
            foreach (TextBlock err in ucDSLErrors.spDSLErrosList.Children)
            {
                _Errors.Add(err.Name, err.Text);
            }
        }
        //Returns the error string for given key
        private string GetErrorMessage(string key)
        {
            // An unknown key gives an empty string rather than an exception, so a missing
            // TextBlock shows as a blank message.
            if (_Errors.ContainsKey(key))
                return _Errors[key];
            return "";
        }
        //Returns the error message for RSM status
        private string GetDetailedRSMError(RSMStatus status)
        {
            // Several statuses share one message. Connection, hardware, offline and too-slow map
            // to the connection error, and bad address and bad parameter map to the parameter
            // error. Any status not listed, including STATUS_SUCCESS, falls to the unknown error.
            switch (status)
            {
                case RSMStatus.STATUS_CONN_ERROR:
                    return GetErrorMessage("tbkConnectionError");
                case RSMStatus.STATUS_HW_ERROR:
                    return GetErrorMessage("tbkConnectionError");
                case RSMStatus.STATUS_OFFLINE:
                    return GetErrorMessage("tbkConnectionError");
                case RSMStatus.STATUS_TOO_SLOW:
                    return GetErrorMessage("tbkConnectionError");
                case RSMStatus.STATUS_FWCORRUPT:
                    return GetErrorMessage("tbkFirmwareCurruptError");
                case RSMStatus.STATUS_FILENOTFOUND:
                    return GetErrorMessage("tbkFileNotFoundError");
                case RSMStatus.STATUS_FWRESIDENT:
                    return GetErrorMessage("tbkFirmwareResidentError");
                case RSMStatus.STATUS_BUSY:
                    return GetErrorMessage("tbkBusyDownloadingFirmwareError");
                case RSMStatus.STATUS_FWUNKNOWN:
                    return GetErrorMessage("tbkFirmwareUnknownError");
                case RSMStatus.STATUS_BAD_ADDR:
                    return GetErrorMessage("tbkParameterError");
                case RSMStatus.STATUS_BAD_PARM:
                    return GetErrorMessage("tbkParameterError");
                case RSMStatus.STATUS_NOTSUPP:
                    return GetErrorMessage("tbkMethodNotSupportedError");
                case RSMStatus.STATUS_BOOT_FAIL:
                    return GetErrorMessage("tbkUpdateFWFailedinScanner");
                case RSMStatus.STATUS_FW_DISCONNECT:
                    return GetErrorMessage("tbkScannerDisconnDuringFWUpdate");
                default:
                    return GetErrorMessage("tbkUnknownError");
            }

        }
        
        /// <summary>
        /// Starts a configuration load on each visible row that is selected, or hot-swapped when
        /// HotSwap is on. A row whose root scanner is selected in the data or stats view shows the
        /// DATAUPLOAD dialog and ends the whole call: later rows are not handled and the final
        /// refresh is skipped. Every other target row ends in one of three ways: busy highlight, an
        /// upload error, or a queued upload.
        /// </summary>
        private void ucFindScannerMultiButtonBar_LoadConfiguration()
        {
            // The mode is set before the loop so that code reacting to this load sees CONFIGURE.
            _ScannerAction = GlobalEnumerations.FindScannerMode.CONFIGURE;
            UpdateSelection();//this is to make the first scanner as selected.
            lock (dataObj)
            {
                Boolean updated = false;
                for (Int32 i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if((FindScannerDataBINDER.OnlineScannerList[i].RowVisibility)==Visibility.Visible)
                    {
                        // In hot-swap mode only rows flagged IsHotSwapped are targeted, and
                        // otherwise only user-selected rows.
                        if ((FindScannerDataBINDER.OnlineScannerList[i].IsSelected && !FindScannerDataBINDER.HotSwap) 
                            || (FindScannerDataBINDER.OnlineScannerList[i].IsHotSwapped && FindScannerDataBINDER.HotSwap))
                        {
                            if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                            {                                    
                                    FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                            }
                            // A top-level row, with ParentScannerID 0 or less, checks itself in
                            // the data and stats views. A child row checks its root instead,
                            // below.
                            if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID <= 0 && (ApplicationManager.GetManager().IsSelectedInDataView(FindScannerDataBINDER.OnlineScannerList[i]) || ApplicationManager.GetManager().IsSelectedInStatsView(FindScannerDataBINDER.OnlineScannerList[i])))
                            {
                                ShowMessageDialog(GlobalEnumerations.MessageDialogType.DATAUPLOAD, FindScannerDataBINDER.OnlineScannerList[i]);
                                return;
                            }
                            if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID > 0 && (ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i])) || ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]))))
                            {
                                ShowMessageDialog(GlobalEnumerations.MessageDialogType.DATAUPLOAD, FindScannerDataBINDER.OnlineScannerList[i]);
                                return;
                            }

                            if ((FindScannerDataBINDER.OnlineScannerList[i].RowVisibility) == Visibility.Visible)
                            {
                                if ((FindScannerDataBINDER.OnlineScannerList[i].IsSelected && !FindScannerDataBINDER.HotSwap) 
                                    || (FindScannerDataBINDER.OnlineScannerList[i].IsHotSwapped && FindScannerDataBINDER.HotSwap))
                                {
                                    // Both flags are cleared before the outcome is chosen, so each
                                    // row is handled once and is not targeted again by a later
                                    // load.
                                    FindScannerDataBINDER.OnlineScannerList[i].IsHotSwapped = false;
                                    FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                                    if (FindScannerDataBINDER.OnlineScannerList[i].IsBusy)
                                    {
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowBusyHighlighter();
                                    }
                                    else if ((FileName == null || FileName == ""))
                                    {
                                        // With no configuration file, the scanner is set to the
                                        // invalid state and the row shows the plug-in-not-found
                                        // error. The error count goes up, a clone of the scanner
                                        // is recorded in the activity log, and the row's activity
                                        // moves to Error.
                                        ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.key_scc_invalid, 500);
                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                                        ErrorCount++;//increment error count
                                        RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                        
                                    }
                                    else if ((FileName != null || FileName != "") && !LoadDOM(FileName)) //DOM is null, so there is a possibility the definition is invalid or not found
                                    {
                                        // A file that LoadDOM cannot load gives the same error
                                        // handling and message as a missing file.
                                        ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.key_scc_invalid, 500);
                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                                        ErrorCount++;//increment error count
                                        RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                        
                                    }
                                    else if (_ScannerObject == null || ApplicationManager.GetManager().RSMScannerCompatibility(FindScannerDataBINDER.OnlineScannerList[i].Scanner, _ScannerObject) == GlobalEnumerations.ConfigurationCompatibilities.INCOMPATIBLE)
                                    {
                                        // With no loaded scanner object, or one that
                                        // RSMScannerCompatibility rates INCOMPATIBLE for this
                                        // scanner, the row gets the incompatible-plug-in message
                                        // instead.
                                        ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.key_scc_invalid, 500);
                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkIncompatiblePlugInError");
                                        ErrorCount++;//increment error count
                                        RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                        
                                    }
                                    //data upload warning
                                    else if (FindScannerDataBINDER.OnlineScannerList[i].ConfigOptionsDictionary != null && FindScannerDataBINDER.OnlineScannerList[i].ConfigOptionsDictionary.ContainsKey("100400") && FindScannerDataBINDER.OnlineScannerList[i].ConfigOptionsDictionary["100400"].CurrentValue.Value == "1")
                                    {
                                        // When option "100400" is currently "1", the user is asked
                                        // first. NOCHONLY sets the option to "0" and continues.
                                        // Any answer but CANCEL starts the upload. CANCEL leaves
                                        // the row deselected with no status change.
                                        GlobalEnumerations.MessageActionType actionType = ShowMessageDialog(GlobalEnumerations.MessageDialogType.DOWNLOADMODEWARNING, FindScannerDataBINDER.OnlineScannerList[i] );
                                       
                                        if (actionType == GlobalEnumerations.MessageActionType.NOCHONLY)
                                        {                                   
                                            FindScannerDataBINDER.OnlineScannerList[i].ConfigOptionsDictionary["100400"].CurrentValue.Value = "0";
                                        }
                                        if (actionType != GlobalEnumerations.MessageActionType.CANCEL)
                                        {
                                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Uploading config: ";
                                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Visible;
                                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Busy";
                                            updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                            // Progress starts at zero and any earlier error
                                            // display is hidden, so a retried row does not keep a
                                            // stale error.
                                            FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = 0;
                                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Collapsed;
                                            // A new Guid for each upload is stored on the row and
                                            // later passed as the user state of
                                            // ConfigureScannersAsync.
                                            FindScannerDataBINDER.OnlineScannerList[i].UserState = Guid.NewGuid();
                                            // The upload itself is not sent here. It starts when
                                            // this timer fires, in
                                            // FindScannerDataBINDER_ScannerConfigureAsyncTimeout,
                                            // which lets the status change show first.
                                            FindScannerDataBINDER.OnlineScannerList[i].StartConfigureAsyncTimer();
                                        }
                                    }
                                    else
                                    {
                                        // Same steps as the confirmed-warning branch, without a
                                        // dialog. The upload is deferred to the row's timer in the
                                        // same way.
                                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Uploading config: ";
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Busy";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                        FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = 0;
                                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Collapsed;
                                        FindScannerDataBINDER.OnlineScannerList[i].UserState = Guid.NewGuid();
                                        FindScannerDataBINDER.OnlineScannerList[i].StartConfigureAsyncTimer();
                                    }                              
                                }
                            }
                        }
                    }
                }
                // updated is overwritten for each handled row, so this refresh runs when the
                // latest UpdateCascadedScannerStatuses call in the loop returned true.
                if (updated)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));
                }
            }           
        }
        
        /// <summary>
        /// Fired by a row's configure timer. It sends the upload with the row's UserState and the
        /// FileName current at firing time, not when the timer was started, then logs a clone of
        /// the scanner. No lock is taken here.
        /// </summary>
        void FindScannerDataBINDER_ScannerConfigureAsyncTimeout(ScannerEx scanner)
        {            
            ApplicationManager.GetManager().RSMControl.ConfigureScannersAsync(scanner.UserState, scanner.Scanner, FileName);
            RecordActivity("Loading configuration", scanner.Scanner.Clone());
        }
    }
}
