/*
 * Reads and writes the hub configuration as UTF-8 JSON through JavaScriptSerializer, preferring a
 * config.json beside the executable and otherwise using one under the user's roaming application
 * data. Load returns the parsed file after syncing its profiles. When the file is missing, parses
 * to null or fails to read, Load builds a default and saves it, and a read failure first copies
 * the file to a .bak. Save pushes the live root settings into the active profile before writing,
 * and all output passes through a small hand-written indenter. CleanMissingShortcuts prunes
 * entries whose local file or folder is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace IxleLin
{
    public static class ConfigManager
    {
        /// <summary>
        /// Resolved anew on every access. A config.json already in the application's base directory
        /// wins. Otherwise the per-user folder is created if needed, and if creating it throws, the
        /// base-directory path is returned even though no file exists there.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string local = Path.Combine(appDir, "config.json");
                if (File.Exists(local)) return local;

                string userDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DialDock");
                try
                {
                    if (!Directory.Exists(userDir)) Directory.CreateDirectory(userDir);
                    return Path.Combine(userDir, "config.json");
                }
                catch { return local; }
            }
        }

        public static HubConfig Load()
        {
            try
            {
                // Each use of ConfigPath re-runs its lookup, which may create the per-user folder
                // as a side effect.
                if (File.Exists(ConfigPath))
                {
                    string json = File.ReadAllText(ConfigPath, Encoding.UTF8);
                    var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    HubConfig cfg = ser.Deserialize<HubConfig>(json);
                    if (cfg != null)
                    {
                        // Adds a Main profile built from the root fields when the file has none.
                        // It then loads the active profile's items and settings back into the root
                        // fields, so the root always reflects the active profile.
                        cfg.EnsureProfilesSynced();
                        if ((cfg.Profiles != null && cfg.Profiles.Count > 0) ||
                            (cfg.Items != null && cfg.Items.Count > 0))
                            return cfg;
                    }
                }
            }
            catch
            {
                // Keep the unreadable file: the default below is saved over it.
                try { File.Copy(ConfigPath, ConfigPath + ".bak", true); } catch { }
            }

            // Reached when the file is missing, deserializes to null, or failed to read or parse.
            // The default is written at once, so the next start reads it back instead of
            // rebuilding it. If Save throws here, the exception leaves Load.
            HubConfig def = CreateDefault();
            def.EnsureProfilesSynced();
            Save(def);
            return def;
        }

        /// <summary>
        /// Root fields are the copy edited at run time and are overwritten from the profile on the
        /// next load. Copying them into the active profile first is what makes those edits survive
        /// a reload.
        /// </summary>
        public static void Save(HubConfig config)
        {
            config.SyncActiveProfileFromRoot();
            SaveToFile(config, ConfigPath);
        }

        /// <summary>
        /// Performs no profile sync. A caller that edited root fields must sync first, or the
        /// active profile in the written file keeps its old settings.
        /// </summary>
        public static void SaveToFile(HubConfig config, string path)
        {
            var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string json = ser.Serialize(config);
            string pretty = PrettyPrintJson(json);
            File.WriteAllText(path, pretty, Encoding.UTF8);
        }

        /// <summary>
        /// Unlike Load, read and parse errors reach the caller, and a null result is returned as
        /// is, with no default and no backup.
        /// </summary>
        public static HubConfig LoadFromFile(string path)
        {
            string json = File.ReadAllText(path, Encoding.UTF8);
            var ser = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            HubConfig cfg = ser.Deserialize<HubConfig>(json);
            if (cfg != null) cfg.EnsureProfilesSynced();
            return cfg;
        }

        /// <summary>
        /// Returns the total removed across the root list and every profile list. A null root Items
        /// returns 0 without looking at any profile.
        /// </summary>
        public static int CleanMissingShortcuts(HubConfig config)
        {
            int removed = 0;
            if (config == null || config.Items == null) return 0;

            removed += CleanList(config.Items);

            if (config.Profiles != null)
            {
                foreach (var p in config.Profiles)
                {
                    // After EnsureProfilesSynced, the active profile's list is the same object as
                    // Items. Skipping it by reference avoids a second pass of disk checks over a
                    // list already cleaned.
                    if (p.Items != null && !ReferenceEquals(p.Items, config.Items))
                        removed += CleanList(p.Items);
                }
            }

            return removed;
        }

        private static int CleanList(List<WheelItem> list)
        {
            int removed = 0;
            // Walks backwards so that RemoveAt does not shift entries still to be visited. Folders
            // recurse and are kept even when emptied. Portals go when their folder no longer
            // exists. Workflows are never removed, and other entries go only when
            // IsBrokenLocalPath says so.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                WheelItem item = list[i];
                if (item.IsFolder && item.Children != null)
                {
                    removed += CleanList(item.Children);
                    continue;
                }
                if (item.IsPortal)
                {
                    if (!Directory.Exists(item.PortalPath))
                    {
                        list.RemoveAt(i);
                        removed++;
                    }
                    continue;
                }
                if (item.IsWorkflow) continue;

                string t = item.Target;
                if (IsBrokenLocalPath(t))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Only rooted local paths can count as broken. Blank targets, "__" commands, anything with
        /// "://", shell: and ms- targets, and bare names such as notepad.exe all return false.
        /// Example: C:\Tools\x.exe with no file or folder there returns true.
        /// </summary>
        private static bool IsBrokenLocalPath(string target)
        {
            if (string.IsNullOrWhiteSpace(target)) return false;
            if (target.StartsWith("__")) return false;
            if (target.Contains("://")) return false;
            if (target.StartsWith("shell:") || target.StartsWith("ms-")) return false;
            if (!Path.IsPathRooted(target)) return false;
            return !File.Exists(target) && !Directory.Exists(target);
        }

        public static HubConfig CreateDefault()
        {
            // A desktop scan yielding at least two root items becomes the default. One item or
            // none falls back to the built-in wheel below.
            HubConfig desktopCfg = DesktopImporter.BuildFromDesktop(null);
            if (desktopCfg != null && desktopCfg.Items != null && desktopCfg.Items.Count > 1)
                return desktopCfg;

            return new HubConfig
            {
                HasCompletedOnboarding = false,
                Items = new List<WheelItem>
                {
                    new WheelItem { Label = "Games", Subtitle = "Folder", Target = "", Children = new List<WheelItem> {
                        new WheelItem { Label = "Steam", Subtitle = "Library", Target = "steam://open/games" },
                        new WheelItem { Label = "Add Game", Subtitle = "Right-click orb", Target = "" } } },
                    new WheelItem { Label = "Apps", Subtitle = "Daily", Target = "", Children = new List<WheelItem> {
                        new WheelItem { Label = "Explorer", Subtitle = "Files", Target = "explorer.exe" },
                        new WheelItem { Label = "Notepad", Subtitle = "Notes", Target = "notepad.exe" },
                        new WheelItem { Label = "Calc", Subtitle = "Math", Target = "calc.exe" } } },
                    new WheelItem { Label = "System", Subtitle = "Tools", Target = "", Children = new List<WheelItem> {
                        new WheelItem { Label = "Task Mgr", Subtitle = "Perf", Target = "taskmgr.exe" },
                        new WheelItem { Label = "Settings", Subtitle = "Windows", Target = "ms-settings:" },
                        new WheelItem { Label = "Recycle Bin", Subtitle = "Trash", Target = "shell:RecycleBinFolder" } } },
                    new WheelItem { Label = "Settings", Subtitle = "Edit Hub", Target = "__OPEN_EDITOR__" }
                }
            };
        }

        /// <summary>
        /// Indents compact serializer output by two spaces per nesting level. It tracks string
        /// state, so braces, commas and colons inside values are copied unchanged. Whitespace
        /// outside strings is dropped and re-emitted, so indenting already formatted text gives the
        /// same layout.
        /// </summary>
        private static string PrettyPrintJson(string json)
        {
            var sb = new StringBuilder();
            bool inString = false;
            bool escape = false;
            int indent = 0;

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                // Inside a string every character is copied. A backslash marks the next character
                // as escaped, so \" does not end the string.
                if (inString)
                {
                    sb.Append(c);
                    if (escape) { escape = false; }
                    else if (c == '\\') { escape = true; }
                    else if (c == '"') { inString = false; }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        inString = true;
                        sb.Append(c);
                        break;
                    case '{':
                    case '[':
                        sb.Append(c);
                        sb.AppendLine();
                        indent++;
                        sb.Append(new string(' ', indent * 2));
                        break;
                    case '}':
                    case ']':
                        sb.AppendLine();
                        // Clamped at zero, so more closing brackets than opening ones never give
                        // new string a negative count.
                        indent = Math.Max(0, indent - 1);
                        sb.Append(new string(' ', indent * 2));
                        sb.Append(c);
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    case ',':
                        sb.Append(c);
                        sb.AppendLine();
                        sb.Append(new string(' ', indent * 2));
                        break;
                    default:
                        if (!char.IsWhiteSpace(c)) sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
