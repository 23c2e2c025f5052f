using System;
using System.Drawing;
using System.Management;
using System.Runtime.InteropServices;

namespace ElriBex
{
    public static class ZaltefenWindowsSystemFunctions
    {
        /// <summary>
        /// Owner (DOMAIN\user) of a process, or "NO OWNER" when Windows does not give one.
        /// </summary>
        public static string GetProcessOwner(int processId)
        {
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + processId))
            {
                using (var processes = searcher.Get())
                {
                    foreach (ManagementObject process in processes)
                    {
                        string[] owner = new string[] { string.Empty, string.Empty };
                        if (Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0)
                        {
                            return owner[1] + "\\" + owner[0];
                        }
                    }
                }
            }

            return "NO OWNER";
        }

        public static Win32.AppBarStates GetTaskbarState()
        {
            Win32.APPBARDATA data = CreateTaskbarData();
            return (Win32.AppBarStates)Win32.SHAppBarMessage(Win32.AppBarMessages.ABM_GETSTATE, ref data).ToInt32();
        }

        public static void SetTaskbarState(Win32.AppBarStates state)
        {
            Win32.APPBARDATA data = CreateTaskbarData();
            data.lParam = (IntPtr)state;
            Win32.SHAppBarMessage(Win32.AppBarMessages.ABM_SETSTATE, ref data);
        }

        /// <summary>
        /// Icon that the shell shows for a file (large or small), or null when there is none.
        /// </summary>
        public static Icon GetFileIcon(string filePath, bool largeIcon)
        {
            Win32.SHFILEINFO info = new Win32.SHFILEINFO();
            uint flags = Win32.SHGFI_ICON | (largeIcon ? Win32.SHGFI_LARGEICON : Win32.SHGFI_SMALLICON);
            Win32.SHGetFileInfo(filePath, 0, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
            {
                return null;
            }

            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            Win32.DestroyIcon(info.hIcon);
            return icon;
        }

        private static Win32.APPBARDATA CreateTaskbarData()
        {
            Win32.APPBARDATA data = new Win32.APPBARDATA();
            data.cbSize = Marshal.SizeOf(typeof(Win32.APPBARDATA));
            data.hWnd = (IntPtr)Win32.FindWindow("Shell_TrayWnd", null);
            return data;
        }
    }
}
