/*
 * Balloon content shown from a taskbar icon, with its text set through the BalloonText dependency
 * property. The constructor registers a closing handler with the taskbar icon, which marks the
 * closing event handled and sets isClosing. Clicking the close image asks the parent taskbar icon
 * to close the balloon, and a finished fade-out hides the Popup that contains the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for NotifyBalloon.xaml
    /// notification balloon based on http://ntfytaskbar.codeplex.com/
    /// </summary>
    public partial class NotifyBalloon : UserControl
    {
        private bool isClosing;

        public static readonly DependencyProperty BalloonTextProperty =
        DependencyProperty.Register("BalloonText", typeof(string), typeof(NotifyBalloon), 
            new FrameworkPropertyMetadata(""));

        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        public NotifyBalloon()
        {
            InitializeComponent();

            // The handler is attached to this control, so it receives the closing event raised for
            // this balloon.
            TaskbarIcon.AddBalloonClosingHandler((this as DependencyObject), new RoutedEventHandler(OnBalloonClosing));
        }


        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            isClosing = true;
        }


        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This assumes the control is hosted by a taskbar icon, since the returned value is
            // used without a null check.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OnFadeOutCompleted(object sender, System.EventArgs e)
        {
            // The cast throws if the parent is not a Popup; IsOpened relies on the same layout.
            System.Windows.Controls.Primitives.Popup popup = (System.Windows.Controls.Primitives.Popup)this.Parent;
            popup.IsOpen = false;
        }
        public bool IsOpened()
        {
            System.Windows.Controls.Primitives.Popup popup = (System.Windows.Controls.Primitives.Popup)this.Parent;
            return popup.IsOpen;
        }
    }
}
