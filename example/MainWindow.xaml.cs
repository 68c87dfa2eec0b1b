using System;
using System.ComponentModel;
using System.Windows;
using NGApplicationManager;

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
