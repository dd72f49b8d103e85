using System;
using System.Runtime.InteropServices;

namespace IxleLin
{
    /// <summary>Shows or hides the icons of the Windows desktop (Explorer's "Show desktop icons").</summary>
    public static class DesktopHelper
    {
        private const uint WM_COMMAND = 0x0111;
        private const int ToggleDesktopIconsCommand = 0x7402;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>The desktop's SHELLDLL_DefView: under Progman, or under a WorkerW while a wallpaper slideshow runs.</summary>
        private static IntPtr FindDesktopView()
        {
            IntPtr progman = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null);
            IntPtr view = FindWindowEx(progman, IntPtr.Zero, "SHELLDLL_DefView", null);
            IntPtr worker = IntPtr.Zero;
            while (view == IntPtr.Zero && (worker = FindWindowEx(IntPtr.Zero, worker, "WorkerW", null)) != IntPtr.Zero)
                view = FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            return view;
        }

        public static bool AreDesktopIconsVisible()
        {
            IntPtr view = FindDesktopView();
            if (view == IntPtr.Zero) return true;
            IntPtr icons = FindWindowEx(view, IntPtr.Zero, "SysListView32", "FolderView");
            return icons == IntPtr.Zero || IsWindowVisible(icons);
        }

        /// <summary>Hides the desktop icons when they show, shows them when hidden; returns whether they are visible afterwards.</summary>
        public static bool ToggleDesktopIcons()
        {
            IntPtr view = FindDesktopView();
            if (view != IntPtr.Zero)
                SendMessage(view, WM_COMMAND, (IntPtr)ToggleDesktopIconsCommand, IntPtr.Zero);
            return AreDesktopIconsVisible();
        }
    }
}
