using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SystemDrawingIcon = System.Drawing.Icon;
using Application = System.Windows.Application;
using TrayNotifyIcon = System.Windows.Forms.NotifyIcon;
using TrayContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using TrayToolStripSeparator = System.Windows.Forms.ToolStripSeparator;

namespace IxleLin
{
    public static class Program
    {
        private static Mutex _mutex;
        private static TrayNotifyIcon _trayIcon;
        private static RadialWindow _radialWindow;
        private static EditorWindow _editorWindow;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        [STAThread]
        public static void Main()
        {
            bool createdNew;
            _mutex = new Mutex(true, "DialDock_SingleInstance_Mutex", out createdNew);
            if (!createdNew) return;

            Application app = new Application();
            app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            app.DispatcherUnhandledException += (s, e) =>
            {
                System.Windows.MessageBox.Show("Unexpected error:\n" + e.Exception.Message,
                    "DialDock", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                e.Handled = true;
            };

            HubConfig startCfg = ConfigManager.Load();
            _radialWindow = new RadialWindow(startCfg);

            _radialWindow.RequestOpenEditor += OpenEditor;
            _radialWindow.RequestOpenGuide  += () => OpenGuide(false);
            _radialWindow.ConfigChanged += (HubConfig updated) =>
            {
                if (_editorWindow != null && _editorWindow.IsLoaded)
                    _editorWindow.ReloadExternalConfig(updated);
            };
            _radialWindow.RequestExit += ExitApp;

            SetupTrayIcon();
            _radialWindow.Show();

            // ========== AUTO-UPDATE CHECK (silent, on launch) ==========
            // If a new version is found, asks the user before installing it.
            Updater.UpdateFound += (UpdateManifest manifest) =>
            {
                _radialWindow.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    var result = System.Windows.MessageBox.Show(
                        string.Format(
                            "DialDock v{0} is available!\n\n{1}\n\n" +
                            "Install now? DialDock will restart automatically and " +
                            "keep all your settings.",
                            manifest.version,
                            string.IsNullOrWhiteSpace(manifest.notes)
                                ? "Includes new features and improvements."
                                : manifest.notes),
                        "DialDock Update Available",
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Information);

                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        Updater.DownloadAndInstallUpdate(manifest, ExitApp);
                    }
                }));
            };
            Updater.CheckInBackground(null, false);

            if (!startCfg.HasCompletedOnboarding)
            {
                startCfg.HasCompletedOnboarding = true;
                ConfigManager.Save(startCfg);
                OpenGuide(isFirstRun: true);
            }

            app.Run();
        }

        private static void SetupTrayIcon()
        {
            _trayIcon = new TrayNotifyIcon
            {
                Text = "DialDock (Click to toggle)",
                Icon = CreateTrayIcon(),
                Visible = true
            };

            TrayContextMenuStrip contextMenu = new TrayContextMenuStrip();
            contextMenu.Items.Add("Toggle Wheel", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => { _radialWindow.Activate(); _radialWindow.ToggleExpand(); }));
            contextMenu.Items.Add("Edit Shortcuts...", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => OpenEditor()));
            contextMenu.Items.Add("Quick Guide...", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => OpenGuide(false)));
            contextMenu.Items.Add("Auto-Import Desktop Shortcuts", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => _radialWindow.ImportFromDesktop()));
            contextMenu.Items.Add("Toggle Desktop Icons", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => DesktopHelper.ToggleDesktopIcons()));
            contextMenu.Items.Add("Reset Orb to Center", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => _radialWindow.ResetPositionToCenter()));
            contextMenu.Items.Add("Open config.json", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => _radialWindow.OpenConfigFile()));
            contextMenu.Items.Add(new TrayToolStripSeparator());
            contextMenu.Items.Add("Exit", null, (s, e) => _radialWindow.Dispatcher.Invoke(() => ExitApp()));

            _trayIcon.ContextMenuStrip = contextMenu;
            _trayIcon.MouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    _radialWindow.Dispatcher.Invoke(() =>
                    {
                        _radialWindow.Activate();
                        _radialWindow.ToggleExpand();
                    });
                }
            };
        }

        private static void OpenGuide(bool isFirstRun)
        {
            try
            {
                HubConfig cfg = ConfigManager.Load();
                WheelTheme t = ThemeManager.Get(cfg.Theme, cfg.CustomAccentHex);
                GuideWindow guide = new GuideWindow(t, isFirstRun, OpenEditor);
                guide.Show();
                guide.Topmost = true;
                guide.Topmost = false;
                guide.Activate();
            }
            catch { }
        }

        private static void OpenEditor()
        {
            try
            {
                if (_editorWindow != null && _editorWindow.IsLoaded)
                {
                    if (_editorWindow.WindowState == System.Windows.WindowState.Minimized)
                        _editorWindow.WindowState = System.Windows.WindowState.Normal;
                    _editorWindow.Show();
                    _editorWindow.Topmost = true;
                    _editorWindow.Topmost = false;
                    _editorWindow.Activate();
                    _editorWindow.Focus();
                    return;
                }

                HubConfig cfg = ConfigManager.Load();
                _editorWindow = new EditorWindow(cfg, (HubConfig updated) => _radialWindow.ReloadConfig(updated));

                _editorWindow.Closed += (s, e) => { _editorWindow = null; };
                _editorWindow.Show();
                _editorWindow.Topmost = true;
                _editorWindow.Topmost = false;
                _editorWindow.Activate();
                _editorWindow.Focus();
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("Could not open Radial Studio:\n" + ex.Message, "Radial Hub", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        private static void ExitApp()
        {
            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;
            }
            if (_editorWindow != null) _editorWindow.Close();
            if (_radialWindow != null) _radialWindow.Close();
            Application.Current.Shutdown();
        }

        private static SystemDrawingIcon CreateTrayIcon()
        {
            using (Bitmap bmp = new Bitmap(32, 32))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    using (SolidBrush bg = new SolidBrush(Color.FromArgb(20, 22, 26)))
                        g.FillEllipse(bg, 2, 2, 28, 28);
                    using (Pen ring = new Pen(Color.FromArgb(220, 38, 38), 3))
                        g.DrawEllipse(ring, 3, 3, 26, 26);
                    using (Pen track = new Pen(Color.FromArgb(250, 204, 21), 1.4f))
                        g.DrawEllipse(track, 8, 8, 16, 16);
                    using (SolidBrush dot = new SolidBrush(Color.FromArgb(220, 38, 38)))
                        g.FillEllipse(dot, 13, 13, 6, 6);
                }

                IntPtr hIcon = bmp.GetHicon();
                try
                {
                    using (SystemDrawingIcon tmp = SystemDrawingIcon.FromHandle(hIcon))
                        return (SystemDrawingIcon)tmp.Clone();
                }
                finally
                {
                    DestroyIcon(hIcon);
                }
            }
        }
    }
}
