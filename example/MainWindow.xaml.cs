using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using NGApplicationManager;
using NGScannerCommunication;
using NGSolutionGlobals;

namespace NGDiscoveredScannerListExample
{
    /// <summary>
    /// The host's part: the main window that the dialogs belong to, and the tab page that holds the
    /// discovered scanner list (ExitDSL needs it inside a Grid inside an NGCustomCloseTabPage).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            ApplicationManager.GetManager().MainWindowObject = this;
            InitializeComponent();
            ucDSL.TabGUID = Guid.NewGuid();
            AddHandler(NGGlobalActionsRoutedEvents.NGActionRoutedEvent, new RoutedEventHandler(OnNGAction));
        }

        /// <summary>
        /// StartApp asks the host to open a scanner's plug-in; the plug-ins are parts of the larger
        /// program, so this host only says which one it would open. The tab leaves the wait cursor
        /// for the handler to restore.
        /// </summary>
        private void OnNGAction(object sender, RoutedEventArgs e)
        {
            NGGlobalActionsRoutedEventArgs args = e as NGGlobalActionsRoutedEventArgs;
            RSMScanner scanner = args == null ? null : args.DataObject as RSMScanner;
            if (scanner == null || args.ConfigMenuAction != GlobalEnumerations.GlobalActions.StartApp)
            {
                return;
            }
            e.Handled = true;
            Mouse.OverrideCursor = null;
            ScannerPlugIn plugIn = scanner.PlugIn.IsAvailable ? scanner.PlugIn : scanner.LatestPlugIn;
            MessageBox.Show(this, "Opening the plug-in \"" + plugIn.Name + "\" for scanner " + scanner.Model + " (serial " + scanner.SerialNumber + ").", "Start plug-in");
        }

        /// <summary>
        /// The tab closes at once when nothing is running; otherwise the running jobs are aborted
        /// and the tab asks to be closed when they have ended.
        /// </summary>
        private void btnCloseTab_Click(object sender, RoutedEventArgs e)
        {
            if (ucDSL.AbortAll(false))
            {
                ucDSL.StopListner();
                tabControl.Items.Remove(tabDSL);
            }
        }

        private void tabDSL_TabCloseRequested(object sender, Guid tabGuid)
        {
            if (tabGuid == ucDSL.TabGUID)
            {
                tabControl.Items.Remove(tabDSL);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (tabControl.Items.Contains(tabDSL))
            {
                ucDSL.AbortAll(true);
            }
        }
    }
}
