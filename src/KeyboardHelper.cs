using System.Runtime.InteropServices;
using System.Windows.Input;

namespace AutomapServerGUI
{
    public static class KeyboardHelper
    {
        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// The hardware scan code of the key; with Alt held WPF reports the key in SystemKey.
        /// </summary>
        public static uint ToScanCode(KeyEventArgs e)
        {
            Key RealKey = (e.Key == Key.System) ? e.SystemKey : e.Key;
            return MapVirtualKey((uint)KeyInterop.VirtualKeyFromKey(RealKey), MAPVK_VK_TO_VSC);
        }
    }
}
