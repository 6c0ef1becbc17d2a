/*
 * Declares the user32 calls and message numbers needed to find another program's windows, read and
 * write their text, and read, set or click its buttons by sending messages. The overloads differ
 * only in how the last message argument is marshalled: as a handle, an int, a StringBuilder buffer
 * for the window to fill, or a string to send.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SuperOneClick.AndroidDevices.Samsung.Common.Odin3 {
    /// <summary>
    /// user32 functions and window message constants that OdinWindowDriver uses to drive the tool.
    /// </summary>
    public static class Win32 {
        public const uint WM_SETTEXT = 0x000C;
        /// <summary>
        /// WM_GETTEXT copies into a buffer the caller sizes, and WM_GETTEXTLENGTH gives that size
        /// in characters, not counting the terminating null.
        /// </summary>
        public const uint WM_GETTEXT = 0x000D;
        public const uint WM_GETTEXTLENGTH = 0x000E;
        /// <summary>
        /// Check states travel in wParam for BM_SETCHECK and come back as the result of
        /// BM_GETCHECK: 0 is unchecked, 1 is checked.
        /// </summary>
        public const uint BM_GETCHECK = 0x00F0;
        public const uint BM_SETCHECK = 0x00F1;
        public const uint BM_CLICK = 0x00F5;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Lets the title be passed as IntPtr.Zero, which matches windows of any title.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Queues the message and returns at once, whereas SendMessage waits until the window has
        /// handled it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Tells whether a handle still names an existing window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindow(IntPtr hWnd);
    }
}
