/*
 * Creates a visible child window of the standard static class, sized from the Width and Height set
 * at construction, and hands its handle to WPF. The window is destroyed when WPF tears down the
 * host. Subscribers to _Win32HostWindowReady are called later through the dispatcher, by which
 * time Handle is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace AutomapServerGUI
{
    /// <summary>
    /// Hosts a plain native child window in which the server draws its HUD.
    /// </summary>
    public class Win32Wrap : HwndHost
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        public delegate void Win32HostWindowReady(object sender);
        public event Win32HostWindowReady _Win32HostWindowReady;

        public Win32Wrap(double nWidth, double nHeight)
        {
            Width = nWidth;
            Height = nHeight;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The cast to int truncates the double sizes; for example, a width of 320.7 gives 320.
            IntPtr hwnd = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE, 0, 0, (int)Width, (int)Height, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            // Handle is only set once this returns, so listeners hear of the window afterwards
            Dispatcher.BeginInvoke(new Action(OnWindowReady));
            return new HandleRef(this, hwnd);
        }

        private void OnWindowReady()
        {
            // With no subscribers the event is null and nothing is raised.
            if (_Win32HostWindowReady != null)
                _Win32HostWindowReady(this);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }
    }
}
