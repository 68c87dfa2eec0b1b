using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NGCustomControls
{
    /// <summary>
    /// A turning arc shown while the tab is busy; collapsed when not running.
    /// </summary>
    public partial class BusyIndicator : UserControl
    {
        public BusyIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the indicator and starts turning it.
        /// </summary>
        public void StartAnimation()
        {
            Visibility = Visibility.Visible;
            DoubleAnimation turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            turn.RepeatBehavior = RepeatBehavior.Forever;
            rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        /// <summary>
        /// Stops the turning and hides the indicator.
        /// </summary>
        public void StopAnimation()
        {
            rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            Visibility = Visibility.Collapsed;
        }
    }
}
