/*
 * Runs the menu-bar commands of the discovered scanner list for firmware update, configuration
 * load and report printing. Firmware update checks the selected scanners: conflicts with the data
 * and stats views, Bluetooth restrictions, matching scanner types and plug-in availability. For
 * paired Bluetooth scanners these checks move to the getScannersAsync worker, and its completion
 * handler continues the same decision chain on the UI thread. Both routes end in SelectFirmware,
 * which shows the firmware picker, copies the chosen item into FirmwareBundle and queues the
 * update pass on the thread pool. Configuration load runs PreCheckIfScannerIsBusy first, then
 * stores the chosen file name and queues the load pass, while the report commands fill shared
 * report objects from the online or offline list and show them in a report dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NGSolutionGlobals;
using static NGSolutionGlobals.GlobalEnumerations;
using NGApplicationManager;
using NGScannerCommunication;
using NGDialogs;

namespace NGDiscoveredScannerListContent
{
    public partial class DiscoveredScannerList : UserControl
    {
        /// <summary>
        /// Handles the firmware-update command with two separate paths, one for several selected
        /// rows and one for exactly one. With nothing selected, neither branch runs and nothing
        /// happens, not even the tree rebuild.
        /// </summary>
        private void ucMenuBar_UpdateFirmware()
        {
            // Multi-select path: gathers the eligible selected scanners into listScanners, then
            // decides between the background Bluetooth check and the direct plug-in check.
            if (this.ucOnlineList.SelectedItems.Count > 1)
            {
                List<RSMScanner> listScanners = new List<RSMScanner>();
                // Filled by CompareRSMScanners below with the scanner that stands for the whole
                // list when plug-in lookup and dialogs run.
                RSMScanner scanner = null;
                // Refreshes the selection state before the loop reads IsSelected on each online
                // entry.
                UpdateSelection();
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].IsSelected)
                    {
                        // Every selected entry has this flag cleared, whether or not it is later
                        // skipped or added to the update list.
                        if (FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay == true)
                        {
                            FindScannerDataBINDER.OnlineScannerList[i].SetToDefaultCompletionDelay = false;
                        }
                        // A ParentScannerID of zero or less marks a top-level entry, so the entry
                        // itself is checked against the data and stats views.
                        if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID <= 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(FindScannerDataBINDER.OnlineScannerList[i])
                                || ApplicationManager.GetManager().IsSelectedInStatsView(FindScannerDataBINDER.OnlineScannerList[i]))
                            {
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, FindScannerDataBINDER.OnlineScannerList[i]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                // Only this scanner is dropped; the loop goes on with the rest.
                                // Each blocked scanner shows its own dialog, so three blocked
                                // scanners mean three dialogs in a row.
                                continue;
                            }
                        }
                        // An attached entry is blocked when its root scanner, found by
                        // GetRootScanner, is selected in either view.
                        if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID > 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]))
                                || ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i])))
                            {
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, FindScannerDataBINDER.OnlineScannerList[i]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                continue;
                            }
                        }
                        // Only a scanner that is not busy can trigger the Bluetooth restriction. A
                        // busy Bluetooth scanner falls through and is added to the list like any
                        // other.
                        if (!FindScannerDataBINDER.OnlineScannerList[i].IsBusy)
                        {
                            if (ApplicationManager.GetManager().IsBluetoothScanner(FindScannerDataBINDER.OnlineScannerList[i].Scanner))
                            {
                                ShowFirmwareDownloadRestrictionWarning();
                                // Setting the list to null aborts the whole multi-update after the
                                // warning: the null test below skips every later step, though the
                                // tree is still rebuilt.
                                listScanners = null;
                                break;
                            }
                        }
                        // Reached by every selected scanner that was not skipped by a view
                        // conflict, including busy ones.
                        listScanners.Add(FindScannerDataBINDER.OnlineScannerList[i].Scanner);
                    }
                }
                // If every selected scanner was skipped, the list is empty and no further dialog
                // appears; only the tree is rebuilt.
                if (listScanners != null)
                {
                    if (listScanners.Count > 0)
                    {
                        // A single paired Bluetooth scanner in the list sends the whole list to
                        // the background worker, which runs CompareRSMScanners and the
                        // secondary-firmware checks off the UI thread.
                        if (listScanners.Exists(s => s.BluetoothState == RSMConstants.BT_SCANNER_PAIRED))
                        {
                            // The handlers are attached for each run and detached again in the
                            // completion handler. Without that, a second update would run DoWork
                            // and the completion handler twice.
                            getScannersAsync.DoWork += getScannersAsync_DoWork;
                            getScannersAsync.RunWorkerCompleted += getScannersAsync_RunWorkerCompleted;
                            
                            //keep selected scanners in list
                            asyncFirmwareUpdateData qry = new asyncFirmwareUpdateData();
                            qry.scannerList = listScanners;
                            
                            Mouse.OverrideCursor = Cursors.Wait;
                            // The worker is started before the modal wait dialog opens. ShowDialog
                            // blocks here until the completion handler closes waitDialog.
                            getScannersAsync.RunWorkerAsync(qry);
                            waitDialog = new WaitAnimationDialog();
                            waitDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                            waitDialog.ShowDialog();
                        }
                        else
                        {
                            //This applies to all the non-Bluetooth scanners.
                            if (ApplicationManager.GetManager().CompareRSMScanners(listScanners, out scanner) == true)
                            {
                                // The wait cursor covers only the plug-in lookup and is reset
                                // right after it, before any dialog opens.
                                Mouse.OverrideCursor = Cursors.Wait;
                                ScannerPlugIn pIn = ApplicationManager.GetManager().GetSupportedPlugin(scanner);
                                Mouse.OverrideCursor = Cursors.Arrow;
                                // Three outcomes: an available plug-in goes on to selection, an
                                // installed but unavailable one gives the no-paired-scanner error,
                                // and a null or other plug-in gives the no-plug-in dialog.
                                if (pIn != null && pIn.IsAvailable == true)
                                {
                                    // The looked-up plug-in and the scanner's own LatestPlugIn
                                    // must both be available. Otherwise firmware download counts
                                    // as unsupported.
                                    if (scanner.LatestPlugIn.IsAvailable == true)
                                    {
                                        //This scenario deals will pre-firmware-v3 Bluetooth scanners
                                        if (scanner.BluetoothState == RSMConstants.BT_SCANNER_PAIRED)
                                        {
                                            Mouse.OverrideCursor = Cursors.Wait;
                                            // A failed readiness check stops the command here.
                                            // This return also skips the tree rebuild at the end
                                            // of the branch.
                                            if (!ApplicationManager.GetManager().IsBluetoothScannersFirmwareDownloadReady(listScanners))
                                            {
                                                Mouse.OverrideCursor = Cursors.Arrow;
                                                MessageDialog errorMessageDialog = new MessageDialog();
                                                errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_BLUETOOTH_NOT_READY_ERROR);
                                                errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                                errorMessageDialog.ShowDialog();
                                                return;
                                            }
                                            else
                                            {
                                                Mouse.OverrideCursor = Cursors.Arrow;
                                            }
                                        }
                                        // The true flag makes SelectFirmware open the
                                        // multiple-selection form of the firmware dialog.
                                        SelectFirmware(scanner, pIn, true);
                                    }
                                    else
                                        ShowFirmwareDownloadNotSupportedError();
                                }
                                else if (pIn != null && pIn.Status == ScannerPluginStatuses.Installed)
                                    ShowFirmwareDownloadNoPairedScannerError();
                                else
                                    ShowNoPlugInAvailable(scanner);
                            }
                            else
                            {
                                // CompareRSMScanners returned false for the collected list, which
                                // this code reports as a mixed-type selection.
                                MessageDialog errorMessageDialog = new MessageDialog();
                                errorMessageDialog.SetMessageDialogType(MessageDialogType.MIXED_TYPE_ERROR);
                                errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                errorMessageDialog.ShowDialog();
                                errorMessageDialog = null;
                            }
                        }
                    }
                }
                // The cascaded tree is rebuilt from the online scanner and scale lists and rebound
                // to the tree view, so changes made above, such as the cleared delay flags, show
                // up in it.
                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
            else if (this.ucOnlineList.SelectedItems.Count == 1)
            {
                // Single-select path: the first selected item is the only one, and its scanner
                // drives every check.
                UpdateSelection(); //returns the datagrid with the selected scanners
                RSMScanner scanner = ucOnlineList.SelectedItems[0].Scanner;
                // A paired Bluetooth scanner goes through the same background worker as the multi
                // path, with a one-item list. The completion handler later sees Count == 1 and
                // opens the single-selection dialog.
                if (scanner.BluetoothState == RSMConstants.BT_SCANNER_PAIRED)
                {
                    List<RSMScanner> listScanners = new List<RSMScanner>();
                    listScanners.Add(scanner);

                    getScannersAsync.DoWork += getScannersAsync_DoWork;
                    getScannersAsync.RunWorkerCompleted += getScannersAsync_RunWorkerCompleted;

                    asyncFirmwareUpdateData qry = new asyncFirmwareUpdateData();
                    qry.scannerList = listScanners;

                    Mouse.OverrideCursor = Cursors.Wait;
                    getScannersAsync.RunWorkerAsync(qry);
                    waitDialog = new WaitAnimationDialog();
                    waitDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                    waitDialog.ShowDialog();
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // The plug-in is looked up before the Bluetooth and view checks, so the lookup
                    // runs even when those checks end the command.
                    ScannerPlugIn pIn = ApplicationManager.GetManager().GetSupportedPlugin(scanner);
                    Mouse.OverrideCursor = Cursors.Arrow;

                    List<RSMScanner> listScanners = new List<RSMScanner>();

                    // Unlike the multi path, this warning does not depend on IsBusy. Any scanner
                    // that IsBluetoothScanner accepts gets the warning and no update.
                    if (ApplicationManager.GetManager().IsBluetoothScanner(scanner))
                    {
                        ShowFirmwareDownloadRestrictionWarning();
                    }
                    else
                    {
                        // Same view-conflict rule as in the multi path, but here the command ends
                        // at once. The return also skips the tree rebuild below.
                        if (this.ucOnlineList.SelectedItems[0].ParentScannerID <= 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(this.ucOnlineList.SelectedItems[0])
                                || ApplicationManager.GetManager().IsSelectedInStatsView(this.ucOnlineList.SelectedItems[0]))
                            {
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, this.ucOnlineList.SelectedItems[0]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                return;
                            }
                        }

                        if (this.ucOnlineList.SelectedItems[0].ParentScannerID > 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(this.ucOnlineList.SelectedItems[0]))
                                || ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(this.ucOnlineList.SelectedItems[0])))
                            {
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, this.ucOnlineList.SelectedItems[0]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                return;
                            }
                        }

                        // From here the plug-in branches match the multi path, except that
                        // SelectFirmware gets false for the single-selection dialog.
                        if (pIn != null && pIn.IsAvailable == true)
                        {
                            if (scanner.LatestPlugIn.IsAvailable == true)
                            {
                                //This scenario deals will pre-firmware-v3 Bluetooth scanners
                                if (scanner.BluetoothState == RSMConstants.BT_SCANNER_PAIRED)
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;
                                    
                                    // The scanner is put in a one-item list only because the
                                    // readiness check takes a list.
                                    listScanners.Add(scanner);
                                    
                                    if (!ApplicationManager.GetManager().IsBluetoothScannersFirmwareDownloadReady(listScanners))
                                    {
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                        MessageDialog errorMessageDialog = new MessageDialog();
                                        errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_BLUETOOTH_NOT_READY_ERROR);
                                        errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                        errorMessageDialog.ShowDialog();
                                        return;
                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                    }
                                }

                                //This scenario deals with all non-Bluetooth scanners, and
                                //firmware-v3-Bluetooth scanners
                                SelectFirmware(scanner, pIn, false);
                            }
                            else
                                ShowFirmwareDownloadNotSupportedError();
                        }
                        else if (pIn != null && pIn.Status == ScannerPluginStatuses.Installed)
                            ShowFirmwareDownloadNoPairedScannerError();
                        else
                            ShowNoPlugInAvailable(scanner);
                    }
                }
                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
        }

        /// <summary>
        /// Runs after getScannersAsync_DoWork finishes (BackgroundWorker raises it on the thread
        /// that started the worker) and finishes the firmware-update decision with the worker's
        /// result.
        /// </summary>
        private void getScannersAsync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The wait dialog is closed first, which ends the ShowDialog call that started this
            // worker.
            waitDialog.Close();
            Mouse.OverrideCursor = Cursors.Arrow;
            // Detaching both handlers here pairs with the attach before each RunWorkerAsync, so
            // each handler runs once per run.
            getScannersAsync.RunWorkerCompleted -= getScannersAsync_RunWorkerCompleted;
            getScannersAsync.DoWork -= getScannersAsync_DoWork;

            // A bool result means the worker stopped early: true when a scanner failed the
            // secondary-firmware check, false when CompareRSMScanners rejected the list. Either
            // way no firmware dialog opens.
            if (e.Result is Boolean)
            {
                if ((bool)e.Result == true)
                    ShowFirmwareDownloadNoPairedScannerError();
                else
                {
                    MessageDialog errorMessageDialog = new MessageDialog();
                    errorMessageDialog.SetMessageDialogType(MessageDialogType.MIXED_TYPE_ERROR);
                    errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                    errorMessageDialog.ShowDialog();
                    errorMessageDialog = null;
                }
                return;
            }

            // Any other result is the request object sent by the caller, now holding the
            // representative scanner and its plug-in.
            asyncFirmwareUpdateData finalData = e.Result as asyncFirmwareUpdateData;
            ScannerPlugIn pIn = finalData.plugin;
            RSMScanner selectedScanner = finalData.rsmScanner;
            List<RSMScanner> listScanners = finalData.scannerList;

            if (pIn != null && pIn.IsAvailable == true)
            {
                if (selectedScanner.LatestPlugIn.IsAvailable == true)
                {
                    //This scenario deals will pre-firmware-v3 Bluetooth scanners
                    if (selectedScanner.BluetoothState == RSMConstants.BT_SCANNER_PAIRED)
                    {
                        // The wait cursor is shown while the readiness check runs for the whole
                        // list, and reset on both outcomes.
                        Mouse.OverrideCursor = Cursors.Wait;
                        
                        if (!ApplicationManager.GetManager().IsBluetoothScannersFirmwareDownloadReady(listScanners))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            MessageDialog errorMessageDialog = new MessageDialog();
                            errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_BLUETOOTH_NOT_READY_ERROR);
                            errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                            errorMessageDialog.ShowDialog();
                            errorMessageDialog = null;
                            return;
                        }
                        else
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }

                    //This scenario deals with all non-Bluetooth scanners, and
                    //firmware-v3-Bluetooth scanners
                    if (listScanners != null && listScanners.Count == 1)
                    {
                        SelectFirmware(selectedScanner, pIn, false);
                    }
                    else
                    {
                        SelectFirmware(selectedScanner, pIn, true);
                    }
                }
                else
                    ShowFirmwareDownloadNotSupportedError();
            }
            else if (pIn != null && pIn.Status == ScannerPluginStatuses.Installed)
                ShowFirmwareDownloadNoPairedScannerError();
            else
                ShowNoPlugInAvailable(selectedScanner);

            // Resets the cursor after every branch, including branches that never changed it.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on a worker thread and reports its outcome through e.Result in one of three forms:
        /// true, false, or the request object with rsmScanner and plugin filled in.
        /// </summary>
        private void getScannersAsync_DoWork(object sender, DoWorkEventArgs e)
        {
            RSMScanner scanner;
            asyncFirmwareUpdateData qry = e.Argument as asyncFirmwareUpdateData;
            // On success, CompareRSMScanners supplies the scanner that stands for the list. The
            // plug-in is looked up for it before the per-scanner check.
            if (ApplicationManager.GetManager().CompareRSMScanners(qry.scannerList, out scanner) == true)
            {
                //This scenario deals with pre-firmware-v3 Bluetooth scanners
                ScannerPlugIn pIn = ApplicationManager.GetManager().GetSupportedPlugin(scanner);

                foreach (RSMScanner s in qry.scannerList)
                {
                    // The first scanner with an empty SecondaryFirmware and a BluetoothState above
                    // BT_SCANNER_LOST ends the work with true. For example, with two scanners
                    // where only the second matches, the loop stops at the second and the
                    // completion handler shows the no-paired-scanner error.
                    if (string.IsNullOrEmpty(s.SecondaryFirmware) && s.BluetoothState > RSMConstants.BT_SCANNER_LOST)
                    {
                        e.Result = true;
                        return;
                    }
                }

                // The request object is reused as the result, so the completion handler gets the
                // caller's scannerList back next to the chosen scanner and plug-in.
                qry.rsmScanner = scanner;
                qry.plugin = pIn;

                e.Result = qry;
            }
            else
            {
                //This scenario deals with firmware-v3-Bluetooth scanners
                foreach (RSMScanner s in qry.scannerList)
                {
                    // The same per-scanner check runs when the comparison fails. So a matching
                    // scanner gives the no-paired-scanner error even in a mixed list, and only
                    // when none matches does the result fall to false.
                    if (string.IsNullOrEmpty(s.SecondaryFirmware) && s.BluetoothState > RSMConstants.BT_SCANNER_LOST)
                    {
                        e.Result = true;
                        return;
                    }
                }

                e.Result = false;
            }
        }

        /// <summary>
        /// Opens the firmware picker for scanner and plugin. When the picker returns a
        /// FirmwareUpdateItem, it stores the choice in FirmwareBundle and starts the update pass in
        /// the background.
        /// </summary>
        private void SelectFirmware(RSMScanner scanner, ScannerPlugIn plugin, bool multiple)
        {
            // The selection count is saved before the dialog opens. The dialog can shrink the
            // selection, and the comparison below needs the old count.
            int numOfScannersSelected = this.ucOnlineList.SelectedItems.Count;
            // Callers reach this only with a non-null plugin, because each of them tests pIn !=
            // null first; SupportsFirmwareDownload reads the plugin's version list without a null
            // check.
            if (SupportsFirmwareDownload(plugin) == true)
            {
                ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
                if (multiple)
                {
                    popUpDialog.SetDialogDisplayType(LoadDialogType.FIRMWARE_SELECT_MULTIPLE, scanner, plugin);
                }
                else
                {
                    popUpDialog.SetDialogDisplayType(LoadDialogType.FIRMWARE_SELECT, scanner, plugin);
                }
                popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                // ShowDialog blocks until the picker closes, so the selection counts below reflect
                // any changes made while it was open.
                popUpDialog.ShowDialog();

                if (this.ucOnlineList.SelectedItems.Count > 0)
                {
                    // Example: three scanners were selected, the dialog returns with two still
                    // selected and a firmware item chosen. The selection error is shown, and the
                    // update below still runs for the remaining selection.
                    if (numOfScannersSelected > this.ucOnlineList.SelectedItems.Count && popUpDialog.ReturnDataObject != null
                        && popUpDialog.ReturnDataObject.GetType().ToString().EndsWith("FirmwareUpdateItem"))
                    {
                        ShowScannerSelectionError();
                    }

                    // The return type is matched by the end of its full type name, so only a
                    // FirmwareUpdateItem result starts an update; null or any other object does
                    // nothing.
                    if ((popUpDialog.ReturnDataObject != null)
                        && (popUpDialog.ReturnDataObject.GetType().ToString().EndsWith("FirmwareUpdateItem")))
                    {
                        // FirmwareBundle is set before the work is queued, so the update pass
                        // finds the chosen firmware file, configuration file, plug-in version and
                        // configuration type already in place.
                        FirmwareBundle.FirmwareFileUri = (popUpDialog.ReturnDataObject as FirmwareUpdateItem).FirmwareFileUri;
                        FirmwareBundle.ConfigurationFileUri = (popUpDialog.ReturnDataObject as FirmwareUpdateItem).ConfigurationFileUri;
                        FirmwareBundle.PlugInVersionObject = (popUpDialog.ReturnDataObject as FirmwareUpdateItem).PlugInVersionObject;
                        FirmwareBundle.ConfigurationType = (popUpDialog.ReturnDataObject as FirmwareUpdateItem).ConfigurationType;
                        // On a worker, like the configuration pass: the update pass takes dataObj.
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate { ucFindScannerMultiButtonBar_UpdateFirmware(); });
                    }
                }
                else
                {
                    // If the selection was emptied while the dialog was open, a chosen firmware
                    // item only brings the selection error and no update starts.
                    if ((popUpDialog.ReturnDataObject != null)
                        && (popUpDialog.ReturnDataObject.GetType().ToString().EndsWith("FirmwareUpdateItem")))
                    {
                        ShowScannerSelectionError();
                    }
                }

                popUpDialog = null;
            }
            else
                ShowFirmwareDownloadNotSupportedError();
        }

        /// <summary>
        /// Shows the warning used when a Bluetooth scanner blocks a firmware download; every caller
        /// stops the update after it.
        /// </summary>
        private void ShowFirmwareDownloadRestrictionWarning()
        {
            MessageDialog errorMessageDialog = new MessageDialog();
            errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_SCANNERS_ATTACHED_WARNING);
            errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            errorMessageDialog.ShowDialog();
            errorMessageDialog = null;
        }

        /// <summary>
        /// Shows the unsupported-download error, used when the plug-in has no multiple-download
        /// capability or the scanner's LatestPlugIn is not available.
        /// </summary>
        private void ShowFirmwareDownloadNotSupportedError()
        {
            MessageDialog errorMessageDialog = new MessageDialog();
            errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_NOT_SUPPORTED_ERROR);
            errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            errorMessageDialog.ShowDialog();
            errorMessageDialog = null;
        }

        /// <summary>
        /// Shows the no-paired-scanner error used by the secondary-firmware check and by the
        /// installed-but-unavailable plug-in branch.
        /// </summary>
        private void ShowFirmwareDownloadNoPairedScannerError()
        {
            MessageDialog errorMessageDialog = new MessageDialog();
            errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_DOWNLOAD_NO_PAIRED_SCANNER_ERROR);
            errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            errorMessageDialog.ShowDialog();
            errorMessageDialog = null;
        }

        /// <summary>
        /// Shows the selection error SelectFirmware raises when the selection shrank or emptied
        /// while the firmware picker was open.
        /// </summary>
        private void ShowScannerSelectionError()
        {
            MessageDialog errorMessageDialog = new MessageDialog();
            errorMessageDialog.SetMessageDialogType(MessageDialogType.FIRMWARE_SINGLE_SELECT_MULTIPLE_ERROR);
            errorMessageDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            errorMessageDialog.ShowDialog();
            errorMessageDialog = null;
        }

        /// <summary>
        /// Returns true as soon as any version in the plug-in's list offers one of the two
        /// multiple-download capabilities. An empty version list, or versions with other
        /// capabilities only, give false.
        /// </summary>
        private bool SupportsFirmwareDownload(ScannerPlugIn plugin)
        {
            foreach (ScannerPlugInVersion piv in plugin.ScannerPlugInVersionList.Values)
            {
                if ((piv.FirmwareDownloadCapability == FirmwareDownloadCapabilities.FirmwareDownloadOnlyMultiple) ||
                    (piv.FirmwareDownloadCapability == FirmwareDownloadCapabilities.FirmwareDownloadAndConfigurationMultiple))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the no-plug-in dialog for the given scanner; the firmware-update branches use it
        /// when no usable plug-in was found.
        /// </summary>
        private void ShowNoPlugInAvailable(RSMScanner scanner)
        {
            MessageDialog noPlugInDI = new MessageDialog();
            noPlugInDI.SetMessageDialogType(MessageDialogType.NO_PLUGINS, scanner);
            noPlugInDI.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            noPlugInDI.ShowDialog();
            noPlugInDI = null;
        }

        /// <summary>
        /// To check to determine if selected scanner is busy.
        /// </summary>
        private bool PreCheckIfScannerIsBusy()
        {
            // Despite the name, the check is the same view-conflict rule as in the firmware
            // update: a selected scanner, or its root scanner, that is selected in the data or
            // stats view.
            try
            {
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i].IsSelected)
                    {
                        if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID <= 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(FindScannerDataBINDER.OnlineScannerList[i])
                                || ApplicationManager.GetManager().IsSelectedInStatsView(FindScannerDataBINDER.OnlineScannerList[i]))
                            {
                                // The blocked scanner is deselected before the dialog opens, so it
                                // is no longer selected when the user tries again. Only the first
                                // conflict is reported, because the method returns right after.
                                FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, FindScannerDataBINDER.OnlineScannerList[i]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                return true;
                            }
                        }
                        if (FindScannerDataBINDER.OnlineScannerList[i].ParentScannerID > 0)
                        {
                            if (ApplicationManager.GetManager().IsSelectedInDataView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i]))
                                || ApplicationManager.GetManager().IsSelectedInStatsView(GetRootScanner(FindScannerDataBINDER.OnlineScannerList[i])))
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                                MessageDialog mdInfo = new MessageDialog();
                                mdInfo.SetMessageDialogType(MessageDialogType.HOST_DETACHED_TERMINAL, FindScannerDataBINDER.OnlineScannerList[i]);
                                mdInfo.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
                                mdInfo.ShowDialog();
                                mdInfo = null;
                                return true;
                            }
                        }
                    }
                }
                // With no conflict found, the tree is rebuilt from the online lists and false is
                // returned so the caller goes on.
                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
                return false;
            }
            catch (IndexOutOfRangeException)
            {
                // An IndexOutOfRangeException during the scan counts as no conflict. In that case
                // the tree rebuild above is skipped.
                return false;
            }
        }

        /// <summary>
        /// Lets the user pick a configuration file and queues the load pass for the selected
        /// scanners on the thread pool.
        /// </summary>
        private void ucMenuBar_LoadConfiguration()
        {
            string[] result = null;

            // A busy scanner always stops the load.
            if (PreCheckIfScannerIsBusy())
                return;

            if (this.ucOnlineList.SelectedItems.Count > 0)
            {
                // The start folder and file filter for the open dialog come from the application
                // settings. The false argument is passed on to NGCommonDialogs.OpenConfiguration
                // as given.
                result = NGCommonDialogs.OpenConfiguration(ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/location"),
                                                           ApplicationManager.GetManager().Resources.GetSettingNode("/appconfig/settings/file/configuration/filter"), false);
                // A null result ends the command with no change. An empty array falls through the
                // length test below and also does nothing.
                if (result == null)
                {
                    return;
                }

                if (result.Length > 0)
                {
                    // Only the first returned path is used. It is stored in FileName before the
                    // work is queued, so the load pass can read it.
                    this.FileName = result[0];
                    // The pass runs on a worker, as it does for hot swap: it takes dataObj, which
                    // the scanner events hold while they wait on the UI thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate { ucFindScannerMultiButtonBar_LoadConfiguration(); });
                    // The mode is set on the UI thread after the work item is queued.
                    this._ScannerAction = FindScannerMode.LoadDefaultsMisc;
                }
            }
        }

        /// <summary>
        /// Stamps the activity data with the current time and the error count, then shows it in the
        /// activity report dialog.
        /// </summary>
        private void ucMenuBar_PrintActivityReport()
        {
            ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
            _ActivityData.SessionEndDate = DateTime.Now;
            _ActivityData.Errors = ErrorCount.ToString();
            popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            popUpDialog.SetReportDialogDisplayType(LoadDialogType.REPORT_PRINT_ACTIVITY, _ActivityData);
            popUpDialog.ShowDialog();
            popUpDialog = null;
        }

        private void ucMenuBar_PrintInventoryReportOnline()
        {
            // The report list is cleared first, so each print holds only the current online
            // entries and not the ones from earlier prints.
            _InventoryDataOnline.ReportScanItem.Clear(); //clears old report list
            int count;
            for (count = 0; count < FindScannerDataBINDER.OnlineScannerList.Count; count++)
            {
                // Each entry is built from the Clone() result, and the report time stamp and
                // status are set on that result.
                RSMScanner scanner = FindScannerDataBINDER.OnlineScannerList[count].Scanner.Clone();
                // The custom format gives a two-digit day, abbreviated month name, four-digit year
                // and 24-hour time. The month name and the '/' separator follow the current
                // culture.
                scanner.TimeStamp = FindScannerDataBINDER.OnlineScannerList[count].TimeStamp.ToString("dd/MMM/yyyy HH:mm");
                scanner.Status = "Connected";

                // Only entries for which IsFiltered returns true with the current filter control
                // are added to the report.
                if (IsFiltered(FindScannerDataBINDER.OnlineScannerList[count],
                    this.ucFilter, false))
                {
                    _InventoryDataOnline.ReportScanItem.Add(scanner);
                }
            }

            // The total counts report entries, not online scanners: ten online scanners with four
            // passing the filter give a total of four.
            _InventoryDataOnline.ScannerTotal = _InventoryDataOnline.ReportScanItem.Count;
            _InventoryDataOnline.Filter = GetFilterString();

            ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
            // The activity session end time is updated here as well, even though this dialog shows
            // the inventory data.
            _ActivityData.SessionEndDate = DateTime.Now;
            popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            popUpDialog.SetReportDialogDisplayType(LoadDialogType.REPORT_PRINT_INVENTORY_ONLINE, _InventoryDataOnline);
            popUpDialog.ShowDialog();
            popUpDialog = null;
        }

        /// <summary>
        /// Builds the offline inventory report the same way as the online one, from the offline
        /// list and with every entry marked Disconnected.
        /// </summary>
        private void ucMenuBar_PrintInventoryReportOffline()
        {
            _InventoryDataOffline.ReportScanItem.Clear(); //clears old report list
            int count;
            for (count = 0; count < FindScannerDataBINDER.OfflineScannerList.Count; count++)
            {
                RSMScanner scanner = FindScannerDataBINDER.OfflineScannerList[count].Scanner.Clone();
                scanner.TimeStamp = FindScannerDataBINDER.OfflineScannerList[count].TimeStamp.ToString("dd/MMM/yyyy HH:mm");
                scanner.Status = "Disconnected";

                if (IsFiltered(FindScannerDataBINDER.OfflineScannerList[count],
                    this.ucFilter, false))
                {
                    _InventoryDataOffline.ReportScanItem.Add(scanner);
                }
            }

            // As in the online report, the total is the number of entries that passed the filter.
            _InventoryDataOffline.ScannerTotal = _InventoryDataOffline.ReportScanItem.Count;
            _InventoryDataOffline.Filter = GetFilterString();

            ConfigPopupDialog popUpDialog = new ConfigPopupDialog();
            _ActivityData.SessionEndDate = DateTime.Now;
            popUpDialog.Owner = ApplicationManager.GetManager().MainWindowObject as Window;
            popUpDialog.SetReportDialogDisplayType(LoadDialogType.REPORT_PRINT_INVENTORY_OFFLINE, _InventoryDataOffline);
            popUpDialog.ShowDialog();
            popUpDialog = null;
        }
    }
}
