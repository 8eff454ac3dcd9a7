/*
 * Converts a System.Drawing icon into a WPF ImageSource by way of a GDI bitmap handle, which is
 * released again once the WPF image has been created.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace PELLERIX.Common
{
    public static class IconUtilities
    {
        /// <summary>
        /// SetLastError lets the parameterless Win32Exception below read the error code that
        /// DeleteObject leaves.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
        public static ImageSource ToImageSource(this Icon icon)
        {
            if (icon == null)
            {
                // A null icon yields null instead of an exception.
                return null;
            }
            #pragma warning disable CA1416
            // GetHbitmap creates a GDI object that the caller owns and must delete.
            IntPtr hBitmap = icon.ToBitmap().GetHbitmap();
            #pragma warning restore CA1416 

            ImageSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }

            return imageSource;
        }
    }
}
