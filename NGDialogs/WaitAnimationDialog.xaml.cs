using System.Windows;

namespace NGDialogs
{
    /// <summary>
    /// Modal "please wait" window without a close button; the code that opened it closes it when
    /// the work is done.
    /// </summary>
    public partial class WaitAnimationDialog : Window
    {
        public WaitAnimationDialog()
        {
            InitializeComponent();
        }
    }
}
