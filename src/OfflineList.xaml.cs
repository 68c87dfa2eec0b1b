using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// The list of scanners that went offline; the tab sets treeView1.ItemsSource.
    /// </summary>
    public partial class OfflineList : UserControl
    {
        public OfflineList()
        {
            InitializeComponent();
        }
    }
}
