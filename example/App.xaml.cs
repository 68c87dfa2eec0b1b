using System.Windows;

namespace NGDiscoveredScannerListExample
{
    public partial class App : Application
    {
    }
}
