// Stand-in for the taskbar notification library's TaskbarIcon: a thin subclass of
// H.NotifyIcon's TaskbarIcon that adds only what the app calls and the base lacks.
using System;
using System.Windows;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        private DispatcherTimer _BumpTimer;
        private UIElement _BumpedBalloon;

        // The base's own GetParentTaskbarIcon, typed as this class.
        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element) as TaskbarIcon;
        }

        // Restarts the close timer of the open balloon with a new timeout in milliseconds.
        // Does nothing if the given balloon is not the one that is open.
        public void BumpBaloonTimer(UIElement balloon, int timeout)
        {
            if (balloon == null || CustomBalloon == null || CustomBalloon.Child != balloon)
            {
                return;
            }

            // The base's timer is stopped; this one closes the balloon instead.
            ResetBalloonCloseTimer();

            if (_BumpTimer == null)
            {
                _BumpTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
                _BumpTimer.Tick += _BumpTimer_Tick;
            }

            _BumpTimer.Stop();
            _BumpTimer.Interval = TimeSpan.FromMilliseconds(timeout);
            _BumpedBalloon = balloon;
            _BumpTimer.Start();
        }

        private void _BumpTimer_Tick(object sender, EventArgs e)
        {
            _BumpTimer.Stop();

            // A balloon shown since the bump keeps its own timeout.
            if (!IsDisposed && CustomBalloon != null && CustomBalloon.Child == _BumpedBalloon)
            {
                CloseBalloon();
            }

            _BumpedBalloon = null;
        }

        // An icon declared in resources never joins a visual tree, so the base never creates
        // it on its own: create it once XAML has set the properties.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (!IsCreated)
            {
                ForceCreate(false);
            }
        }
    }
}
