/*
 * Scans the user's and the public desktop folders and turns their files and shortcuts into a wheel
 * menu grouped into category folders, plus a separate list of the newest files for a given folder.
 * BuildFromDesktop rebuilds the whole item tree and copies settings from an existing config.
 * TryAddSingleDesktopFile places one new file into an existing config. Both run the same path:
 * skip filters, then CleanLabel, then Classify (which uses HasKeyword), then ShortenLabel and
 * GetSubtitle. The keyword arrays are read-only static state shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxleLin
{
    /// <summary>
    /// Builds HubConfig from desktop + Public desktop shortcuts/files. Single source of truth for wheel content.
    /// </summary>
    public static class DesktopImporter
    {
        /// <summary>
        /// Classify checks the keyword lists in a fixed order (launcher, system, game, app), so a
        /// name matching two lists lands in the earlier one. Each keyword must start a word (see
        /// HasKeyword), but it may end mid-word.
        /// </summary>
        private static readonly string[] LauncherKeywords = new[]
        {
            "steam", "epic games", "ea app", "ea", "ubisoft", "uplay", "battle.net", "rockstar", "xbox",
            "gog galaxy", "riot client", "curseforge", "faceit", "wemod", "origin", "itch", "modrinth", "prism launcher"
        };

        private static readonly string[] SystemKeywords = new[]
        {
            "nzxt", "g hub", "logitech", "lghub", "wallpaper engine", "afterburner", "icue", "razer", "nvidia", "geforce",
            "amd", "ryzen", "hwinfo", "cpu-z", "gpu-z", "fan control", "armoury", "steelseries", "voicemeeter", "stream deck",
            "corsair", "synapse", "hyperx", "elgato", "rtss", "rivatuner", "msi center"
        };

        private static readonly string[] GameKeywords = new[]
        {
            "counter-strike", "cs2", "rocket league", "rainbow six", "siege", "grand theft", "gta", "battlefield", "rust",
            "schedule", "uno", "farming simulator", "valorant", "fortnite", "minecraft", "elden ring", "cyberpunk", "apex",
            "call of duty", "warzone", "halo", "forza", "helldivers", "overwatch", "destiny", "pubg", "palworld",
            "lethal company", "baldur", "hades", "witcher", "red dead", "fivem", "roblox", "league of legends", "dota",
            "dayz", "escape from tarkov", "tarkov", "beamng", "assetto", "f1 ", "need for speed", "terraria", "stardew",
            "subnautica", "fallout", "skyrim", "ark", "phasmophobia", "among us", "fall guys", "sea of thieves",
            "starfield", "black ops", "modern warfare", "marvel rivals", "deadlock", "the finals"
        };

        private static readonly string[] AppKeywords = new[]
        {
            "discord", "spotify", "chrome", "firefox", "edge", "brave", "opera", "antigravity", "visual studio", "vs code",
            "obs", "teamviewer", "vlc", "blender", "photoshop", "premiere", "figma", "notion", "slack", "zoom", "teams",
            "audacity", "davinci", "medal", "overwolf", "cursor", "chatgpt", "claude", "notepad", "word", "excel",
            "powerpoint", "outlook", "onenote", "acrobat", "gimp", "krita", "handbrake", "qbittorrent", "parsec", "anydesk",
            "bitwarden", "1password", "telegram", "whatsapp", "itunes", "apple music"
        };

        /// <summary>
        /// Compared case-insensitively, and an extension here outranks every keyword, so any
        /// matching file becomes "Files" whatever its name says.
        /// </summary>
        private static readonly HashSet<string> DocExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".csv",
            ".png", ".jpg", ".jpeg", ".gif", ".webp", ".mp4", ".mov", ".mp3", ".wav", ".zip", ".rar", ".7z"
        };

        /// <summary>
        /// Every call rebuilds the item tree from disk, so any items in existing are replaced by
        /// the scan result. Only settings are carried over from existing.
        /// </summary>
        public static HubConfig BuildFromDesktop(HubConfig existing = null)
        {
            List<WheelItem> games = new List<WheelItem>();
            List<WheelItem> launchers = new List<WheelItem>();
            List<WheelItem> apps = new List<WheelItem>();
            List<WheelItem> system = new List<WheelItem>();
            List<WheelItem> files = new List<WheelItem>();

            // Dedup key is the cleaned label in lower case, shared across both desktops. The user
            // desktop is scanned first, so its copy wins when the public desktop holds a
            // same-named shortcut.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var dirs = GetDesktopFolders();

            foreach (var dir in dirs)
            {
                string[] entries;
                // An unreadable folder is skipped rather than aborting the whole build.
                try { entries = Directory.GetFiles(dir); }
                catch { continue; }

                foreach (var full in entries)
                {
                    // Each file is handled in its own try, so one file that fails (for example,
                    // deleted between listing and reading attributes) is dropped and the scan goes
                    // on.
                    try
                    {
                        var attrs = File.GetAttributes(full);
                        if ((attrs & FileAttributes.Hidden) != 0 || (attrs & FileAttributes.System) != 0)
                            continue;

                        string name = Path.GetFileName(full);
                        if (name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                        if (name.IndexOf("IxleLin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            name.IndexOf("DialDock", StringComparison.OrdinalIgnoreCase) >= 0) continue;

                        string raw = Path.GetFileNameWithoutExtension(full);
                        string clean = CleanLabel(raw);
                        // A name that is empty after cleaning gets no item, and it never reaches
                        // the dedup set.
                        if (string.IsNullOrWhiteSpace(clean)) continue;

                        string key = clean.ToLowerInvariant();
                        if (!seen.Add(key)) continue;

                        string ext = Path.GetExtension(full).ToLowerInvariant();
                        string category = Classify(clean, raw, ext, full);
                        var item = new WheelItem
                        {
                            Label = ShortenLabel(clean),
                            Subtitle = GetSubtitle(category, ext),
                            Target = full
                        };

                        switch (category)
                        {
                            case "Games": games.Add(item); break;
                            case "Launchers": launchers.Add(item); break;
                            case "System": system.Add(item); break;
                            case "Files": files.Add(item); break;
                            default: apps.Add(item); break;
                        }
                    }
                    catch { }
                }
            }

            // Each category list is sorted by its shortened label, ignoring case.
            games = games.OrderBy(i => i.Label, StringComparer.OrdinalIgnoreCase).ToList();
            launchers = launchers.OrderBy(i => i.Label, StringComparer.OrdinalIgnoreCase).ToList();
            apps = apps.OrderBy(i => i.Label, StringComparer.OrdinalIgnoreCase).ToList();
            system = system.OrderBy(i => i.Label, StringComparer.OrdinalIgnoreCase).ToList();
            // Added after the sort so it is always the last System entry. It also makes system
            // non-empty, so the System folder is created on every build.
            system.Add(new WheelItem { Label = "Recycle Bin", Subtitle = "Trash", Target = "shell:RecycleBinFolder" });
            files = files.OrderBy(i => i.Label, StringComparer.OrdinalIgnoreCase).ToList();

            var folders = new List<WheelItem>();
            // Folder order is fixed: Games, Launchers, Apps, System, Files, then Settings. An
            // empty category gets no folder, apart from System, which always holds the recycle-bin
            // entry.
            if (games.Count > 0) folders.Add(new WheelItem { Label = "Games", Subtitle = "Games", Target = "", Children = games });
            if (launchers.Count > 0) folders.Add(new WheelItem { Label = "Launchers", Subtitle = "Stores", Target = "", Children = launchers });
            if (apps.Count > 0) folders.Add(new WheelItem { Label = "Apps", Subtitle = "Daily", Target = "", Children = apps });
            if (system.Count > 0) folders.Add(new WheelItem { Label = "System", Subtitle = "Tools", Target = "", Children = system });
            if (files.Count > 0) folders.Add(new WheelItem { Label = "Files", Subtitle = "Docs", Target = "", Children = files });

            // Always the last top-level item. TryAddSingleDesktopFile relies on this target to
            // insert new folders in front of it.
            folders.Add(new WheelItem { Label = "Settings", Subtitle = "Edit Hub", Target = "__OPEN_EDITOR__" });

            var config = existing != null
                ? new HubConfig
                {
                    HasCompletedOnboarding = existing.HasCompletedOnboarding,
                    HasCustomPosition = existing.HasCustomPosition,
                    OrbX = existing.OrbX,
                    OrbY = existing.OrbY,
                    OrbScale = existing.OrbScale > 0.4 ? existing.OrbScale : 1.0,
                    AutoFadeOrb = existing.AutoFadeOrb,
                    ShowClockOnOrb = existing.ShowClockOnOrb,
                    EnableHotkey = existing.EnableHotkey,
                    HotkeyModifiers = existing.HotkeyKey > 0 ? existing.HotkeyModifiers : 0x0001,
                    HotkeyKey = existing.HotkeyKey > 0 ? existing.HotkeyKey : 0x20,
                    HotkeyDisplay = !string.IsNullOrWhiteSpace(existing.HotkeyDisplay) ? existing.HotkeyDisplay : "Alt + Space",
                    EnableSounds = existing.EnableSounds,
                    AlwaysOnTop = existing.AlwaysOnTop,
                    CollapseOnLaunch = existing.CollapseOnLaunch,
                    AutoWatchDesktop = existing.AutoWatchDesktop,
                    ConfirmFolderDelete = existing.ConfirmFolderDelete,
                    Theme = string.IsNullOrWhiteSpace(existing.Theme) ? "gt3" : existing.Theme,
                    CustomAccentHex = existing.CustomAccentHex ?? "",
                    HubTitle = existing.HubTitle ?? "",
                    HubSubtitle = existing.HubSubtitle ?? "OPEN",
                    ActiveProfile = existing.ActiveProfile ?? "Main",
                    Profiles = existing.Profiles ?? new List<HubProfile>(),
                    Items = folders
                }
                : new HubConfig
                {
                    HasCompletedOnboarding = false,
                    HasCustomPosition = false,
                    OrbX = -1,
                    OrbY = -1,
                    OrbScale = 1.0,
                    AutoFadeOrb = false,
                    EnableHotkey = false,
                    EnableSounds = true,
                    AlwaysOnTop = false,
                    CollapseOnLaunch = true,
                    AutoWatchDesktop = true,
                    Theme = "gt3",
                    CustomAccentHex = "",
                    HubTitle = "",
                    HubSubtitle = "OPEN",
                    ActiveProfile = "Main",
                    Profiles = new List<HubProfile>(),
                    Items = folders
                };

            config.SyncActiveProfileFromRoot();
            return config;
        }

        /// <summary>The user's Desktop and the Public desktop, where they exist.</summary>
        internal static List<string> GetDesktopFolders()
        {
            var dirs = new List<string>();
            // Either folder may be missing or point to the same path; both cases are filtered
            // below, so the result holds zero, one or two folders, user desktop first.
            string userDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string publicDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            if (!string.IsNullOrWhiteSpace(userDesktop) && Directory.Exists(userDesktop)) dirs.Add(userDesktop);
            if (!string.IsNullOrWhiteSpace(publicDesktop) && Directory.Exists(publicDesktop) &&
                !publicDesktop.Equals(userDesktop, StringComparison.OrdinalIgnoreCase))
            {
                dirs.Add(publicDesktop);
            }
            return dirs;
        }

        /// <summary>Most recent top-level files in a Portal folder → wheel items (files + open folder).</summary>
        public static List<WheelItem> LoadPortalItems(string directoryPath)
        {
            // A blank or missing path yields an empty list, with no "Open Folder" entry.
            var items = new List<WheelItem>();
            if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
                return items;

            try
            {
                // Hidden and system files are dropped before sorting. The 13 newest by UTC
                // last-write time are kept, so the result holds at most 14 items with the folder
                // entry.
                var files = new DirectoryInfo(directoryPath)
                    .GetFiles()
                    .Where(f => (f.Attributes & FileAttributes.Hidden) == 0 &&
                                (f.Attributes & FileAttributes.System) == 0)
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .Take(13);

                foreach (var fi in files)
                {
                    string label = Path.GetFileNameWithoutExtension(fi.Name);
                    // A name that is all extension (such as ".gitignore") has an empty base name,
                    // so the full name is shown instead.
                    if (string.IsNullOrWhiteSpace(label)) label = fi.Name;
                    items.Add(new WheelItem
                    {
                        Label = ShortenLabel(label),
                        Subtitle = fi.Extension.TrimStart('.').ToUpperInvariant(),
                        Target = fi.FullName
                    });
                }

                // Appended after the files, so it is the last entry whenever enumeration succeeds.
                items.Add(new WheelItem
                {
                    Label = "Open Folder",
                    Subtitle = "Explorer",
                    Target = directoryPath
                });
            }
            catch { }

            return items;
        }

        /// <summary>Adds a new desktop file or .url into its category folder, creating the folder if needed.</summary>
        public static bool TryAddSingleDesktopFile(HubConfig config, string filePath, out string addedLabel, out string addedFolder)
        {
            addedLabel = null;
            addedFolder = null;

            if (config == null || string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return false;

            try
            {
                var attrs = File.GetAttributes(filePath);
                if ((attrs & FileAttributes.Hidden) != 0 || (attrs & FileAttributes.System) != 0)
                    return false;

                string name = Path.GetFileName(filePath);
                if (name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) return false;
                if (name.IndexOf("IxleLin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("DialDock", StringComparison.OrdinalIgnoreCase) >= 0) return false;

                string ext = Path.GetExtension(filePath).ToLowerInvariant();
                // These extensions mark downloads that are still in progress, so they are not
                // added until the final file appears.
                if (ext == ".tmp" || ext == ".crdownload" || ext == ".part" || ext == ".partial")
                    return false;

                // Duplicates are found by full target path, case-insensitively, at the top level
                // and one level of children. This differs from BuildFromDesktop, which dedups by
                // cleaned label.
                foreach (var folder in config.Items)
                {
                    if (filePath.Equals(folder.Target, StringComparison.OrdinalIgnoreCase)) return false;
                    if (folder.Children != null)
                    {
                        foreach (var child in folder.Children)
                        {
                            if (filePath.Equals(child.Target, StringComparison.OrdinalIgnoreCase))
                                return false;
                        }
                    }
                }

                string raw = Path.GetFileNameWithoutExtension(filePath);
                string clean = CleanLabel(raw);
                if (string.IsNullOrWhiteSpace(clean)) return false;

                string category = Classify(clean, raw, ext, filePath);
                string label = ShortenLabel(clean);
                var newItem = new WheelItem
                {
                    Label = label,
                    Subtitle = GetSubtitle(category, ext),
                    Target = filePath
                };

                WheelItem folderNode = null;
                foreach (var folder in config.Items)
                {
                    // The category string from Classify is matched against folder labels
                    // case-insensitively. This works because BuildFromDesktop names its folders
                    // with the same words.
                    if (folder.IsFolder && category.Equals(folder.Label, StringComparison.OrdinalIgnoreCase))
                    {
                        folderNode = folder;
                        break;
                    }
                }

                if (folderNode == null)
                {
                    // A folder made here uses the category word as its subtitle, not the short
                    // subtitles BuildFromDesktop assigns.
                    folderNode = new WheelItem
                    {
                        Label = category,
                        Subtitle = category,
                        Target = "",
                        Children = new List<WheelItem>()
                    };
                    // The new folder goes at the end, but before a trailing Settings item. For
                    // example, with items [Games, Apps, Settings], it is inserted at index 2.
                    int insertAt = config.Items.Count;
                    if (insertAt > 0 && config.Items[insertAt - 1].Target == "__OPEN_EDITOR__")
                        insertAt--;
                    config.Items.Insert(insertAt, folderNode);
                }

                if (folderNode.Children == null) folderNode.Children = new List<WheelItem>();
                // Appended unsorted, so the folder keeps its existing order with the new item
                // last.
                folderNode.Children.Add(newItem);
                addedLabel = label;
                addedFolder = folderNode.Label;
                return true;
            }
            catch
            {
                // Any failure, including config.Items being null, is reported as false. Items
                // added to config before the failure stay in place.
                return false;
            }
        }

        private static string Classify(string cleanLabel, string rawName, string ext, string filePath)
        {
            // Both the cleaned and the raw name are searched, so words that CleanLabel strips can
            // still match. The joining space also satisfies a keyword with a trailing space: a
            // clean label "f1" gives "f1 f1", which matches "f1 " at index 0.
            string hay = (cleanLabel + " " + rawName).ToLowerInvariant();

            if (DocExtensions.Contains(ext)) return "Files";

            // EA launcher shortcut title
            if (cleanLabel.Equals("EA", StringComparison.OrdinalIgnoreCase)) return "Launchers";

            foreach (var k in LauncherKeywords)
            {
                if (k == "ea") continue;
                if (HasKeyword(hay, k)) return "Launchers";
            }

            foreach (var k in SystemKeywords)
            {
                if (HasKeyword(hay, k)) return "System";
            }

            // A .url shortcut that names none of the launcher or system keywords is checked for
            // launcher URL schemes in its content. If the file cannot be read, it falls through to
            // the keyword checks.
            if (ext == ".url")
            {
                try
                {
                    string text = File.ReadAllText(filePath).ToLowerInvariant();
                    if (text.Contains("steam://rungameid") || text.Contains("com.epicgames.launcher://") ||
                        text.Contains("uplay://") || text.Contains("battlenet://") || text.Contains("origin://") ||
                        text.Contains("xbox"))
                        return "Games";
                }
                catch { }
            }

            foreach (var k in GameKeywords)
            {
                if (HasKeyword(hay, k)) return "Games";
            }

            foreach (var k in AppKeywords)
            {
                if (HasKeyword(hay, k)) return "Apps";
            }

            // An unmatched .url shortcut defaults to Games. Any other unmatched file defaults to
            // Apps.
            if (ext == ".url") return "Games";
            return "Apps";
        }

        // A keyword counts where a word starts, so "itch" is not found in "Twitch".
        private static bool HasKeyword(string hay, string keyword)
        {
            // Each hit is tested for a non-alphanumeric character before it, and the search
            // resumes one past the last hit. Only the start is checked, so "ark" matches in "a
            // arkfoo" but not in "park".
            for (int i = hay.IndexOf(keyword, StringComparison.Ordinal); i >= 0; i = hay.IndexOf(keyword, i + 1, StringComparison.Ordinal))
                if (i == 0 || !char.IsLetterOrDigit(hay[i - 1])) return true;
            return false;
        }

        private static string CleanLabel(string name)
        {
            // Steps run in order, so a name carrying both the shortcut suffix and the launcher
            // suffix loses both. For example, "Foobar Launcher - Shortcut" becomes "Foobar".
            string n = name.Trim();
            if (n.EndsWith(" - Shortcut", StringComparison.OrdinalIgnoreCase))
                n = n.Substring(0, n.Length - " - Shortcut".Length).Trim();
            if (n.StartsWith("Tom Clancy's ", StringComparison.OrdinalIgnoreCase))
                n = n.Substring("Tom Clancy's ".Length).Trim();
            // " Launcher" is cut only when the whole name is longer than 12 characters. "Foo
            // Launcher" (12 characters) stays as it is, while "Fooo Launcher" (13) becomes "Fooo".
            if (n.EndsWith(" Launcher", StringComparison.OrdinalIgnoreCase) && n.Length > 12)
                n = n.Substring(0, n.Length - " Launcher".Length).Trim();
            return n;
        }

        private static string ShortenLabel(string s)
        {
            if (s.Equals("Grand Theft Auto V Enhanced", StringComparison.OrdinalIgnoreCase)) return "GTA V";
            if (s.Equals("Grand Theft Auto V", StringComparison.OrdinalIgnoreCase)) return "GTA V";
            if (s.Equals("Counter-Strike 2", StringComparison.OrdinalIgnoreCase)) return "CS2";
            if (s.Equals("Rainbow Six Siege", StringComparison.OrdinalIgnoreCase)) return "R6 Siege";
            if (s.Equals("Google Chrome", StringComparison.OrdinalIgnoreCase)) return "Chrome";
            if (s.Equals("Logitech G HUB", StringComparison.OrdinalIgnoreCase)) return "G HUB";
            if (s.Equals("Wallpaper Engine", StringComparison.OrdinalIgnoreCase)) return "Wallpaper";
            if (s.Equals("Ubisoft Connect", StringComparison.OrdinalIgnoreCase)) return "Ubisoft";
            if (s.Equals("Rockstar Games", StringComparison.OrdinalIgnoreCase)) return "Rockstar";
            // Names of up to 13 characters are kept. Longer ones are cut to 12 characters,
            // trimmed, and given an ellipsis: "Abcdefghijklmnop" (16 characters) becomes
            // "Abcdefghijkl…".
            if (s.Length > 13) return s.Substring(0, 12).TrimEnd() + "…";
            return s;
        }

        private static string GetSubtitle(string category, string ext)
        {
            if (category == "Games") return "Game";
            if (category == "Launchers") return "Store";
            if (category == "System") return "Tool";
            // File items show their extension as the subtitle. The extension arrives lower-cased,
            // so ".pdf" becomes "PDF".
            if (category == "Files") return ext.TrimStart('.').ToUpperInvariant();
            return "App";
        }
    }
}
