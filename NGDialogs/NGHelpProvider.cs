/*
 * Builds and shows a modal about window entirely in code: a wrapping text block with the assembly
 * version and support advice, above an OK button, stacked in one panel. ShowDialog blocks the
 * caller until the window is closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace NGHelp
{
    /// <summary>
    /// Help entry points.
    /// </summary>
    public static class NGHelpProvider
    {
        /// <summary>
        /// Shows the about / contact support window.
        /// </summary>
        public static void ShowMainHelpAbout()
        {
            Window window = new Window();
            window.Title = "About / contact support";
            window.Width = 420;
            // The width is fixed and the height follows the content, so longer text makes the
            // window taller.
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            // The main window becomes the owner only when it exists and is visible. Otherwise the
            // window has no owner and is centred on the screen.
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            TextBlock text = new TextBlock();
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(0, 0, 0, 12);
            // The version is read from the assembly that contains NGHelpProvider.
            text.Text = "Discovered scanner list, version " + typeof(NGHelpProvider).Assembly.GetName().Version + "\n\n"
                + "For help with your scanners, or to report a problem, contact your support representative. "
                + "Have the model, serial number and firmware version of each scanner concerned at hand: "
                + "the inventory report lists them.";

            Button ok = new Button();
            ok.Content = "OK";
            ok.MinWidth = 80;
            ok.IsDefault = true;
            // Both default and cancel, so Enter and Escape both close the window.
            ok.IsCancel = true;
            ok.HorizontalAlignment = HorizontalAlignment.Right;
            ok.Click += delegate { window.Close(); };

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            panel.Children.Add(text);
            panel.Children.Add(ok);
            window.Content = panel;
            window.ShowDialog();
        }
    }
}
