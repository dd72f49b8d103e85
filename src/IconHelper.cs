/*
 * Turns file paths into frozen WPF images and caches each successful result in one of two
 * case-insensitive dictionaries keyed by path. GetCustomIcon decodes picture files itself and
 * passes .exe paths to GetShellIcon, while GetIconForTarget filters out non-file targets before
 * asking GetShellIcon. A null result is never cached, so a later call for the same path tries
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxleLin
{
    /// <summary>Slice icons for the Studio and the wheel, cached by path (the Studio redraws on every keystroke).</summary>
    public static class IconHelper
    {
        /// <summary>
        /// SHGFI_LARGEICON is zero, so OR-ing it in leaves the flags unchanged; the large icon is
        /// what the shell returns when no small-size flag is set.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;

        /// <summary>
        /// Sequential Unicode layout with fixed 260- and 80-character buffers, so Marshal.SizeOf
        /// reports the size that the wide-character SHGetFileInfo expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        private static readonly Dictionary<string, ImageSource> CustomIcons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, ImageSource> TargetIcons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A picked icon: a .png, .jpg or .ico image, or an .exe's icon; null when it cannot be read.</summary>
        public static ImageSource GetCustomIcon(string path)
        {
            // The existence check runs before the cache lookup, so a cached icon is not returned
            // once its file is gone, though the entry stays in the dictionary.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
            ImageSource icon;
            if (CustomIcons.TryGetValue(path, out icon)) return icon;

            // Any other extension leaves icon null, which is returned without being cached.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".exe")
            {
                icon = GetShellIcon(path);
            }
            else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".ico")
            {
                try
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad reads the whole file during EndInit. Setting only the width makes the
                    // decoder scale the height to keep the aspect ratio.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.DecodePixelWidth = 64;
                    bmp.UriSource = new Uri(path);
                    bmp.EndInit();
                    // A frozen bitmap is immutable and can be shared across threads, which lets
                    // the cache hand the same instance to every caller.
                    bmp.Freeze();
                    icon = bmp;
                }
                catch { icon = null; }
            }

            if (icon != null) CustomIcons[path] = icon;
            return icon;
        }

        /// <summary>The shell icon of an existing file or folder; null for URLs, shell: and ms- targets, built-in (__) targets and empty ones.</summary>
        public static ImageSource GetIconForTarget(string target)
        {
            if (string.IsNullOrWhiteSpace(target) || target.StartsWith("__") || target.Contains("://") ||
                target.StartsWith("shell:", StringComparison.OrdinalIgnoreCase) || target.StartsWith("ms-", StringComparison.OrdinalIgnoreCase))
                return null;
            if (!File.Exists(target) && !Directory.Exists(target)) return null;

            ImageSource icon;
            if (TargetIcons.TryGetValue(target, out icon)) return icon;
            icon = GetShellIcon(target);
            if (icon != null) TargetIcons[target] = icon;
            return icon;
        }

        private static ImageSource GetShellIcon(string path)
        {
            try
            {
                var info = new SHFILEINFO();
                // The return value is ignored; success is judged only by whether hIcon was filled
                // in.
                SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON);
                if (info.hIcon == IntPtr.Zero) return null;
                try
                {
                    BitmapSource src = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    src.Freeze();
                    return src;
                }
                finally
                {
                    // This runs whether or not the conversion succeeds, so the handle from
                    // SHGetFileInfo is released on both paths.
                    Program.DestroyIcon(info.hIcon);
                }
            }
            catch { return null; }
        }
    }
}
