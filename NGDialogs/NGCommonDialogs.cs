using System.IO;
using Microsoft.Win32;

namespace NGDialogs
{
    /// <summary>
    /// Common file dialogs.
    /// </summary>
    public static class NGCommonDialogs
    {
        /// <summary>
        /// Asks for one configuration file (or several with multiselect) in initialLocation, with
        /// the given filter ("Configuration files (*.xml)|*.xml"). Returns the chosen paths, or
        /// null when cancelled.
        /// </summary>
        public static string[] OpenConfiguration(string initialLocation, string filter, bool multiselect)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Open configuration";
            dialog.Multiselect = multiselect;
            if (!string.IsNullOrEmpty(filter))
            {
                dialog.Filter = filter;
            }
            if (!string.IsNullOrEmpty(initialLocation) && Directory.Exists(initialLocation))
            {
                dialog.InitialDirectory = Path.GetFullPath(initialLocation);
            }
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileNames;
            }
            return null;
        }
    }
}
