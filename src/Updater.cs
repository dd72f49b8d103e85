/*
 * Checks a JSON manifest for a newer build and replaces the running executable with it.
 * CheckInBackground fetches and parses the manifest on a thread-pool thread and records a newer
 * version in LatestAvailable. It raises UpdateFound on that same background thread, while message
 * boxes go through the WPF dispatcher. DownloadAndInstallUpdate downloads the new exe into a fresh
 * temp folder and starts a batch script that waits for this process to exit, copies the file over
 * the current exe and restarts it. It then invokes onReadyToExit on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;

namespace IxleLin
{
    public class UpdateManifest
    {
        public string version { get; set; }
        public string downloadUrl { get; set; }
        public string notes { get; set; }
    }

    public static class Updater
    {
        public const string DefaultManifestUrl = "https://updates.example/latest.json";
        public static UpdateManifest LatestAvailable { get; private set; }
        public static event Action<UpdateManifest> UpdateFound;

        public static Version CurrentVersion
        {
            get
            {
                try { return Assembly.GetExecutingAssembly().GetName().Version; }
                catch { return new Version(1, 0, 0, 0); }
            }
        }

        /// <summary>
        /// Returns immediately, and all network work happens on a thread-pool thread. With
        /// notifyIfUpToDate, the user gets a message both when no newer version exists and when the
        /// check fails. Otherwise both outcomes are silent.
        /// </summary>
        public static void CheckInBackground(string manifestUrl = null, bool notifyIfUpToDate = false)
        {
            string url = string.IsNullOrWhiteSpace(manifestUrl) ? DefaultManifestUrl : manifestUrl;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                    // applies to every later connection in the process.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    using (var wc = new WebClient())
                    {
                        wc.Headers.Add("User-Agent", "DialDock-Updater/" + CurrentVersion.ToString());
                        wc.Encoding = Encoding.UTF8;
                        string json = wc.DownloadString(url);

                        var ser = new JavaScriptSerializer();
                        UpdateManifest manifest = ser.Deserialize<UpdateManifest>(json);

                        Version remote;
                        if (manifest != null
                            && !string.IsNullOrWhiteSpace(manifest.version)
                            && !string.IsNullOrWhiteSpace(manifest.downloadUrl)
                            && Version.TryParse(manifest.version, out remote)
                            && remote > CurrentVersion)
                        {
                            LatestAvailable = manifest;
                            // Copying the delegate to a local means a handler removed between the
                            // check and the call cannot cause a null call. Handlers run on this
                            // thread-pool thread, not on the UI thread.
                            var evt = UpdateFound;
                            if (evt != null) evt(manifest);
                        }
                        else if (notifyIfUpToDate)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                MessageBox.Show(
                                    "You're running the latest version of DialDock (v" + CurrentVersion.ToString(3) + ").",
                                    "DialDock Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                            }));
                        }
                    }
                }
                catch
                {
                    if (notifyIfUpToDate)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            MessageBox.Show(
                                "Could not reach the update server right now.\n\nCurrent version: v" + CurrentVersion.ToString(3),
                                "DialDock Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// Returns at once for a null manifest or a blank URL. Otherwise the work runs on a
        /// thread-pool thread, any exception is shown in a warning box with its message, and
        /// onReadyToExit may be null.
        /// </summary>
        public static void DownloadAndInstallUpdate(UpdateManifest manifest, Action onReadyToExit)
        {
            if (manifest == null || string.IsNullOrWhiteSpace(manifest.downloadUrl)) return;

            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    // This path is both the copy destination and the program the script restarts.
                    string currentExe = Process.GetCurrentProcess().MainModule.FileName;
                    // A fresh folder for each update, so no other process knows the files' names in advance.
                    string tempDir = Path.Combine(Path.GetTempPath(), "DialDock_update_" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(tempDir);
                    string tempExe = Path.Combine(tempDir, "DialDock_update.exe");
                    string scriptPath = Path.Combine(tempDir, "DialDock_apply_update.cmd");

                    // The script copies over this exe once it has exited: fail here, with the reason, when its folder is not writable.
                    using (File.Create(Path.Combine(Path.GetDirectoryName(currentExe), Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }

                    // The download starts only after the write check, so an unwritable install
                    // folder fails before anything is fetched.
                    using (var wc = new WebClient())
                    {
                        wc.Headers.Add("User-Agent", "DialDock-Updater/" + CurrentVersion.ToString());
                        wc.DownloadFile(manifest.downloadUrl, tempExe);
                    }

                    // The script polls tasklist once a second until this process ID disappears. It
                    // then copies the download over the exe, deletes the download only if the copy
                    // succeeded, starts the exe and deletes itself. %~1 and %~2 strip the
                    // surrounding quotes from the arguments.
                    string script = string.Join("\r\n", new string[]
                    {
                        "@echo off",
                        ":wait",
                        string.Format("tasklist /fi \"PID eq {0}\" | find \"{0}\" >nul && (timeout /t 1 /nobreak >nul & goto wait)", Process.GetCurrentProcess().Id),
                        "copy /y \"%~1\" \"%~2\" >nul && del /f /q \"%~1\" >nul 2>&1",
                        "start \"\" \"%~2\"",
                        "del /f /q \"%~f0\" >nul 2>&1"
                    });
                    // The paths are passed as arguments (%1, %2), so the script stays ASCII whatever the user's name.
                    File.WriteAllText(scriptPath, script, Encoding.ASCII);

                    var psi = new ProcessStartInfo
                    {
                        FileName = scriptPath,
                        Arguments = string.Format("\"{0}\" \"{1}\"", tempExe, currentExe),
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    // The script starts waiting immediately, and if this process never exits, it
                    // keeps waiting.
                    Process.Start(psi);

                    if (onReadyToExit != null)
                    {
                        // Runs on the UI thread only after the script has started, so exiting from
                        // there lets the script proceed.
                        Application.Current.Dispatcher.BeginInvoke(onReadyToExit);
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        MessageBox.Show("Update failed:\n" + ex.Message, "DialDock Updates",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }));
                }
            });
        }
    }
}
