/*
 * Copies a rectangle of the desktop, given in screen pixels, into a System.Drawing bitmap with
 * BitBlt. The device contexts of the desktop window and of the bitmap's Graphics are released
 * right after the copy. The bitmap is then encoded as PNG into memory and decoded into a WPF
 * BitmapSource.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BelleBex.CustomClasses
{
    //Capture d'une zone de l'écran (en pixels écran) par les appels gdi32/user32 déclarés dans UserMethods
    public static class ScreenShot
    {
        private const int SRCCOPY = 0x00CC0020;

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        public static BitmapSource Capture(Rect screenRect)
        {
            // Fractional sizes are truncated, e.g. a width of 100.7 gives 100 pixels; a width or
            // height of zero makes the Bitmap constructor throw.
            int width = (int)screenRect.Width;
            int height = (int)screenRect.Height;
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    IntPtr desktop = UserMethods.NativeMethods.GetDesktopWindow();
                    IntPtr source = UserMethods.NativeMethods.GetWindowDC(desktop);
                    IntPtr target = graphics.GetHdc();
                    UserMethods.NativeMethods.BitBlt(target, 0, 0, width, height, source, (int)screenRect.X, (int)screenRect.Y, SRCCOPY);
                    graphics.ReleaseHdc(target);
                    ReleaseDC(desktop, source);
                }
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                // OnLoad decodes the whole stream at once, so the returned image no longer depends
                // on the stream or on the bitmap disposed when this block ends.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
