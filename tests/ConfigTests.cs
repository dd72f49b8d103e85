/*
 * Tests the configuration layer. They cover saving and loading a HubConfig, Load falling back to a
 * default for a corrupt file beside the program, and syncing and switching profiles. They also
 * cover pruning shortcuts whose targets are gone. Each test gets its own TempFolder, which points
 * the Desktop and config-home variables inside it. Because Load reads the config.json in the
 * shared output folder, Dispose deletes that file and its .bak so no test leaves one for the next.
 * Tests call EnsureProfilesSynced before touching profiles, after which Items is the same list
 * object as the active profile's items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IxleLin.Tests
{
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own fresh folder
        /// and environment variables.
        /// </summary>
        private readonly TempFolder _temp = new TempFolder();
        // ConfigPath prefers a config.json beside the program: here, the tests' output folder.
        private readonly string _localConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so tests that never wrote a
            // local config still dispose cleanly.
            File.Delete(_localConfig);
            // The .bak is written only when Load finds a broken config, as the second test checks.
            File.Delete(_localConfig + ".bak");
            _temp.Dispose();
        }

        [Fact]
        public void SaveToFileAndLoadFromFileKeepEverySliceKindAndSetting()
        {
            // The labels and target include an escaped quote, a backslash path and a space, so the
            // JSON round trip must escape and restore them exactly.
            var cfg = new HubConfig
            {
                Theme = "cyber", HubTitle = "DOCK", OrbX = 640, OrbY = 360, HasCustomPosition = true, OrbScale = 1.16,
                EnableHotkey = true, HotkeyModifiers = 0x2, HotkeyKey = 0x44, HotkeyDisplay = "Ctrl + D",
                Items = new List<WheelItem>
                {
                    new WheelItem { Label = "Games", Target = "", Children = new List<WheelItem> { new WheelItem { Label = "Say \"hi\"", Target = @"C:\Games\a b.lnk" } } },
                    new WheelItem { Label = "Downloads", Target = "", PortalPath = "/home/u/Downloads" },
                    new WheelItem { Label = "Workflow", Target = "", LaunchTargets = new List<string> { "a.exe", "b.exe" } },
                    new WheelItem { Label = "Settings", Subtitle = "Edit Hub", Target = "__OPEN_EDITOR__" }
                }
            };
            // Syncing before saving puts a Main profile into the file, which is what lets the
            // asserts on ActiveProfile and GetActiveProfile hold after loading.
            cfg.EnsureProfilesSynced();
            string path = Path.Combine(_temp.Path, "backup.json");

            ConfigManager.SaveToFile(cfg, path);
            HubConfig loaded = ConfigManager.LoadFromFile(path);

            Assert.Equal("cyber", loaded.Theme);
            Assert.Equal("DOCK", loaded.HubTitle);
            Assert.True(loaded.HasCustomPosition);
            Assert.Equal(640, loaded.OrbX);
            // Exact double equality: 1.16 must survive serialisation without rounding.
            Assert.Equal(1.16, loaded.OrbScale);
            Assert.Equal(0x44u, loaded.HotkeyKey);
            Assert.Equal("Ctrl + D", loaded.HotkeyDisplay);
            Assert.Equal(new[] { "Games", "Downloads", "Workflow", "Settings" }, loaded.Items.Select(i => i.Label));
            // Each item kind comes back from the file: the folder through Children, the portal
            // through PortalPath and the workflow through LaunchTargets.
            Assert.True(loaded.Items[0].IsFolder);
            Assert.Equal("Say \"hi\"", loaded.Items[0].Children[0].Label);
            Assert.Equal(@"C:\Games\a b.lnk", loaded.Items[0].Children[0].Target);
            Assert.True(loaded.Items[1].IsPortal);
            Assert.Equal(new[] { "a.exe", "b.exe" }, loaded.Items[2].LaunchTargets);
            Assert.Equal("Main", loaded.ActiveProfile);
            // Assert.Same checks reference identity, so after loading, Items must be the active
            // profile's own list rather than a copy.
            Assert.Same(loaded.Items, loaded.GetActiveProfile().Items);
        }

        [Fact]
        public void LoadReadsTheConfigBesideTheProgramAndReplacesABrokenOneWithTheDefault()
        {
            // SaveToFile writes straight to the path beside the program, so the following Load
            // picks this config up ahead of any other location.
            var cfg = new HubConfig { HubTitle = "MINE", Items = new List<WheelItem> { new WheelItem { Label = "Notes", Target = "notepad.exe" } } };
            ConfigManager.SaveToFile(cfg, _localConfig);
            Assert.Equal("MINE", ConfigManager.Load().HubTitle);

            // The JSON is cut off inside an array, so parsing fails and Load must fall back.
            File.WriteAllText(_localConfig, "{ \"Items\": [ broken");
            HubConfig def = ConfigManager.Load();

            // The default config has an empty title and ends with the editor action.
            Assert.Equal("", def.HubTitle);
            Assert.Equal("__OPEN_EDITOR__", def.Items.Last().Target);
            // Reading the file back shows Load also wrote the default over the broken file.
            HubConfig saved = ConfigManager.LoadFromFile(_localConfig);
            Assert.Equal(def.Items.Select(i => i.Label), saved.Items.Select(i => i.Label));
            // The broken text is kept verbatim in the .bak copy.
            Assert.Equal("{ \"Items\": [ broken", File.ReadAllText(_localConfig + ".bak"));
        }

        [Fact]
        public void EnsureProfilesSyncedMovesRootItemsIntoMain()
        {
            // Null Profiles and ActiveProfile model a config that has only root-level settings and
            // items.
            var cfg = new HubConfig { Theme = "synthwave", HubTitle = "OLD", Profiles = null, ActiveProfile = null, Items = new List<WheelItem> { new WheelItem { Label = "App", Target = "app.exe" } } };

            cfg.EnsureProfilesSynced();

            // Exactly one profile named Main is created, and it takes over the root Theme,
            // HubTitle and Items.
            HubProfile main = Assert.Single(cfg.Profiles);
            Assert.Equal("Main", main.Name);
            Assert.Equal("Main", cfg.ActiveProfile);
            Assert.Equal("synthwave", main.Theme);
            Assert.Equal("OLD", main.HubTitle);
            Assert.Equal("App", Assert.Single(main.Items).Label);
            // The profile shares the root list rather than copying it, so later edits to cfg.Items
            // land in Main.
            Assert.Same(cfg.Items, main.Items);
        }

        [Fact]
        public void SwitchProfileKeepsEachProfilesItemsAndThemeApart()
        {
            var cfg = new HubConfig
            {
                ActiveProfile = "Main",
                Profiles = new List<HubProfile>
                {
                    new HubProfile { Name = "Main", Theme = "gt3", Items = new List<WheelItem> { new WheelItem { Label = "MainApp" } } },
                    new HubProfile { Name = "Gaming", Theme = "cyber", Items = new List<WheelItem> { new WheelItem { Label = "GameApp" } } }
                }
            };
            cfg.EnsureProfilesSynced();
            // These edits are made while Main is active; switching away must store them into Main.
            cfg.Items.Add(new WheelItem { Label = "Added" });
            cfg.HubTitle = "WORK";

            // The lookup ignores case: "gaming" finds "Gaming", and ActiveProfile takes the stored
            // spelling.
            Assert.True(cfg.SwitchProfile("gaming"));
            Assert.Equal("Gaming", cfg.ActiveProfile);
            Assert.Equal("cyber", cfg.Theme);
            // Gaming never set a title, so the root title becomes empty rather than keeping
            // "WORK".
            Assert.Equal("", cfg.HubTitle);
            Assert.Equal(new[] { "GameApp" }, cfg.Items.Select(i => i.Label));

            Assert.True(cfg.SwitchProfile("Main"));
            Assert.Equal("gt3", cfg.Theme);
            Assert.Equal("WORK", cfg.HubTitle);
            // Switching back restores the item added and the title set before the first switch.
            Assert.Equal(new[] { "MainApp", "Added" }, cfg.Items.Select(i => i.Label));
            // Gaming's own list is untouched by the edits made to Main.
            Assert.Equal(new[] { "GameApp" }, cfg.Profiles[1].Items.Select(i => i.Label));

            // An unknown name returns false and leaves the active profile as it was.
            Assert.False(cfg.SwitchProfile("Nope"));
            Assert.Equal("Main", cfg.ActiveProfile);
        }

        [Fact]
        public void CleanMissingShortcutsRemovesMissingPathsAndPortalsEverywhereAndKeepsTheRest()
        {
            // TempFolder.File writes the file, so this target really exists, while the two paths
            // below are never created.
            string existing = _temp.File("apps/real.exe");
            string missing = Path.Combine(_temp.Path, "apps", "gone.exe");
            string missingDir = Path.Combine(_temp.Path, "nowhere");
            var cfg = new HubConfig
            {
                ActiveProfile = "Main",
                Profiles = new List<HubProfile>
                {
                    new HubProfile { Name = "Main", Items = new List<WheelItem>
                    {
                        new WheelItem { Label = "Real", Target = existing },
                        new WheelItem { Label = "Gone", Target = missing },
                        new WheelItem { Label = "Web", Target = "https://example.com" },
                        new WheelItem { Label = "Steam", Target = "steam://open/games" },
                        new WheelItem { Label = "Bin", Target = "shell:RecycleBinFolder" },
                        new WheelItem { Label = "Win", Target = "ms-settings:" },
                        new WheelItem { Label = "Lock", Target = "__LOCK_PC__" },
                        new WheelItem { Label = "Relative", Target = "notepad.exe" },
                        new WheelItem { Label = "Workflow", Target = "", LaunchTargets = new List<string> { missing } },
                        new WheelItem { Label = "Portal", Target = "", PortalPath = _temp.Path },
                        new WheelItem { Label = "Dead Portal", Target = "", PortalPath = missingDir },
                        new WheelItem { Label = "Folder", Target = "", Children = new List<WheelItem>
                        {
                            new WheelItem { Label = "Inner Real", Target = _temp.Desktop },
                            new WheelItem { Label = "Inner Gone", Target = missing }
                        } }
                    } },
                    new HubProfile { Name = "Gaming", Items = new List<WheelItem>
                    {
                        new WheelItem { Label = "Other Gone", Target = missing },
                        new WheelItem { Label = "Other Web", Target = "https://example.org" }
                    } }
                }
            };
            cfg.EnsureProfilesSynced();

            int removed = ConfigManager.CleanMissingShortcuts(cfg);

            // Four removals are counted: Gone, Dead Portal, Inner Gone inside the folder, and
            // Other Gone in the inactive profile. The web and scheme targets, the system action
            // and the bare file name are all kept.
            Assert.Equal(4, removed);
            Assert.Equal(new[] { "Real", "Web", "Steam", "Bin", "Win", "Lock", "Relative", "Workflow", "Portal", "Folder" }, cfg.Items.Select(i => i.Label));
            Assert.Equal(new[] { "Inner Real" }, cfg.Items.Last().Children.Select(i => i.Label));
            // Pruning also reaches profiles other than the active one.
            Assert.Equal(new[] { "Other Web" }, cfg.Profiles[1].Items.Select(i => i.Label));
        }
    }
}
