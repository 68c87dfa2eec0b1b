/*
 * Loads a configuration onto a discovered scanner row and follows that operation through progress,
 * completion, reset to defaults and delay timeouts. The load method first refuses to run while a
 * relevant root scanner is selected in the data or stats view. It then either starts a reset to
 * defaults or starts an asynchronous upload tagged with a new Guid in the row's UserState. The
 * completion handler finds rows by that UserState, while the progress, reset and timeout handlers
 * match rows on serial number and model. Each handler changes row status through
 * UpdateCascadedScannerStatuses and calls refreshScannerList on the dispatcher only when that
 * returns true.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using NGScannerCommunication;
using NGSolutionGlobals;
using NGCustomControls;
using NGHelp;
using NGDialogs;
using NGApplicationManager;

namespace NGDiscoveredScannerListContent
{
    public partial class DiscoveredScannerList : UserControl
    {
        /// <summary>
        /// The selection checks run on every row the loop visits, so any root row visited before
        /// the target (or the target's own root) that is selected in the data or stats view stops
        /// the load with a dialog. Rows after the first match are never checked, because the loop
        /// breaks there.
        /// </summary>
        private void ucFindScannerMultiButtonBar_LoadConfiguration(string SerialNumber, string Model)
        {
            // dataObj is also locked by the configure completion and progress handlers, so their
            // row updates cannot interleave with this scan.
            lock (dataObj)
            {
                // Stays false unless a matching row reaches an UpdateCascadedScannerStatuses call,
                // so a rejected or unmatched load never refreshes the list.
                bool refresh = false;

                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    // ParentScannerID <= 0 marks a root row, which is tested directly; the method
                    // returns before any row state changes.
                    if ((FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID <= 0)
                        && ((ApplicationManager.GetManager().IsSelectedInDataView(FindScannerDataBINDER.OnlineScannerList[i]) == true)
                        || (ApplicationManager.GetManager().IsSelectedInStatsView(FindScannerDataBINDER.OnlineScannerList[i]) == true)))
                    {
                        ShowMessageDialog(GlobalEnumerations.MessageDialogType.EditingConfigurationLoadInvalid, FindScannerDataBINDER.OnlineScannerList[i]);
                        return;
                    }
                    // A child row is judged by its root from GetRootScanner, so selecting a parent
                    // in either view also blocks loads for its cascaded scanners.
                    if ((FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID > 0) 
                        && ((ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i])) == true)
                        || (ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i])) == true)))
                    {
                        ShowMessageDialog(GlobalEnumerations.MessageDialogType.EditingConfigurationLoadInvalid, FindScannerDataBINDER.OnlineScannerList[i]);
                        return;
                    }
                    // Only a visible row with the same serial number and model is acted on; a
                    // hidden row with the same identity is skipped.
                    if ((FindScannerDataBINDER.OnlineScannerList[i].SerialNumber.Equals(SerialNumber))
                        && FindScannerDataBINDER.OnlineScannerList[i].Model.Equals(Model)
                        && (FindScannerDataBINDER.OnlineScannerList[i].RowVisibility == Visibility.Visible))
                    {
                        if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                        }
                        // An Update in progress keeps its mode; any other mode becomes
                        // LoadFromScanner. _ScannerAction is a field shared with the rest of the
                        // class.
                        if (_ScannerAction != GlobalEnumerations.FindScannerMode.Update)
                            _ScannerAction = GlobalEnumerations.FindScannerMode.LoadFromScanner;
                        // An empty FirmwareConfigurationUri and a failed LoadDOM both end in the
                        // same plugin-not-found error; both break, so the refresh at the end of the
                        // method still runs.
                        if (FindScannerDataBINDER.OnlineScannerList[i].FirmwareConfigurationUri != "")
                        {
                            if (LoadDOM(FindScannerDataBINDER.OnlineScannerList[i].FirmwareConfigurationUri) == false)
                            {
                                // Each error path here follows the same sequence: set the RSM
                                // state to ErrorState, show the error text, count it in
                                // ErrorCount, record the activity, and push the row to "Error"
                                // through the cascade update.
                                ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.ErrorState, 500);
                                FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                                FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                                FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                                ErrorCount++;
                                // RecordActivity receives a clone of the row's Scanner, not the
                                // live Scanner object.
                                RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                                FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                                refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                                // The upload is not going to start, so ConfigureAfterUpdate is
                                // cleared before leaving the loop.
                                FindScannerDataBINDER.OnlineScannerList[i].ConfigureAfterUpdate = false;
                                break;
                            }
                        }
                        else
                        {
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.ErrorState, 500);
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                            FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkPluginNotFoundError");
                            ErrorCount++;
                            RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            FindScannerDataBINDER.OnlineScannerList[i].ConfigureAfterUpdate = false;
                            break;
                        }
                        // A null _ScannerObject counts as incompatible, the same as an Invalid
                        // compatibility result.
                        if ((_ScannerObject == null) || (ApplicationManager.GetManager().RSMScannerCompatibility(FindScannerDataBINDER.OnlineScannerList[i].Scanner, _ScannerObject) == GlobalEnumerations.ConfigurationCompatibilities.Invalid))
                        {
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.ErrorState, 500);
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                            // Unlike the earlier error paths, this one uses the
                            // incompatible-plugin message key rather than the plugin-not-found
                            // key.
                            FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetErrorMessage("tbkIncompatiblePlugInError");
                            ErrorCount++;
                            RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            FindScannerDataBINDER.OnlineScannerList[i].ConfigureAfterUpdate = false;
                            break;
                        }

                        // A Default configuration type resets the scanner to defaults and starts
                        // no upload, so ConfigureScannersAsync is not called in this branch.
                        if (FirmwareBundle.ConfigurationType == GlobalEnumerations.ConfigurationTypes.Default)
                        {
                            ApplicationManager.GetManager().RSMControl.SetScannerDefaults(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.SetDefaultsTypes.Initialize);
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Resetting to default... ";
                            FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = 0;
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Collapsed;
                            // A new UserState is issued even though no upload starts, so a pending
                            // upload completion that carries the old Guid no longer matches this
                            // row.
                            FindScannerDataBINDER.OnlineScannerList[i].UserState = Guid.NewGuid();
                            // Both branches leave SetToDefaultCompletionDelay true. When it is
                            // already true, it is first set false, so the property passes through
                            // a change instead of being assigned the value it already holds.
                            if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay)
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                                FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = true;
                            }
                            else
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = true;
                            }
                            // UpdateScannerAfterSetToDefault recognises a reset by this
                            // CurrentActivity or by "Resetting" in ActionMessage. The timeout
                            // handler checks the same message text.
                            FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "RebootingToDefaults";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            RecordActivity("Reset to Default", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            // This branch leaves ConfigureAfterUpdate unchanged, unlike the error
                            // and upload branches.
                            break;
                        }
                        else
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Uploading config: ";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionProgress = Visibility.Visible;
                            // The row is set Busy and its cascade status is updated before the
                            // upload is started.
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Busy";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = 0;
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Collapsed;
                            // UserState must be set before ConfigureScannersAsync is called.
                            // rsmCtrl_ConfigureScannersCompleted finds the row by comparing
                            // e.UserState with this value.
                            FindScannerDataBINDER.OnlineScannerList[i].UserState = Guid.NewGuid();
                            ApplicationManager.GetManager().RSMControl.ConfigureScannersAsync(FindScannerDataBINDER.OnlineScannerList[i].UserState, FindScannerDataBINDER.OnlineScannerList[i].Scanner, FindScannerDataBINDER.OnlineScannerList[i].FirmwareConfigurationUri);
                            RecordActivity("Loading configuration", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            FindScannerDataBINDER.OnlineScannerList[i].ConfigureAfterUpdate = false;
                        }
                        // Only the first matching row is handled; any later duplicate row with the
                        // same serial number and model is ignored.
                        break;
                    }

                }
                if (refresh)
                {
                    // Dispatcher.Invoke runs refreshScannerList synchronously on the UI thread
                    // while dataObj is still held.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
                }
            }
        }

        /// <summary>
        /// Finishes a reset to defaults for every row matching serial number and model, with no
        /// break, so duplicate rows are each handled. This method takes no lock. refresh is
        /// overwritten on each match, so only the last matching row's cascade result decides the
        /// final refresh. For example, if the first match returns true and a second returns false,
        /// no refresh happens.
        /// </summary>
        private void UpdateScannerAfterSetToDefault(String SerialNumber, string Model)
        {
            bool refresh = false;

            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                if (SerialNumber == FindScannerDataBINDER.OnlineScannerList[i].SerialNumber && Model == FindScannerDataBINDER.OnlineScannerList[i].Model)
                {
                    // Rows that are not mid-reset (no "Resetting" in the message and a different
                    // activity) are left untouched.
                    if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting") || FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity == "RebootingToDefaults")
                    {

                        RecordActivity("Upload complete", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                        FindScannerDataBINDER.OnlineScannerList[i].ConfigureAfterUpdate = false;
                        // CurrentActivity is forced to "Busy" so the cascade update sees a
                        // Busy-to-Available change, whatever state the reset left on the row.
                        FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "Busy";
                        FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Available";
                        refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                        FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Update complete";
                        FindScannerDataBINDER.OnlineScannerList[i].ShowActionCompleteIndicator = Visibility.Visible;
                        // The cascaded tree is rebuilt on the UI thread before RefreshScanner runs
                        // and before the RSM state is set to Ready.
                        this.Dispatcher.Invoke(DispatcherPriority.Send, (OnUpdateUIAfterSettoDefault)UpdateUIAfterSettoDefault);
                        FindScannerDataBINDER.RefreshScanner(FindScannerDataBINDER.OnlineScannerList[i].Scanner);
                        ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.Ready, 500);
                    }
                }
            }
            if (refresh)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
            }
        }

        /// <summary>
        /// Rebuilds the cascaded model from the current scanner and scale lists and assigns it as
        /// the tree's ItemsSource, so the tree rebinds to the new list. This method touches a WPF
        /// control, so it is called through the Dispatcher.
        /// </summary>
        private void UpdateUIAfterSettoDefault()
        {
            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }

        /// <summary>
        /// Runs when a scanner's delay timer expires. Hash must equal the row's DelayTimerHashCode,
        /// so a timer from an earlier action does not act on the current one.
        /// </summary>
        private void FindScannerDataBINDER_ScannerDelayTimeout(String SerialNumber, string Model, int Hash)
        {
            // This handler locks dataObjTimeDelay rather than dataObj, so it is not serialised
            // against the load, completion and progress handlers.
            lock (dataObjTimeDelay)
            {
                bool refresh = false;

                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    // A timer whose Hash does not match the row's DelayTimerHashCode finds no row.
                    // It then falls through to the removal at the end of the method.
                    if (SerialNumber == FindScannerDataBINDER.OnlineScannerList[i].SerialNumber && Model == FindScannerDataBINDER.OnlineScannerList[i].Model && Hash == FindScannerDataBINDER.OnlineScannerList[i].DelayTimerHashCode)
                    {
                        // A reset that times out marks the row as Disconnected with an "Error"
                        // status. The break leads to the refresh check and then to removal of the
                        // scanner below.
                        if (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Contains("Resetting"))
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "";
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Disconnected";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            break;
                        }
                        else
                        {
                            // A timeout on any other action pushes "UpdateChildAfterTimeout"
                            // through the cascade update. The method then refreshes and reapplies
                            // filters itself and returns, so the scanner is kept.
                            FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity = "";
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "UpdateChildAfterTimeout";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            if (refresh)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
                                this.Dispatcher.Invoke(DispatcherPriority.Send, (OnApplyfilters)ucFilter_ApplyFilter);
                            }
                        }

                        return;
                    }
                }
                if (refresh)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
                }
                // Reached when no row matched or when the reset branch broke out of the loop. The
                // scanner is removed by building an RSMScanner from serial number and model only,
                // and the filters are then reapplied.
                FindScannerDataBINDER.RemoveScanner(new RSMScanner(SerialNumber, Model, null));
                this.Dispatcher.Invoke(DispatcherPriority.Send, (OnApplyfilters)ucFilter_ApplyFilter);
            }
        }

        /// <summary>
        /// Finishes an asynchronous upload for every row whose UserState equals e.UserState; there
        /// is no break. Success and error both re-enable ActionEnabled. The exit check runs after
        /// dataObj is released.
        /// </summary>
        private void rsmCtrl_ConfigureScannersCompleted(object sender, RSMAsyncCompletedEventArgs e)
        {
            lock (dataObj)
            {
                bool refresh = false;

                // A non-null e.Error takes the error path, and the message text is built from
                // e.Status by GetDetailedRSMError.
                if (e.Error != null)
                {
                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                    {
                        if (FindScannerDataBINDER.OnlineScannerList[i].UserState == e.UserState)
                        {

                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.ErrorState, 500);
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                            FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetDetailedRSMError(e.Status);
                            ErrorCount++;
                            RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                    {
                        if (FindScannerDataBINDER.OnlineScannerList[i].UserState == e.UserState)
                        {

                            // On success the RSM state is set to Ready. The row's status is not
                            // changed here, because the progress handler moves it to "Available"
                            // at 100 percent, so refresh stays false on this path.
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.Ready, 500);
                            // RefreshConfigName works on a clone passed by ref. The live Scanner
                            // is updated only from a NoError result, by copying ConfigName and
                            // IsRSM2 to it, to the row, and to any attached Scale.
                            RSMScanner tmpScanner = FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone();
                            if (ApplicationManager.GetManager().RefreshConfigName(ref tmpScanner) == RSMStatus.NoError)
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].Scanner.ConfigName = tmpScanner.ConfigName;
                                FindScannerDataBINDER.OnlineScannerList[i].Scanner.IsRSM2 = tmpScanner.IsRSM2;
                                FindScannerDataBINDER.OnlineScannerList[i].ConfigurationName = tmpScanner.ConfigName;
                                if (FindScannerDataBINDER.OnlineScannerList[i].Scanner.Scale != null)
                                {
                                    FindScannerDataBINDER.OnlineScannerList[i].Scanner.Scale.ConfigurationName = FindScannerDataBINDER.OnlineScannerList[i].ConfigurationName;
                                }
                            }
                            else
                            {
                                // When the name cannot be refreshed, " *" is appended to a
                                // non-blank name that does not already end with it. For example,
                                // "Retail" becomes "Retail *", and a later failure leaves "Retail
                                // *" as it is. Only Scanner.ConfigName is tested, but both
                                // Scanner.ConfigName and ConfigurationName are appended.
                                if ((FindScannerDataBINDER.OnlineScannerList[i].Scanner.ConfigName.Trim().Length > 0) && (FindScannerDataBINDER.OnlineScannerList[i].Scanner.ConfigName.EndsWith(" *") == false))
                                {
                                    FindScannerDataBINDER.OnlineScannerList[i].Scanner.ConfigName += " *";
                                    FindScannerDataBINDER.OnlineScannerList[i].ConfigurationName += " *";
                                    if (FindScannerDataBINDER.OnlineScannerList[i].Scanner.Scale != null)
                                    {
                                        FindScannerDataBINDER.OnlineScannerList[i].Scanner.Scale.ConfigurationName = FindScannerDataBINDER.OnlineScannerList[i].ConfigurationName;
                                    }
                                }
                            }
                            RecordActivity("Upload complete", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            // The success total grows by one for each matching row.
                            _ActivityData.UpdateSuccessTotal += 1;

                        }
                    }
                }
                FindScannerDataBINDER.ActionEnabled = true;
                if (refresh)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
                }

            }
            // CheckExitCondition and ExitDSL run outside the lock, after the row updates are done.
            if (CheckExitCondition())
            {
                ExitDSL();
            }

        }

        /// <summary>
        /// Progress rows are matched on serial number and model, not UserState, and every matching
        /// row is updated.
        /// </summary>
        private void rsmCtrl_ConfigureScannersProgressChanged(object sender, ConfigureScannersProgressChangedEventArgs e)
        {
            lock (dataObj)
            {
                bool refresh = false;
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].SerialNumber == e.Scanner.SerialNumber
                     && FindScannerDataBINDER.OnlineScannerList[i].Model == e.Scanner.Model)
                    {
                        if (e.Status != RSMStatus.NoError)
                        {
                            ApplicationManager.GetManager().SetRSMScannerStateAsync(FindScannerDataBINDER.OnlineScannerList[i].Scanner, GlobalEnumerations.RSMScannerStates.ErrorState, 500);
                            // On a progress error the bar is forced to 100 percent and the row
                            // takes the same ErrorState, message and "Error" status as the other
                            // error paths.
                            FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = 100;
                            FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload error: ";
                            FindScannerDataBINDER.OnlineScannerList[i].ShowActionError = Visibility.Visible;
                            FindScannerDataBINDER.OnlineScannerList[i].RSMErrorMessage = GetDetailedRSMError(e.Status);
                            RecordActivity("Upload error", FindScannerDataBINDER.OnlineScannerList[i].Scanner.Clone());
                            FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Error";
                            refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                        }
                        else
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].ActionCompletePercentage = e.ProgressPercentage;
                            // Any value of 100 or more marks the upload complete, refreshes the
                            // scanner and moves the row to "Available"; lower values only update
                            // the percentage.
                            if (e.ProgressPercentage >= 100)
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].ActionMessage = "Upload complete";
                                FindScannerDataBINDER.OnlineScannerList[i].ShowActionCompleteIndicator = Visibility.Visible;
                                FindScannerDataBINDER.RefreshScanner(FindScannerDataBINDER.OnlineScannerList[i].Scanner);
                                FindScannerDataBINDER.OnlineScannerList[i].NewActivity = "Available";
                                refresh = UpdateCascadedScannerStatuses(FindScannerDataBINDER.OnlineScannerList[i], FindScannerDataBINDER.OnlineScannerList[i].CurrentActivity, FindScannerDataBINDER.OnlineScannerList[i].NewActivity);
                            }

                        }
                    }
                }
                if (refresh)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send, (OnRefreshRequest)refreshScannerList);
                }
            }
        }

    }
}
