using System;
using System.Runtime.InteropServices;

namespace ElriBex
{
    public static class IconUtil
    {
        /// <summary>
        /// Frees a GDI object, such as the HBITMAP of Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
