/*
 * Converts a GDI+ bitmap to a WPF BitmapSource by way of a GDI bitmap handle, then frees the
 * handle once WPF holds its own copy of the pixels.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Tordavia.FCM.Utils.Extensions
{
    internal static class BitmapExtensions
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        internal static BitmapSource ToBitmapSource(this Bitmap source)
        {
            IntPtr ip = source.GetHbitmap();
            BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                 ip, IntPtr.Zero, Int32Rect.Empty,
                 BitmapSizeOptions.FromEmptyOptions());

            // Without this DeleteObject, each call would leave one GDI object allocated.
            DeleteObject(ip);
            return bs;
        }
    }
}
