/*
 * Exposes the standard Windows information, error, warning, question and exclamation icons as WPF
 * BitmapSource objects by converting the System.Drawing icons through their native handles. Each
 * property access builds a new BitmapSource.
 */
using System.Drawing;

namespace Obtanix.ToolKitWpf.Utility
{
    public class SystemIcons
    {
        public static System.Windows.Media.Imaging.BitmapSource Information
        {
            get
            {
                return GetBitmapSourceFromIcon(System.Drawing.SystemIcons.Information);
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapSource Error
        {
            get
            {
                return GetBitmapSourceFromIcon(System.Drawing.SystemIcons.Error);
            }
        }

        public static System.Windows.Media.Imaging.BitmapSource Warning
        {
            get
            {
                return GetBitmapSourceFromIcon(System.Drawing.SystemIcons.Warning);
            }
        }

        public static System.Windows.Media.Imaging.BitmapSource Question
        {
            get
            {
                return GetBitmapSourceFromIcon(System.Drawing.SystemIcons.Question);
            }
        }

        public static System.Windows.Media.Imaging.BitmapSource Exclamation
        {
            get
            {
                return GetBitmapSourceFromIcon(System.Drawing.SystemIcons.Exclamation);
            }
        }

        private static System.Windows.Media.Imaging.BitmapSource GetBitmapSourceFromIcon(Icon icon)
        {
            // Int32Rect.Empty takes the whole icon without cropping, and empty size options keep
            // the icon's own pixel size. The icon handle is only read here and is not released.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
