/*
 * Hosts a scanner list shown in a TreeView and builds its own multi-selection on top of it.
 * Preview mouse handlers set an attached IsSelected flag on row containers, copy the chosen
 * ScannerEx rows into SelectedItems, and then raise TVSelectionChanged. Context-menu clicks are
 * passed on unchanged to parameterless events whose subscribers act on that selection. The menu's
 * primary items are enabled only when something is selected and hot-swap mode is off.
 * Double-clicking an enabled scanner or scale row checks plug-in availability, may ask the user
 * through a MessageDialog, and raises the shared NGActionRoutedEvent with StartApp. Clicking a
 * column header sorts the tree's default collection view.
 */
using Microsoft.Win32;
using NGCompositeControls;
using NGCustomControls;
using NGDialogs;
using NGDiscoveredScannerListContent.Properties;
using NGScannerCommunication;
using NGSolutionGlobals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Interaction logic for OnlineList.xaml
    /// </summary>
    public partial class OnlineList : System.Windows.Controls.UserControl
    {
        public static bool IsControlKeyPressed = false;
        /// <summary>
        /// Set only through SetHotSwapMode. While true, cmnuActions_Opened disables the primary
        /// menu actions even when rows are selected.
        /// </summary>
        private bool _IsHotSwapOn = false;
        /// <summary>
        /// Remembers the header that was clicked last, so a second click on the same header
        /// reverses the sort direction, while a click on another header starts over at Ascending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;


        /// <summary>
        /// Each public event below uses custom add/remove accessors that forward to a private field
        /// event. The handlers in this class invoke that field directly, so subscribers attached
        /// through the public event are the ones called.
        /// </summary>
        public delegate void CancelUpdateFirmwareDelegate(String SerialNumber, string Model);
        private event CancelUpdateFirmwareDelegate _cancelUpdateFirmware;
        public event CancelUpdateFirmwareDelegate CancelUpdateFirmware
        {
            add
            {
                _cancelUpdateFirmware += value;
            }
            remove
            {
                _cancelUpdateFirmware -= value;
            }
        }

        public delegate void UpdateFirmwareDelegate();
        private event UpdateFirmwareDelegate _updateFirmware;
        public event UpdateFirmwareDelegate UpdateFirmware
        {
            add
            {
                _updateFirmware += value;
            }
            remove
            {
                _updateFirmware -= value;
            }
        }

        public delegate void LoadConfigurationDelegate();
        private event LoadConfigurationDelegate _loadConfiguration;
        public event LoadConfigurationDelegate LoadConfiguration
        {
            add
            {
                _loadConfiguration += value;
            }
            remove
            {
                _loadConfiguration -= value;
            }
        }

        public delegate void TreeViewSelectionChanged();
        private event TreeViewSelectionChanged _treeViewSelectionChanged;
        public event TreeViewSelectionChanged TVSelectionChanged
        {
            add
            {
                _treeViewSelectionChanged += value;
            }
            remove
            {
                _treeViewSelectionChanged -= value;
            }
        }

        public delegate void RefreshDelegate();
        private event RefreshDelegate _refresh;
        public event RefreshDelegate Refresh
        {
            add
            {
                _refresh += value;
            }
            remove
            {
                _refresh -= value;
            }
        }

        public delegate void FlashBeepDelegate();
        private event FlashBeepDelegate _flashBeep;
        public event FlashBeepDelegate FlashBeep
        {
            add
            {
                _flashBeep += value;
            }
            remove
            {
                _flashBeep -= value;
            }
        }

        public delegate void StopFlashBeepDelegate();
        private event StopFlashBeepDelegate _stopFlashBeep;
        public event StopFlashBeepDelegate StopFlashBeep
        {
            add
            {
                _stopFlashBeep += value;
            }
            remove
            {
                _stopFlashBeep -= value;
            }
        }

        /// <summary>
        /// Holds the ScannerEx rows that make up the current multi-selection. Border_MouseDown,
        /// SelectAllTreeViewItems and DeselectAllTreeViewItems rebuild it, and TreeViewItem_Loaded
        /// reads it to restore the row flags after containers are regenerated. Rows whose item is
        /// not a ScannerEx are never added.
        /// </summary>
        public ObservableCollection<ScannerEx> SelectedItems = new ObservableCollection<ScannerEx>();

        public delegate void NoTreeViewItemSelected();
        private event NoTreeViewItemSelected _noTreeViewItemSelected;
        public event NoTreeViewItemSelected NoTreeViewItemInSelection
        {
            add
            {
                _noTreeViewItemSelected += value;
            }
            remove
            {
                _noTreeViewItemSelected -= value;
            }
        }

        public OnlineList()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)this.treeView1.Items).CollectionChanged += treeview_CollectionChanged;
            // The final true (handledEventsToo) makes these handlers run even after an element
            // inside the tree has marked the preview event handled. Without it, selection and
            // double-click handling could be skipped for some clicks.
            this.treeView1.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(Border_MouseDown), true);
            this.treeView1.AddHandler(Control.PreviewMouseDoubleClickEvent, new MouseButtonEventHandler(Border_MouseDoubleClick), true);
        }


        /// <summary>
        /// This attached flag is kept apart from TreeViewItem.IsSelected, because a TreeView allows
        /// only one selected item. Here each container's own flag records whether it is part of the
        /// multi-selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
    DependencyProperty.RegisterAttached(
        "IsSelected", typeof(bool), typeof(OnlineList),
        new PropertyMetadata(false)
        {
            PropertyChangedCallback = (obj, e) => RealSelectedChanged(obj, e),
        });


        private void treeview_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The button is disabled while the subscribers run and then re-enabled. The serial number
        /// and model are taken from the tree's current SelectedItem, not from the SelectedItems
        /// collection.
        /// </summary>
        private void btnCancelUpdateFirmwareMulti_Click(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Button).IsEnabled = false;

            CascadedModel model = this.treeView1.SelectedItem as CascadedModel;
            RSMScanner scanner = (model.Item as ScannerEx).Scanner;

            _cancelUpdateFirmware(scanner.SerialNumber, scanner.Model);
            (sender as System.Windows.Controls.Button).IsEnabled = true;
        }

        private GlobalEnumerations.MessageActionType ShowCompatiblePluginAvailable(RSMScanner scanner)
        {
            MessageDialog md = new MessageDialog();
            // CompareFirmware compares the scanner's current firmware with the firmware of its
            // latest plug-in. The result is passed to the dialog as its detail data.
            md.SetMessageDialogType(GlobalEnumerations.MessageDialogType.CompatiblePluginAvailable, NGApplicationManager.ApplicationManager.GetManager().CompareFirmware(scanner.Firmware, scanner.LatestPlugIn.Firmware));
            md.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            md.ShowDialog();

            // Only a Yes answer is returned as Yes. Every other action the dialog reports,
            // including closing it, becomes No.
            if (md.ActionType == GlobalEnumerations.MessageActionType.Yes)
            {
                md = null;
                return GlobalEnumerations.MessageActionType.Yes;
            }

            md = null;
            return GlobalEnumerations.MessageActionType.No;
        }

        private void ShowNoPlugInAvailable(RSMScanner scanner)
        {
            MessageDialog md = new MessageDialog();
            md.SetMessageDialogType(GlobalEnumerations.MessageDialogType.NoPluginAvailable, scanner);
            md.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            md.ShowDialog();
            md = null;
        }

        /// <summary>
        /// Packs the action and its data into NGGlobalActionsRoutedEventArgs and raises the shared
        /// NGActionRoutedEvent from this control. Ancestors that handle that routed event receive
        /// the request, for example StartApp with the scanner.
        /// </summary>
        private void RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions GlobalAction, object Data)
        {
            NGGlobalActionsRoutedEventArgs args = new NGGlobalActionsRoutedEventArgs();
            args.ConfigMenuAction = GlobalAction;
            args.DataObject = Data;
            args.RoutedEvent = NGGlobalActionsRoutedEvents.NGActionRoutedEvent;
            this.RaiseEvent(args);
        }

        private void cmnuLoadConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this._loadConfiguration();
        }

        private void cmnuUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            this._updateFirmware();
        }

        private void cmnuRefresh_Click(object sender, RoutedEventArgs e)
        {
            this._refresh();
        }

        private void cmnuStartFlashBeep_Click(object sender, RoutedEventArgs e)
        {
            this._flashBeep();
        }

        private void cmnuStopFlashBeep_Click(object sender, RoutedEventArgs e)
        {
            this._stopFlashBeep();
        }

        private void cmnuActions_Opened(object sender, RoutedEventArgs e)
        {

            // The count is read from ucOnlineList.SelectedItems. If it is zero, or hot-swap mode
            // is on, all four primary items are disabled before the menu is shown.
            if (this.ucOnlineList.SelectedItems.Count > 0 && !_IsHotSwapOn)
            {
                EnablePrimaryActions();
            }
            else
            {
                DisablePrimaryActions();
            }
        }

        private void btnErrorDetails_Click(object sender, RoutedEventArgs e)
        {
            MessageDialog md = new MessageDialog();
            // The error text comes from the button's tooltip, which is bound to the row's
            // RSMErrorMessage.
            md.SetMessageDialogType(GlobalEnumerations.MessageDialogType.ScannerStatus, (sender as Button).ToolTip.ToString());
            md.Owner = NGApplicationManager.ApplicationManager.GetManager().MainWindowObject as Window;
            md.ShowDialog();
            md = null;
        }

        private void TreeViewToggleClicked(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse event on the expander toggle as handled so it stops routing further.
            e.Handled = true;
        }

        private void ToggleButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void SetHotSwapMode(bool IsEnabled)
        {
            _IsHotSwapOn = IsEnabled;   
        }

        public void DisablePrimaryActions()
        {
            this.cmnuLoadConfiguration.IsEnabled = false;
            this.cmnuUpdateFirmware.IsEnabled = false;
            this.cmnuStartFlashBeep.IsEnabled = false;
            this.cmnuStopFlashBeep.IsEnabled = false;
        }

        public void EnablePrimaryActions()
        {
            this.cmnuLoadConfiguration.IsEnabled = true;
            this.cmnuUpdateFirmware.IsEnabled = true;
            this.cmnuStartFlashBeep.IsEnabled = true;
            this.cmnuStopFlashBeep.IsEnabled = true;
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            // Clicks on the padding header, the empty area to the right of the last column, are
            // ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // Example: the first click on a header sorts Ascending, a second click on the same
                // header sorts Descending, and a third click sorts Ascending again. A click on a
                // different header always restarts at Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // Each header is expected to be an NGTextBlock whose Tag holds the name of the
                // property to sort by. A Tag of "X" therefore sorts on the path "Item.X".
                var columnBinding = ((headerClicked.Column.Header) as NGTextBlock).Tag.ToString();
                Sort(columnBinding, direction);

                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Clearing the previous header's HeaderTemplate takes off whatever template it
                    // was showing, so only the header being sorted keeps one.
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // The default view is shared by every binding to the same ItemsSource, so they all see
            // this sort order. Descriptions are cleared first, so only one column sorts at a time.
            // The "Item." prefix reaches through each row's CascadedModel to the wrapped item.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.treeView1.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription("Item." + sortBy, direction);
            dataView.SortDescriptions.Add(sd);
        }

        private void treeView1_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void treeView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks the double-click as handled so it goes no further. Border_MouseDoubleClick
            // still runs, because it is registered with handledEventsToo.
            e.Handled = true;
        }

        void Border_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // If the click was not inside a row, or landed on an expander toggle, FindTreeViewItem
            // returns null and nothing happens.
            TreeViewItem item = FindTreeViewItem(e.OriginalSource);
            if (item != null && this.treeView1.SelectedItem != null)
            {
                CascadedModel model = this.treeView1.SelectedItem as CascadedModel;

                // Disabled rows ignore double-clicks. IsScannerExItem with type 2 only checks that
                // the item casts to ScannerEx and leaves the menu visibility alone.
                if (model.IsRowEnabled)
                {
                    if (IsScannerExItem(model.Item, 2, false))
                    {
                        RSMScanner scanner = (model.Item as ScannerEx).Scanner;
                        if (scanner != null)
                        {
                            // A scanner marked busy does not start an app. The scale branch below
                            // has no such check.
                            if (!(model.Item as ScannerEx).IsBusy)
                            {
                                // Order of checks: an available current plug-in starts the app at
                                // once under a wait cursor. Otherwise, if a newer compatible
                                // plug-in exists, the user is asked first. If neither is
                                // available, the user is only told that no plug-in exists.
                                if (scanner.PlugIn.IsAvailable)
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;
                                    RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions.StartApp, scanner);
                                }
                                else if (scanner.LatestPlugIn.IsAvailable)
                                {
                                    if (ShowCompatiblePluginAvailable(scanner) == GlobalEnumerations.MessageActionType.Yes)
                                        RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions.StartApp, scanner);
                                }
                                else
                                {
                                    ShowNoPlugInAvailable(scanner);
                                }
                            }
                        }
                    }
                    else if (model.Item as RSMScale != null)
                    {
                        // A scale row starts the app of the scanner it is attached to, following
                        // the same plug-in checks as a scanner row.
                        RSMScanner scanner = (model.Item as RSMScale).ParentScanner;
                        if (scanner != null)
                        {
                            if (scanner.PlugIn.IsAvailable)
                            {
                                Mouse.OverrideCursor = Cursors.Wait;
                                RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions.StartApp, scanner);
                            }
                            else if (scanner.LatestPlugIn.IsAvailable)
                            {
                                if (ShowCompatiblePluginAvailable(scanner) == GlobalEnumerations.MessageActionType.Yes)
                                    RaiseNGActionRoutedEvent(GlobalEnumerations.GlobalActions.StartApp, scanner);
                            }
                            else
                            {
                                ShowNoPlugInAvailable(scanner);
                            }
                        }
                    }
                }
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CascadedModel smodel;
            // Stays null when the click was outside any row or on an expander toggle. That case
            // raises NoTreeViewItemInSelection and leaves SelectedItems as it is.
            TreeViewItem item = FindTreeViewItem(e.OriginalSource);

            if (item != null)
            {
                MouseButton mbKey = e.ChangedButton;

                // Buttons other than left and right are ignored when the click lands on a row.
                if (mbKey == MouseButton.Left || mbKey == MouseButton.Right)
                {
                    // Selecting the container natively makes treeView1.SelectedItem the clicked
                    // row's CascadedModel, which smodel reads on the next line.
                    item.IsSelected = true;

                    smodel = (CascadedModel)this.treeView1.SelectedItem;
                    // Ctrl+click toggles only the clicked row. Its attached flag flips, the
                    // ScannerEx is added or removed to match, and the other rows keep their state.
                    // IsScannerExItem with type 1 also shows or collapses cmnuDSLActions for this
                    // row.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        bool prevIsSelected = GetIsSelected(item);
                        SetIsSelected(item, !GetIsSelected(item));
                        
                        if (prevIsSelected == false)
                        {
                            //> added a selected item
                            if (IsScannerExItem(smodel.Item, 1, smodel.IsRowEnabled))
                            {
                                this.SelectedItems.Add((ScannerEx)smodel.Item);
                            }
                        }    
                        else
                        {
                            //> removed a selected item
                            if (IsScannerExItem(smodel.Item, 1, smodel.IsRowEnabled))
                            {
                                this.SelectedItems.Remove((ScannerEx)smodel.Item);
                            }
                        }

                        //> call TVSelectionChanged here since control key is pressed
                        this._treeViewSelectionChanged();
                        return;
                    }

                    // A right-click on a row that is already part of a multi-selection keeps the
                    // whole selection, so the context menu applies to all of it. A right-click
                    // anywhere else falls back to selecting only the clicked row.
                    if (mbKey == MouseButton.Right && this.SelectedItems.Count > 1)
                    {
                        foreach (ScannerEx si in SelectedItems)
                        {
                            // Reference identity decides membership.
                            if (si == smodel.Item)
                            {
                                this._treeViewSelectionChanged();
                                return;
                            }
                        }

                        // clear all
                        foreach (var tvi in GetExpandedTreeViewItems(this.treeView1))
                        {
                            if (tvi != null)
                            {
                                if (tvi != item)
                                    SetIsSelected(tvi, false);
                                else
                                    SetIsSelected(tvi, true);
                            }
                        }
                        this.SelectedItems.Clear();

                        //> added a selected item
                        if (IsScannerExItem(smodel.Item, 1, smodel.IsRowEnabled))
                        {
                            this.SelectedItems.Add((ScannerEx)smodel.Item);
                        }

                        this._treeViewSelectionChanged();
                        return;
                    }
                    else
                    {
                        // An ordinary click, or a right-click when no more than one row is
                        // selected, makes the clicked row the only selection, both in the attached
                        // flags and in SelectedItems.
                        foreach (var tvi in GetExpandedTreeViewItems(this.treeView1))
                        {
                            if (tvi != null)
                            {
                                if (tvi != item)
                                    SetIsSelected(tvi, false);
                                else
                                    SetIsSelected(tvi, true);
                            }
                        }
                        this.SelectedItems.Clear();

                        //> added a selected item
                        if (IsScannerExItem(smodel.Item, 1, smodel.IsRowEnabled))
                        {
                            this.SelectedItems.Add((ScannerEx)smodel.Item);
                        }
                    }

                    this._treeViewSelectionChanged();
                }
            }
            else
            {
                this._noTreeViewItemSelected();
                return;
            }
        }

        /// <summary>
        /// Returns true when Item casts to ScannerEx and false when the cast throws. With
        /// SelectionType 1 it also sets the visibility of cmnuDSLActions. The menu is shown only
        /// for an enabled row whose trimmed ActionMessage is not "Updating firmware:" or "Uploading
        /// config:" and does not start with "Reboot". Any exception in this block, including from
        /// ActionMessage, collapses the menu and returns false.
        /// </summary>
        private bool IsScannerExItem(object Item, int SelectionType, bool IsRowEnabled)
        {
            try
            {
                ScannerEx SelectedScanner = (ScannerEx)Item;

                if (SelectionType == 1)
                {
                    if (IsRowEnabled)
                    {
                        if (SelectedScanner.ActionMessage.Trim() != "Updating firmware:" &&
                            SelectedScanner.ActionMessage.Trim() != "Uploading config:" &&
                            !SelectedScanner.ActionMessage.Trim().StartsWith("Reboot"))
                        {
                            cmnuDSLActions.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            cmnuDSLActions.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        cmnuDSLActions.Visibility = Visibility.Collapsed;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                if (SelectionType == 1)
                {
                    cmnuDSLActions.Visibility = Visibility.Collapsed;
                }
                return false;
            }
        }

        /// <summary>
        /// Yields realized containers depth-first, each parent before its children, descending only
        /// into expanded items. Example: root A is expanded with children A1 and A2, and root B is
        /// collapsed. The order is A, A1, A2, B. Items whose container was not generated, for
        /// instance because it was virtualized, give null and are skipped together with their
        /// subtrees.
        /// </summary>
        private static IEnumerable<TreeViewItem> GetExpandedTreeViewItems(ItemsControl tree)
        {
            for (int i = 0; i < tree.Items.Count; i++)
            {
                var item = (TreeViewItem)tree.ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null)
                {
                    yield return item;
                    if (item.IsExpanded)
                    {
                        foreach (var subItem in GetExpandedTreeViewItems(item))
                            yield return subItem;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual parents from the clicked element to the nearest TreeViewItem. It
        /// stops with null at a ToggleButton, so clicks on a row's expander do not count as clicks
        /// on the row.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(object obj)
        {
            DependencyObject dep = obj as DependencyObject;
            if (dep == null)
                return null;
            if (dep is TreeViewItem)
                return (TreeViewItem)dep;
            if (dep is System.Windows.Controls.Primitives.ToggleButton)
                return null;
            return FindTreeViewItem(VisualTreeHelper.GetParent(dep));
        }

        /// <summary>
        /// Walks up the visual parents like FindTreeViewItem, but passes through ToggleButtons, so
        /// a click on an expander still resolves to its row.
        /// </summary>
        private static TreeViewItem FindTreeViewItemfromToggle(object obj)
        {
            DependencyObject dep = obj as DependencyObject;
            if (dep == null)
                return null;
            if (dep is TreeViewItem)
                return (TreeViewItem)dep;
            return FindTreeViewItemfromToggle(VisualTreeHelper.GetParent(dep));
        }

        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }

        public static void SetIsSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Rebuilding the tree creates new containers, which start unselected: a row that is
        /// still in SelectedItems gets its flag back when its container is loaded.
        /// </summary>
        private void TreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            CascadedModel model = ((TreeViewItem)sender).DataContext as CascadedModel;
            // Only ScannerEx rows are restored. Contains uses the default equality of ScannerEx.
            if (model != null && model.Item is ScannerEx && SelectedItems.Contains((ScannerEx)model.Item))
            {
                SetIsSelected((TreeViewItem)sender, true);
            }
        }

        private static void RealSelectedChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Searches depth-first for the container whose DataContext is item, expanding each branch
        /// on the way down. Branches that do not contain the item are collapsed again. Returns null
        /// when the item is not found below container.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl container, object item)
        {
            if (container != null)
            {
                if (container.DataContext == item)
                {
                    return container as TreeViewItem;
                }

                // Expand the current container
                if (container is TreeViewItem && !((TreeViewItem)container).IsExpanded)
                {
                    container.SetValue(TreeViewItem.IsExpandedProperty, true);
                }

                // Try to generate the ItemsPresenter and the ItemsPanel.
                // by calling ApplyTemplate. Note that in the
                // virtualizing case even if the item is marked
                // expanded we still need to do this step in order to
                // regenerate the visuals because they may have been virtualized away.

                container.ApplyTemplate();
                ItemsPresenter itemsPresenter =
                    (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // The Tree template has not named the ItemsPresenter, 
                    // so walk the descendents and find the child.
                    itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        container.UpdateLayout();

                        itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // The first visual child of the ItemsPresenter is taken to be the panel that hosts
                // the child containers.
                Panel itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);


                // Ensure that the generator for this panel has been created.
                UIElementCollection children = itemsHostPanel.Children;

                // The host panel is null here unless it is a MyVirtualizingStackPanel, whose
                // public BringIntoView wraps the protected BringIndexIntoView. In that case the
                // container at index i is generated before it is read.
                MyVirtualizingStackPanel virtualizingPanel =
                    itemsHostPanel as MyVirtualizingStackPanel;

                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    TreeViewItem subContainer;
                    if (virtualizingPanel != null)
                    {
                        // Bring the item into view so 
                        // that the container will be generated.
                        virtualizingPanel.BringIntoView(i);

                        subContainer =
                            (TreeViewItem)container.ItemContainerGenerator.
                            ContainerFromIndex(i);
                    }
                    else
                    {
                        subContainer =
                            (TreeViewItem)container.ItemContainerGenerator.
                            ContainerFromIndex(i);

                        // Bring the item into view to maintain the 
                        // same behavior as with a virtualizing panel.
                        if (subContainer != null)
                        {
                            subContainer.BringIntoView();
                        }
                    }

                    if (subContainer != null)
                    {
                        // Search the next level for the object.
                        TreeViewItem resultContainer = GetTreeViewItem(subContainer, item);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }
                        else
                        {
                            // The object is not under this TreeViewItem
                            // so collapse it.
                            subContainer.IsExpanded = false;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that checks each child before its descendants and returns the first
        /// element of type T it finds, or null if there is none.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }

            return null;
        }

        public void SelectAllTreeViewItems()
        {
            // Rebuilds SelectedItems from scratch using the realized, expanded containers, in the
            // order GetExpandedTreeViewItems gives.
            SelectedItems.Clear();

            foreach (var tvi in GetExpandedTreeViewItems(this.treeView1))
            {
                if (tvi != null)
                {
                    // Setting the native IsSelected moves treeView1.SelectedItem to this
                    // container's model, which the following lines read. When the loop ends, the
                    // tree's single selection is left on the last container visited.
                    tvi.IsSelected = true;
                    SetIsSelected(tvi, true);
                    
                    if (IsScannerExItem(((CascadedModel)this.treeView1.SelectedItem).Item, 2, false))
                    {
                        ScannerEx tmpScanner = (ScannerEx)((CascadedModel)this.treeView1.SelectedItem).Item;
                        // Every visited row gets the attached flag, but its ScannerEx goes into
                        // SelectedItems only when its status is not "Temporarily Unavailable",
                        // "Updating firmware:" or "Uploading config:" and does not start with
                        // "Reboot".
                        if (tmpScanner.ActionMessage.Trim() != "Temporarily Unavailable" &&
                            tmpScanner.ActionMessage.Trim() != "Updating firmware:" &&
                            tmpScanner.ActionMessage.Trim() != "Uploading config:" &&
                            !tmpScanner.ActionMessage.StartsWith("Reboot"))
                        {
                            SelectedItems.Add(tmpScanner);
                        }
                    }

                }
            }
        }

        public void DeselectAllTreeViewItems()
        {
            // Removes only the scanners that are not in a busy state, so scanners that are
            // updating, uploading, cancelling, unavailable, resetting or rebooting stay selected.
            // Example: [A idle, B "Updating firmware:", C idle]. At i=0, A is removed and i goes
            // back so B is checked at index 0. B is kept, then C is removed at index 1, leaving
            // [B].
            for (int i = 0; i < this.SelectedItems.Count; i++)
            {
                if (this.SelectedItems[i].ActionMessage.Trim() != "Updating firmware:" &&
                    this.SelectedItems[i].ActionMessage.Trim() != "Uploading config:" &&
                    this.SelectedItems[i].ActionMessage.Trim() != "Cancelling:" &&
                    this.SelectedItems[i].ActionMessage.Trim() != "Temporarily Unavailable" &&
                    this.SelectedItems[i].ActionMessage.Trim() != "Resetting to default..." &&
                    !this.SelectedItems[i].ActionMessage.Trim().StartsWith("Reboot"))
                {
                    this.SelectedItems.RemoveAt(i);
                    // After RemoveAt the next entry moves into slot i. Stepping back makes the
                    // loop's i++ check that slot instead of skipping it.
                    i--;
                }
            }

            // Every realized, expanded row loses both its native selection and its attached flag,
            // including rows whose scanners stayed in SelectedItems.
            foreach (var tvi in GetExpandedTreeViewItems(this.treeView1))
            {
                if (tvi != null)
                {
                    tvi.IsSelected = false;
                    SetIsSelected(tvi, false);
                }
            }
        }
    }
}
