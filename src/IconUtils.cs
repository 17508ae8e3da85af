using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AutomapServerGUI
{
    public static class IconUtils
    {
        /// <summary>
        /// The icon that Windows shows for the program; null where the file is not there.
        /// </summary>
        public static ImageSource CreateIconFromExe(string path)
        {
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            using (System.Drawing.Icon Icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(Icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
