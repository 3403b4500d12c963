/*
 * Declares the user32 functions ShowWindow and SetForegroundWindow for calls from managed code,
 * along with SW_SHOWNORMAL, whose value 1 is passed as nCmdShow.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Windows;
using System.Security.Principal;

namespace TelroTor
{
    public delegate bool CallBack(IntPtr hwnd, int lParam);

    public static class WinApi
    {
        public const int SW_SHOWNORMAL = 1;
        [DllImport("User32")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(System.IntPtr hWnd);
    }
}
