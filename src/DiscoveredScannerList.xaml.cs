/*
 * Shows the scanners found by discovery in an online tree and an offline tree, each with its own
 * filter panel, and drives a menu bar for configuration, firmware, flashing and reports. The
 * constructor wires the menu, list and filter events and starts the listener. The first Loaded
 * event builds the shared FindMultipleScannerData binder, requests local scanner discovery and
 * resets the session report data. CreateBinder merges a discovery result from _ScannerList into
 * the binder, records new scanners in the activity report and re-applies the online filter.
 * Filters only switch each row's RowVisibility and then rebuild the cascaded tree models, which
 * are reassigned as the trees' ItemsSource. Selection changes set the rows' IsSelected flags and
 * enable the menus, except while a selected row is in a busy state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;

using NGSolutionGlobals;
using NGApplicationManager;

using NGCompositeControls;
using NGDialogs;
using System.Collections.Specialized;
using NGScannerCommunication;
using NGCustomControls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for DiscoveredScannerList.xaml
    /// </summary>
    public partial class DiscoveredScannerList : UserControl
    {
        BackgroundWorker getScannersAsync = new BackgroundWorker();
        /// <summary>
        /// Replaced with a new worker on every refreshScannerList call, so this instance is the
        /// latest one started.
        /// </summary>
        BackgroundWorker WaitDialogWorker = new BackgroundWorker();
        private bool MaxDelayReached = false;
        /// <summary>
        /// Closed by ucFilter_ApplyFilter only while IsWaitDialogActive is true; that method clears
        /// the flag as it closes the dialog.
        /// </summary>
        WaitAnimationDialog waitDialog = null;
        private bool IsWaitDialogActive = false;
        private AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private GlobalEnumerations.ScannerContext _Context = GlobalEnumerations.ScannerContext.FindMultipleScannersEx;

        #region Data Members
        private Guid _tabGUID = Guid.Empty;

        private GlobalEnumerations.FindScannerMode _ScannerAction = GlobalEnumerations.FindScannerMode.LocalScanners;

        /// <summary>
        /// Stays null until the first Loaded event runs InitDSLData. Every filter and selection
        /// handler dereferences it, so none of them may run before that.
        /// </summary>
        private FindMultipleScannerData FindScannerDataBINDER;

        /// <summary>
        /// CreateBinder reads this as the latest discovery result; an empty list makes it remove
        /// every scanner from the binder.
        /// </summary>
        private List<RSMScanner> _ScannerList = new List<RSMScanner>();
        private Scanner _ScannerObject = null;

        /// <summary>
        /// Read with _AbortCount by CheckExitCondition, which counts down outstanding work once the
        /// tab is asked to exit.
        /// </summary>
        private bool _ExitDSLTab = false;
        private bool _IsInitialized = false;
        private bool _RefreshAll = true;
        private bool _IsFileSelected = false;
        private bool _FilterPanelPositioned = false;
        private string _FileName = string.Empty;

        FirmwareUpdateItem FirmwareBundle = new FirmwareUpdateItem();
        Dictionary<string, string> _Errors = new Dictionary<string, string>();

        /// <summary>
        /// Lock object held while NoTreeViewItemInSelection clears selection flags on the online
        /// rows.
        /// </summary>
        Object dataObj = new Object();
        Object dataObjTimeDelay = new Object();
        Object dataObj_CancelFWUpdate = new Object();
        Object dataObj_Refresh = new Object();
        Object dataObj_UpdateScannerStatuses = new Object();

        /// <summary>
        /// The four report objects are created, with zero totals, by InitSession on the first
        /// Loaded; RecordActivity adds entries to _ActivityData.
        /// </summary>
        private ReportConfigData _ActivityData = null;
        private ReportConfigData _InventoryData = null;
        private ReportConfigData _InventoryDataOnline = null;
        private ReportConfigData _InventoryDataOffline = null;
        private int ErrorCount = 0;
        private int _AbortCount = 0;

        /// <summary>
        /// Shared by the online and offline apply handlers, which both reset it. Only the offline
        /// handler turns it into the FilteredCountMessage text.
        /// </summary>
        private int _FilteredScannerCount = 0;
        #endregion

        public DiscoveredScannerList()
        {
            // Must run first, because every later call uses named controls that the XAML creates
            // here.
            InitializeComponent();
            GenerateEventHandlers();
            InitOfflineFilters();
            // Starts with the offline section visible, so the toggle button reads "Hide".
            ShowOfflineList();
        }

        private void ShowOfflineList()
        {
            // Row 4 of the content grid holds the offline list; Auto sizes it to its content and
            // so shows it.
            this.gdContentFindScannerMulti.RowDefinitions[4].Height = GridLength.Auto;
            this.btnShowOfflineList.Content = "Hide offline scanner list";
            this.btnFiltersOffline.IsEnabled = true;
        }

        private void GenerateEventHandlers()
        {
            // Each menu command is routed to a handler in this class; the online list's own
            // commands below reuse the same menu handlers, so either source triggers the same
            // action.
            ucMenuBar.LoadConfiguration += new DiscoveredScannerListMenu.LoadConfigurationDelegate(ucMenuBar_LoadConfiguration);
            ucMenuBar.UpdateFirmware += new DiscoveredScannerListMenu.UpdateFirmwareDelegate(ucMenuBar_UpdateFirmware);
            ucMenuBar.PrintActivityReport += new DiscoveredScannerListMenu.PrintActivityReportDelegate(ucMenuBar_PrintActivityReport);
            ucMenuBar.PrintInventoryReport += new DiscoveredScannerListMenu.PrintInventoryReportDelegate(ucMenuBar_PrintInventoryReport);
            ucMenuBar.PrintInventoryReportOnline += new DiscoveredScannerListMenu.PrintInventoryReportOnlineDelegate(ucMenuBar_PrintInventoryReportOnline);
            ucMenuBar.PrintInventoryReportOffline += new DiscoveredScannerListMenu.PrintInventoryReportOfflineDelegate(ucMenuBar_PrintInventoryReportOffline);
            ucMenuBar.Refresh += new DiscoveredScannerListMenu.RefreshDelegate(ucMenuBar_Refresh);
            ucMenuBar.FlashAll += new DiscoveredScannerListMenu.FlashAllDelegate(ucMenuBar_FlashAll);
            ucMenuBar.StopFlash += new DiscoveredScannerListMenu.StopFlashDelegate(ucMenuBar_StopFlash);

            ucOnlineList.LoadConfiguration += new OnlineList.LoadConfigurationDelegate(ucMenuBar_LoadConfiguration);
            ucOnlineList.UpdateFirmware += new OnlineList.UpdateFirmwareDelegate(ucMenuBar_UpdateFirmware);
            ucOnlineList.Refresh += new OnlineList.RefreshDelegate(ucMenuBar_Refresh);
            ucOnlineList.FlashBeep += new OnlineList.FlashBeepDelegate(ucOnlineList_FlashBeep);
            ucOnlineList.StopFlashBeep += new OnlineList.StopFlashBeepDelegate(ucOnlineList_StopFlashBeep);
            ucOnlineList.TVSelectionChanged += new OnlineList.TreeViewSelectionChanged(ucOnlineList_TVSelectionChanged);
            ucOnlineList.NoTreeViewItemInSelection += new OnlineList.NoTreeViewItemSelected(ucOnlineList_NoTreeViewItemInSelection);
            ucOnlineList.CancelUpdateFirmware += new OnlineList.CancelUpdateFirmwareDelegate(ucOnlineList_CancelUpdateFirmware);

            // The online and offline filter panels are the same Filters control type, but each has
            // its own handlers, so applying one never touches the other's rows or its button
            // label.
            ucFilter.ApplyFilter += new Filters.ApplyFilterDelegate(ucFilter_ApplyFilter);
            ucFilter.ClearFilter += new Filters.ClearFilterDelegate(ucFilter_ClearFilter);
            ucFilter.CloseFilter += new Filters.CloseFilterDelegate(ucFilter_CloseFilter);

            ucFilterOffline.ApplyFilter += new Filters.ApplyFilterDelegate(ucFilterOffline_ApplyFilter);
            ucFilterOffline.ClearFilter += new Filters.ClearFilterDelegate(ucFilterOffline_ClearFilter);
            ucFilterOffline.CloseFilter += new Filters.CloseFilterDelegate(ucFilterOffline_CloseFilter);

            // Heavy setup waits for Loaded so that it runs once the control is in the visual tree,
            // not during construction.
            this.Loaded += new RoutedEventHandler(DiscoveredScannerList_Loaded);

            // The listener starts during construction, before Loaded has created
            // FindScannerDataBINDER.
            StartListner();
        }

        /// <summary>
        /// Clears selection when the tree reports no selected item. Rows that are hidden, or whose
        /// trimmed ActionMessage shows a running operation ("Updating firmware:", "Uploading
        /// config:", "Cancelling:", "Temporarily Unavailable", "Resetting to default..." or any
        /// text starting with "Reboot"), keep their IsSelected flag.
        /// </summary>
        void ucOnlineList_NoTreeViewItemInSelection()
        {
            lock (dataObj)
            {
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if ((FindScannerDataBINDER.OnlineScannerList[i].RowVisibility == Visibility.Visible) &&
                        (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Updating firmware:") &&
                        (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Uploading config:") &&
                        (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Cancelling:") &&
                        (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Temporarily Unavailable") &&
                        (FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim() != "Resetting to default...") &&
                        (!FindScannerDataBINDER.OnlineScannerList[i].ActionMessage.Trim().StartsWith("Reboot")))
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                    }
                }
                // After the row flags, the tree items are deselected and both menus are disabled,
                // because nothing is selected to act on.
                ucOnlineList.DeselectAllTreeViewItems();
                ucMenuBar.ToggleConfigurationMenu(false);
                ucMenuBar.ToggleFirmwareMenu(false);
            }
        }

        #region Initialization

        private void InitOfflineFilters()
        {
            ucFilterOffline.SwitchToOfflineMode();
        }
        #endregion

        #region Events
        /// <summary>
        /// Closes this tab. Dispatcher.Invoke runs the body synchronously on the UI thread, so a
        /// background thread can call this and wait until the close request has been raised.
        /// </summary>
        private void ExitDSL()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                StopListner();
                // Assumes the control sits in a Grid whose parent is the NGCustomCloseTabPage. A
                // different parent chain makes a cast fail, and a missing parent gives a null
                // reference.
                NGCustomCloseTabPage parentTab = (NGCustomCloseTabPage)((Grid)this.Parent).Parent;
                parentTab.CallTabCloseRequestedEvent(TabGUID);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                return;
            }));
        }

        /// <summary>
        /// Counts down one outstanding operation per call once _ExitDSLTab is set. It returns true
        /// only on the call that brings _AbortCount to exactly zero. For example, with a count of 2
        /// the first call returns false and the second returns true. While the flag is false, the
        /// count is left unchanged.
        /// </summary>
        private bool CheckExitCondition()
        {
            if (_ExitDSLTab)
            {
                _AbortCount--;
                if (_AbortCount == 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Filter Handlers
        /// <summary>
        /// Shows every online row again but leaves IsSelected as it is. The tree only shows the
        /// change once the cascaded model is rebuilt and reassigned.
        /// </summary>
        void ucFilter_ClearFilter()
        {
            for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
            {
                FindScannerDataBINDER.OnlineScannerList[i].RowVisibility = Visibility.Visible;
            }
            // The online model groups rows together with OnlineScaleList, so it is rebuilt from
            // both lists.
            FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
            ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
        }

        /// <summary>
        /// Starts the wait-dialog worker on a fresh BackgroundWorker. RunWorkerAsync throws on a
        /// worker that is still busy, and reusing one would stack another pair of handlers on each
        /// call.
        /// </summary>
        private void refreshScannerList()
        {
            WaitDialogWorker = new BackgroundWorker();
            WaitDialogWorker.DoWork += new DoWorkEventHandler(WaitDialogWorker_DoWorkInternal);
            WaitDialogWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WaitDialogWorker_RunWorkerCompletedInternal);
            WaitDialogWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Filters the online rows with the online panel's criteria, status included.
        /// </summary>
        void ucFilter_ApplyFilter()
        {
            // The count is rebuilt from zero on every apply.
            _FilteredScannerCount = 0;
            try
            {
                // Rows that fail the filter are collapsed and deselected, so a hidden row can
                // never stay part of a selection that a menu action uses.
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (IsFiltered(FindScannerDataBINDER.OnlineScannerList[i], ucFilter, true))
                    {
                        _FilteredScannerCount++;
                        FindScannerDataBINDER.OnlineScannerList[i].RowVisibility = Visibility.Visible;
                    }
                    else
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].RowVisibility = Visibility.Collapsed;
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                    }
                }

                // A refresh may have opened the wait dialog; this closes it once the filtered rows
                // are ready.
                if (IsWaitDialogActive)
                {
                    waitDialog.Close();
                    IsWaitDialogActive = false;
                }

                // Both trees are rebuilt here, so the offline tree also gets a fresh model,
                // although only the online rows were filtered.
                FindScannerDataBINDER.OfflineCascadedScannerList = OfflineCascadedModel.CreateCascadedModel(FindScannerDataBINDER.OfflineScannerList);
                ucOfflineList.treeView1.ItemsSource = FindScannerDataBINDER.OfflineCascadedScannerList;

                FindScannerDataBINDER.OnlineCascadedScannerList = CascadedModel.CreateCascadedModel(FindScannerDataBINDER.OnlineScannerList, FindScannerDataBINDER.OnlineScaleList);
                ucOnlineList.treeView1.ItemsSource = FindScannerDataBINDER.OnlineCascadedScannerList;
            }
            catch (IndexOutOfRangeException)
            {
                System.Console.WriteLine("Online scanner list collection [FindScannerDataBINDER.OnlineScannerList] changed.");
            }
        }

        void ucFilter_CloseFilter()
        {
            // Marks the filter button as collapsed in its Tag and hides the panel; the panel's
            // field values are kept.
            btnFilters.Tag = "Collapse";
            ucFilter.Visibility = Visibility.Collapsed;
        }
  
        /// <summary>
        /// Builds a readable summary of the online panel's non-blank criteria, each as its label
        /// text, ": ", the field text as typed, and ";  ". For example, a family field of "DS*"
        /// with every other field blank gives the family label followed by ": DS*;  ". The date
        /// bounds are added only when the panel reports a valid range and the field is not empty.
        /// </summary>
        private string GetFilterString()
        {
            string filterString = string.Empty;
            if (ucFilter.txtFamily.Text.ToUpper().Trim() != "")
            {
                filterString += ucFilter.tbkFamily.Text + ": " + ucFilter.txtFamily.Text + ";  ";
            }

            if (ucFilter.txtModel.Text.ToUpper().Trim() != "")
            {
                filterString += ucFilter.tbkModel.Text + ": " + ucFilter.txtModel.Text + ";  ";
            }

            if (ucFilter.txtSerialNumber.Text.ToUpper().Trim() != "")
            {
                filterString += ucFilter.tbkSerialNumber.Text + ": " + ucFilter.txtSerialNumber.Text + ";  ";
            }

            if (ucFilter.txtFirmware.Text.ToUpper().Trim() != "")
            {
                filterString += ucFilter.tbkFirmware.Text + ": " + ucFilter.txtFirmware.Text + ";  ";
            }

            if (ucFilter.txtConfigName.Text.ToUpper().Trim() != "")
            {
                filterString += ucFilter.tbkConfigurationName.Text + ": " + ucFilter.txtConfigName.Text + ";  ";
            }

            if (ucFilter.IsDateRangeValid)
            {
                if (ucFilter.txtFrom.Text != "")
                {
                    filterString += ucFilter.tbkDateFrom.Text + ": " + ucFilter.txtFrom.Text + "; ";
                }
                if (ucFilter.txtTo.Text != "")
                {
                    filterString += ucFilter.tbkDateTo.Text + ":  " + ucFilter.txtTo.Text + ";";
                }
            }
            return filterString;
        }

        /// <summary>
        /// Returns true only when the scanner meets every active criterion; an empty field or an
        /// inactive option adds no condition. Text fields compare trimmed and upper-cased, so
        /// matching ignores case and surrounding spaces.
        /// </summary>
        bool IsFiltered(ScannerEx scanner, Filters filter, bool status)
        {
            bool isFiltered = true;
            if (filter.txtFamily.Text.ToUpper().Trim() != "")
            {
                // A trailing "*" on more than one character means a prefix match. "ds*" becomes
                // the prefix "DS" and matches a family of "DS4308". A lone "*" has length 1, so it
                // takes the exact-match branch and matches only a family that is literally "*".
                if ((filter.txtFamily.Text.Trim().EndsWith("*")) &&
                    (filter.txtFamily.Text.Trim().Length > 1))
                {
                    // The prefix is taken from the trimmed text, without its "*".
                    isFiltered = ((scanner.Family.ToUpper().Trim().StartsWith(filter.txtFamily.Text.Trim().Substring(0, filter.txtFamily.Text.Trim().Length - 1).ToUpper())) &&
                                  (isFiltered));
                }
                else
                {
                    isFiltered = ((filter.txtFamily.Text.ToUpper().Trim() == scanner.Family.ToUpper().Trim()) &&
                                 (isFiltered));
                }
            }

            if (filter.txtModel.Text.ToUpper().Trim() != "")
            {
                if ((filter.txtModel.Text.Trim().EndsWith("*")) &&
                    (filter.txtModel.Text.Trim().Length > 1))
                {
                    isFiltered = ((scanner.Model.ToUpper().Trim().StartsWith(filter.txtModel.Text.Trim().Substring(0, filter.txtModel.Text.Trim().Length - 1).ToUpper())) &&
                                  (isFiltered));
                }
                else
                {
                    isFiltered = ((filter.txtModel.Text.ToUpper().Trim() == scanner.Model.ToUpper().Trim()) &&
                                 (isFiltered));
                }
            }
           
            if (filter.txtSerialNumber.Text.ToUpper().Trim() != "")
            {
                if ((filter.txtSerialNumber.Text.Trim().EndsWith("*")) &&
                    (filter.txtSerialNumber.Text.Trim().Length > 1))
                {
                    isFiltered = ((scanner.SerialNumber.ToUpper().Trim().StartsWith(filter.txtSerialNumber.Text.Trim().Substring(0, filter.txtSerialNumber.Text.Trim().Length - 1).ToUpper())) &&
                        (isFiltered));
                }
                else
                {
                    isFiltered = ((filter.txtSerialNumber.Text.ToUpper().Trim() == scanner.SerialNumber.ToUpper().Trim()) &&
                                 (isFiltered));
                }
            }

            if (filter.txtFirmware.Text.ToUpper().Trim() != "")
            {
                if ((filter.txtFirmware.Text.Trim().EndsWith("*")) &&
                    (filter.txtFirmware.Text.Trim().Length > 1))
                {
                    isFiltered = ((scanner.Firmware.ToUpper().Trim().StartsWith(filter.txtFirmware.Text.Trim().Substring(0, filter.txtFirmware.Text.Trim().Length - 1).ToUpper())) &&
                        (isFiltered));
                }
                else
                {
                    isFiltered = ((filter.txtFirmware.Text.ToUpper().Trim() == scanner.Firmware.ToUpper().Trim()) &&
                                  (isFiltered));
                }
            }

            if (filter.txtConfigName.Text.ToUpper().Trim() != "")
            {
                if ((filter.txtConfigName.Text.Trim().EndsWith("*")) &&
                    (filter.txtConfigName.Text.Trim().Length > 1))
                {
                    isFiltered = ((scanner.Scanner.ConfigName.ToUpper().Trim().StartsWith(filter.txtConfigName.Text.Trim().Substring(0, filter.txtConfigName.Text.Trim().Length - 1).ToUpper())) &&
                        (isFiltered));
                }
                else 
                {
                    isFiltered = ((filter.txtConfigName.Text.ToUpper().Trim() == scanner.Scanner.ConfigName.ToUpper().Trim()) &&
                                 (isFiltered));
                }                
            }

            // An inclusive date-of-manufacture range. It can only keep or clear the result built
            // so far, never turn a false result back into true.
            if (filter.IsDateRangeValid)
            {
                if ((scanner.Scanner.DateOfManufactureEx >= filter.DateFrom) &&
                     scanner.Scanner.DateOfManufactureEx <= filter.DateTo &&
                     isFiltered != false)
                {
                    isFiltered = true;
                }
                else
                {
                    isFiltered = false;
                }
            }

            // The status filter applies only when the caller passes true. "SUCCESS" needs
            // "COMPLETE" in the action message, and any other value except "ALL" needs "ERROR";
            // both checks ignore case.
            if (status && filter.Status != "ALL")
            {
                if (filter.Status == "SUCCESS")
                {
                    if (scanner.ActionMessage.ToUpper().Contains("COMPLETE") &&
                        isFiltered != false)
                    {
                        isFiltered = true;
                    }
                    else
                    {
                        isFiltered = false;
                    }
                }
                else
                {
                    if (scanner.ActionMessage.ToUpper().Contains("ERROR") &&
                        isFiltered != false)
                    {
                        isFiltered = true;
                    }
                    else
                    {
                        isFiltered = false;
                    }
                }
                
            }

            // A time span of zero disables this check. Otherwise a matching scanner must have a
            // TimeStamp no more than that many minutes ago. A stamp 30 minutes old with a limit of
            // 20 gives 30 > 20, so the scanner is excluded.
            if (filter.TimeSpanMinutes != 0)
            {
                if (isFiltered)
                {
                    if (DisconnectedTimeSpan(scanner.TimeStamp) <= filter.TimeSpanMinutes)
                    {
                        isFiltered = true;
                    }
                    else
                    {
                        isFiltered = false;
                    }
                }
            }

            return isFiltered;
        }

        /// <summary>
        /// Returns fractional minutes from the given time until now. A time in the future gives a
        /// negative value, which passes any positive limit.
        /// </summary>
        private double DisconnectedTimeSpan(DateTime disconnectedTime)
        {
            TimeSpan timed = DateTime.Now.Subtract(disconnectedTime);
            return timed.TotalMinutes;
        }
        #endregion

        #region Offline FilterHandlers
        /// <summary>
        /// Resets the offline button label and shows every offline row. FilteredCountMessage is not
        /// changed here.
        /// </summary>
        void ucFilterOffline_ClearFilter()
        {
            btnFiltersOffline.Content = "OFF";

            for (int i = 0; i < FindScannerDataBINDER.OfflineScannerList.Count; i++)
            {
                FindScannerDataBINDER.OfflineScannerList[i].RowVisibility = Visibility.Visible;
            }
            FindScannerDataBINDER.OfflineCascadedScannerList = OfflineCascadedModel.CreateCascadedModel(FindScannerDataBINDER.OfflineScannerList);
            ucOfflineList.treeView1.ItemsSource = FindScannerDataBINDER.OfflineCascadedScannerList;
        }

        /// <summary>
        /// Filters the offline rows the same way as the online handler, using the offline panel's
        /// criteria and the status check.
        /// </summary>
        void ucFilterOffline_ApplyFilter()
        {
            _FilteredScannerCount = 0;
            try
            {
                for (int i = 0; i < FindScannerDataBINDER.OfflineScannerList.Count; i++)
                {
                    if (IsFiltered(FindScannerDataBINDER.OfflineScannerList[i], ucFilterOffline, true))
                    {
                        _FilteredScannerCount++;
                        FindScannerDataBINDER.OfflineScannerList[i].RowVisibility = Visibility.Visible;
                    }
                    else
                    {
                        FindScannerDataBINDER.OfflineScannerList[i].RowVisibility = Visibility.Collapsed;
                        FindScannerDataBINDER.OfflineScannerList[i].IsSelected = false;
                    }
                }
                FindScannerDataBINDER.OfflineCascadedScannerList = OfflineCascadedModel.CreateCascadedModel(FindScannerDataBINDER.OfflineScannerList);
                ucOfflineList.treeView1.ItemsSource = FindScannerDataBINDER.OfflineCascadedScannerList;
            }
            catch (IndexOutOfRangeException)
            {
                // Reached only on IndexOutOfRangeException; the offline model is then not rebuilt,
                // but the label and count message below are still set.
                System.Console.WriteLine("Online scanner list collection [FindScannerDataBINDER.OfflineScannerList] changed.");
            }
            // The label and the count message follow the offline filter state; the count is the
            // number of offline rows this apply shows.
            if (ucFilterOffline.IsFiltersOn)
            {
                btnFiltersOffline.Content = "ON";
                FindScannerDataBINDER.FilteredCountMessage = "[" + _FilteredScannerCount.ToString() + " filtered scanner(s) shown]";
            }
            else
            {
                btnFiltersOffline.Content = "OFF";
                FindScannerDataBINDER.FilteredCountMessage = "";
            }
        }

        void ucFilterOffline_CloseFilter()
        {
            // Same collapse as the online panel, on the offline button and panel.
            btnFiltersOffline.Tag = "Collapse";
            ucFilterOffline.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Loaded can fire more than once, for example when the control is taken out of the visual
        /// tree and added back. The flag makes the setup run only the first time.
        /// </summary>
        private void DiscoveredScannerList_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_IsInitialized)
            {
                _IsInitialized = true;
                // InitDSLData comes first because the calls after it, and every handler, need the
                // binder it creates.
                InitDSLData();
                LoadErrorDetailsTable();
                // Only requests discovery; the results arrive later through the listener.
                GetLocalScanner();
                InitSession();
               
                ucOnlineList.treeView1.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView1_SelectedItemChanged);
            }
        }

        /// <summary>
        /// Enables or disables the configuration and firmware menus from the current selection. A
        /// selected scanner that is busy (updating firmware, uploading config, temporarily
        /// unavailable, or rebooting) disables both menus, and they stay disabled whatever the
        /// other selected items are.
        /// </summary>
        private void ToggleButtons()
        {
            // A non-busy selected row, or any other row in the scan, enables both menus. A busy
            // selected row disables them and returns at once, so a later row cannot enable them
            // again. With no selection, the menus are left as they are. Rows showing "Cancelling:"
            // or "Resetting to default..." are not treated as busy here.
            for (int c = 0; c < ucOnlineList.SelectedItems.Count; c++)
            {
                ScannerEx selScanner = ucOnlineList.SelectedItems[c];
                for (int j = 0; j < FindScannerDataBINDER.OnlineScannerList.Count; j++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[j] == selScanner)
                    {
                        if ((FindScannerDataBINDER.OnlineScannerList[j].ActionMessage.Trim().Contains("Updating firmware:")) ||
                            (FindScannerDataBINDER.OnlineScannerList[j].ActionMessage.Trim().Contains("Temporarily Unavailable")) ||
                            (FindScannerDataBINDER.OnlineScannerList[j].ActionMessage.Trim().Contains("Uploading config:")) ||
                            (FindScannerDataBINDER.OnlineScannerList[j].ActionMessage.Trim().StartsWith("Reboot")))
                        {
                            ucMenuBar.ToggleConfigurationMenu(false);
                            ucMenuBar.ToggleFirmwareMenu(false);
                            return;
                        }
                        else
                        {
                            ucMenuBar.ToggleConfigurationMenu(true);
                            ucMenuBar.ToggleFirmwareMenu(true);
                        }
                    }
                    else
                    {
                        ucMenuBar.ToggleConfigurationMenu(true);
                        ucMenuBar.ToggleFirmwareMenu(true);
                    }
                }
            }           
        }


        /// <summary>
        /// Runs when the online tree's selection changes. With no selection, or when hot swap is
        /// not explicitly unchecked, both menus are disabled. An IsChecked of null fails the "==
        /// false" test, so it counts as checked.
        /// </summary>
        void ucOnlineList_TVSelectionChanged()
        {
            if (ucOnlineList.SelectedItems.Count != 0)
            {
                if (cbEnableHotSwap.IsChecked == false)
                {
                    ToggleButtons();
                    // Every selected item gets IsSelected, and every row outside the selection
                    // loses it.
                    for (int selCount = 0; selCount < ucOnlineList.SelectedItems.Count; selCount++)
                    {
                        ScannerEx selScanner = ucOnlineList.SelectedItems[selCount];
                        for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                        {
                            if (FindScannerDataBINDER.OnlineScannerList[i] == selScanner)
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].IsSelected = true;
                            }
                            else if (!ucOnlineList.SelectedItems.Contains(FindScannerDataBINDER.OnlineScannerList[i]))
                            {
                                FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                            }
                        }
                    }
                    return;
                }
            }
            ucMenuBar.ToggleConfigurationMenu(false);
            ucMenuBar.ToggleFirmwareMenu(false);
        }

        void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Sets IsSelected on every selected row. Other rows lose the flag only when at most one
        /// item is selected, so with several items selected, rows outside the selection keep their
        /// earlier flag. An empty selection changes nothing.
        /// </summary>
        private void UpdateSelection()
        {
            for (int selCount = 0; selCount < ucOnlineList.SelectedItems.Count; selCount++)
            {
                ScannerEx selScanner = ucOnlineList.SelectedItems[selCount];
                for (int i = 0; i < FindScannerDataBINDER.OnlineScannerList.Count; i++)
                {
                    if (FindScannerDataBINDER.OnlineScannerList[i] == selScanner)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = true;
                    }                    
                    else if (ucOnlineList.SelectedItems.Count <= 1)
                    {
                        FindScannerDataBINDER.OnlineScannerList[i].IsSelected = false;
                    }
                }
            }
        }
        #endregion

        #region Dynamic Scanner List
        /// <summary>
        /// Starts a new reporting session. Each report gets zero totals and start and end times of
        /// now, and any entries from the previous session are dropped with the old objects.
        /// </summary>
        private void InitSession()
        {
            _ActivityData = new ReportConfigData();
            _ActivityData.ScannerTotal = 0;
            _ActivityData.UpdateFailTotal = 0;
            _ActivityData.UpdateSuccessTotal = 0;
            _ActivityData.SessionStartDate = DateTime.Now;
            _ActivityData.SessionEndDate = DateTime.Now;

            _InventoryData = new ReportConfigData();
            _InventoryData.ScannerTotal = 0;
            _InventoryData.UpdateFailTotal = 0;
            _InventoryData.UpdateSuccessTotal = 0;
            _InventoryData.SessionStartDate = DateTime.Now;
            _InventoryData.SessionEndDate = DateTime.Now;

            _InventoryDataOnline = new ReportConfigData();
            _InventoryDataOnline.ScannerTotal = 0;
            _InventoryDataOnline.UpdateFailTotal = 0;
            _InventoryDataOnline.UpdateSuccessTotal = 0;
            _InventoryDataOnline.SessionStartDate = DateTime.Now;
            _InventoryDataOnline.SessionEndDate = DateTime.Now;

            _InventoryDataOffline = new ReportConfigData();
            _InventoryDataOffline.ScannerTotal = 0;
            _InventoryDataOffline.UpdateFailTotal = 0;
            _InventoryDataOffline.UpdateSuccessTotal = 0;
            _InventoryDataOffline.SessionStartDate = DateTime.Now;
            _InventoryDataOffline.SessionEndDate = DateTime.Now;
        }

        /// <summary>
        /// Stamps the given object with the current time and activity, whether or not it is
        /// recorded. A scanner with both serial number and model blank is never recorded.
        /// </summary>
        private void RecordActivity(string activity, RSMScanner scanner)
        {
            // Text timestamp in day/abbreviated-month/year 24-hour form; the month name follows
            // the current culture.
            scanner.TimeStamp = DateTime.Now.ToString("dd/MMM/yyyy HH:mm");
            scanner.DateTimeStamp = DateTime.Now;
            scanner.Activity = activity;
            if ((scanner.SerialNumber.Trim() != "") || (scanner.Model.Trim() != ""))
            {
                // Avoids recording a repeated discovery. The history is searched newest-first for
                // the same serial number and model. If the latest match is "Disconnected", the
                // scanner is recorded as discovered again. Any other latest match skips it, and no
                // match records it. For example, with A Discovered followed by A Disconnected, a
                // new discovery of A is added, but after A Discovered alone it is not.
                if (activity.Equals("Discovered"))
                {
                    bool isScannerRecorded = false;
                    for (int i = _ActivityData.ReportScanItem.Count - 1; i >= 0; i--)
                    {
                        if (((RSMScanner)_ActivityData.ReportScanItem[i]).SerialNumber.Trim() == scanner.SerialNumber.Trim() && ((RSMScanner)_ActivityData.ReportScanItem[i]).Model.Trim() == scanner.Model.Trim())
                        {
                            if (((RSMScanner)_ActivityData.ReportScanItem[i]).Activity == "Disconnected")
                            {
                                _ActivityData.ReportScanItem.Add(scanner);
                            }
                            isScannerRecorded = true;
                            break;
                        }
                    }
                    if (!isScannerRecorded)
                    {
                        _ActivityData.ReportScanItem.Add(scanner);
                    }
                }
                else
                {
                    // Every activity other than "Discovered" is appended unconditionally.
                    _ActivityData.ReportScanItem.Add(scanner);
                }
            }
        }

        /// <summary>
        /// new functionality for get scanners
        /// </summary>
        public void GetLocalScanner()
        {
            try
            {
                // Each request gets a new Guid. Any exception is written to the console and
                // swallowed, so a failed request leaves the list unchanged without notice.
                ApplicationManager appManager = ApplicationManager.GetManager();
                appManager.RSMControl.GetLocalScannersAsync(Guid.NewGuid());
            }
            catch (Exception) { Console.WriteLine("GetlocalScanner call failed"); }
        }

        
        /// <summary>
        /// Empties the binder, then re-applies the online filter so that both trees get rebuilt,
        /// now empty, models. It then stops the busy animation and resets the application-wide
        /// cursor override to the arrow.
        /// </summary>
        private void NoScannersFound()
        {
            FindScannerDataBINDER.RemoveAll();
            ucFilter_ApplyFilter();
            ucBusyIndicator.StopAnimation();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void InitDSLData()
        {
            // The binder gets the online tree's dispatcher, so it can post its list changes to the
            // UI thread.
            FindScannerDataBINDER = new FindMultipleScannerData(ucOnlineList.treeView1.Dispatcher);

            // Reboot, delay, configure and firmware-update timeouts are reported back from the
            // binder through these events.
            FindScannerDataBINDER.ScannerRebootTimeout += new FindMultipleScannerData.ScannerRebootTimeoutDelegate(FindScannerDataBINDER_ScannerRebootTimeout);
            FindScannerDataBINDER.ScannerDelayTimeout += new FindMultipleScannerData.ScannerDelayTimeoutDelegate(FindScannerDataBINDER_ScannerDelayTimeout);
            FindScannerDataBINDER.ScannerConfigureAsyncTimeout +=new FindMultipleScannerData.ScannerConfigureAsyncTimeoutDelegate(FindScannerDataBINDER_ScannerConfigureAsyncTimeout);
            FindScannerDataBINDER.ScannerFirmwareUpdateAsyncTimeout +=new FindMultipleScannerData.ScannerFirmwareUpdateAsyncTimeoutDelegate(FindScannerDataBINDER_ScannerFirmwareUpdateAsyncTimeout);
            
            FindScannerDataBINDER.OfflineScannerList.CollectionChanged += new NotifyCollectionChangedEventHandler(OfflineScannerList_CollectionChanged);
            FindScannerDataBINDER.OnlineScannerList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnlineScannerList_CollectionChanged);
            FindScannerDataBINDER.Context = _Context;
            // The content grid binds to the binder, which includes FilteredCountMessage set by the
            // offline apply.
            gdContentFindScannerMulti.DataContext = FindScannerDataBINDER;
            
            SetOnlineListView();
            SetOfflineListView();
            // Registers this binder with the application manager, so code outside this control
            // works on the same list.
            ApplicationManager.GetManager().SetDSLData(FindScannerDataBINDER);
        }

        /// <summary>
        /// Merges _ScannerList into the binder, keyed by model and serial number. An unknown
        /// scanner is added and recorded as "Discovered", and a known one is refreshed in place. An
        /// empty list clears the binder.
        /// </summary>
        public void CreateBinder()
        {
            if (_ScannerList != null)
            {
                for (int i = 0; i < _ScannerList.Count; i++)
                {
                    if (IsScannerOnline(_ScannerList[i].Model, _ScannerList[i].SerialNumber) == false)
                    {
                        FindScannerDataBINDER.AddScanner(_ScannerList[i]);
                        // The activity report gets the result of Clone, while the binder gets the
                        // list entry itself.
                        RecordActivity("Discovered", _ScannerList[i].Clone());
                    }
                    else
                    {
                        FindScannerDataBINDER.RefreshScanner(_ScannerList[i]);
                    }
                }
                if (_ScannerList.Count == 0)
                {
                    FindScannerDataBINDER.RemoveAll();
                }
            }
            // Called even when _ScannerList is null, in which case the merge above is skipped.
            ValidateRefresh(_ScannerList);
            // Invoke is synchronous, and SystemIdle is a low priority, so the call waits until the
            // filter has run after higher-priority dispatcher work. Only then are the busy
            // indicator and cursor reset.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new OnApplyfilters(ucFilter_ApplyFilter));           
            ucBusyIndicator.StopAnimation();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion
    }
}
