using System.Windows.Controls;

namespace NGDiscoveredScannerListContent
{
    /// <summary> 
    /// Exposes the BringIndexIntoView method. 
    /// </summary> 
    public class MyVirtualizingStackPanel : VirtualizingStackPanel
    {
        /// <summary> 
        /// Publically expose BringIndexIntoView. 
        /// </summary> 
        public void BringIntoView(int index)
        {
            this.BringIndexIntoView(index);
        }
    }
}
