using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary>
    /// Table of error texts, kept collapsed in the tab; LoadErrorDetailsTable reads it by name.
    /// </summary>
    public partial class DSLErrors : UserControl
    {
        public DSLErrors()
        {
            InitializeComponent();
        }
    }
}
