/*
 * Tests how desktop files are filed into category folders by a keyword in the name or by
 * extension. They also check which files are refused, rebuilding a whole wheel from the Desktop
 * while keeping existing settings, and listing the newest files of a portal folder. Every file is
 * a small placeholder that TempFolder writes under the Desktop it points the environment at.
 * Helpers give each test a starting wheel and assert that single adds succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IxleLin.Tests
{
    public class DesktopImporterTests : IDisposable
    {
        private readonly TempFolder _temp = new TempFolder();

        public void Dispose()
        {
            _temp.Dispose();
        }

        /// <summary>
        /// The starting wheel has an empty Apps folder with the Settings action last, so tests can
        /// see where a new folder is inserted.
        /// </summary>
        private static HubConfig ConfigWithAppsAndSettings()
        {
            return new HubConfig
            {
                Items = new List<WheelItem>
                {
                    new WheelItem { Label = "Apps", Target = "", Children = new List<WheelItem>() },
                    new WheelItem { Label = "Settings", Subtitle = "Edit Hub", Target = "__OPEN_EDITOR__" }
                }
            };
        }

        /// <summary>
        /// Asserts that the add succeeded, using the path as the failure message, and returns the
        /// name of the folder the file went into.
        /// </summary>
        private static string AddedFolder(HubConfig cfg, string path)
        {
            string label, folder;
            Assert.True(DesktopImporter.TryAddSingleDesktopFile(cfg, path, out label, out folder), path);
            return folder;
        }

        /// <summary>
        /// A name keyword picks Games, Launchers or System. An unmatched .lnk or .exe falls to
        /// Apps. Any other extension goes to Files with the extension upper-cased as subtitle, and
        /// a .url without a keyword goes to Games.
        /// </summary>
        [Theory]
        [InlineData("Phasmophobia.lnk", "Games", "Game")]
        [InlineData("Steam.lnk", "Launchers", "Store")]
        [InlineData("NVIDIA App.lnk", "System", "Tool")]
        [InlineData("Budget.xlsx", "Files", "XLSX")]
        [InlineData("Discord.lnk", "Apps", "App")]
        [InlineData("Some Tool.exe", "Apps", "App")]
        [InlineData("Unknown Site.url", "Games", "Game")]
        public void TryAddSingleDesktopFileSortsByKeywordAndExtension(string fileName, string folder, string subtitle)
        {
            var cfg = ConfigWithAppsAndSettings();
            string path = _temp.File("Desktop/" + fileName);

            Assert.Equal(folder, AddedFolder(cfg, path));

            // Single() fails if the folder appears twice or holds more than one child, so the
            // existing Apps folder must be reused, not duplicated.
            WheelItem added = cfg.Items.Single(i => i.Label == folder).Children.Single();
            Assert.Equal(path, added.Target);
            Assert.Equal(subtitle, added.Subtitle);
        }

        [Fact]
        public void TryAddSingleDesktopFilePlacesANewFolderBeforeSettingsAndReusesIt()
        {
            var cfg = ConfigWithAppsAndSettings();

            // The stored labels drop the extension and the " - Shortcut" suffix, and a known title
            // is shortened, as the assert on the children shows.
            AddedFolder(cfg, _temp.File("Desktop/Counter-Strike 2.lnk"));
            AddedFolder(cfg, _temp.File("Desktop/Rocket League - Shortcut.lnk"));

            // The new Games folder is inserted just before Settings, not appended, and the second
            // add reuses it.
            Assert.Equal(new[] { "Apps", "Games", "Settings" }, cfg.Items.Select(i => i.Label));
            Assert.Equal(new[] { "CS2", "Rocket League" }, cfg.Items[1].Children.Select(i => i.Label));
        }

        [Fact]
        public void TryAddSingleDesktopFileRefusesWhatItShouldNotAdd()
        {
            var cfg = ConfigWithAppsAndSettings();
            string already = _temp.File("Desktop/Spotify.lnk");
            cfg.Items[0].Children.Add(new WheelItem { Label = "Spotify", Target = already });
            string label, folder;

            // These are refused: desktop.ini, a dot-prefixed name, the program's own shortcut, a
            // partial download, a path that does not exist, and a path already used as a Target.
            foreach (string path in new[]
            {
                _temp.File("Desktop/desktop.ini"),
                _temp.File("Desktop/.hidden.lnk"),
                _temp.File("Desktop/DialDock.lnk"),
                _temp.File("Desktop/setup.exe.crdownload"),
                Path.Combine(_temp.Desktop, "missing.lnk"),
                already
            })
                Assert.False(DesktopImporter.TryAddSingleDesktopFile(cfg, path, out label, out folder), path);

            // A null config is refused rather than thrown on.
            Assert.False(DesktopImporter.TryAddSingleDesktopFile(null, already, out label, out folder));
            // Nothing was added: still two top-level items and only the one pre-existing child.
            Assert.Equal(2, cfg.Items.Count);
            Assert.Single(cfg.Items[0].Children);
        }

        [Fact]
        public void BuildFromDesktopSortsTheDesktopIntoFoldersAndKeepsTheExistingSettings()
        {
            _temp.File("Desktop/Steam.lnk");
            _temp.File("Desktop/Grand Theft Auto V.lnk");
            _temp.File("Desktop/Discord - Shortcut.lnk");
            _temp.File("Desktop/Discord.lnk");
            _temp.File("Desktop/Logitech G HUB.lnk");
            _temp.File("Desktop/notes.txt");
            _temp.File("Desktop/desktop.ini");
            _temp.File("Desktop/DialDock.exe");
            var existing = new HubConfig { Theme = "cyber", HubTitle = "MINE", HasCompletedOnboarding = true, AutoWatchDesktop = false };
            existing.EnsureProfilesSynced();

            HubConfig cfg = DesktopImporter.BuildFromDesktop(existing);

            // The folder order is fixed, with Settings last. The .ini file and the program's own
            // exe are skipped.
            Assert.Equal(new[] { "Games", "Launchers", "Apps", "System", "Files", "Settings" }, cfg.Items.Select(i => i.Label));
            Assert.Equal(new[] { "GTA V" }, cfg.Items[0].Children.Select(i => i.Label));
            Assert.Equal(new[] { "Steam" }, cfg.Items[1].Children.Select(i => i.Label));
            // The two shortcuts with the same name collapse into a single entry.
            Assert.Equal("Discord", cfg.Items[2].Children.Single().Label);
            // System gets a Recycle Bin entry after the scanned shortcut.
            Assert.Equal(new[] { "G HUB", "Recycle Bin" }, cfg.Items[3].Children.Select(i => i.Label));
            Assert.Equal("TXT", cfg.Items[4].Children.Single().Subtitle);
            Assert.Equal("__OPEN_EDITOR__", cfg.Items[5].Target);
            Assert.Equal("cyber", cfg.Theme);
            Assert.Equal("MINE", cfg.HubTitle);
            Assert.True(cfg.HasCompletedOnboarding);
            // Theme, title and onboarding flags are carried over from the existing config.
            Assert.False(cfg.AutoWatchDesktop);
            Assert.Same(cfg.Items, cfg.GetActiveProfile().Items);
        }

        [Fact]
        public void LoadPortalItemsListsTheNewest13FilesThenOpenFolder()
        {
            string portal = Path.Combine(_temp.Path, "Downloads");
            DateTime start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // File00 gets the oldest write time and file15 the newest, one hour apart.
            for (int i = 0; i < 16; i++)
                File.SetLastWriteTimeUtc(_temp.File("Downloads/file" + i.ToString("00") + ".pdf"), start.AddHours(i));
            // This file is the newest of all, but its leading dot keeps it out of the list; the
            // subfolder is not listed either.
            File.SetLastWriteTimeUtc(_temp.File("Downloads/.newest-but-hidden.txt"), start.AddDays(9));
            Directory.CreateDirectory(Path.Combine(portal, "subfolder"));

            List<WheelItem> items = DesktopImporter.LoadPortalItems(portal);

            Assert.Equal(14, items.Count);
            // The 13 newest files run from file15 down to file03, so the three oldest are dropped.
            // Item 13 is the "Open Folder" entry for the folder itself, which makes 14 items.
            Assert.Equal(Enumerable.Range(3, 13).Reverse().Select(i => "file" + i.ToString("00")), items.Take(13).Select(i => i.Label));
            Assert.Equal("PDF", items[0].Subtitle);
            Assert.Equal(Path.Combine(portal, "file15.pdf"), items[0].Target);
            Assert.Equal("Open Folder", items[13].Label);
            Assert.Equal(portal, items[13].Target);
            // A folder that does not exist gives an empty list.
            Assert.Empty(DesktopImporter.LoadPortalItems(Path.Combine(_temp.Path, "missing")));
        }
    }
}
