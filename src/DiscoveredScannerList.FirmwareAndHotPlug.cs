/*
 * Drives firmware updates and hot-plug handling for the discovered-scanner list. An update pass
 * marks the chosen rows busy and gives each a fresh UserState token; a timer handler then requests
 * the RSM transfer. The completion and progress handlers find rows again by that token or by
 * serial number and model. After a successful transfer the scanner is rebooted and flagged
 * ConfigureAfterUpdate, and ScannerFound loads its configuration when discovery reports it again.
 * The rows of FindScannerDataBINDER.OnlineScannerList, their flags and activity strings are the
 * shared state, and the handlers change them under dataObj. UI work goes through Dispatcher.Invoke
 * at Send priority.
 */
using NGApplicationManager;
using NGDialogs;
using NGHelp;
using NGScannerCommunication;
using NGSolutionGlobals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using NGCustomControls;
using System.Runtime.InteropServices;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for DiscoveredScannerList.xaml
    /// </summary>
    public partial class DiscoveredScannerList : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Asks the application manager for the scanner object behind a configuration path and
        /// stores it in _ScannerObject. Returns false when no object comes back, or when its state
        /// is ConfigurationFileNotFound or InvalidConfiguration. In those two state cases the field
        /// is reset to null, so it never keeps the rejected object. Any other state counts as
        /// loaded. Callers in this file use the result to choose between loading a configuration
        /// onto a row and marking that row with an upload error.
        /// </summary>
        private bool LoadDOM(String strConfigLocation)
        {
            _ScannerObject = ApplicationManager.GetManager().GetScanner(strConfigLocation);
            if (_ScannerObject != null)
            {
                if (_ScannerObject.State == GlobalEnumerations.ScannerObjectStates.ConfigurationFileNotFound)
                {
                    _ScannerObject = null;
                    return false;
                }
                else if (_ScannerObject.State == GlobalEnumerations.ScannerObjectStates.InvalidConfiguration)
                {
                    _ScannerObject = null;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else{
                return false;
            }
        }

        /// <summary>
        /// Shows the invalid-configuration dialog over the main window, naming only the last
        /// backslash-separated segment of the path. Split always returns at least one element, so a
        /// path with no backslash is shown whole. For example, "C:\cfg\settings.xml" is shown as
        /// "settings.xml". The button the user clicks is not read.
        /// </summary>
        private void ShowInvalidConfigurationError(String filename)
        {
            string[] parts;
            string FileName = string.Empty;
            parts = filename.Split('\\');
            if (parts.Length > 0)
            {
                FileName = parts[parts.Length - 1];
            }

            MessageDialog dialog = new MessageDialog();
            dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ConfigurationFileInvalid, FileName);
            dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            dialog.ShowDialog();
            dialog = null;
        }

        /// <summary>
        /// Uses the same path trimming as ShowInvalidConfigurationError, but the dialog reports a
        /// missing program-card plug-in for that file name. A path ending in a backslash, such as
        /// "C:\cfg\", leaves an empty name because the last segment is empty.
        /// </summary>
        private void ShowConfigurationPluginNotFoundError(String filename)
        {
            string[] parts;
            string FileName = string.Empty;
            parts = filename.Split('\\');
            if (parts.Length > 0)
            {
                FileName = parts[parts.Length - 1];
            }

            MessageDialog dialog = new MessageDialog();
            dialog.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ProgramCardPluginNotFound, FileName);
            dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            dialog.ShowDialog();
            dialog = null;
        }

        /// <summary>
        /// Shows a message dialog for a row over the main window and returns the button clicked.
        /// The dialog is created on the UI thread, since the hot-swap follow-ups and the menu's
        /// passes reach it from worker threads; called from the UI thread, Invoke runs it at once.
        /// </summary>
        private GlobalEnumerations.MessageActionType ShowMessageDialog(GlobalEnumerations.MessageDialogType type, ScannerEx scanner)
        {
            // CANCEL is only the starting value. Invoke is synchronous, so by the time it returns
            // the lambda has already copied the dialog's ActionType into this captured local.
            GlobalEnumerations.MessageActionType actionType = GlobalEnumerations.MessageActionType.CANCEL;
            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
            {
                MessageDialog dialog = new MessageDialog();
                dialog.SetMessageDialogType(type, scanner);
                dialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                dialog.ShowDialog();
                actionType = dialog.ActionType;
            }));
            return actionType;
        }

        /// <summary>
        /// Starts firmware updates for the chosen rows in one pass over OnlineScannerList. Outside
        /// hot-swap mode it takes visible, selected rows; in hot-swap mode it takes visible rows
        /// flagged IsHotSwapped instead. Each row taken must pass IsScannerCompatibleWithPlugIn.
        /// Its IsHotSwapped and IsSelected flags are then cleared, so a later pass, such as the one
        /// ScannerFound runs after a hot-swap, does not take it again.
        /// </summary>
        private void ucFindScannerMultiButtonBar_UpdateFirmware()
        {
            // Serialised on dataObj, like the completion and progress handlers that change the same
            // rows; ScannerFound, which already holds it, enters it again.
            lock (dataObj)
            {
                bool updated = false;
                //Find selected
                _ScannerAction = GlobalEnumerations.FindScannerMode.Update;
                for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                {
                    // A selected root row (ParentScannerID zero or below) whose scanner is open in
                    // the data or statistics view stops the whole pass after a dialog. Rows
                    // earlier in the list may already have been started by then, and later rows
                    // are left untouched.
                    if (FindScannerDataBINDER.OnlineScannerList[index].ParentScannerID <= 0 && FindScannerDataBINDER.OnlineScannerList[index].IsSelected)
                    {
                        if (ApplicationManager.GetManager().IsSelectedInDataView(FindScannerDataBINDER.OnlineScannerList[index]) || ApplicationManager.GetManager().IsSelectedInStatsView(FindScannerDataBINDER.OnlineScannerList[index]))
                        {
                            ShowMessageDialog(GlobalEnumerations.MessageDialogType.ConfigurationDialogOpen, FindScannerDataBINDER.OnlineScannerList[index]);
                            return;
                        }
                    }
                    // For a selected child row the same check is made against the row that
                    // GetRootScanner returns. A child is therefore blocked while the top of its
                    // parent chain is open in either view.
                    if (FindScannerDataBINDER.OnlineScannerList[index].ParentScannerID > 0 && FindScannerDataBINDER.OnlineScannerList[index].IsSelected)
                    {
                        if (ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[index])) || ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[index])))
                        {                               
                            ShowMessageDialog(GlobalEnumerations.MessageDialogType.ConfigurationDialogOpen, FindScannerDataBINDER.OnlineScannerList[index]);
                            return;                                
                        }
                    }

                    //If scanner row is visible
                    if (FindScannerDataBINDER.OnlineScannerList[index].RowVisibility == System.Windows.Visibility.Visible)
                    {
                        //If scanner is selected when "Selected Scanners" option is selected.
                        if ((FindScannerDataBINDER.OnlineScannerList[index].IsSelected && !FindScannerDataBINDER.HotSwap) || (FindScannerDataBINDER.OnlineScannerList[index].IsHotSwapped && FindScannerDataBINDER.HotSwap))
                        {
                            //If scanner is compatible with plug-in file.
                            if (IsScannerCompatibleWithPlugIn(FindScannerDataBINDER.OnlineScannerList[index].Scanner))
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].IsHotSwapped = false;
                                FindScannerDataBINDER.OnlineScannerList[index].IsSelected = false;
                                // A busy row only gets its highlighter shown. Its flags were
                                // already cleared above, so neither this pass nor a later one will
                                // retry it unless it is selected or hot-swapped again.
                                if (FindScannerDataBINDER.OnlineScannerList[index].IsBusy)
                                {
                                    FindScannerDataBINDER.OnlineScannerList[index].ShowBusyHighlighter();
                                }
                                else
                                {
                                    // An idle scanner waiting for its configuration after a
                                    // firmware update gets that configuration, once.
                                    if (FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate)
                                    {
                                        // The flag is cleared before the load so that a failed
                                        // load is not retried. The method returns right after this
                                        // block whether the load worked or not, so rows after this
                                        // one are not handled in this pass.
                                        FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = false;
                                        if (LoadDOM(FindScannerDataBINDER.OnlineScannerList[index].FirmwareConfigurationUri))
                                        {
                                            ucFindScannerMultiButtonBar_LoadConfiguration(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber, FindScannerDataBINDER.OnlineScannerList[index].Model);
                                        }
                                        else
                                        {
                                            // On failure the row shows the plug-in-not-found text,
                                            // ErrorCount grows by one, and a clone of the scanner
                                            // is recorded under "Upload error".
                                            FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Upload error: ";
                                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionError = System.Windows.Visibility.Visible;
                                            FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                                            ErrorCount++;
                                            RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());

                                            FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Error";
                                            // Because the method returns just after this block,
                                            // the refresh at its end is skipped for this status
                                            // change.
                                            updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // The row is set to Busy and its progress panel is reset
                                        // to 0 percent, with the cancel button shown and any
                                        // earlier error hidden.
                                        FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Busy";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);

                                        FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Updating firmware: ";
                                        FindScannerDataBINDER.OnlineScannerList[index].ActionCompletePercentage = 0;
                                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionProgress = System.Windows.Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionInfoPanel = System.Windows.Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = System.Windows.Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionError = System.Windows.Visibility.Hidden;
                                        FindScannerDataBINDER.OnlineScannerList[index].IsRebooting = false;
                                        // A fresh Guid marks this update attempt.
                                        // FindScannerDataBINDER_ScannerFirmwareUpdateAsyncTimeout
                                        // passes the row's UserState to
                                        // UpdateScannerFirmwareAsync, and
                                        // rsmCtrl_UpdateFirmwareCompleted finds the row by
                                        // comparing it with e.UserState. Once a row's UserState
                                        // changes, results tagged with an older value no longer
                                        // reach it.
                                        FindScannerDataBINDER.OnlineScannerList[index].UserState = Guid.NewGuid();
                                        // Only the row's timer starts here. The RSM transfer
                                        // itself is requested in
                                        // FindScannerDataBINDER_ScannerFirmwareUpdateAsyncTimeout.
                                        FindScannerDataBINDER.OnlineScannerList[index].StartFirmwareUpdateAsyncTimer();
                                        // The bundle's configuration path is stored on the row
                                        // now. The ConfigureAfterUpdate branch above can then load
                                        // it on a later pass after the reboot, even if
                                        // FirmwareBundle changes in the meantime.
                                        FindScannerDataBINDER.OnlineScannerList[index].FirmwareConfigurationUri = FirmwareBundle.ConfigurationFileUri;
                                    }
                                }
                            }
                        }
                    }
                }
                // updated holds only the result of the last UpdateCascadedScannerStatuses call in
                // the loop. When it is true, the list is refreshed synchronously on the UI thread
                // while dataObj is still held.
                if (updated)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));
                }
            }
        }

        /// <summary>
        /// Follows ParentScannerID links through OnlineScannerList until it reaches a row with no
        /// parent (ID zero or below), and returns that row. It returns the argument itself when
        /// that is already a root. It returns null when a parent ID matches no row's Scanner.Id or
        /// when any exception is raised, for example for a null argument. Example: child C has
        /// parent 7, row 7 has parent 3 and row 3 has parent 0, so row 3 is returned.
        /// </summary>
        private ScannerEx GetRootScanner(ScannerEx SelectedScanner)
        {
            try
            {
                if (SelectedScanner.ParentScannerID <= 0)
                    return SelectedScanner;

                foreach (ScannerEx Scanner in FindScannerDataBINDER.OnlineScannerList)
                {
                    if (Scanner.Scanner.Id == SelectedScanner.ParentScannerID)
                    {
                        // If the matched parent is itself a root it is the answer; otherwise the
                        // walk recurses from that parent.
                        if(Scanner.ParentScannerID <= 0)
                            return Scanner;

                         return GetRootScanner(Scanner);
                    }
                }

                return null;
            }
            catch (Exception)
            {             
                return null;
            }
        }

        /// <summary>
        /// Runs when a row's firmware timer fires. It asks RSM to send the bundle's firmware file
        /// to the scanner, tagged with the row's UserState, and records the request. The completion
        /// handler below matches results by that same UserState.
        /// </summary>
        private void FindScannerDataBINDER_ScannerFirmwareUpdateAsyncTimeout(ScannerEx scanner)
        {
            ApplicationManager.GetManager().RSMControl.UpdateScannerFirmwareAsync(scanner.UserState, scanner.Scanner, FirmwareBundle.FirmwareFileUri);
            RecordActivity("Update firmware", scanner.Scanner.Clone());
        }

        /// <summary>
        /// Handles the end of an RSM firmware transfer. Every branch finds rows whose UserState
        /// equals e.UserState, so only rows whose current token matches are touched. The work runs
        /// under dataObj, like the update pass and the progress handler. The exit check runs after
        /// the lock is released.
        /// </summary>
        private void rsmCtrl_UpdateFirmwareCompleted(object sender, RSMAsyncCompletedEventArgs e)
        {
            lock (dataObj)
            {
                bool updated = false;
                if (e.Status == RSMStatus.Success)
                {
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if ((FindScannerDataBINDER.OnlineScannerList[index].UserState == e.UserState))
                        {
                            // On success the transfer is shown as complete and the scanner is
                            // rebooted. ConfigureAfterUpdate is set so that ScannerFound loads the
                            // configuration when discovery reports the scanner again. IsRebooting
                            // stops ScannerLost from marking the row Disconnected when it drops
                            // off during the reboot.
                            FindScannerDataBINDER.OnlineScannerList[index].ActionCompletePercentage = 100;
                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = Visibility.Hidden;
                            FindScannerDataBINDER.OnlineScannerList[index].IsRebooting = true;
                            FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = true;
                            // The row's UserState is replaced with the Guid that RebootScanner
                            // returns. Later events carrying the finished transfer's token then
                            // find no row.
                            FindScannerDataBINDER.OnlineScannerList[index].UserState = RebootScanner(FindScannerDataBINDER.OnlineScannerList[index].Scanner);
                            FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = null;

                            FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Rebooting";
                            updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                        }
                    }
                }
                else if (e.Status == RSMStatus.NoFirmwareSent)
                {
                    // NoFirmwareSent is handled in two ways, chosen by the model name of the
                    // matching row.
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if ((FindScannerDataBINDER.OnlineScannerList[index].UserState == e.UserState))
                        {
                            // Rows whose upper-cased model starts with the prefix tested here are
                            // handled like a successful transfer. They reboot and wait for
                            // rediscovery to be configured, and the cascaded tree is rebuilt.
                            if (FindScannerDataBINDER.OnlineScannerList[index].Model.ToUpper().StartsWith("DS9808"))
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].ActionCompletePercentage = 100;
                                FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = Visibility.Hidden;
                                FindScannerDataBINDER.OnlineScannerList[index].IsRebooting = true;
                                FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = true;
                                FindScannerDataBINDER.OnlineScannerList[index].UserState = RebootScanner(FindScannerDataBINDER.OnlineScannerList[index].Scanner);
                                FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = null;

                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Rebooting";
                                updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);

                                //Update cascaded list in view
                                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                                // Invoke is synchronous at Send priority, so the tree view holds
                                // the rebuilt model before the loop moves on. This runs while
                                // dataObj is held.
                                this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() => { ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList; }));
                            }
                            else
                            {
                                // Other models are not rebooted, and IsRebooting stays false, so
                                // discovery events treat them as usual. If the bundle carries a
                                // usable configuration, it is loaded now rather than after
                                // rediscovery.
                                FindScannerDataBINDER.OnlineScannerList[index].ActionCompletePercentage = 100;
                                FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = Visibility.Hidden;
                                FindScannerDataBINDER.OnlineScannerList[index].IsRebooting = false;
                                FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = true;

                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Busy";
                                updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);

                                // A configuration is used only when its path is not blank after
                                // trimming and the bundle's ConfigurationType is not Corrupted.
                                if (FirmwareBundle.ConfigurationFileUri.Trim() != "" && FirmwareBundle.ConfigurationType != GlobalEnumerations.ConfigurationTypes.Corrupted)
                                {
                                    FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Busy";
                                    updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                                    
                                    if (LoadDOM(FirmwareBundle.ConfigurationFileUri))
                                    {
                                        // FileName is set to the bundle's configuration path
                                        // before the per-scanner load is called.
                                        FileName = FirmwareBundle.ConfigurationFileUri;
                                        ucFindScannerMultiButtonBar_LoadConfiguration(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber, FindScannerDataBINDER.OnlineScannerList[index].Model);
                                    }
                                    else
                                    {
                                        // Clearing ConfigureAfterUpdate on failure keeps
                                        // ScannerFound from trying this load again when the
                                        // scanner reappears.
                                        FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Upload error: ";
                                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionError = Visibility.Visible;
                                        FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                                        FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = false;
                                        ErrorCount++;
                                        RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());
                                        FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Error";
                                        updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                                    }
                                }
                                else
                                {
                                    // With no configuration to send, the update ends here. The row
                                    // shows complete, ProgramComplete is sent to the scanner
                                    // before and after RefreshScanner, and the row returns to
                                    // Available with ConfigureAfterUpdate cleared.
                                    FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Update complete";
                                    FindScannerDataBINDER.OnlineScannerList[index].ShowActionCompleteIndicator = System.Windows.Visibility.Visible;

                                    ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[index].Scanner, GlobalEnumerations.RSMScannerStates.ProgramComplete, 500);
                                    FindScannerDataBINDER.RefreshScanner(FindScannerDataBINDER.OnlineScannerList[index].Scanner);
                                    ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[index].Scanner, GlobalEnumerations.RSMScannerStates.ProgramComplete, 500);

                                    RecordActivity("Upload complete", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());

                                    FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = false;
                                    FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Available";
                                    updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                                }
                                // Recorded for every row in this branch, whichever way the
                                // configuration step went.
                                RecordActivity("Firmware resident", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());
                            }
                        }
                    }
                }
                else if (e.Status == RSMStatus.Cancelled)
                {
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if ((FindScannerDataBINDER.OnlineScannerList[index].UserState == e.UserState))
                        {
                            // For a cancelled transfer the scanner is set to Standby and the row
                            // shows "Canceled" with no error text. Its status string becomes
                            // Error, and ConfigureAfterUpdate is cleared so rediscovery will not
                            // load a configuration.
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[index].Scanner, GlobalEnumerations.RSMScannerStates.Standby, 1000);

                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = System.Windows.Visibility.Hidden;
                            FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Canceled: ";
                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionError = System.Windows.Visibility.Hidden;
                            FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = null;
                            FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = false;
                            RecordActivity("Update canceled", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());

                            FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Error";
                            updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                        }
                    }
                }
                else
                {
                    // Any other status counts as a failure. GetDetailedRSMError turns the status
                    // into the row's error text, and the scanner is set to the Failed state.
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if ((FindScannerDataBINDER.OnlineScannerList[index].UserState == e.UserState))
                        {
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[index].Scanner, GlobalEnumerations.RSMScannerStates.Failed, 1000);

                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = System.Windows.Visibility.Hidden;
                            FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Update error: ";
                            FindScannerDataBINDER.OnlineScannerList[index].ShowActionError = System.Windows.Visibility.Visible;
                            FindScannerDataBINDER.OnlineScannerList[index].RSMErrorMessage = GetDetailedRSMError(e.Status);
                            FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate = false;
                            RecordActivity("Update error", FindScannerDataBINDER.OnlineScannerList[index].Scanner.Clone());

                            FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Error";
                            updated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                        }
                    }
                }
                if (updated)
                {
                    // The refresh runs only if the last status change in whichever branch ran
                    // reported true.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));
                }
            }
            // Checked after every completion event, whatever its status, and outside dataObj.
            // ExitDSL runs only when CheckExitCondition returns true.
            if (CheckExitCondition())
            {
                ExitDSL();
            }
        }

        /// <summary>
        /// Progress is matched by serial number and model, not by UserState. Every row for that
        /// device gets the percentage, because the loop does not stop at the first match.
        /// </summary>
        private void rsmCtrl_UpdateFirmwareProgressChanged(object sender, UpdateFirmwareProgressChangedEventArgs e)
        {
            lock (dataObj)
            {
                for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                {
                    if(FindScannerDataBINDER.OnlineScannerList[index].Scanner.SerialNumber == e.Scanner.SerialNumber &&
                        FindScannerDataBINDER.OnlineScannerList[index].Model == e.Scanner.Model)
                    {
                        FindScannerDataBINDER.OnlineScannerList[index].ActionCompletePercentage = e.ProgressPercentage;
                    }
                }
            }
        }

        /// <summary>
        /// Uses its own lock, dataObj_CancelFWUpdate, so a cancel request does not wait for a
        /// handler that holds dataObj. Each row with the same serial number and model is sent to
        /// CancelAsync with its UserState, the token the completion handler matches. The row's
        /// final state is set by the Cancelled branch of that handler.
        /// </summary>
        private void ucOnlineList_CancelUpdateFirmware(string SerialNumber, string Model)
        {
            lock (dataObj_CancelFWUpdate)
            {
                for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[index].SerialNumber.Equals(SerialNumber) && FindScannerDataBINDER.OnlineScannerList[index].Model == Model)
                    {
                        FindScannerDataBINDER.OnlineScannerList[index].ShowActionCancel = System.Windows.Visibility.Hidden;
                        FindScannerDataBINDER.OnlineScannerList[index].ActionMessage = "Cancelling:";
                        ApplicationManager.GetManager().RSMControl.CancelAsync(FindScannerDataBINDER.OnlineScannerList[index].UserState);
                    }
                }
                // ItemsSource is assigned directly, with no Dispatcher call, so this handler has
                // to run on the UI thread.
                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
        }

        /// <summary>
        /// Activates the new firmware on the scanner through RSM and records a Reboot activity. The
        /// returned Guid is created before that call and is not passed to it. It only serves as a
        /// new UserState for the row, one that no pending operation carries.
        /// </summary>
        private Object RebootScanner(RSMScanner scanner)
        {
            Object UserState = Guid.NewGuid();
            ApplicationManager.GetManager().RSMControl.ActivateNewFirmware(scanner);
            RecordActivity("Reboot", scanner);
            return UserState;
        }

        /// <summary>
        /// Returns false when the scanner is null or no plug-in version is loaded. It also returns
        /// false when the manager rates the pair as Incompatible. Any other compatibility rating
        /// counts as compatible.
        /// </summary>
        private bool IsScannerCompatibleWithPlugIn(RSMScanner scanner)
        {
            if (scanner != null && FirmwareBundle.PlugInVersionObject != null)
            {
                if (ApplicationManager.GetManager().RSMScannerCompatibility(scanner, FirmwareBundle.PlugInVersionObject) == GlobalEnumerations.ConfigurationCompatibilities.Incompatible)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the last path segment without its last four characters. Example: "C:\fw\ABC.DAT"
        /// has its last backslash at index 5, giving Substring(6, 13 - 6 - 4), which is "ABC". A
        /// path with no backslash, or with one only at index 0, gives an empty string. So does a
        /// segment shorter than four characters, where the negative length throws and is caught.
        /// </summary>
        private String GetFirmwareName(string file)
        {
            int loc = file.LastIndexOf("\\");
            string val;
            if (loc > 0)
            {
                try
                {
                    val = file.Substring(loc + 1, file.Length - (loc + 1) - 4);
                }
                catch
                {
                    val = string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }

            return val;
        }

        /// <summary>
        /// Merges a discovery batch into the list, then resumes pending work. Scanners of known
        /// type are added and their status strings updated, while entries of unknown type mark the
        /// batch as having auxiliary ports. Filters are then applied on the UI thread. After a 500
        /// ms pause, the firmware or configuration follow-up runs under dataObj.
        /// </summary>
        public void ScannerFound(Object sender, RSMScannerDiscoveryArgs e)
        {
            RSMScanner[] DiscoveredScanners = e.Scanners;

            bool hasAuxPorts = false;
            bool ExistingScannerUpdated = false;

            foreach (RSMScanner Scanner in DiscoveredScanners)
            {
                //Create ScannerEx instance and add it to the list
                if (Scanner.ScannerType != GlobalEnumerations.ScannerCommunicationMode.Unknown)
                {
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        // A scanner already listed with the same serial number and model but a
                        // different parent ID has turned up in a new place in the cascade. Only
                        // the first such row is marked Discovered before AddScanner.
                        if (Scanner.SerialNumber.Equals(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber) &&
                            Scanner.Model.Equals(FindScannerDataBINDER.OnlineScannerList[index].Model) && 
                            Scanner.ParentScannerID != FindScannerDataBINDER.OnlineScannerList[index].ParentScannerID)
                        {
                            FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Discovered";
                            ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                            break;
                        }
                    }
                    // AddScanner and the status loop below run before dataObj is taken; only the
                    // follow-up work further down is serialised.
                    FindScannerDataBINDER.AddScanner(Scanner);
                    RecordActivity("Discovered", Scanner.Clone());

                    //If scanner was set to defaults, update flags
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if (Scanner.SerialNumber.Equals(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber) &&
                            Scanner.Model.Equals(FindScannerDataBINDER.OnlineScannerList[index].Model))
                        {
                            // The order of these tests matters. An empty CurrentActivity becomes
                            // Discovered. "RebootingToDefaults" hands the row to
                            // UpdateScannerAfterSetToDefault. A child reset to defaults moves to
                            // ChildRebootedAfterDefaults with an empty new activity. Any other row
                            // that is not rebooting becomes Discovered, while a row rebooting
                            // after a firmware update keeps its current status.
                            if (FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity == "")
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Discovered";
                                ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                            }
                            else if (FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity == "RebootingToDefaults")
                            {
                                UpdateScannerAfterSetToDefault(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber, FindScannerDataBINDER.OnlineScannerList[index].Model);
                            }
                            else if (FindScannerDataBINDER.OnlineScannerList[index].IsChildSettoDefault)
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity = "ChildRebootedAfterDefaults";
                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "";
                                ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                            }
                            else if (!FindScannerDataBINDER.OnlineScannerList[index].IsRebooting)
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Discovered";
                                ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                            }
                        }
                    }
                }
                else
                {
                    hasAuxPorts = true;
                }
            }

            // ExistingScannerUpdated holds the result of the last status change made in the loops
            // above.
            if (ExistingScannerUpdated)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));
            }

            // A batch of exactly one entry, which must then be of unknown type, ends here with no
            // filter pass and no follow-up.
            if (hasAuxPorts)
            {
                if (DiscoveredScanners != null)
                {
                    if (DiscoveredScanners.Length == 1)
                    {
                        return;
                    }
                }
            }
            this.Dispatcher.Invoke(DispatcherPriority.Send, new OnApplyfilters(ucFilter_ApplyFilter));
            // The fixed 500 ms pause comes after the filters are applied and before dataObj is
            // taken.
            Thread.Sleep(500);
            

            // Determine intended action
            lock (dataObj)
            {
                if (FindScannerDataBINDER.HotSwap)
                {
                    if (_ScannerAction == GlobalEnumerations.FindScannerMode.Update)
                    {
                        bool UpdatedFirmware = false;
                        // In hot-swap Update mode, rediscovered rows waiting for their post-update
                        // configuration get it. Only when no row in the batch did is a new update
                        // pass started, and in hot-swap mode that pass takes rows flagged
                        // IsHotSwapped. It re-enters dataObj.
                        foreach (RSMScanner Scanner in DiscoveredScanners)
                        {
                            for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                            {
                                if (Scanner.SerialNumber.Equals(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber) &&
                                    Scanner.Model.Equals(FindScannerDataBINDER.OnlineScannerList[index].Model) &&
                                     FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate)
                                {
                                    ucFindScannerMultiButtonBar_LoadConfiguration(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber, FindScannerDataBINDER.OnlineScannerList[index].Model);
                                    UpdatedFirmware = true;
                                }
                            }
                        }
                        if (!UpdatedFirmware)
                        {
                            ucFindScannerMultiButtonBar_UpdateFirmware();
                        }
                    }
                    else
                    {
                        // In hot-swap mode with any action other than Update, the parameterless
                        // configuration load runs, and this method does not choose its rows.
                        ucFindScannerMultiButtonBar_LoadConfiguration();
                    }
                }
                else
                {
                    // Outside hot-swap mode, rediscovery only resumes rows waiting for their
                    // post-update configuration, matched by serial number and model.
                    foreach (RSMScanner Scanner in DiscoveredScanners)
                    {
                        for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                        {
                            if (Scanner.SerialNumber.Equals(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber) &&
                                Scanner.Model.Equals(FindScannerDataBINDER.OnlineScannerList[index].Model) && 
                                FindScannerDataBINDER.OnlineScannerList[index].ConfigureAfterUpdate)
                            {
                                ucFindScannerMultiButtonBar_LoadConfiguration(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber, FindScannerDataBINDER.OnlineScannerList[index].Model);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Under dataObj, the first row matching each lost scanner gets a status change. The list
        /// is refreshed if needed, and the scanner is then removed from the bound data and
        /// recorded. Rebooting rows are not marked Disconnected, because the drop is expected; a
        /// row rebooting to defaults has its status moved to an empty string.
        /// </summary>
        public void ScannerLost(Object sender, RSMScannerDiscoveryArgs e)
        {
            RSMScanner[] LostScanners = e.Scanners;

            bool ExistingScannerUpdated = false;

            lock (dataObj)
            {
                foreach (RSMScanner Scanner in LostScanners)
                {
                    for (int index = 0; index < FindScannerDataBINDER.OnlineScannerList.Count; index++)
                    {
                        if (Scanner.SerialNumber.Equals(FindScannerDataBINDER.OnlineScannerList[index].SerialNumber) &&
                            Scanner.Model.Equals(FindScannerDataBINDER.OnlineScannerList[index].Model))
                        {
                            if (FindScannerDataBINDER.OnlineScannerList[index].IsRebooting)
                            {
                                if (FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity == "RebootingToDefaults")
                                {
                                    ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, "");
                                }
                            }
                            else
                            {
                                FindScannerDataBINDER.OnlineScannerList[index].NewActivity = "Disconnected";
                                ExistingScannerUpdated = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[index], FindScannerDataBINDER.OnlineScannerList[index].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[index].NewActivity);
                            }
                            break;
                        }
                    }
                    // ExistingScannerUpdated is not reset for each scanner. Once it is true, a
                    // refresh runs for this scanner and for every later one in the batch.
                    if (ExistingScannerUpdated)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Send, new OnRefreshRequest(refreshScannerList));
                    }

                    // RemoveScanner and the Disconnected record run for each lost scanner, whether
                    // or not a row matched it.
                    FindScannerDataBINDER.RemoveScanner(Scanner);
                    RecordActivity("Disconnected", Scanner.Clone());
                }
            }
            // After the lock is released, a 500 ms pause comes before the filters are applied
            // again on the UI thread.
            Thread.Sleep(500);
            this.Dispatcher.Invoke(DispatcherPriority.Send, new OnApplyfilters(ucFilter_ApplyFilter));
        }
    }
}
